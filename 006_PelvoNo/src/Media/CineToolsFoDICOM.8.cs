using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Accord.Video.FFMPEG;

using Dicom;
using Dicom.Imaging;

using Support;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        #region Private Enums

        private enum BatchKind
        {
            Idle = 0,
            Running = 1,
            Finished = 2,
        }

        #endregion

        #region Private Structs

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
        }

        #endregion

        #region Public Methods

        public async Task<ConvertCineRet> ConvertCineFileToCineFileAsync(string inputPath, string profileName, bool forceOverwrite, bool deleteSource, VideoCodec codec, string outputPath = null)
        {
            var ret = new ConvertCineRet(Constants.kFalse);

            // A null or empty output path falls back to the stored resource path.
            if (string.IsNullOrEmpty(outputPath))
            {
                outputPath = StringResources.ReadString(71229);
            }

            // The flag is set once and never cleared here, so the handlers are attached only on
            // the first call. Attaching them again would run DoWork and the completion handler
            // once per subscription.
            if (!writerWorkerBusy)
            {
                writeWorker.WorkerReportsProgress = Constants.kTrue;
                // Given the setup to set up the FoDicom backgorund worker 
                writeWorker.DoWork += OnConvertCineDoWork;
                writeWorker.RunWorkerCompleted += OnConvertCineCompleted;

                // Init Completed
                writerWorkerBusy = Constants.kTrue;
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

            // The worker result is cast directly, so the DoWork handler must leave a
            // ConvertCineRet as its result or this cast throws.
            object valueRetrieved = await writeWorker.RunWorkerTaskAsync(arg);

            return (ConvertCineRet)valueRetrieved;

        }

        public async Task<ConvertCineRet> DicomToWebMAsync(string inputPath, bool forceOverwrite, bool deleteSource, bool keepTemp, string outputName)
        {
            var cTempFolder = Path.Combine(CDCMain.GetTmpWorkFolderClinRep(), StringResources.ReadString(61813));
            var cTempFile = cTempFolder.Replace(StringResources.ReadString(73490), "");

            // On failure this returns before the cleanup below runs, so any intermediate file is
            // left in place.
            ConvertCineRet retVal = await ConvertCineWorkerAsync(inputPath, cTempFile, forceOverwrite, deleteSource, keepTemp);
            if (!retVal.Success)
            {
                return retVal;
            }

            string error;
            // forceOverwrite only picks which argument string the re-encode step receives.
            if (forceOverwrite)
            {
                error = await AviToWebMAsync(cTempFile, outputName, StringResources.ReadString(73497));
            }
            else
            {
                error = await AviToWebMAsync(cTempFile, outputName, StringResources.ReadString(73502));
            }

            // Success depends only on the re-encode step returning a null or empty error.
            retVal.Success = string.IsNullOrEmpty(error);

            // The intermediate file is removed whether re-encoding succeeded or not.
            if (File.Exists(cTempFile))
            {
                File.Delete(cTempFile);
            }

            return retVal;
        }

        #endregion

        #region Private Methods

        private async Task<ConvertCineRet> ConvertCineWorkerAsync(string inputPath, string targetName, bool forceOverwrite, bool deleteSource, bool keepTemp)
        {
            // This uses the same one-time handler setup as the write worker.
            if (!frameWorkerBusy)
            {
                decodeWorker.WorkerReportsProgress = Constants.kTrue;
                decodeWorker.DoWork += ConvertInBackground;
                decodeWorker.RunWorkerCompleted += OnConversionCompleted;

                frameWorkerBusy = Constants.kTrue;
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
