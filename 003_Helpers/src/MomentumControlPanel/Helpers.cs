using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PelvoNo;
using PelvoNo.Cloud;

namespace MomentumUtilities
{
    /// <summary>
    /// Paths, and the Guardian's registry values that name Momentum's folders.
    /// </summary>
    public static class MomentumUtilities
    {
        /// <summary>
        /// The folder and the name joined as 006 joins its program paths (Constants.INSTALL_UTIL_PATH):
        /// the name brings its own separator.
        /// </summary>
        public static string CreatePath(string folder, string name)
        {
            return folder + name;
        }

        /// <summary>
        /// True when the Guardian's key (HKLM) holds the value, which its callers then read as the
        /// Guardian's folder: read as text, as RegGetStringValue reads it; value says the same.
        /// </summary>
        public static bool RegGetDWORDValue(string name, out bool value)
        {
            value = !string.IsNullOrEmpty(RegGetStringValue(name));
            return value;
        }

        /// <summary>
        /// The value under the Guardian's key, through the Guardian, or read here when it can't be
        /// reached (006's MomentumTools.GetRegStringValue).
        /// </summary>
        public static string RegGetStringValue(string name)
        {
            MomentumTools.GetRegStringValue("HKEY_LOCAL_MACHINE", PelvoNo.Constants.Globals.conGuardianServiceRegKey, name, out string value);
            return value;
        }
    }
}

namespace MomentumControlPanel
{
    /// <summary>
    /// The folders the control panel starts from: Momentum's own (the program's), and the common
    /// application data folder under which the shared folder lies.
    /// </summary>
    public static class GeneralFunctions
    {
        public static string GetDefaultWorkingDirectory()
        {
            return Application.StartupPath;
        }

        public static DirectoryInfo GetBaseCommonWorkingDirectory()
        {
            return new DirectoryInfo(PelvoNo.Utils.Utils.GetDirectory_CommonApplicationData());
        }

        /// <summary>
        /// Makes the folder read-only, or writable again.
        /// </summary>
        public static void ApplyDirectorySetting(string folder, bool readOnly)
        {
            var info = new DirectoryInfo(folder);
            info.Attributes = readOnly ? info.Attributes | FileAttributes.ReadOnly : info.Attributes & ~FileAttributes.ReadOnly;
        }
    }

    /// <summary>
    /// The application's folders that its file pickers fall back to.
    /// </summary>
    public static class myAppObject
    {
        public static string folderPath_LogMonitoring = GeneralFunctions.GetDefaultWorkingDirectory();
    }

    /// <summary>
    /// The Obmelor agent's settings, which the Obmelor tab shows.
    /// </summary>
    public static class ObmelorMDPAgent
    {
        public static Task<ObmelorMDPAgentRet> GetSettingsAsync(ObmelorMDPAgentConnection con, CancellationToken ct)
        {
            return GetAsync(con, "settings", ct);
        }

        public static Task<ObmelorMDPAgentRet> GetHl7SettingsAsync(ObmelorMDPAgentConnection con, CancellationToken ct)
        {
            return GetAsync(con, "settings/hl7", ct);
        }

        private static async Task<ObmelorMDPAgentRet> GetAsync(ObmelorMDPAgentConnection con, string path, CancellationToken ct)
        {
            JToken result = await con.GET(path, ct);
            return new ObmelorMDPAgentRet(result != null) { Result = result, RetMessage = result == null ? con.LastErrorMessage : string.Empty };
        }
    }
}

namespace Helpers
{
    /// <summary>
    /// What runs before the licence test: the certificate prompt back to its default, a fresh
    /// error log, and the licence tools.
    /// </summary>
    internal static class AppHelpers
    {
        internal static class RequestMarker { internal static void Invoke() => PelvoNo.Constants.Globals.SetDefaultInvalidCertificatePromptEnabled(); }
        internal static class ResponseToken { internal static void Invoke() => PelvoNo.Constants.Globals.ClearLog(); }
        internal static class Startup { internal static void Invoke() => PelvoNo.Licensing.CryptoLicenseTools.InitTools(); }
    }
}
