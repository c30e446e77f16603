using System.IO;

namespace PelvoNo
{
    /// <summary>
    /// The files kept beside an image in the image store (its companion files and thumbnail), and
    /// their deletion.
    /// </summary>
    public static class FileHelper
    {
        public static readonly string pathSep = Path.DirectorySeparatorChar.ToString();
        public const string eXAsuffix = ".xa", eXBsuffix = ".xb", eXCsuffix = ".xc", eXDsuffix = ".xd", jpgSuffix = ".jpg", umomsuffix = ".unsrgb";

        /// <summary>
        /// Deletes the file even when it is read-only.
        /// </summary>
        public static void ForceDelete(string strFile)
        {
            File.SetAttributes(strFile, FileAttributes.Normal);
            File.Delete(strFile);
        }
    }
}
