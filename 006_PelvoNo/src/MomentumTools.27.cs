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
        /// Converts one cine DICOM into a video at the path given as OutputDirectory, whose
        /// extension chooses the encoder. Every early exit returns Success false and logs the
        /// reason.
        /// </summary>
        public async Task<ConvertCineRet> ConvertCine(string FilePath, string OutputDirectory, bool Overwrite, bool IsRetry)
        {
            string fileName = "ConvertCine";
            ConvertCineRet result = new ConvertCineRet(0) { Success = File.Exists(FilePath) };
            if (!result.Success)
            {
                LogFile.Error(fileName, "Unable to locate Cine File: " + FilePath);
                return result;
            }

            // Load the DCM File
            DicomFile _DCMFile = await DicomFile.OpenAsync(FilePath, FileReadOption.SkipLargeTags);
            // Only clips whose media type is CINE are converted, so single-frame images stop here.
            result.Success = MomentumTools.GetMediaType(_DCMFile) == MediaTypes.CINE;
            if (!result.Success)
            {
                LogFile.Error(fileName, "Source DICOM file is not a valid CINE DICOM: " + FilePath);
                return result;
            }

            CineTools cineTools = new CineTools
            {
                Owner = this,
                StartupPath = m_StartupPath,
                BGRFlip = m_BGRFlip,
                CineFrameBatchSize = m_CineFrameBatchSize,
                UseFoDicom = m_UseFoDicom,
                ShowCineConversionProgress = m_ShowCineConversionProgress
            };

            // Get the Transfer Code of the DCM File
            result.Success = _DCMFile.Dataset.InternalTransferSyntax != null;
            if (!result.Success)
            {
                LogFile.Error(fileName, "Unable to read dicom file location of frame data: " + FilePath);
                return result;
            }
            string cinePath = Path.GetExtension(OutputDirectory).ToLower();
            if ("mpg".Equals(cinePath))
            {
                // The encoder's result replaces the one built above, so its fields are what the
                // caller sees.
                result = await cineTools.ConvertCineMPG(FilePath, OutputDirectory, Overwrite, false, IsRetry);
            }
            else if ("mp4".Equals(cinePath))
            {
                result = await cineTools.ConvertCineToMP4(FilePath, OutputDirectory, Overwrite, false, IsRetry, Accord.Video.FFMPEG.VideoCodec.H264, "ShowMessagePopAlert");
            }
            else
            {
                result.Success = false;
                LogFile.Error(fileName, "Unsupported Cine output format: " + cinePath);
            }

            if (!result.Success)
            {
                return result;
            }

            // Progress is only shown after encoding succeeded.
            if (m_ShowCineConversionProgress)
            {
                Show("");
                compressImageProgress_Update();
            }
            if ("mp4".Equals(cinePath))
            {
                // The frame folder sits beside the video, named after it, e.g. "C:\out\clip.mp4"
                // gives "C:\out\clip_Frames".
                string _FramePath = string.Concat(Path.GetDirectoryName(OutputDirectory), "\\", Path.GetFileNameWithoutExtension(OutputDirectory), "_Frames");
                // Success now reflects the frame export too, so a failed export fails the call
                // even though the video was written.
                result.Success = cineTools.ExportFrames(FilePath, _FramePath, Overwrite, out result.Blacklist, out result.Fallback);
                return result;
            }

            return result;
        }

        #endregion MomentumTools.ConvertCine

    }
}
