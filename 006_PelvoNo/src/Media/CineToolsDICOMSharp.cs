/*
 * Converts a cine DICOM file, one holding a frame time or recommended display frame rate, into a
 * video, and prepares per-frame bitmaps for that conversion. Two public async methods each pack
 * their inputs into a ConversionArguments object and run a shared BackgroundWorker, whose DoWork
 * handler calls the synchronous converter and whose completed handler logs the outcome and signals
 * an AutoResetEvent. The AVI path waits on its event before converting, so a new AVI conversion
 * starts only after the previous completed handler has signalled. FillBatchedBitmapArray renders a
 * range of frames in parallel through CreateBitmapOut and stores each result in one of three
 * arrays chosen by FrameStorageKind.
 */
using Accord.Video.FFMPEG;
using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using PelvoNo.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PelvoNo.Media
{
    /// <summary>
    /// Converts a Cine DICOM file to a video file
    /// </summary>
    public partial class CineToolsDICOMSharp
    {
        /// <summary>
        /// Supplies DeIdentifyImage, which CreateBitmapOut calls on every frame when anonymising;
        /// it must be set before any anonymised conversion.
        /// </summary>
        public MomentumTools m_Tools;

        public string m_StartupPath;

        /// <summary>
        /// Passed to MediaUtilsDICOMSharp.RenderDicomImage for each frame after the first, so it
        /// controls channel order of the rendered pixels.
        /// </summary>
        public bool m_BGRFlip = false;             // used by converters 

        /// <summary>
        /// Handed to DICOMData.ParseFile each time FillBatchedBitmapArray re-reads the file for a
        /// frame.
        /// </summary>
        public DICOMSharp.Logging.ILogger m_DICOMSharpLogger;  // unit tests initializes this please

        // async version, progress is based on frame number, so ConvertBatchSize can have values that make 
        // progress 0 - 100%
        public int m_FrameBatchSize = 0;
        public bool m_ShowProgress;       // True: show progress bar

        /// <summary>
        /// Runs ConvertDICOMFileToVideoAccord on the bwConvertVideo worker and returns its
        /// ConvertCineRet once the worker finishes. Because one BackgroundWorker instance is
        /// reused, a second call made while the first is still running would be rejected by
        /// BackgroundWorker as busy.
        /// </summary>
        public async Task<ConvertCineRet> ConvertDICOMFileToVideoAccordAsyncThreaded(string strDICOMFile,
                                                                                     string strOutputVideo,
                                                                                     bool bAnonymous,
                                                                                     bool bFlipRotate,
                                                                                     bool bCrop,
                                                                                     VideoCodec VCodec = VideoCodec.Raw,
                                                                                     string strMegabitTarget = "3M")  // only used if AVIs are saved as mp4 (typically for export)
        {
            // Null or empty targets fall back to the same "3M" default as the parameter, so
            // callers may pass through an unset setting.
            if (string.IsNullOrEmpty(strMegabitTarget)) strMegabitTarget = "3M";


            // Handlers are attached only on the first call; attaching them on every call would
            // make each later run execute DoWork and the completed handler several times.
            if (!bwConvertVideoInitialized)
            {
                bwConvertVideo.WorkerSupportsCancellation = true;
                bwConvertVideo.DoWork += bwConvertVideo_DoWork;
                bwConvertVideo.RunWorkerCompleted += bwConvertVideo_RunWorkerCompleted;
                bwConvertVideoInitialized = true;
            }

            ConversionArguments args = new ConversionArguments
            {
                dicomFile = strDICOMFile,
                outputPath = strOutputVideo,
                anonymize = bAnonymous,
                flipRotate = bFlipRotate,
                crop = bCrop,
                videoCodec = VCodec,
                megabitTarget = strMegabitTarget,
                logger = Dicom.Log.LogManager.GetLogger("CineToolsDICOMSharp")
            };

            // The awaited object is whatever DoWork put into e.Result, here a ConvertCineRet.
            object result = await bwConvertVideo.RunWorkerTaskAsync(args);

            return (ConvertCineRet)result;
        }

        // async version
        void bwConvertVideo_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the arguments arrive boxed as object and are unpacked
            // before calling the synchronous converter with this instance.
            ConversionArguments args = (ConversionArguments)e.Argument;

            ConvertCineRet r = ConvertDICOMFileToVideoAccord(this, args.dicomFile,
                                                             args.outputPath,
                                                             args.anonymize,
                                                             args.flipRotate,
                                                             args.crop,
                                                             args.videoCodec,
                                                             args.megabitTarget);

            e.Result = r;
        }

        // async version
        void bwConvertVideo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string method = nameof(bwConvertVideo_RunWorkerCompleted);
            string message;
            // Logs cancellation but does not return, so the code below still runs and the event is
            // still set.
            if (e.Cancelled)
            {
                // Next, handle the case where the user canceled the operation.
                // Note that due to a race condition in the DoWork event handler, the Cancelled
                // flag may not have been set, even though CancelAsync was called.
                message = method + "() was cancelled";
                Log.Error(LogLevel.Exception, message, message);
            }
            // Reading e.Result throws when the run was cancelled or failed, so Error is checked
            // first and the whole block is guarded to keep the final Set reachable.
            try
            {
                if (e.Error != null)
                {
                    message = method + "() threw exception";
                    Log.Error(LogLevel.Exception, message + " " + StringHelpers.GetExceptionDetailsString(e.Error), message, e.Error);
                }
                else if (e.Result != null)
                {
                    // Only a non-empty string result is logged as a warning; any other result type
                    // gives null here and nothing is logged.
                    string result = e.Result as string;

                    if (!string.IsNullOrEmpty(result))
                    {
                        Log.Error(LogLevel.Warning, result, result);
                    }
                }
                else
                {
                    message = method + "()  e.Error/e.Result is null";
                    Log.Error(LogLevel.Exception, message, message);
                }
            }
            catch (Exception ex)
            {
                message = method + "() threw exception";
                Log.Error(LogLevel.Exception, message + " " + StringHelpers.GetExceptionDetailsString(ex), message, ex);
            }

            // Always reached, since every failure above is caught, so bwConvertVideoARE is left
            // signalled after each run.
            bool dummy = bwConvertVideoARE.Set();
        }

        // async version
        public async Task<ConvertCineRet> CreateAVIFromDicomFileAsyncThreaded(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            // Same one-time handler wiring as the video path, but for the separate bwCreateAVI
            // worker; no codec or bitrate is passed here.
            if (!bwCreateAVIInitialized)
            {
                bwCreateAVI.WorkerSupportsCancellation = true;
                bwCreateAVI.DoWork += bwCreateAVI_DoWork;
                bwCreateAVI.RunWorkerCompleted += bwCreateAVI_RunWorkerCompleted;
                bwCreateAVIInitialized = true;
            }

            ConversionArguments args = new ConversionArguments
            {
                dicomFile = strDICOMFile,
                outputPath = strOutputAVI,
                anonymize = bAnonymous,
                flipRotate = bFlipRotate,
                crop = bCrop,
                logger = Dicom.Log.LogManager.GetLogger("CineToolsDICOMSharp")
            };

            object result = await bwCreateAVI.RunWorkerTaskAsync(args);

            return (ConvertCineRet)result;
        }

        // async version
        void bwCreateAVI_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts from a ConvertCineRet built with false so a Success flag and Log list exist
            // even if the conversion throws before assigning ret.
            ConvertCineRet ret = new ConvertCineRet(false);

            ConversionArguments args = (ConversionArguments)e.Argument;
            try
            {
                try
                {
                    // Blocks the worker thread until bwCreateAVIARE is signalled; it starts
                    // signalled and is set again at the end of bwCreateAVI_RunWorkerCompleted, so
                    // only one AVI conversion runs at a time.
                    bool dummy = bwCreateAVIARE.WaitOne();

                    ret = CreateAVIFromDicomFile(this,
                                                 args.dicomFile,
                                                 args.outputPath,
                                                 args.anonymize,
                                                 args.flipRotate,
                                                 args.crop);
                }
                catch (Exception ex)
                {
                    // A thrown conversion is turned into a failed result instead of propagating,
                    // so the completed handler sees e.Result rather than e.Error.
                    e.Cancel = false;

                    ret.Success = false;
                    ret.Log.Add(nameof(bwCreateAVI_DoWork) + "() threw exception: " + StringHelpers.GetExceptionDetailsString(ex));
                }
            }
            catch (Exception ex)
            {
                e.Cancel = false;

                ret.Success = false;
                ret.Log.Add(nameof(bwCreateAVI_DoWork) + "() threw exception: " + StringHelpers.GetExceptionDetailsString(ex));
            }

            // On any failure the output path is removed so a partial or empty file is not left
            // behind; a delete failure is only recorded in the result log.
            if (!ret.Success)
            {
                try
                {
                    // tidy up.  delete file if it could not convert....a 0 sized file will be useless to user

                    if (File.Exists(args.outputPath))
                    {
                        File.Delete(args.outputPath);
                    }
                }
                catch (Exception ex)
                {
                    ret.Log.Add("Unable to delete " + args.outputPath + " " + StringHelpers.GetExceptionDetailsString(ex));
                }
            }
            e.Result = ret;
        }

        // async version
        void bwCreateAVI_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string message;
            // Logs cancellation and then falls through, so the event below is still set.
            if (e.Cancelled)
            {
                // Next, handle the case where the user canceled the operation.
                // Note that due to a race condition in the DoWork event handler, the Cancelled
                // flag may not have been set, even though CancelAsync was called.
                message = nameof(bwCreateAVI_RunWorkerCompleted) + "() was cancelled";
                Log.Error(LogLevel.Exception, message, message);
            }
            try
            {
                if (e.Error != null)
                {
                    message = nameof(bwCreateAVI_RunWorkerCompleted) + "() threw exception";
                    Log.Error(LogLevel.Exception, message + " " + StringHelpers.GetExceptionDetailsString(e.Error), message, e.Error);
                }
                else if (e.Result != null)
                {
                    // Every message collected in the result's Log, from conversion or cleanup, is
                    // written out at exception level.
                    ConvertCineRet r = (ConvertCineRet)e.Result;

                    if (r.Log.Count > 0)
                    {
                        foreach (string s in r.Log)
                        {
                            Log.Error(LogLevel.Exception, s, s);
                        }
                    }
                }
                else
                {
                    message = nameof(bwCreateAVI_RunWorkerCompleted) + "()  e.Error/e.Result is null";
                    Log.Error(LogLevel.Exception, message, message);
                }
            }
            catch (Exception ex)
            {
                message = nameof(bwCreateAVI_RunWorkerCompleted) + "() threw exception";
                Log.Error(LogLevel.Exception, message + " " + StringHelpers.GetExceptionDetailsString(ex), message, ex);
            }

            // Releases the WaitOne in bwCreateAVI_DoWork for the next queued conversion; reached
            // on every path because the block above catches all exceptions.
            bool dummy = bwCreateAVIARE.Set();
        }


        // where the bitmap created for each frame is stored
        private enum FrameStorageKind : int
        {
            /// <summary>
            /// Primary frames are resized to the target size and go to m_BmpBatchArray, Secondary
            /// frames go to m_BmpLetterBoxBatchArray unresized, and Stream frames are saved as BMP
            /// bytes into m_VLutMSBatchArray.
            /// </summary>
            Primary = 0,
            Secondary = 1,
            Stream = 2
        }


        #region Multi Series and Conversions (synchronous & Asynchronous)
        public static bool IsCine(DICOMData dd)
        {
            // The non-short-circuit | evaluates both lookups; the result is true if either tag is
            // present.
            return dd.Elements.ContainsKey((uint)DICOMTags.RecommendedDisplayFrameRate) |
                   dd.Elements.ContainsKey((uint)DICOMTags.FrameTime);
        }
        #endregion Multi Series and Conversions (synchronous & Asynchronous)



        #region Support Functions and Classes
        /// <summary>
        /// Create the output bmp from the dicom file
        /// </summary>
        /// <param name="bmpType"></param>
        /// <param name="DicomData"></param>
        /// <param name="bmpJpeg"></param>
        /// <param name="newSize"></param>
        /// <param name="originalImageSize"></param>
        /// <param name="bAnonymous"></param>
        /// <param name="bFlipRotate"></param>
        /// <param name="bCrop"></param>
        /// <returns></returns>
        private Bitmap CreateBitmapOut(FrameStorageKind bmpType,
                                       DICOMData DicomData,
                                       Bitmap bmpJpeg,
                                       Size newSize,
                                       Size originalImageSize,
                                       bool bAnonymous,
                                       bool bFlipRotate,
                                       bool bCrop)
        {
            // Stays at (0,0) unless the image has to be centred on a larger canvas.
            Point offsetTop = new Point();

            // CreateBitmapOut takes ownership of bmpJpeg: every path below either disposes it or
            // returns null after disposing.
            if (bmpJpeg == null) return (Bitmap)null;

            if (bAnonymous)
            {
                // A failed de-identification drops the frame entirely; the caller then stores null
                // for it.
                if (!m_Tools.DeIdentifyImage(bmpJpeg, DicomData))
                {
                    bmpJpeg.Dispose();
                    return (Bitmap)null;
                }
            }

            if (bFlipRotate)
            {
                // In GDI+ this enum value equals RotateNoneFlipX, so the effect is a left-right
                // mirror.
                bmpJpeg.RotateFlip(RotateFlipType.Rotate180FlipY);
            }

            // Secondary and Stream frames keep their rendered size and are only copied into an
            // in-memory BMP.
            if (bmpType != FrameStorageKind.Primary)
            {
                Bitmap clone = cloneAsBMPInMemory(bmpJpeg); // don't resize these
                bmpJpeg.Dispose();

                return clone;
            }

            // When cropping and the image is larger than the bounds size in either dimension, the
            // resized image is returned as is, without the size check or centring below.
            if ((bmpJpeg.Width > originalImageSize.Width || bmpJpeg.Height > originalImageSize.Height) && bCrop)
            {
                Bitmap scaled = MediaUtils.ResizeImageGdi(bmpJpeg, newSize, true, PixelFormat.Format24bppRgb);
                Bitmap bitmap = cloneAsBMPInMemory(scaled);
                scaled.Dispose();
                bmpJpeg.Dispose();

                return bitmap;
            }

            // The scaled bitmap is released once cloned; it may be bmpJpeg itself, which is
            // disposed anyway.
            Bitmap resizedGdi = MediaUtils.ResizeImageGdi(bmpJpeg, newSize, true, PixelFormat.Format24bppRgb);
            Bitmap resized = cloneAsBMPInMemory(resizedGdi);
            resizedGdi.Dispose();
            bmpJpeg.Dispose();

            // If the resize already produced exactly newSize, no canvas is needed.
            if (resized.Width == newSize.Width && resized.Height == newSize.Height)
            {
                Bitmap bitmap = cloneAsBMPInMemory(resized);
                resized.Dispose();

                return bitmap;
            }

            // center the resized image on a canvas of the requested size
            Bitmap canvas = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format24bppRgb);
            // Example: a 640x360 result on a 640x480 canvas gives offset (0, 60), leaving equal
            // 60-pixel bands above and below.
            offsetTop = new Point((int)((canvas.Width - resized.Width) / 2.0), (int)((canvas.Height - resized.Height) / 2.0));

            Bitmap bitmap2 = cloneAsBMPInMemory(MediaUtils.SuperimposeBitmap(canvas, resized, offsetTop, CompositingMode.SourceCopy, CompositingQuality.HighQuality, true));
            canvas.Dispose();
            resized.Dispose();
            return bitmap2;
        }

        /// <summary>
        /// Takes a boxed FrameWorkItem so it can be used as a thread start parameter, and fills
        /// frames fromIndex up to but not including toIndex.
        /// </summary>
        private void FillBatchedBitmapArray(object oIndex)
        {
            FrameWorkItem workItem = (FrameWorkItem)oIndex;

            // Iterations run concurrently, so each one builds its own DICOMData instead of sharing
            // a parser across threads.
            Parallel.For(workItem.fromIndex, workItem.toIndex, frame =>
            {
                DICOMData dd = new DICOMData();
                Bitmap bmpOut = null;

                // Frame 0 uses the bitmap already supplied in the work item, so it is not rendered
                // again; that bitmap is consumed by CreateBitmapOut.
                if (frame == 0)
                {
                    bmpOut = CreateBitmapOut(workItem.storageKind,
                                             workItem.dicomData,
                                             workItem.bitmap,
                                             workItem.targetSize,
                                             workItem.boundsSize,
                                             workItem.anonymize,
                                             workItem.flipRotate,
                                             workItem.crop);
                }
                else
                {
                    bool loaded = false;
                    try
                    {
                        // Each later frame re-parses the whole file; a parse that returns false or
                        // throws leaves bmpOut null and the slot is stored as null.
                        loaded = dd.ParseFile(workItem.fileName, true, m_DICOMSharpLogger);
                    }
                    catch
                    {
                        loaded = false;
                    }

                    if (loaded)
                    {
                        Bitmap bmpFrame = MediaUtilsDICOMSharp.RenderDicomImage(dd, frame, m_BGRFlip);
                        if (bmpFrame != null)
                        {
                            bmpOut = CreateBitmapOut(workItem.storageKind,
                                                     workItem.dicomData,
                                                     bmpFrame,
                                                     workItem.targetSize,
                                                     workItem.boundsSize,
                                                     workItem.anonymize,
                                                     workItem.flipRotate,
                                                     workItem.crop);
                            bmpFrame.Dispose();
                        }
                    }
                }

                // Slots are indexed by absolute frame number, so the target array must be at least
                // toIndex long; the lock serialises writes from the parallel iterations.
                if (workItem.storageKind == FrameStorageKind.Primary)
                {
                    lock (m_BmpBatchArray)
                    {
                        if (bmpOut != null)
                        {
                            m_BmpBatchArray[frame] = cloneAsBMPInMemory(bmpOut);
                            bmpOut.Dispose();
                            return;
                        }
                        m_BmpBatchArray[frame] = null;
                    }
                }
                else if (workItem.storageKind == FrameStorageKind.Secondary)
                {
                    lock (m_BmpLetterBoxBatchArray)
                    {
                        if (bmpOut != null)
                        {
                            m_BmpLetterBoxBatchArray[frame] = cloneAsBMPInMemory(bmpOut);
                            bmpOut.Dispose();
                            return;
                        }
                        m_BmpLetterBoxBatchArray[frame] = null;
                    }
                }
                else if (workItem.storageKind == FrameStorageKind.Stream)
                {
                    lock (m_VLutMSBatchArray)
                    {
                        if (bmpOut != null)
                        {
                            // A fresh stream per frame holds the BMP encoding, which avoids
                            // keeping a live Bitmap for every frame.
                            m_VLutMSBatchArray[frame] = new MemoryStream();
                            bmpOut.Save(m_VLutMSBatchArray[frame], ImageFormat.Bmp);
                            bmpOut.Dispose();
                            return;
                        }
                        m_VLutMSBatchArray[frame] = null;
                    }
                }
            });
        }

        // arguments handed to the background workers
        private class ConversionArguments
        {
            /// <summary>
            /// Fields mirror the parameters of the async entry points; megabitTarget and videoCodec
            /// are left at defaults on the AVI path.
            /// </summary>
            public string dicomFile;
            public string outputPath;
            public bool anonymize;
            public bool flipRotate;
            public bool crop;
            public string megabitTarget;
            public VideoCodec videoCodec;
            public Dicom.Log.Logger logger;
        }

        // the frames one worker renders and where they are stored
        private struct FrameWorkItem
        {
            /// <summary>
            /// Selects both how CreateBitmapOut sizes the frame and which array receives it.
            /// </summary>
            public FrameStorageKind storageKind;
            public string fileName;
            public DICOMData dicomData;
            /// <summary>
            /// Pre-rendered image for frame 0 only; ownership passes to CreateBitmapOut when that
            /// frame is processed.
            /// </summary>
            public Bitmap bitmap;
            /// <summary>
            /// Inclusive start and exclusive end, matching Parallel.For.
            /// </summary>
            public int fromIndex;
            public int toIndex;
            /// <summary>
            /// Passed to CreateBitmapOut as newSize, the output or canvas size for Primary frames.
            /// </summary>
            public Size targetSize;
            /// <summary>
            /// Passed as originalImageSize, the limit that decides the crop branch in
            /// CreateBitmapOut.
            /// </summary>
            public Size boundsSize;
            public bool anonymize;
            public bool flipRotate;
            public bool crop;
        }
        #endregion Support Functions and Classes

        /// <summary>
        /// Set once the matching worker's handlers are attached, so they are attached only once per
        /// instance.
        /// </summary>
        private bool bwCreateAVIInitialized = false;
        private bool bwConvertVideoInitialized = false;

        private BackgroundWorker bwCreateAVI = new BackgroundWorker();
        private readonly BackgroundWorker bwConvertVideo = new BackgroundWorker();
        /// <summary>
        /// Created signalled so the first WaitOne in bwCreateAVI_DoWork passes immediately.
        /// </summary>
        private AutoResetEvent bwCreateAVIARE = new AutoResetEvent(true);
        private readonly AutoResetEvent bwConvertVideoARE = new AutoResetEvent(true);

        /// <summary>
        /// members required for batch creation of less memory intensive images
        /// </summary>
        private Bitmap[] m_BmpBatchArray;

        /// <summary>
        /// Threads and arrays below come in pairs per storage kind; FillBatchedBitmapArray writes
        /// m_BmpBatchArray for Primary work items.
        /// </summary>
        private Thread m_ThreadFillBatchedBitmapArray;

        private Thread m_ThreadSortMasterFirst;

        /// <summary>
        /// Receives Secondary work items, which are stored at rendered size without resizing or
        /// centring.
        /// </summary>
        private Bitmap[] m_BmpLetterBoxBatchArray;

        private Thread m_ThreadFillLetterBoxBitmapArray;

        private Thread m_ThreadSortLetterBoxMasterFirst;

        // Lut entire group store as MemoryStream due to 2gb limit of System.Drawing.Bitmap..must do it this way...
        private MemoryStream[] m_VLutMSBatchArray;

        /// <summary>
        /// Companion thread field for the Stream kind, whose frames are kept as BMP byte streams in
        /// m_VLutMSBatchArray.
        /// </summary>
        private Thread m_ThreadFillVLutStreamArray;

        private Thread m_ThreadSortVLutMasterFirst;
    }
}
