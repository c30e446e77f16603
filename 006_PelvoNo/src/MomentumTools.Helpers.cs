using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dicom;
using Dicom.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PelvoNo.Logging;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Put before the messages that the registry tools write to the event log.
        /// </summary>
        private const string sAppMessageCaption = "Momentum: ";

        /// <summary>
        /// Up to iLength characters from iStart; empty for a null string or a start past its end.
        /// </summary>
        public static string SafeSubstring(string strInput, int iStart, int iLength)
        {
            if (string.IsNullOrEmpty(strInput) || iStart >= strInput.Length)
            {
                return string.Empty;
            }
            return strInput.FriendlySubstring(iStart, iLength);
        }

        /// <summary>
        /// The message of the exception and of each inner exception.
        /// </summary>
        public static string GetAllExceptionMessages(Exception ex)
        {
            return StringHelpers.GetExceptionDetailsString(ex);
        }

        /// <summary>
        /// The thumbnail of an image file, kept beside it (the image's path with
        /// FileHelper.umomsuffix); made at the thumbnail size when it is not there yet.
        /// </summary>
        private static string GetThumbnailFromImageFile(MomentumTools tools, string strImageFile)
        {
            string strThumbFile = strImageFile + FileHelper.umomsuffix;
            if (!File.Exists(strThumbFile))
            {
                using (Image image = Image.FromFile(strImageFile))
                {
                    tools.CreateThumbnail(image, strThumbFile, tools.m_ThumbWidth, tools.m_ThumbHeight, tools.m_CompressionLevel);
                }
            }
            return strThumbFile;
        }

        /// <summary>
        /// The files an outbound HL7 message goes with, in its folder and under its name: the
        /// message (.hl7), the DICOM file it describes (.dcm) and the verification written once it
        /// is sent (.ver). False, with the reason, when the file is not an .hl7 file.
        /// </summary>
        public static bool GetHL7FileNames(string strFile, out string strDICOMName, out string strHL7Name, out string strVerificationName,
            out string strDICOMFilePath, out string strHL7FilePath, out string strVerificationFilePath, out string strErrors)
        {
            string strFolder = Path.GetDirectoryName(strFile) ?? string.Empty;
            string strBase = Path.GetFileNameWithoutExtension(strFile);
            strHL7Name = strBase + ".hl7";
            strDICOMName = strBase + ".dcm";
            strVerificationName = strBase + ".ver";
            strHL7FilePath = Path.Combine(strFolder, strHL7Name);
            strDICOMFilePath = Path.Combine(strFolder, strDICOMName);
            strVerificationFilePath = Path.Combine(strFolder, strVerificationName);
            bool bHL7 = string.Equals(Path.GetExtension(strFile), ".hl7", StringComparison.OrdinalIgnoreCase);
            strErrors = bHL7 ? string.Empty : "Not an HL7 file name: " + strFile;
            return bHL7;
        }

        /// <summary>
        /// The redaction of a DICOM file: its first frame rendered, the rectangles of its maker's
        /// redaction template, and the image size. When the file is not there, bFileExists is false
        /// and nothing is read.
        /// </summary>
        private void GetRedactRectsForFromString(string strDICOMImage, out List<Rectangle> rects, out RedactRectsRet rret, out Image bmp, out DicomFile dicomFile, out bool bFileExists)
        {
            rects = new List<Rectangle>();
            rret = new RedactRectsRet();
            bmp = null;
            dicomFile = null;
            bFileExists = File.Exists(strDICOMImage);
            if (!bFileExists)
            {
                return;
            }
            dicomFile = DicomFile.Open(strDICOMImage);
            bmp = Media.MediaUtilsFoDICOM.RenderDicomImage(new DicomImage(dicomFile.Dataset));
            Rectangle[] templateRects = GetRedactionRectsForDicomFile(bmp, dicomFile);
            if (templateRects != null)
            {
                rects.AddRange(templateRects);
            }
            rret.Rects = rects.ToArray();
            rret.imageWidth = bmp.Width;
            rret.imageHeight = bmp.Height;
        }

        /// <summary>
        /// The rectangles of the text that OCR finds in the image. This build has no OCR engine
        /// (README), so it finds none, and the caller redacts the whole image.
        /// </summary>
        private Task<List<Rectangle>> GetRectsForImageAsync(string strDICOMImage, string strModel, string strManufacturer)
        {
            return Task.FromResult(new List<Rectangle>());
        }

        /// <summary>
        /// Set by a program that runs as a Windows service (the Guardian's clients are not the
        /// Guardian): the registry and service tools then do not fall back to the local registry.
        /// </summary>
        public static bool IsRunningAsService;

        /// <summary>
        /// Downloads a file into a folder (made if needed) under its own name; false when it can't.
        /// </summary>
        private static bool DownLoadFile(string strUrl, string strFolder)
        {
            try
            {
                Directory.CreateDirectory(strFolder);
                using (var client = new System.Net.WebClient())
                {
                    client.DownloadFile(strUrl, Path.Combine(strFolder, Path.GetFileName(new Uri(strUrl).LocalPath)));
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.Common.Log("DownLoadFile", StringHelpers.GetExceptionDetailsString(ex));
                return false;
            }
        }

        /// <summary>
        /// The version described by an update file (the MomentumNewVersionInfo that
        /// CheckForNewVersion reads from its download), found new when it is later than this
        /// library.
        /// </summary>
        private static NewVersionFoundRet getNewVersionInfo(bool bCompareVersion, string strFile)
        {
            MomentumNewVersionInfo info;
            using (FileStream input = File.OpenRead(strFile))
            {
                info = (MomentumNewVersionInfo)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(MomentumNewVersionInfo)).ReadObject(input);
            }
            var ret = new NewVersionFoundRet(false, info.MajorVer, info.MinorVer, info.BuildNum,
                info.RequiredMajorVer, info.RequiredMinorVer, info.RequiredBuildNum, info.NoteworthyReleaseNotes);
            ret.NewVersionFound = bCompareVersion && new Version(ret.MajorVerFound, ret.MinorVerFound, ret.BuildNumFound) > typeof(MomentumTools).Assembly.GetName().Version;
            return ret;
        }

        /// <summary>
        /// Whether an agent call was made for no practice or department (the connection names
        /// neither), which the caller logs as a warning.
        /// </summary>
        private static bool OrphanedObmelorCall(MomentumTools tools, Cloud.ObmelorMDPAgentConnection connection, out LogLevel logLevel, out string strMessage)
        {
            logLevel = LogLevel.Warning;
            bool bOrphaned = string.IsNullOrEmpty(connection.PracticeId) || string.IsNullOrEmpty(connection.DepartmentId);
            strMessage = bOrphaned ? ": the agent call was made without a practice and department id." : string.Empty;
            return bOrphaned;
        }

        /// <summary>
        /// Whether the Obmelor providers must be loaded: none are loaded yet.
        /// </summary>
        private bool IsObmelorMDPAgentConnectionNeeded()
        {
            return m_ObmelorProvidersByProviderID == null || m_ObmelorProvidersByProviderID.Count == 0;
        }

        /// <summary>
        /// Starts the process and waits, without blocking the caller, until it exits: its exit code.
        /// </summary>
        private static async Task<int> WaitForProcessExitAsync(System.Diagnostics.Process process)
        {
            process.Start();
            await Task.Run(() => process.WaitForExit());
            return process.ExitCode;
        }

        /// <summary>
        /// A DICOM UID made from a new UUID (the 2.25 root).
        /// </summary>
        private static string CreateNewDicomUuid()
        {
            // The trailing zero byte keeps the 128 random bits a positive number.
            return "2.25." + new System.Numerics.BigInteger(Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray());
        }

        /// <summary>
        /// A line of this instance's log, as an error.
        /// </summary>
        /// <summary>
        /// Writes a message of the tools (or, without them, of the library's log) at Info level.
        /// </summary>
        public static void WriteLogMsg(MomentumTools tools, string strMsg)
        {
            WriteLogMsg(tools, null, LogLevel.Info, strMsg);
        }

        public static void WriteLogMsg(MomentumTools tools, string strSource, string strMsg)
        {
            WriteLogMsg(tools, strSource, LogLevel.Info, strMsg);
        }

        /// <summary>
        /// The message, after its source when one is given, goes to the tools' log handler, or to
        /// the library's log when there are no tools.
        /// </summary>
        public static void WriteLogMsg(MomentumTools tools, string strSource, LogLevel level, string strMsg)
        {
            string strText = string.IsNullOrEmpty(strSource) ? strMsg : strSource + ": " + strMsg;
            if (tools != null)
                tools.m_MomLogHandler?.Invoke(MomLogLine.Create(level, strText, strText));
            else
                Logging.Log.Error(level, strText, strText);
        }

        private void Log(string strText)
        {
            m_MomLogHandler?.Invoke(MomLogLine.Create(LogLevel.Error, strText, strText));
        }

        /// <summary>
        /// Logs an error of the given place; bSetLastError also leaves it as the last error of
        /// Constants.Globals.
        /// </summary>
        public static void LogError(string strErrorLocation, string strMessage, bool bSetLastError = false)
        {
            if (bSetLastError)
            {
                Constants.Globals.strLastErrorTitle = strErrorLocation;
                Constants.Globals.strLastErrorMessage = strMessage;
            }
            string strLogLine = string.Concat(strErrorLocation, ": ", strMessage);
            Logging.Log.Error(LogLevel.Error, strLogLine, strLogLine);
        }

        /// <summary>
        /// Logs the last error of Constants.Globals, with where it happened.
        /// </summary>
        private static void RecordError(string strErrorLocation)
        {
            string strMessage = string.Concat(strErrorLocation, ": ", Constants.Globals.strLastErrorTitle, " - ", Constants.Globals.strLastErrorMessage);
            Logging.Log.Error(LogLevel.Error, strMessage, strMessage);
        }
    }

    /// <summary>
    /// The line break of the SFTP error messages.
    /// </summary>
    public static class PF
    {
        public static string vbCrLf()
        {
            return "\r\n";
        }
    }

    /// <summary>
    /// Releases the file handles of streams that are no longer referenced, so that a file just
    /// uploaded or failed can be moved or deleted.
    /// </summary>
    public static class HandleIO
    {
        public static void ClearObjectPool()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// The columns of an image's details (Utils.GetCoreSerDetails).
    /// </summary>
    public static class ScriptSqlVarchar
    {
        public const int ftclntDetCol_ImgTy = 0, ftclntDetCol_OverlayFileName = 1;
    }

    public static class MomentumStrings
    {
        /// <summary>
        /// A column of an image's details; empty when it has no such column.
        /// </summary>
        public static string GetDetailsTblCol(int iColumn, string strDetails)
        {
            string[] columns = strDetails.Split(Constants.Constants.DELIM);
            return iColumn < columns.Length ? columns[iColumn] : string.Empty;
        }
    }

    /// <summary>
    /// The organisation id of this site, as its program sets it.
    /// </summary>
    public static class GlobalCacheValue
    {
        public static string OrganisationIdString = string.Empty;
    }

    public static class StudyCheck
    {
        /// <summary>
        /// The number in an organisation id (its digits); 0 when it has none.
        /// </summary>
        public static int ExtractOrganisationIdFromORgId(string strOrgId)
        {
            int iOrgId;
            return int.TryParse(new string((strOrgId ?? string.Empty).Where(char.IsDigit).ToArray()), out iOrgId) ? iOrgId : 0;
        }
    }

    public static class Utilities
    {
        public static class PathUtilities
        {
            /// <summary>
            /// The path with a separator at its end: a backslash where the path already uses them,
            /// unless bNativeSeparator asks for the system's own.
            /// </summary>
            public static string AddSlash(string strPath, bool bNativeSeparator = false)
            {
                char separator = !bNativeSeparator && strPath.Contains("\\") ? '\\' : Path.DirectorySeparatorChar;
                return strPath.EndsWith("/") || strPath.EndsWith("\\") ? strPath : strPath + separator;
            }
        }

        /// <summary>
        /// A database value as text (StringHelpers.GetStringFromDbField): empty for null or DBNull,
        /// trimmed when bTrim.
        /// </summary>
        public static string ToSafeString(object value, bool bTrim)
        {
            return StringHelpers.GetStringFromDbField(value, bTrim) ?? string.Empty;
        }

        public static class StringUtilities
        {
            public static bool IsNullOrEmpty(string str)
            {
                return string.IsNullOrEmpty(str);
            }
        }

        /// <summary>
        /// The size of a thumbnail of the given width and height.
        /// </summary>
        public static void CalculateNewScale(out Size size, int iWidth, int iHeight)
        {
            size = new Size(iWidth, iHeight);
        }
    }

    public static class Image_Utilities
    {
        /// <summary>
        /// The image scaled to fit the size (its proportions kept), as a JPEG of the given quality
        /// (0 to 100).
        /// </summary>
        public static MemoryStream ResizeImage(Image image, Size size, int iQuality)
        {
            double scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
            int width = Math.Max(1, (int)Math.Round(image.Width * scale)), height = Math.Max(1, (int)Math.Round(image.Height * scale));
            using (var resized = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(resized))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, width, height);
                }
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, Math.Min(100, iQuality)));
                var stream = new MemoryStream();
                resized.Save(stream, jpeg, parameters);
                return stream;
            }
        }
    }

    public static class File_IO_Utilities
    {
        public static FileStream OpenFile(string strFile, FileMode mode)
        {
            return File.Open(strFile, mode);
        }

        public static StreamReader OpenText(string strFile)
        {
            return File.OpenText(strFile);
        }
    }

    public static class Installation_Utilities
    {
        /// <summary>
        /// Copies the whole source, from its start, into the target.
        /// </summary>
        public static void CopyStream(Stream source, Stream target)
        {
            source.Position = 0;
            source.CopyTo(target);
            target.Flush();
        }
    }

    /// <summary>
    /// The separator of the paths that ShortenPath shortens, and the word it abbreviates.
    /// </summary>
    public static class Symbols
    {
        public const char chPipe = '|';
        public const string strMax = "Maximum", strMaxOrMaximum = "Max";
    }
}
