using System.IO;

namespace PelvoNo.Utils
{
    /// <summary>
    /// The delimiters of the flat files that PelvoNo writes: line end, field separator, quote
    /// around a text value, and label separator ("token=value", as DICOMSR.ExportToExcel reads
    /// the lines).
    /// </summary>
    public static class MomentumRecordLib
    {
        public static readonly string[] delimiter = { "\r\n", ",", "\"", "=" };
    }

    public static class MomentumFileLib
    {
        /// <summary>
        /// A path to a file that exists.
        /// </summary>
        public static bool IsValid(string strFile)
        {
            return !string.IsNullOrEmpty(strFile) && File.Exists(strFile);
        }
    }
}
