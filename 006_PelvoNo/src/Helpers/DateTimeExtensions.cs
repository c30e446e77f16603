using System;
namespace PelvoNo.Helpers {
    public static class DateTimeExtensions {
        /// <summary>
        /// MM is the month and mm is the minute. The result is 12 digits in 24-hour time, and
        /// seconds are dropped.
        /// </summary>
        public static string ToDicomSharpDateStr(this DateTime dtInput) {
            // Prefer DateTimeExtension from DICOMSharp library, but extending it here since DateTimeExtension extension method
            // does not support using MM and mm in dateTimeFormat.
            return dtInput.ToString(@"yyyyMMddHHmm");
        }
        /// <summary>
        /// This uses the same format as the DICOM string.
        /// </summary>
        public static string ToHL7DateStr(this DateTime dtInput) {
            // Prefer DateTimeExtension from DICOMSharp library, but extending it here since DateTimeExtension extension method
            // does not support using MM and mm in dateTimeFormat.
            return dtInput.ToString(@"yyyyMMddHHmm");
        }
        /// <summary>
        /// The result is six digits in 24-hour time, for example 14:07:09 gives "140709".
        /// </summary>
        public static string ToHMSStr(this DateTime dtInput) {
            // Prefer DateTimeExtension from DICOMSharp library, but extending it here since DateTimeExtension extension method
            // does not support using MM and mm in dateTimeFormat.
            return dtInput.ToString(@"HHmmss");
        }

    }
}
