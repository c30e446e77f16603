/*
 * Turns a DICOM cine file into a video, either through a temporary AVI that an external ffmpeg.exe
 * re-encodes to WebM, or by handing the file to EncodeFFMpegFromDicomFile with an Accord codec and
 * bitrate. The synchronous methods do the work, and the async methods run them unchanged on a
 * thread-pool task. Errors come back as a string that is empty on success, or in a ConvertCineRet.
 * The BackgroundWorker handlers read a ConversionArgs, call the same conversion methods, log the
 * outcome and set an AutoResetEvent so a waiting thread can continue. ffmpeg.exe must sit in the
 * folder held in m_StartupPath.
 */
using System;
using System.IO;
using System.Linq;
using Accord.Video.FFMPEG;
using Dicom;
using Dicom.Imaging;
using PelvoNo.Logging;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using Dicom.Log;
using System.Threading.Tasks;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        public MomentumTools m_Tools;
        /// <summary>
        /// Folder searched for ffmpeg.exe. AddSlash is applied before the file name is appended.
        /// </summary>
        public string m_StartupPath;
        public bool m_BGRFlip;
        public int m_FrameBatchSize;
        public bool m_ShowProgress;

        private bool frameWorkerBusy, encoderWorkerBusy, writerWorkerBusy;

        private System.ComponentModel.BackgroundWorker decodeWorker;
        private System.ComponentModel.BackgroundWorker convertWorker;
        private System.ComponentModel.BackgroundWorker writeWorker;

        /// <summary>
        /// Each AutoResetEvent releases one waiting thread per Set and then resets itself. A wait
        /// that starts after the signal was already consumed blocks until the next Set.
        /// </summary>
        private AutoResetEvent conversionSignal = new AutoResetEvent(false);
        private AutoResetEvent conversionDoneEvent = new AutoResetEvent(false);
        private AutoResetEvent videoDoneEvent = new AutoResetEvent(false);

        private Bitmap[] decodedFrames;
        private Thread decodeThread;
        private Thread convertThread;
        private Bitmap[] convertedFrames;
        private Thread encodeThread;
        private Thread secondEncodeThread;
        private MemoryStream[] frameStreams;
        private Thread pipeThread;
        private Thread watchdogThread;

        public CineToolsFoDICOM()
        {
            m_ShowProgress = false;

            decodeWorker = new System.ComponentModel.BackgroundWorker();
            convertWorker = new System.ComponentModel.BackgroundWorker();
            writeWorker = new System.ComponentModel.BackgroundWorker();
        }

        public ConvertCineRet ConvertDICOMFileToWebM(string strDICOMFile, string strOutputWebM, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            // A new GUID file name under the temp folder's Global\CineToolsFoDICOM subfolder keeps
            // concurrent conversions from writing to the same intermediate AVI.
            string strTempAvi = Utilities.PathUtilities.AddSlash(Utilities.PathUtilities.AddSlash(System.IO.Path.GetTempPath()) + "Global\\CineToolsFoDICOM\\") + System.Guid.NewGuid().ToString() + ".avi";
            ConvertCineRet ccr = CreateAVIFromDicomFile(strDICOMFile, strTempAvi, bAnonymous, bFlipRotate, bCrop);
            // A failed AVI step returns its ConvertCineRet as is, so ffmpeg is never run on a
            // partial file.
            if (!ccr.Success)
            {
                return ccr;
            }

            string strresult;
            if (bAnonymous)
            {
                strresult = ConvertAVItoWebM(strTempAvi, strOutputWebM, "1350K");
            }
            else
            {
                strresult = ConvertAVItoWebM(strTempAvi, strOutputWebM, "1350K");
            }
            // The same ConvertCineRet from the AVI step is reused, and only its Success flag is
            // overwritten with the ffmpeg outcome: an empty error string means success.
            ccr.Success = string.IsNullOrEmpty(strresult);

            // The intermediate AVI is deleted whether or not the WebM step succeeded. The Exists
            // check avoids touching a file that was never written.
            if (System.IO.File.Exists(strTempAvi))
            {
                System.IO.File.Delete(strTempAvi);
            }
            return ccr;
        }

        public async Task<ConvertCineRet> ConvertDICOMFileToWebMAsync(string strDICOMFile, string strOutputWebM, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            return await Task.Run(() => ConvertDICOMFileToWebM(strDICOMFile, strOutputWebM, bAnonymous, bFlipRotate, bCrop));
        }


        public async Task<ConvertCineRet> ConvertDICOMFileToVideoAccordAsyncThreaded(string strDICOMFile, string strOutputVideo, bool bAnonymous, bool bFlipRotate, bool bCrop, Accord.Video.FFMPEG.VideoCodec VCodec = Accord.Video.FFMPEG.VideoCodec.Raw, string strMegabitTarget = "3M")
        {
            return await Task.Run(() => EncodeFFMpegFromDicomFile(strDICOMFile, strOutputVideo, bAnonymous,
                bFlipRotate, bCrop, VCodec, strMegabitTarget));
        }

        public string ConvertAVItoWebM(string strInputAVI, string strOutputWebM, string strMegabitTarget = "3M")
        {
            // A null or empty bitrate falls back to 3M, the same as the parameter default.
            if (Utilities.StringUtilities.IsNullOrEmpty(strMegabitTarget))
            {
                strMegabitTarget = "3M";
            }
            string strError = string.Empty;

            string strFFMPEG = Utilities.PathUtilities.AddSlash(m_StartupPath, true) + "ffmpeg.exe";
            if (System.IO.File.Exists(strFFMPEG))
            {
                // The pieces are concatenated with no separators, so each literal carries its own
                // spaces. Example: ffmpeg path P, input in.avi, 8 cores, target 3M and output
                // out.webm give "P -y -i in.avi -threads 8 -an -c:v libvpx -b:v 3M -crf 4
                // out.webm". The flags overwrite the output, drop audio and encode VP8 video.
                string[] args = new string[10];
                args[0] = strFFMPEG;
                args[1] = " -y -i ";
                args[2] = strInputAVI;
                args[3] = " -threads ";

                int iCores = Environment.ProcessorCount;

                args[4] = iCores.ToString();
                args[5] = " -an -c:v libvpx -b:v ";
                args[6] = strMegabitTarget;
                args[7] = " -crf 4 ";
                args[8] = strOutputWebM;
                args[9] = string.Empty;

                // Trim removes the trailing space left by the final " -crf 4 " and empty pieces.
                string strArgs = string.Concat(args).Trim();
                // ffmpeg runs with the arguments after its own path; a non-zero exit is the error.
                int iExit = new Utils.ProcessUtil(strFFMPEG, strArgs.Substring(strFFMPEG.Length).Trim()).StartAsync().Result;
                if (iExit != 0)
                {
                    strError = strFFMPEG + " returned " + iExit;
                }
            }
            else
            {
                strError = strFFMPEG + " not found !";
            }
            return strError;
        }

        public async Task<string> ConvertAVItoWebMAsyncThreaded(string strInputAVI, string strOutputWebM, string strMegabitTarget = "3M")
        {
            string strError = string.Empty;

            string strFFMPEG = Utilities.PathUtilities.AddSlash(m_StartupPath, true) + "ffmpeg.exe";
            if (System.IO.File.Exists(strFFMPEG))
            {
                // The existence check here only produces the error early. ConvertAVItoWebM repeats
                // it on the worker task and returns the same message if the file disappears in
                // between.
                return await Task.Run(() => ConvertAVItoWebM(strInputAVI, strOutputWebM, strMegabitTarget));
            }
            else
            {
                strError = strFFMPEG + " not found !";
            }
            return strError;
        }


        /// <summary>
        /// Expects a ConversionArgs as the worker argument. The ffmpeg error string, empty on
        /// success, becomes the worker result for OnConvertDicomCompleted.
        /// </summary>
        private void OnConvertDicomDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ConversionArgs bgcao = (ConversionArgs)e.Argument;
            string strresult = ConvertAVItoWebM(bgcao.InputFile, bgcao.OutputFile, bgcao.MegabitTarget);

            e.Result = strresult;
        }

        private void OnConvertDicomCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string strDebugMessage;
            if (e.Cancelled)
            {
                strDebugMessage = "Exception occurred during .AVI to .WebM conversion.";
                Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage, strDebugMessage);
            }
            // Reading e.Result on a cancelled or faulted run throws InvalidOperationException in
            // BackgroundWorker. The catch logs that case instead of letting it escape the
            // completion handler.
            try
            {
                if (e.Error != null)
                {
                    strDebugMessage = "FoDICOM conversion error from WebM to .AVI";

                    Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage + " " + e.Error.Message, strDebugMessage, e.Error);
                }
                else if (e.Result != null)
                {
                    string strError = e.Result.ToString();
                    if (!Utilities.StringUtilities.IsNullOrEmpty(strError))
                    {
                        Logging.Log.Error(Logging.LogLevel.Error, strError, strError);
                    }
                }
                else
                {
                    strDebugMessage = "FoDICOM conversion ";
                    Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage, strDebugMessage);
                }
            }
            catch (Exception exception1)
            {
                strDebugMessage = "FoDICOM conversion error from WebM to .AVI.";
                Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage + " " + exception1.Message, strDebugMessage, exception1);
            }

            // Set is reached on every path, including cancellation and a caught exception, so a
            // thread waiting on conversionDoneEvent is always released.
            conversionDoneEvent.Set();
        }

        private void OnConvertCineDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ConversionArgs bgcao = (ConversionArgs)e.Argument;
            // The ConversionArgs flags map by position: IsFallbackEnabled fills the anonymous
            // parameter, IsHighQuality the flip/rotate one and IsCropEnabled the crop one.
            ConvertCineRet cr = EncodeFFMpegFromDicomFile(bgcao.InputFile, bgcao.OutputFile, bgcao.IsFallbackEnabled,
                bgcao.IsHighQuality, bgcao.IsCropEnabled, bgcao.Codec, bgcao.MegabitTarget);

            e.Result = cr;
        }

        private void OnConvertCineCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string strDebugPrefix = "FoDICOM ConvertDICOMToVideoAccord error";
            string strDebugMessage;

            if (e.Cancelled)
            {
                strDebugMessage = strDebugPrefix + ": Exception occurred during ConvertCineRet conversion.";
                Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage, strDebugMessage);
            }
            try
            {
                if (e.Error != null)
                {
                    strDebugMessage = strDebugPrefix + ": conversion error from DICOM to Accord Video";

                    Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage + " " + e.Error.Message, strDebugMessage, e.Error);
                }
                else if (e.Result != null)
                {
                    string strError = e.Result.ToString();
                    if (!Utilities.StringUtilities.IsNullOrEmpty(strError))
                    {
                        Logging.Log.Error(Logging.LogLevel.Error, strError, strError);
                    }
                }
                else
                {
                    strDebugMessage = strDebugPrefix + ": conversion error from DICOM to Accord Video";
                    Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage, strDebugMessage);
                }
            }
            catch (Exception exception1)
            {
                strDebugMessage = strDebugPrefix + ": FoDICOM error.";
                Logging.Log.Error(Logging.LogLevel.Error, strDebugMessage + " " + exception1.Message, strDebugMessage, exception1);
            }

            // As in the DICOM handler, this is reached after every outcome, so a thread waiting on
            // videoDoneEvent is always released.
            bool bstop = videoDoneEvent.Set();
        }

        public async Task<string> ConvertAVItoWebMAsync(string strInputAVI, string strOutputWebM, string strMegabitTarget = "3M")
        {
            // Unlike ConvertAVItoWebMAsyncThreaded, there is no early ffmpeg check here. A missing
            // executable is reported only by ConvertAVItoWebM on the worker task.
            return await Task.Run(() => ConvertAVItoWebM(strInputAVI, strOutputWebM, strMegabitTarget));
        }
    }

}
