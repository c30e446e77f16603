using System;
using Dicom;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        /// <summary>
        /// The size of a movie whose frames are not larger, and how long (seconds) an encoding may
        /// take unless the "CINE ENCODING TIMEOUT" setting says otherwise (0: no limit).
        /// </summary>
        private const int DEFAULT_ROWS = 1280, DEFAULT_COLS = 720, DEFAULT_ENCODING_TIMEOUT = 600;

        /// <summary>
        /// The bits stored per sample, as the conversions keep it in ConvertCineRet.Blacklist.
        /// </summary>
        private static BlacklistedDicom GetBitDepth(DicomFile file)
        {
            int bits;
            return (BlacklistedDicom)(file.Dataset.TryGetSingleValue(DicomTag.BitsStored, out bits) ? bits : 0);
        }

        /// <summary>
        /// The messages of the GIF conversion.
        /// </summary>
        private static class Exceptions
        {
            public const string INTERNAL_ERROR = "CineToolsFoDICOM.ConvertDICOMFileToGIF",
                CONVERT_CINE_FAILED = "The cine could not be converted",
                PERFORMING_CONVERSIONS = "Converting frames: ",
                CONVERT_CINE_PROBLEM_WITH_NUM_OF_FRAMES = "The cine's number of frames could not be read: ",
                NO_ACCESS_TO_PIXEL_DATA = "The cine has no pixel data.",
                UNKNOWN_ERROR_ADDING_FRAMES = "No frame of the batch could be added to the GIF.",
                FRAME_ADD_FAILURE = "Could not remove the failed GIF";
        }

        /// <summary>
        /// The size of a GIF's frames, and how many frames a batch renders at once.
        /// </summary>
        private static class PublicMethods
        {
            public const int ICON_THUMBNAIL_SIZE = 256;

            public static int DefaultBatchSize()
            {
                return Environment.ProcessorCount;
            }
        }
    }
}
