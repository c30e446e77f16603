using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace MomentumDICOMService
{
    /// <summary>
    /// The texts and file name parts of an image's processing (ProcessReceivedImage): the DICOM
    /// extensions, the extension of a transfer still being written, and the log messages.
    /// </summary>
    internal static class Resources
    {
        public const string
            Unknown = "Unknown",
            Overwrite = " (overwrite)",
            FromAddress = " - ",
            DicomExtension = ".dcm",
            AlternateDicomExtension = ".dicom",
            PartialExtension = ".part",
            PathSeparator = "\\",
            ProgressType = "ImageProcessing",
            StoreProgressType = "ImageStore",
            OverwriteProgressType = "ImageOverwrite",
            NoPixelData = "No pixel data: ",
            UnableToParseFile = "Unable to parse file ",
            UnableToRenameFile = "Unable to rename file ",
            UnableToStoreImage = "Unable to store image ",
            UnableToDeleteFile = "Unable to delete file ",
            StoredImage = "Stored image ",
            BlankPatientNameAndId = " - blank patient name or ID not accepted",
            BlankPatientNameAndIdAccepted = " with blank patient name or ID";
    }

    /// <summary>
    /// The DICOM service's exception.
    /// </summary>
    public class DICOMServiceException : Exception
    {
        public DICOMServiceException(string message) : base(message)
        {
        }
    }

    internal static class ConstantsIO
    {
        /// <summary>
        /// The folder of the service's own log files when LogDir is not set: its logs folder.
        /// </summary>
        public static readonly string c_strDefaultDebugLogLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
    }

    internal static class MomVersion
    {
        /// <summary>
        /// The folder of the running service.
        /// </summary>
        public static string ExecutingAssembly => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    internal static class FileSystem
    {
        /// <summary>
        /// Moves the file; false when it can't be moved.
        /// </summary>
        public static bool TryMoveFile(string source, string destination)
        {
            try
            {
                File.Move(source, destination);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class ConvertUtil
    {
        public const long MEGABYTE = 1024 * 1024;

        /// <summary>
        /// The bytes as lower-case hexadecimal text, two digits each.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    public static class Util
    {
        public static string DecodeBase64String(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }

    /// <summary>
    /// The text form of the program's encryption (PelvoNo's EncryptionUtils.EncryptString), undone.
    /// </summary>
    public static class Crypto
    {
        public static string Decrypt(string text)
        {
            using (var rijndael = new RijndaelManaged { KeySize = 256, BlockSize = 128, Padding = PaddingMode.PKCS7 })
            {
                var deriveBytes = new Rfc2898DeriveBytes("ProtectProtectProtectProtectProtect", new UnicodeEncoding().GetBytes("SALT_PLACEHOLDER"));
                rijndael.Key = deriveBytes.GetBytes(rijndael.KeySize / 8);
                rijndael.IV = deriveBytes.GetBytes(rijndael.BlockSize / 8);
                byte[] bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(rijndael.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }

    /// <summary>
    /// The administration link's sockets.
    /// </summary>
    internal static class MFSocket
    {
        /// <summary>
        /// Longest message sent to an administrator.
        /// </summary>
        public const int CONTENT_MAX_LENGTH = 4096;
    }

    internal static class DICOMUtil
    {
        /// <summary>
        /// Shuts the socket down and closes it, whatever state it is in.
        /// </summary>
        public static void SafeDisconnectAndClose(Socket socket)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
            socket.Close();
        }
    }
}

namespace Momentum
{
    /// <summary>
    /// The words of the database cleaners' log lines.
    /// </summary>
    internal static class Strs
    {
        public const string
            internalDatabase = "Internal database",
            databaseStorageCleaning = "Database storage cleaning",
            databaseStorageCleaner = "Database storage cleaner",
            aborted = "Aborted",
            error = "Error",
            done = "Done";
    }
}
