using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using PelvoNo.Licensing;
using PelvoNo.Logging;

namespace MomentumViewer
{
    /// <summary>
    /// The viewer's fixed texts: command-line arguments, file endings, and the messages of the
    /// cloud customer and clinic set-up.
    /// </summary>
    public static class Constants
    {
        public const char SPACE = ' ';
        public const string NO_RESTART_ELEVATED_ARG = "-noRestartElevated", BACKUP_EXT = ".bak", MOMENTUM = "Momentum",
            WARNING_MSG_CAPTION = "Warning",
            RUNNING_IN_VS_ELEVATED_FAIL_TO_RESTART_ELEVATED_MSG = "{0} could not restart with administrator rights. Please start it as an administrator.",
            REVOKED_CODE_MSG = "revoked", REVOKED_FIXBASE64 = "revoked",
            CUSTOMER_LICENS_ASSIGN_FAILED = "The customer could not be assigned to this licence",
            CLINIC_LICENS_ASSIGN_FAILED = "The clinic could not be assigned to this licence",
            REQUEST_CUSTOMER_ID = "Please enter the customer name", REQUEST_CLINIC_ID = "Please enter the clinic name",
            REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_1 = "The clinic '", REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_2 = "' (",
            REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_3 = ") no longer exists in the cloud.";

        /// <summary>
        /// The patient columns of the study list's search (006's patients table and its archive).
        /// </summary>
        public static class ColumnNames
        {
            public const string STUDY_PATIENT_NAME = "patName", STUDY_PATIENT_MRN = "patId";

            public static class StudyGetQuery
            {
                public const string PatientName = "patName", PatientId = "patId";
            }
        }

        public static class ConfigConstants
        {
            /// <summary>
            /// The folder of the log4net configuration under the common application data.
            /// </summary>
            public static readonly string LogConfigFolder = Path.Combine("Contoso Health", "MomentumViewer") + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// The names of the configuration sections and providers that ApplyAppConfigChangesIfNeeded
    /// adds to the user configuration.
    /// </summary>
    public static class ConfigConsts
    {
        public const string CONFIG_SERVICEMODEL_SECTION_GROUP_TAG = "system.web", MEMBERSHIP_SECTION_NAME = "system.web/membership",
            CONFIG_MEMBERSHIP_TAG_SUFFIX = "membership", ROLE_MANAGER_SECTION_NAME = "system.web/roleManager", CONFIG_ROLEMANAGER_TAG = "roleManager",
            PROVIDER_DEFAULT_ROLE = "DefaultRoleProvider",
            PROVIDER_SYSTEM_WEB_PROVIDERS_MEMBER = "System.Web.Providers.DefaultMembershipProvider, System.Web.Providers",
            PROVIDER_SYSTEM_WEB_PROVIDERS_ROLE = "System.Web.Providers.DefaultRoleProvider, System.Web.Providers",
            SYSTEM_SECTIONGROUPH_TYPE_SERVICEMODEL = "system.serviceModel", SYSTEM_SECTIONN_TYPE_BINDINGS = "bindings",
            CONFIG_CLIENT_SECTION_SERVICEMODEL = "client", CONFIG_CONTRACT = "MomentumCloudDataService.IMomentumCloudDataService";
    }

    public static class ConfigMembershipConsts
    {
        public const string CONFIG_DEFAULT_MEMERSHIPSECTION = "DefaultMembershipProvider";
    }

    public static class ConfigRoleManagerConsts
    {
        public const string SETTING_APPLICATIONNAME = "applicationName";
    }

    public static class ConfigBasicHttpBindingConsts
    {
        public const string BSICHTTP_BINDINGS_NAME = "BasicHttpBinding_IMomentumCloudDataService", CONFIG_BINDINGS_NAMESPACE_BASICHTTP = "basicHttpBinding";
    }

    /// <summary>
    /// The worklist editor's icon resource and its query (the worklist database of the
    /// DICOMWorklistManager, on a connection without a database).
    /// </summary>
    public static class MomentumUtils
    {
        public const string MELMERIA_48 = "MomentumViewer.Melmeria_48.ico", SELECT_WORKLIST = "SELECT * FROM worklist.worklist";
    }

    /// <summary>
    /// The viewer's app settings (appSettings of MomentumViewer.exe.config).
    /// </summary>
    public static class APPSettings
    {
        public static string Get(string key) => System.Configuration.ConfigurationManager.AppSettings[key];
    }

    /// <summary>
    /// Texts kept encrypted (AES with a key derived from a pass phrase) in the configuration.
    /// </summary>
    public static class StringCipher
    {
        /// <summary>
        /// The text of a base64 cipher (a 16-byte salt, a 16-byte IV, then the data); empty for
        /// no cipher.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;
            byte[] all = Convert.FromBase64String(cipherText);
            using (var key = new System.Security.Cryptography.Rfc2898DeriveBytes(passPhrase, all.Take(16).ToArray(), 1000))
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key.GetBytes(32), all.Skip(16).Take(16).ToArray()))
                return System.Text.Encoding.UTF8.GetString(decryptor.TransformFinalBlock(all, 32, all.Length - 32));
        }
    }

    /// <summary>
    /// The shared services of this instance; released before an elevated copy starts.
    /// </summary>
    public sealed class AppServices
    {
        private static AppServices instance;

        public static AppServices Instance => instance ?? (instance = new AppServices());

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The main window, its thumbnails' viewers by UUID, and the folders of the reports and
        /// of the exports.
        /// </summary>
        public static MainForm MainForm { get; set; }
        public static ViewerCollection Viewers { get; } = new ViewerCollection();
        public static string StorageRoot => Properties.Settings.Default.ReportPath;
        public static string ExportRoot => Properties.Settings.Default.ExportFolder;

        public static void Release()
        {
            instance = null;
        }
    }

    /// <summary>
    /// The cloud registration of this installation.
    /// </summary>
    public static class ConfigFile
    {
        public static PelvoNo.Cloud.CloudUtils GetCloudInstance() => new PelvoNo.Cloud.CloudUtils();
    }

    public static class ConfigUtils
    {
        /// <summary>
        /// The user's link to the cloud: none (empty) while the cloud service is not part of this
        /// installation.
        /// </summary>
        public static Guid GetMomentumCloudLink() => PelvoNo.Cloud.CloudUtils.GetAccount().UserId;
    }

    public static class WindowsAccountUtils
    {
        public static bool IsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// Writes to PelvoNo's log.
    /// </summary>
    public sealed class LogUtils
    {
        public static LogUtils Instance { get; } = new LogUtils();

        public void Write(LogLevel level, string text)
        {
            Log.Error(level, text, text);
        }
    }

    /// <summary>
    /// The CRC-32 (IEEE 802.3) of a stream.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public int GetCrc32(Stream stream)
        {
            uint crc = 0xFFFFFFFF;
            int b;
            while ((b = stream.ReadByte()) >= 0)
                crc = table[(crc ^ (uint)b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }
    }

    /// <summary>
    /// The colours of the viewer's image frames and labels.
    /// </summary>
    public sealed class AppTheme
    {
        public static AppTheme Default { get; } = new AppTheme();

        public Color GetControlBackColor() => SystemColors.Control;
        public Color GetControlForeColor() => SystemColors.ControlText;
        public Color GetTextBackColor() => SystemColors.ControlText;
        public Color GetTextActionBackground() => SystemColors.Highlight;
    }

    /// <summary>
    /// How a thumbnail shows its index: over the image, and as the instance number.
    /// </summary>
    public sealed class IndexBoxHandler
    {
        public static IndexBoxHandler Instance { get; } = new IndexBoxHandler();

        public bool IsOverlay { get; set; }
        public bool ShowInstanceNo { get; set; }
    }

    /// <summary>
    /// The viewer's named options (app settings "true"/"false") and date helpers.
    /// </summary>
    public static class Factory
    {
        public static class Settings
        {
            public static bool GetBooleanSetting(string name, bool defaultValue)
            {
                return bool.TryParse(APPSettings.Get(name), out bool value) ? value : defaultValue;
            }
        }

        public static class Lib
        {
            public static DateTime ConvertDateTime(string text) => DateTime.Parse(text);
            public static DateTime TodaysDate() => DateTime.Today;
        }
    }

    /// <summary>
    /// The password policy of user accounts: at least 8 characters with a letter and a digit.
    /// </summary>
    public static class Unify
    {
        public static bool validateUserPassword(string password)
        {
            return Utils.IsPasswordStrong(password);
        }
    }

    /// <summary>
    /// The licence registration request: its fields written, one "Key=value" a line, to the
    /// licence request file.
    /// </summary>
    public static class RegWriter
    {
        public static bool DoRegWrite(string facility, string district, string building, string location, string system, string product, string accountType, string module, string notes)
        {
            File.WriteAllLines(CryptoLicenseTools.CryptoLicenseRequestFile, new[]
            {
                "Facility=" + facility, "District=" + district, "Building=" + building, "Location=" + location, "System=" + system,
                "Product=" + product, "AccountType=" + accountType, "Module=" + module, "Notes=" + notes
            });
            return true;
        }
    }

    /// <summary>
    /// A file of "key=value" lines.
    /// </summary>
    public static class KeyValueFile
    {
        public static void Load(string path, ref Dictionary<string, string> values)
        {
            values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    values[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// The text without the characters a registration field can't hold ("=" and control
        /// characters), trimmed.
        /// </summary>
        public static string StripNonRegChars(this string text)
        {
            return Regex.Replace(text ?? string.Empty, @"[=\p{Cc}]", string.Empty).Trim();
        }

        public static bool IsNullOrInvalid(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
