/*
 * Wraps two interchangeable DICOM cine backends, one built on fo-dicom and one on DICOMSharp,
 * behind a single API, and UsingFoDicom picks which one handles each call. Shared settings are
 * written to both backends, and getters read from the active one. When fo-dicom is active, the
 * AVI, video and GIF entry points retry with DICOMSharp if fo-dicom fails without reporting a
 * ConvertedToMP4 fallback. The H264 path first writes a temporary AVI through the active backend,
 * then runs ffmpeg.exe from the tools' startup folder to produce an MP4.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DICOMSharp.Data;
using Dicom;
using Accord.Video.FFMPEG;
using System.Drawing.Imaging;
using DICOMSharp;

namespace PelvoNo.Media
{
    public class CineTools
    {
        /// <summary>
        /// Defaults to false, so the DICOMSharp backend handles calls until this is switched.
        /// </summary>
        private bool m_UsingFoDicom = false;
        /// <summary>
        /// Both backends are created in the constructor and kept for the object's lifetime, so
        /// switching backends never needs re-creation.
        /// </summary>
        private CineToolsDICOMSharp m_CineToolsDICOMSharp;
        private CineToolsFoDICOM m_CineToolsFoDICOM;

        public CineTools()
        {
            m_UsingFoDicom = false;
            m_CineToolsDICOMSharp = new CineToolsDICOMSharp();
            m_CineToolsFoDICOM = new CineToolsFoDICOM();
        }

        /// <summary>
        /// Switching only changes which backend later calls and getters use, because settings are
        /// already held by both.
        /// </summary>
        public bool UsingFoDicom
        {
            get { return m_UsingFoDicom; }
            set { m_UsingFoDicom = value; }
        }

        /// <summary>
        /// The getter reads the active backend, while the setter writes both so they stay in step
        /// whichever is chosen later.
        /// </summary>
        public MomentumTools PelvoNoTools
        {
            get { return (UsingFoDicom) ? m_CineToolsFoDICOM.m_Tools : m_CineToolsDICOMSharp.m_Tools; }
            set
            {
                m_CineToolsFoDICOM.m_Tools = value;
                m_CineToolsDICOMSharp.m_Tools = value;
            }
        }

        public string StartupPath
        {
            get { return (UsingFoDicom) ? m_CineToolsFoDICOM.m_StartupPath : m_CineToolsDICOMSharp.m_StartupPath; }
            set
            {
                m_CineToolsFoDICOM.m_StartupPath = value;
                m_CineToolsDICOMSharp.m_StartupPath = value;
            }
        }

        public bool BGRFlip
        {
            get { return (UsingFoDicom) ? m_CineToolsFoDICOM.m_BGRFlip : m_CineToolsDICOMSharp.m_BGRFlip; }
            set
            {
                m_CineToolsFoDICOM.m_BGRFlip = value;
                m_CineToolsDICOMSharp.m_BGRFlip = value;
            }
        }

        /// <summary>
        /// With DICOMSharp active the getter always reports 100 and the setter does nothing, so a
        /// value set then is not kept when fo-dicom is chosen later.
        /// </summary>
        public int FrameBatchSize
        {
            get { return (UsingFoDicom) ? m_CineToolsFoDICOM.m_FrameBatchSize : 100; }
            set
            {
                if (UsingFoDicom) m_CineToolsFoDICOM.m_FrameBatchSize = value;
            }
        }

        public bool ShowProgress
        {
            get { return (UsingFoDicom) ? m_CineToolsFoDICOM.m_ShowProgress : m_CineToolsDICOMSharp.m_ShowProgress; }
            set
            {
                m_CineToolsFoDICOM.m_ShowProgress = value;
                m_CineToolsDICOMSharp.m_ShowProgress = value;
            }
        }

        /// <summary>
        /// Only the DICOMSharp backend has a logger, so this ignores UsingFoDicom.
        /// </summary>
        public DICOMSharp.Logging.ILogger DICOMSharpLogger
        {
            get { return m_CineToolsDICOMSharp.m_DICOMSharpLogger; }
            set
            {
                m_CineToolsDICOMSharp.m_DICOMSharpLogger = value;
            }
        }

        /// <summary>
        /// Blocks the calling thread by running the async version on the thread pool and waiting,
        /// so exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public ConvertCineRet ConvertDICOMFileToH264(string strDICOMFile, string strOutputMP4, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            Task<ConvertCineRet> taskCon = Task.Run(() => this.ConvertDICOMFileToH264Async(strDICOMFile, strOutputMP4, bAnonymous, bFlipRotate, bCrop));
            taskCon.Wait();
            return taskCon.Result;
        }

        public async Task<ConvertCineRet> ConvertDICOMFileToH264Async(string strDICOMFile, string strOutputMP4, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            // GetTempFileName creates an empty placeholder such as tmp3F2A.tmp; appending .avi and
            // removing ".tmp" gives tmp3F2A.avi, and the placeholder is then deleted because the
            // AVI uses a different name.
            string strTempFile = Path.GetTempFileName();
            string strTempAVI = (strTempFile + ".avi").Replace(".tmp", "");
            File.Delete(strTempFile);
            ConvertCineRet ret = this.CreateAVIFromDicomFile(strDICOMFile, strTempAVI, bAnonymous, bFlipRotate, bCrop);
            // On AVI failure the backend's result is returned unchanged and ffmpeg is never run.
            if (!ret.Success)
            {
                return ret;
            }

            string strResponse = await this.ConvertAVIToH264Async(strTempAVI, strOutputMP4);
            // An empty response means ffmpeg ran and exited with code 0; anything else is appended
            // to the result log.
            ret.Success = string.IsNullOrEmpty(strResponse);
            if (!ret.Success)
            {
                ret.Log.Add("Failed to Convert DICOM File To H264, Result from FFMpeg: " + strResponse);
            }
            // The temporary AVI is removed whether or not the MP4 conversion succeeded.
            if (File.Exists(strTempAVI))
            {
                File.Delete(strTempAVI);
            }
            return ret;
        }

        /// <summary>
        /// Builds one command line with the ffmpeg path first and returns whatever
        /// ShellCommand.ExecCommand returns, or a not-found message when ffmpeg.exe is missing from
        /// the tools' startup path.
        /// </summary>
        public string ConvertAVItoH264(string strInputAVI, string strOutputMP4, string strMegabitTarget = "3M")
        {

            if (string.IsNullOrEmpty(strMegabitTarget)) strMegabitTarget = "3M";
            string strFFMPEGExe = Path.Combine(PelvoNoTools.m_StartupPath, "ffmpeg.exe");
            if (File.Exists(strFFMPEGExe))
            {
                if (this.ShowProgress)
                {
                    this.PelvoNoTools.SetProgressBarMsg("FFMpeg CVV");
                }
                // The paths are wrapped in quotes so spaces survive. -y overwrites an existing
                // output, and -movflags faststart moves the MP4 index to the front for progressive
                // playback.
                string[] astrFFMPEGArgs = new string[6];
                astrFFMPEGArgs[0] = strFFMPEGExe;
                astrFFMPEGArgs[1] = " -y -i \"";
                astrFFMPEGArgs[2] = strInputAVI;
                astrFFMPEGArgs[3] = "\" -movflags faststart \"";
                astrFFMPEGArgs[4] = strOutputMP4;
                astrFFMPEGArgs[5] = "\"";
                return MomentumGuardianLib.ShellCommand.ExecCommand(string.Concat(astrFFMPEGArgs));
            }
            else
            {
                return strFFMPEGExe + " Not Found";
            }
        }

        /// <summary>
        /// Passes the executable and its arguments separately to ProcessUtil and awaits the exit
        /// code. It returns an empty string for code 0, otherwise a message with the code, or a
        /// not-found message.
        /// </summary>
        public async Task<string> ConvertAVIToH264Async(string strInputAVI, string strOutputMP4)
        {
            string strRet = string.Empty;

            string strFFMPEGExe = Path.Combine(PelvoNoTools.m_StartupPath, "ffmpeg.exe");
            if (File.Exists(strFFMPEGExe))
            {
                if (this.ShowProgress)
                {
                    this.PelvoNoTools.SetProgressBarMsg("FFMpeg CVV");
                }
                string[] astrFFMPEGArgs = new string[5];
                astrFFMPEGArgs[0] = "-y -i \"";
                astrFFMPEGArgs[1] = strInputAVI;
                astrFFMPEGArgs[2] = "\" -movflags faststart \"";
                astrFFMPEGArgs[3] = strOutputMP4;
                astrFFMPEGArgs[4] = "\"";

                int iRes = await new Utils.ProcessUtil(strFFMPEGExe, string.Concat(astrFFMPEGArgs)).StartAsync();

                if (iRes != 0)
                {
                    strRet = "FFMpeg returned error code " + iRes.ToString();
                }
            }
            else
            {
                strRet = strFFMPEGExe + " Not Found";
            }


            return strRet;
        }

        /// <summary>
        /// fo-dicom is tried first when selected; DICOMSharp is used directly otherwise or as a
        /// retry.
        /// </summary>
        public async Task<ConvertCineRet> ConvertDICOMFileToVideoAsync(string strDICOMFile, string strOutputWebM, bool bAnonymous, bool bFlipRotate, bool bCrop, VideoCodec VCodec = VideoCodec.VP8, string strMegabitTarget = "3M")
        {
            if (this.UsingFoDicom)
            {
                ConvertCineRet ret = await this.m_CineToolsFoDICOM.ConvertDICOMFileToVideoAccordAsyncThreaded(strDICOMFile, strOutputWebM, bAnonymous, bFlipRotate, bCrop, VCodec, strMegabitTarget);
                // ConvertedToMP4 means fo-dicom already handled the file another way, so a retry
                // is skipped even though Success is false.
                if (!ret.Success && (ret.Fallback != FallbackDicom.ConvertedToMP4))
                {
                    return await this.m_CineToolsDICOMSharp.ConvertDICOMFileToVideoAccordAsyncThreaded(strDICOMFile, strOutputWebM, bAnonymous, bFlipRotate, bCrop, VCodec, strMegabitTarget);
                }
                else
                {
                    return ret;
                }
            }
            else
            {
                return await this.m_CineToolsDICOMSharp.ConvertDICOMFileToVideoAccordAsyncThreaded(strDICOMFile, strOutputWebM, bAnonymous, bFlipRotate, bCrop, VCodec, strMegabitTarget);
            }
        }

        /// <summary>
        /// Same fallback rule as the video path, but DICOMSharp is reached through a static method
        /// that takes the backend instance.
        /// </summary>
        public ConvertCineRet CreateAVIFromDicomFile(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            if (this.UsingFoDicom)
            {
                ConvertCineRet ret = this.m_CineToolsFoDICOM.CreateAVIFromDicomFile(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
                if (!ret.Success && (ret.Fallback != FallbackDicom.ConvertedToMP4))
                {
                    return CineToolsDICOMSharp.CreateAVIFromDicomFile(this.m_CineToolsDICOMSharp, strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
                }
                else
                {
                    return ret;
                }
            }
            else
            {
                return CineToolsDICOMSharp.CreateAVIFromDicomFile(this.m_CineToolsDICOMSharp, strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
            }
        }

        #region Async Conversion AVI
        /// <summary>
        /// Unlike the synchronous version, neither async variant retries with DICOMSharp after an
        /// fo-dicom failure.
        /// </summary>
        public async Task<ConvertCineRet> CreateAVIFromDicomFileAsync(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            if (this.UsingFoDicom)
            {
                return await this.m_CineToolsFoDICOM.CreateAVIFromDicomFileAsyncThreaded(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
            }
            else
            {
                return await this.m_CineToolsDICOMSharp.CreateAVIFromDicomFileAsyncThreaded(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
            }
        }


        public async Task<ConvertCineRet> CreateAVIFromDicomFileAsyncThreaded(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            if (this.UsingFoDicom)
            {
                // The fo-dicom branch calls the synchronous converter, so it runs on the caller's
                // thread before any await.
                return this.m_CineToolsFoDICOM.CreateAVIFromDicomFile(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
            }
            else
            {
                return await this.m_CineToolsDICOMSharp.CreateAVIFromDicomFileAsyncThreaded(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop);
            }
        }
        #endregion

        public bool ConvertDICOMFileToGIF(string strDICOMFile, string strOutputGIF, bool bAnonymous, out BlacklistedDicom BD, out FallbackDicom FD)
        {
            // Pre-set because the DICOMSharp overload has no fallback output; after a retry, FD
            // keeps the value fo-dicom reported.
            FD = FallbackDicom.NoFallbackNeeded;
            if (this.UsingFoDicom)
            {
                bool bRet = this.m_CineToolsFoDICOM.ConvertDICOMFileToGIF(strDICOMFile, strOutputGIF, bAnonymous, out BD, out FD);
                if (!bRet && (FD != FallbackDicom.ConvertedToMP4))
                {
                    return this.m_CineToolsDICOMSharp.ConvertDICOMFileToGIF(strDICOMFile, strOutputGIF, bAnonymous, out BD);
                }
                else
                {
                    return bRet;
                }
            }
            else
            {
                return this.m_CineToolsDICOMSharp.ConvertDICOMFileToGIF(strDICOMFile, strOutputGIF, bAnonymous, out BD);
            }
        }

        /// <summary>
        /// The static overloads choose the backend by argument type, regardless of UsingFoDicom.
        /// </summary>
        public static bool IsCine(DICOMData dd)
        {
            return CineToolsDICOMSharp.IsCine(dd);
        }

        public static bool IsCine(Dicom.DicomFile df)
        {
            return CineToolsFoDICOM.IsCine(df);
        }
    }
}
