using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using MomentumViewer.Properties;

namespace MomentumViewer
{
    /// <summary>
    /// The viewer's settings in its appSettings (MomentumViewer.exe.config), typed, and the main
    /// window that the settings dialogs bind to.
    /// </summary>
    public static class Program
    {
        public static bool getBoolConfig(string key) => Factory.Settings.GetBooleanSetting(key, false);
        public static int getIntConfig(string key) => int.TryParse(APPSettings.Get(key), out int value) ? value : 0;
        public static string getStringConfig(string key) => APPSettings.Get(key) ?? string.Empty;
        public static Color getColorConfig(string key) => int.TryParse(APPSettings.Get(key), out int argb) ? Color.FromArgb(argb) : Color.FromName(getStringConfig(key));
        public static Form getDisplayForm() => AppServices.MainForm;
        public static string getLicenseServerURL() => getStringConfig("LicenseServerURL");
    }

    /// <summary>
    /// Writes a value into the common configuration (cfg.json) or onto the main window.
    /// </summary>
    public static class BinderUtil
    {
        public static void Bind(ConfigSetting setting, object value) => setting.Value = Convert.ToString(value);
        public static void Bind(Form form, bool maximized) { if (maximized) form.WindowState = FormWindowState.Maximized; }
        public static void Bind(Form form, FormWindowState state) => form.WindowState = state;
        public static void Bind(Form form, FormStartPosition position) => form.StartPosition = position;
    }

    /// <summary>
    /// The SQL pieces of the viewer's image list (BuildSeriesQuery) on the images table of 006's
    /// schema (images_archive for the archive): ImgPath is an image's uri, instUID its UUID,
    /// ImaIndex its position, ImaNum its frame number, IsCine its play-at-once flag and ImaHidden
    /// its selection. The series numbers and UIDs are the values the callers add.
    /// </summary>
    public static class Query
    {
        public static class Qry
        {
            public const string getListStudies = "SELECT ImgPath, instUID, ImaIndex, ImaNum, IsCine FROM ", getMomentumStudies = "images_archive",
                getAllMomentumStudies = "images", uriEquals = " WHERE serNum = ", uriInListStart = " WHERE serNum IN (",
                getListStudiesWithNextInOr = ", ", listEnd = ")", excludeFilter = " AND (ImaHidden IS NULL OR ImaHidden = 0)",
                selectedInListStart = " AND instUID NOT IN (", listSeparator = ", ", listItemStart = "'", valueEnd = "'",
                orderBy = " ORDER BY ", orderWithHeaders = "ImaHidden, ", orderDefault = "", position = "ImaIndex", includeFilter = ", ImaNum",
                framenumber = "ImaNum", uri = "ImgPath", promptlyFlag = "IsCine", updateTable = "UPDATE ", setPosition = " SET ImaIndex = ",
                setSelected = ", ImaHidden = ", whereUuid = " WHERE instUID = '";
        }
    }

    /// <summary>
    /// The texts of the redaction and record-template commands (MainFormEvent).
    /// </summary>
    public static class MyUIStrings
    {
        public const string MethodNameAnonymizeDICOM = "Anonymize DICOM", MethodNameMapPoints = "Map points", MsgBoxShowRectangle = "Show rectangle",
            MsgBoxShowRectangleForAnonymization = "Show rectangle for anonymization", MsgBoxNotDICOMImageFile = "The selected image is not a DICOM image file.",
            MsgBoxPleaseLoadImage = "Please load an image first.", ImagePathNotFoundForUpdateThumbNail = "The image path was not found: ",
            MsgBoxValueFromDatabaseNotFound = "The privilege value was not found in the database.",
            MsgBoxSetUserModifyAccessError = "The user's modify access could not be read: ",
            MsgBoxUserPrivilegeNotExistInsert = "The user does not have this privilege.",
            MsgBoxMapDICOMJPGFaile = "The DICOM image could not be copied to JPEG: ", MsgBoxLoadLogoPositionFailed = "The logo position could not be loaded: ",
            MsgBoxInitRedactDicomImageFormComplete = "The redaction window is ready.", MsgBoxUnableToIteratedRedactedFile = "The redacted file is still in use: ",
            MsgBoxUnableToDeleteRedactedFile = "The redacted file could not be deleted: ", MsgBoxErrorSeparator = " - ",
            MsgBoxExceptionMsg = " failed: ", MsgBoxUpdateDate = "Update the capture", PathSeparator = "/", RedactedImageSuffix = ".jpg", JpgExtension = ".jpg";
    }

    /// <summary>
    /// The redaction shown when a maker has no template: nothing to redact, the logo in the top
    /// left corner.
    /// </summary>
    public static class MyUIDefaultValues
    {
        public static readonly Rectangle[] DefaultRedactionRects = new Rectangle[0];
        public static readonly Rectangle DefaultAnonymizedRect = new Rectangle(0, 0, 100, 50);
    }

    /// <summary>
    /// How much of the services' buffered logs the viewer reads (006's
    /// Globals.MomentumServicesCfg.ServiceLogLevel).
    /// </summary>
    public enum DebugLevel
    {
        Error = 1,
        Debug = 2
    }

    public static class CommonLib
    {
        public static string GetCommonAppDataPath() => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar;
    }

    public static class Constant
    {
        public const string Delim = ";";
    }

    /// <summary>
    /// Loads the DICOM data dictionary before the first file is read.
    /// </summary>
    public static class DICOMTagDictionary
    {
        public static void CreateDictionary() => RuntimeHelpers.RunClassConstructor(typeof(DICOMSharp.Data.Dictionary.DataDictionary).TypeHandle);
    }

    public static class NetworkUtils
    {
        /// <summary>
        /// True when the address answers a HEAD request with success.
        /// </summary>
        public static bool URLExists(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return (int)response.StatusCode < 400;
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }

    public static class GZipManipulator
    {
        /// <summary>
        /// Unpacks a gzip file; false when it cannot be read or written.
        /// </summary>
        public static bool Decompress(string archivePath, string extractedPath)
        {
            try
            {
                using (FileStream source = File.OpenRead(archivePath))
                using (GZipStream gzip = new GZipStream(source, CompressionMode.Decompress))
                using (FileStream target = File.Create(extractedPath))
                    gzip.CopyTo(target);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class ExportHelper
    {
        /// <summary>
        /// The rectangles as X, Y, width and height, joined as 006 stores a redaction.
        /// </summary>
        public static string RecToString(Rectangle[] rectangles) => string.Join(PelvoNo.Constants.Def.strRedactRectsRetSep, rectangles.SelectMany(r => new[] { r.X, r.Y, r.Width, r.Height }));
    }

    public static class ImageUtils
    {
        /// <summary>
        /// Puts the kept source copy back over the image; false when it cannot be copied.
        /// </summary>
        public static bool RestoreImage(string sourcePath, string imagePath)
        {
            try
            {
                File.Copy(sourcePath, imagePath, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class CImageHandler
    {
        public enum CImageFormats { Jpeg }

        /// <summary>
        /// Saves an image as a JPEG of the given quality (0-100), by 006's JPEG encoding.
        /// </summary>
        public static void Copy(Image image, string path, CImageFormats format, int quality)
        {
            using (MemoryStream jpeg = PelvoNo.Image_Utilities.ResizeImage(image, image.Size, quality))
                File.WriteAllBytes(path, jpeg.ToArray());
        }
    }

    public static class NameUtils
    {
        /// <summary>
        /// The parts of a DICOM person name (last^first^middle^prefix); with trim, each part
        /// without its spaces.
        /// </summary>
        public static void SplitPersonName(string name, bool trim, ref string lastName, ref string firstName, ref string middleName, ref string prefix)
        {
            string[] parts = (name ?? string.Empty).Split('^').Select(p => trim ? p.Trim() : p).ToArray();
            lastName = parts.ElementAtOrDefault(0) ?? string.Empty;
            firstName = parts.ElementAtOrDefault(1) ?? string.Empty;
            middleName = parts.ElementAtOrDefault(2) ?? string.Empty;
            prefix = parts.ElementAtOrDefault(3) ?? string.Empty;
        }
    }

    public static class RedactionTools
    {
        /// <summary>
        /// Removes the redacted copy of an image so that a new one can be made; false when it
        /// cannot be removed.
        /// </summary>
        public static bool CanReplaceRedactedImage(string redactedPath, string imagePath)
        {
            try
            {
                File.Delete(redactedPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class CommonTools
    {
        /// <summary>
        /// A privilege's setting (appSettings "section.key"); the default, and lookupFailed, when
        /// it is not set.
        /// </summary>
        public static string GetPrivilegeValue(string section, string key, string defaultValue, out bool lookupFailed, bool trim)
        {
            string value = APPSettings.Get(section + "." + key);
            lookupFailed = value == null;
            return value == null ? defaultValue : trim ? value.Trim() : value;
        }
    }

    /// <summary>
    /// The look of the main window: the theme's colours.
    /// </summary>
    public static class SkinFormManager
    {
        public static void SetFormSkin(Form form)
        {
            form.BackColor = AppTheme.Default.GetControlBackColor();
            form.ForeColor = AppTheme.Default.GetControlForeColor();
        }
    }

    public static class SettingsManager
    {
        /// <summary>
        /// Keeps the main window's place and size in the user settings.
        /// </summary>
        public static void SaveFormSizeAndPosition(Form form)
        {
            Settings.Default.MainFormMaximized = form.WindowState == FormWindowState.Maximized;
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            Settings.Default.MainFormLeft = bounds.Left;
            Settings.Default.MainFormTop = bounds.Top;
            Settings.Default.MainFormWidth = bounds.Width;
            Settings.Default.MainFormHeight = bounds.Height;
        }

        public static void RegisterMomViewerClosed() => Settings.Default.Save();
    }

    /// <summary>
    /// The worklist (002's worklist database) on the viewer's database server.
    /// </summary>
    public static class WorklistCounter
    {
        public static bool IsCountZero(PelvoNo.Database.DBUtils database)
        {
            try
            {
                return Count(database) <= 0;
            }
            catch (MySqlException)
            {
                return true;
            }
        }

        /// <summary>
        /// The orders of the worklist (002's database), through the viewer's database connection;
        /// -1 when the server can't be reached.
        /// </summary>
        internal static long Count(PelvoNo.Database.DBUtils database)
        {
            using (MySqlConnection conn = database.GetMySqlConnection())
            {
                if (conn == null)
                    return -1;
                return Convert.ToInt64(new MySqlCommand("SELECT COUNT(*) FROM worklist.worklist", conn).ExecuteScalar());
            }
        }
    }

    public static class WorklistHelper
    {
        public static bool IsWorklistAvailable(PelvoNo.Database.DBUtils database)
        {
            try
            {
                return WorklistCounter.Count(database) >= 0;
            }
            catch (MySqlException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The text that starts a link in a pop-up message.
    /// </summary>
    public static class MomentumConfig
    {
        public const string LINK_TEXT_BLUE_BEGIN = "[link]";
    }

    public static class MomentumWinRT
    {
        public static bool isUrl(string text) => Uri.TryCreate(text, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        public static bool isWindowsFeatureEnabled() => Environment.OSVersion.Platform == PlatformID.Win32NT;
    }

    /// <summary>
    /// What the viewer's windows share: the folder chosen in the folder list and the study they
    /// follow.
    /// </summary>
    public sealed class MomentumStandaloneViewer
    {
        public static MomentumStandaloneViewer Current { get; } = new MomentumStandaloneViewer();

        public int SelectedFolder { get; private set; } = -1;
        public Guid StudyId { get; private set; }

        public void SelectFolder(int index) => SelectedFolder = index;

        public void Synchronize(Guid studyId)
        {
            StudyId = studyId;
            RefreshAll();
        }

        public static void RefreshAll()
        {
            foreach (Form form in Application.OpenForms)
                form.Refresh();
        }
    }

    /// <summary>
    /// The viewers of the thumbnails, by UUID.
    /// </summary>
    public sealed class ViewerCollection : Dictionary<string, ImageViewer>
    {
        public void Update(ImageViewer viewer, string uuid) => this[uuid] = viewer;
    }
}

namespace MomentumViewer.Tools
{
    public static class Utils
    {
        public static DialogResult ShowMessageBox(string text) => MessageBox.Show(text);
    }
}
