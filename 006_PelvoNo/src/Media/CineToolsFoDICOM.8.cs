/*
 * Turns DICOM cine data into rendered frames and converted video files. FrameLoopState.RenderFrame
 * renders one frame through the owner's RenderDicomFrame and stores it, under a lock, in one of
 * three owner buffers picked by the batch mode. The public methods pack their inputs into a
 * ConversionArgs and await a BackgroundWorker run, casting its result to ConvertCineRet. Each
 * worker's DoWork and RunWorkerCompleted handlers are attached only on the first call, guarded by
 * a busy flag. DicomToWebMAsync chains two stages: a conversion into a temp file, then a WebM
 * conversion of that file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Accord.Video.FFMPEG;

using Dicom;
using Dicom.Imaging;
using Dicom.Log;

using Support;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        #region Private Enums

        /// <summary>
        /// One enum holds both batch states and frame destinations. RenderFrame tests only Decode,
        /// Convert and Stream, so under any other Mode a frame is rendered but stored nowhere.
        /// </summary>
        private enum BatchKind
        {
            Idle = 0,
            Running = 1,
            Finished = 2,
            /// <summary>
            /// Where a rendered frame goes: the decoded, the converted or the stream buffer. The
            /// frames of a movie are decoded frames, fitted to the movie's size; those of a GIF
            /// are converted frames.
            /// </summary>
            Decode = 3,
            Convert = 4,
            Stream = 5,
            /// <summary>
            /// Aliases share the underlying value of the member they name, so a Mode of Movie or
            /// either encoding member compares equal to Decode, and BulkExportToPNG compares equal
            /// to Convert.
            /// </summary>
            Movie = Decode,
            CINE_TOOLS_DICOM_ENCODING_1 = Movie,
            CINE_TOOLS_DICOM_ENCODING_2 = Movie,
            BulkExportToPNG = Convert,
        }

        #endregion

        #region Private Structs

        /// <summary>
        /// Per-batch rendering parameters; being a struct, it is copied by value into
        /// FrameLoopState.Parameters.
        /// </summary>
        private struct DicomImageInfo
        {
            public BatchKind Mode;
            public string Path;
            public DicomFile File;
            public DicomImage Image;
            public int Width;
            public int Height;
            public Size OriginalSize;
            public Size DisplaySize;
            public bool IsCompressed;
            public bool DeleteSource;
            public bool IsValid;

            /// <summary>
            /// The frames of a batch, from StartFrame up to EndFrame (exclusive), are given as its
            /// Width and Height.
            /// </summary>
            public int StartFrame => Width;
            public int EndFrame => Height;
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Single argument object handed to a worker run; fields not set by a caller keep their
        /// defaults.
        /// </summary>
        private class ConversionArgs
        {
            public string InputFile;

            public string OutputFile;

            public bool IsFallbackEnabled;

            public bool IsHighQuality;

            public bool IsOverwrite;

            public string WorkDirectory;

            public VideoCodec Codec;

            public bool IsCropEnabled;

            public bool KeepTemp;

            public string MegabitTarget;

            public Logger Logger;
        }

        /// <summary>
        /// Pairs the owning converter with one batch's parameters so that RenderFrame can be called
        /// with only a frame index.
        /// </summary>
        private sealed class FrameLoopState
        {
            public CineToolsFoDICOM Owner;

            public CineToolsFoDICOM.DicomImageInfo Parameters;

            /// <summary>
            /// Frame 0 reuses the image already held in Parameters; every later frame is loaded
            /// again from Parameters.Path at its own index. The slot for the index is always
            /// written, with null when nothing could be rendered.
            /// </summary>
            internal void RenderFrame(int frameIndex)
            {
                DicomImage image = null;
                Bitmap frame = null;
                if (frameIndex == 0)
                {
                    frame = Owner.RenderDicomFrame(
                        Parameters.Mode,
                        Parameters.File,
                        Parameters.Image, frameIndex,
                        Parameters.OriginalSize,
                        Parameters.DisplaySize,
                        Parameters.IsCompressed,
                        Parameters.DeleteSource,
                        Parameters.IsValid);
                }
                else
                {
                    // A load failure is swallowed: image stays null, so no frame is rendered and
                    // the slot is set to null below.
                    try
                    {
                        image = new DicomImage(
                            Parameters.Path, frameIndex);
                    }
                    catch
                    {
                    }
                    
                    if (image != null)
                        frame = Owner.RenderDicomFrame(
                            Parameters.Mode,
                            Parameters.File, image, frameIndex,
                            Parameters.OriginalSize,
                            Parameters.DisplaySize,
                            Parameters.IsCompressed,
                            Parameters.DeleteSource,
                            Parameters.IsValid);
                }

                // The buffer keeps a clone and the rendered bitmap is disposed, so the stored
                // frame doesn't depend on the render's lifetime. The lock on the target buffer
                // keeps calls for different frames from writing into it together.
                if (Parameters.Mode == BatchKind.Decode)
                {
                    lock (Owner.decodedFrames)
                    {
                        if (frame != null)
                        {
                            Owner.decodedFrames[frameIndex] =
                                (Bitmap)frame.Clone();
                            frame.Dispose();
                        }
                        else
                            Owner.decodedFrames[frameIndex] = null;
                    }
                }
                else if (Parameters.Mode == BatchKind.Convert)
                {
                    lock (Owner.convertedFrames)
                    {
                        if (frame != null)
                        {
                            Owner.convertedFrames[frameIndex] =
                                (Bitmap)frame.Clone();
                            frame.Dispose();
                        }
                        else
                            Owner.convertedFrames[frameIndex] = null;
                    }
                }
                else if (Parameters.Mode == BatchKind.Stream)
                {
                    // Stream mode keeps each frame as BMP-encoded bytes in a new MemoryStream
                    // rather than as a Bitmap.
                    lock (Owner.frameStreams)
                    {
                        if (frame != null)
                        {
                            Owner.frameStreams[frameIndex] =
                                new MemoryStream();
                            frame.Save(
                                Owner.frameStreams[frameIndex],
                                ImageFormat.Bmp);
                            frame.Dispose();
                        }
                        else
                            Owner.frameStreams[frameIndex] = null;
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Handlers are added only while writerWorkerBusy is false, and this method never resets
        /// it, so repeated calls don't attach duplicate handlers. Arguments go into ConversionArgs
        /// as they stand: profileName into OutputFile, forceOverwrite into IsFallbackEnabled,
        /// deleteSource into IsHighQuality and outputPath into WorkDirectory.
        /// </summary>
        public async Task<ConvertCineRet> ConvertCineFileToCineFileAsync(string inputPath, string profileName, bool forceOverwrite, bool deleteSource, VideoCodec codec, string outputPath = null)
        {
            var ret = new ConvertCineRet(false);

            if (string.IsNullOrEmpty(outputPath))
            {
                // A null or empty outputPath is replaced by a default read from the string
                // resources.
                outputPath = StringResources.ReadString(71229);
            }

            if (!writerWorkerBusy)
            {
                writeWorker.WorkerReportsProgress = true;
                // Given the setup to set up the FoDicom backgorund worker 
                writeWorker.DoWork += OnConvertCineDoWork;
                writeWorker.RunWorkerCompleted += OnConvertCineCompleted;

                // Init Completed
                writerWorkerBusy = true;
            }

            var arg = new ConversionArgs()
            {
                InputFile = inputPath,
                OutputFile = profileName,
                IsFallbackEnabled = forceOverwrite,
                IsHighQuality = deleteSource,
                Codec = codec,
                WorkDirectory = outputPath,
                Logger = LogManager.GetLogger(StringResources.ReadString(89629)),
            };

            object valueRetrieved = await writeWorker.RunWorkerTaskAsync(arg);

            // The worker's result object is cast directly; a result of another type throws at this
            // cast.
            return (ConvertCineRet)valueRetrieved;

        }

        /// <summary>
        /// Stage one writes into a temp file; if it fails, its result is returned and stage two
        /// never runs. forceOverwrite picks between two resource option strings for the WebM stage.
        /// Success is set only from whether that stage returned an empty error.
        /// </summary>
        public async Task<ConvertCineRet> DicomToWebMAsync(string inputPath, bool forceOverwrite, bool deleteSource, bool keepTemp, string outputName)
        {
            var cTempFolder = Path.Combine(Path.GetTempPath(), StringResources.ReadString(61813));
            // The temp file path is the temp folder path with one resource substring removed.
            var cTempFile = cTempFolder.Replace(StringResources.ReadString(73490), "");

            ConvertCineRet retVal = await ConvertCineWorkerAsync(inputPath, cTempFile, forceOverwrite, deleteSource, keepTemp);
            if (!retVal.Success)
            {
                return retVal;
            }

            string error;
            if (forceOverwrite)
            {
                error = await ConvertAVItoWebMAsync(cTempFile, outputName, StringResources.ReadString(73497));
            }
            else
            {
                error = await ConvertAVItoWebMAsync(cTempFile, outputName, StringResources.ReadString(73502));
            }

            retVal.Success = string.IsNullOrEmpty(error);

            // The temp file is deleted here whether or not the WebM stage succeeded, even though
            // keepTemp was passed to stage one.
            if (File.Exists(cTempFile))
            {
                File.Delete(cTempFile);
            }

            return retVal;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Same setup as ConvertCineFileToCineFileAsync, but on decodeWorker guarded by
        /// frameWorkerBusy. Codec and WorkDirectory are left at their defaults, and keepTemp is
        /// carried in KeepTemp.
        /// </summary>
        private async Task<ConvertCineRet> ConvertCineWorkerAsync(string inputPath, string targetName, bool forceOverwrite, bool deleteSource, bool keepTemp)
        {
            if (!frameWorkerBusy)
            {
                decodeWorker.WorkerReportsProgress = true;
                decodeWorker.DoWork += ConvertInBackground;
                decodeWorker.RunWorkerCompleted += OnConversionCompleted;

                frameWorkerBusy = true;
            }

            var arg = new ConversionArgs()
            {
                InputFile = inputPath,
                OutputFile = targetName,
                IsFallbackEnabled = forceOverwrite,
                IsHighQuality = deleteSource,
                KeepTemp = keepTemp,
                Logger = LogManager.GetLogger(StringResources.ReadString(89629)),
            };

            object valueRetrieved = await decodeWorker.RunWorkerTaskAsync(arg);

            return (ConvertCineRet)valueRetrieved;
        }

        #endregion
    };
}
