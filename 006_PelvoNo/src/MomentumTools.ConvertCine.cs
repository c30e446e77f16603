/*
 * Converts a cine (multi-frame) DICOM file into a video or animation through CineTools. The
 * instance overload checks the input in stages: the file exists, it is a cine, and its dataset has
 * a transfer syntax. It then sets up a CineTools from this instance's settings and picks the
 * encoder from the output path's extension. For MP4 it also writes a frame set next to the video.
 * The static overload skips those checks and chooses its path from a CineAnimType, using a
 * CineTools built with default settings. Both return a ConvertCineRet whose Success reports the
 * outcome; on GIF paths the converter also fills its Blacklist and Fallback.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Net.NetworkInformation;

using Dicom;
using Dicom.Imaging;

using IniParser;
using IniParser.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Renci.SshNet;

using IO = System.IO;

using PelvoNo.Media;
using PelvoNo.Cloud;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region MomentumTools.ConvertCine
        /// <summary>
        /// Each failed check logs an error and returns at once with Success false. Later checks
        /// depend on earlier ones; for example, the transfer-syntax test reads the dataset that is
        /// opened only after the existence check passes.
        /// </summary>
        public async Task<ConvertCineRet> ConvertCine(string FilePath, string OutputDirectory, bool Overwrite, bool IsRetry)
        {
            string fileName = "ConvertCine";
            ConvertCineRet result = new ConvertCineRet(0) { Success = File.Exists(FilePath) };
            if (!result.Success)
            {
                Logging.Log.Error(Logging.LogLevel.Error, fileName + ": " + "Unable to locate Cine File: " + FilePath, fileName);
                return result;
            }

            // Load the DCM File
            DicomFile _DCMFile = await DicomFile.OpenAsync(FilePath, FileReadOption.SkipLargeTags);
            result.Success = CineTools.IsCine(_DCMFile);
            if (!result.Success)
            {
                Logging.Log.Error(Logging.LogLevel.Error, fileName + ": " + "Source DICOM file is not a valid CINE DICOM: " + FilePath, fileName);
                return result;
            }

            // The conversion options are copied from this instance's fields, so the batch size,
            // the BGR flip, the fo-dicom use and the progress display all follow this object's
            // settings.
            CineTools cineTools = new CineTools
            {
                PelvoNoTools = this,
                StartupPath = m_StartupPath,
                BGRFlip = m_BGRFlip,
                FrameBatchSize = m_CineFrameBatchSize,
                UsingFoDicom = m_UseFoDicom,
                ShowProgress = m_ShowCineConversionProgress
            };

            // Get the Transfer Code of the DCM File
            result.Success = _DCMFile.Dataset.InternalTransferSyntax != null;
            if (!result.Success)
            {
                Logging.Log.Error(Logging.LogLevel.Error, fileName + ": " + "Unable to read dicom file location of frame data: " + FilePath, fileName);
                return result;
            }
            // Takes the output path's extension without its dot and in lower case, so
            // "C:\out\clip.MP4" gives "mp4". Any value other than "mpg" or "mp4" is rejected
            // below.
            string cinePath = Path.GetExtension(OutputDirectory).TrimStart('.').ToLower();
            if ("mpg".Equals(cinePath))
            {
                result = await cineTools.ConvertDICOMFileToVideoAsync(FilePath, OutputDirectory, Overwrite, false, IsRetry, Accord.Video.FFMPEG.VideoCodec.Default);
            }
            else if ("mp4".Equals(cinePath))
            {
                // MP4 output uses H264 and passes one extra string argument, while MPG uses the
                // default codec.
                result = await cineTools.ConvertDICOMFileToVideoAsync(FilePath, OutputDirectory, Overwrite, false, IsRetry, Accord.Video.FFMPEG.VideoCodec.H264, "ShowMessagePopAlert");
            }
            else
            {
                result.Success = false;
                Logging.Log.Error(Logging.LogLevel.Error, fileName + ": " + "Unsupported Cine output format: " + cinePath, fileName);
            }

            // A failed conversion returns here, before the progress bar is cleared, so the bar
            // stays as the converter left it.
            if (!result.Success)
            {
                return result;
            }

            if (m_ShowCineConversionProgress)
            {
                SetProgressBarMsg("");
                SetProgressFinished();
            }
            // Only MP4 output gets the extra frame export; MPG returns straight away.
            if ("mp4".Equals(cinePath))
            {
                // The frames path sits beside the video, so "C:\out\clip.mp4" gives
                // "C:\out\clip_Frames". The GIF step's Success replaces the video's, so the
                // returned result reflects this step.
                string _FramePath = string.Concat(Path.GetDirectoryName(OutputDirectory), "\\", Path.GetFileNameWithoutExtension(OutputDirectory), "_Frames");
                result.Success = cineTools.ConvertDICOMFileToGIF(FilePath, _FramePath, Overwrite, out result.Blacklist, out result.Fallback);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Converts a cine DICOM file through CineTools: an animated GIF, an animated WebP (by the
        /// output's extension) or, for None, an AVI. A strAnonymous stamp asks for the frames'
        /// text to be removed.
        /// </summary>
        public static ConvertCineRet ConvertCine(string strInputDICOMFile, string strOutputFile, CineAnimType animType, ref string strAnonymous, bool bCrop)
        {
            var cineTools = new CineTools();
            // Any non-null strAnonymous turns on bAnonymous.
            bool bAnonymous = strAnonymous != null;
            switch (animType)
            {
                case CineAnimType.GIF:
                    var ret = new ConvertCineRet(false);
                    ret.Success = cineTools.ConvertDICOMFileToGIF(strInputDICOMFile, strOutputFile, bAnonymous, out ret.Blacklist, out ret.Fallback);
                    return ret;
                case CineAnimType.WebP:
                    // .Result waits for the asynchronous conversion to finish, which keeps this
                    // overload synchronous.
                    return cineTools.ConvertDICOMFileToVideoAsync(strInputDICOMFile, strOutputFile, bAnonymous, false, bCrop, Accord.Video.FFMPEG.VideoCodec.Default).Result;
                default:
                    // Every value other than GIF and WebP, not only None, falls through to AVI
                    // creation.
                    return cineTools.CreateAVIFromDicomFile(strInputDICOMFile, strOutputFile, bAnonymous, false, bCrop);
            }
        }

        #endregion MomentumTools.ConvertCine

    }
}
