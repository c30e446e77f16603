/*
 * Wraps single framework and MomentumTools calls in small static classes so that each call site
 * reads as one Invoke, Get, Call or named method. Each one forwards its arguments unchanged and
 * returns the wrapped call's result. They fall into groups: registry and service control, reading
 * WinForms controls, files and strings and application start-up, OS and user checks for an
 * elevated restart, and a last group shown as plain calls. None of them holds state, so any of
 * them can be called in any order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using MomentumControlPanel;
using PelvoNo;

// The one-line call proxies of MomentumControlPanel, each the plain call its callers show.
namespace Helpers
{
    // The settings written to the registry, and the services, through PelvoNo's MomentumTools.
    internal static class BoolValueWriter { internal static void Invoke(string hive, string key, string name, bool value) => MomentumTools.SetRegBoolValue(hive, key, name, value); }
    /// <summary>
    /// The value is passed to the matching MomentumTools writer for that hive, key and name.
    /// </summary>
    internal static class StringValueWriter { internal static void Invoke(string hive, string key, string name, string value) => MomentumTools.SetRegStringValue(hive, key, name, value); }
    internal static class IntValueWriter { internal static void Invoke(string hive, string key, string name, int value) => MomentumTools.SetRegIntValue(hive, key, name, value); }
    internal static class KeyValueChecker { internal static bool Invoke(string hive, string key) => MomentumTools.RegKeyExists(hive, key); }
    internal static class CacheKey { internal static bool Invoke(string hive, string key) => MomentumTools.RegCreateSubKey(hive, key); }
    /// <summary>
    /// ChannelSentinel turns plain text into a SecureString, and RequestToken turns a SecureString
    /// back into a plain string. ProfileSentinel disposes a SecureString once it is no longer
    /// needed.
    /// </summary>
    internal static class ChannelSentinel { internal static SecureString Invoke(string text) => MomentumTools.ConvertToSecureString(text); }
    internal static class RequestToken { internal static string Invoke(SecureString secure) => MomentumTools.ConvertToUnsecureString(secure); }
    internal static class BufferAnchor
    {
        /// <summary>
        /// The ref parameter receives MomentumTools' out value, so whatever value the caller passed
        /// in is always overwritten. Invoke and IsServiceInstalled make the same call.
        /// </summary>
        internal static bool Invoke(string serviceName, ref bool exceptionThrown) => MomentumTools.IsServiceInstalled(serviceName, out exceptionThrown);
        internal static bool IsServiceInstalled(string serviceName, ref bool exceptionThrown) => MomentumTools.IsServiceInstalled(serviceName, out exceptionThrown);
    }
    /// <summary>
    /// ChannelToken.IsServiceRunning and ChannelSlot.Invoke make the same call and overwrite
    /// exceptionThrown in the same way.
    /// </summary>
    internal static class ChannelToken { internal static bool IsServiceRunning(string serviceName, ref bool exceptionThrown) => MomentumTools.IsServiceRunning(serviceName, out exceptionThrown); }
    internal static class ChannelSlot { internal static bool Invoke(string serviceName, ref bool exceptionThrown) => MomentumTools.IsServiceRunning(serviceName, out exceptionThrown); }
    internal static class ZetaHolder
    {
        /// <summary>
        /// ZetaHolder's two methods and ServiceSetup.InstallService all call
        /// InstallDotNet40Service. The uninstall flag passes through unchanged, and the string
        /// result is returned as is.
        /// </summary>
        internal static string Invoke(string serviceExe, bool uninstall) => MomentumTools.InstallDotNet40Service(serviceExe, uninstall);
        internal static string InstallService(string serviceExe, bool uninstall) => MomentumTools.InstallDotNet40Service(serviceExe, uninstall);
    }
    internal static class ServiceSetup { internal static string InstallService(string serviceExe, bool uninstall) => MomentumTools.InstallDotNet40Service(serviceExe, uninstall); }
    /// <summary>
    /// The stop and start wrappers pass their timeout on in milliseconds.
    /// </summary>
    internal static class ServiceStopper { internal static void StopService(string serviceName, int timeoutMilliseconds) => MomentumTools.StopService(serviceName, timeoutMilliseconds); }
    internal static class ConfigSlot { internal static void StartService(string serviceName, int timeoutMilliseconds) => MomentumTools.StartService(serviceName, timeoutMilliseconds); }
    internal static class CacheMarker { internal static MomentumTools.GuardianTestResult Invoke(string hive, string key) => MomentumTools.TestGuardianRegistryAccess(hive, key); }

    // The form's controls.
    internal static class RegistryMarker { internal static string Get(Control control) => control.Text; }
    internal static class BoolBoxer { internal static bool Get(CheckBox checkBox) => checkBox.Checked; }
    /// <summary>
    /// SelectedIndex is -1 when nothing is selected, and ProfileHandle's IndexOf also returns -1
    /// when the value is not in the list.
    /// </summary>
    internal static class EpsilonHolder { internal static int Get(ComboBox comboBox) => comboBox.SelectedIndex; }
    internal static class SchemaStub { internal static ComboBox.ObjectCollection Get(ComboBox comboBox) => comboBox.Items; }
    internal static class ProfileHandle { internal static int Get(ComboBox.ObjectCollection items, object value) => items.IndexOf(value); }
    /// <summary>
    /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException, so a -1 from the two
    /// lookups above must be checked before it reaches this call.
    /// </summary>
    internal static class SignalKey { internal static object Get(ComboBox.ObjectCollection items, int index) => items[index]; }
    /// <summary>
    /// Convert.ToInt32 turns null into 0 and parses the string "12" as 12. It rounds a double to
    /// the nearest even number, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    internal static class CacheTag { internal static int Invoke(object value) => Convert.ToInt32(value); }
    internal static class ValueAccessor { internal static decimal Get(NumericUpDown upDown) => upDown.Value; }
    /// <summary>
    /// decimal.ToInt32 truncates toward zero, so 7.9 becomes 7 and -7.9 becomes -7. A value outside
    /// the int range throws OverflowException.
    /// </summary>
    internal static class ValueEncoder { internal static int Invoke(decimal value) => decimal.ToInt32(value); }
    /// <summary>
    /// Once disposed, the SecureString throws ObjectDisposedException on any later use.
    /// </summary>
    internal static class ProfileSentinel { internal static void Get(SecureString secure) => secure.Dispose(); }
    internal static class ExceptionDescriber { internal static string Get(Exception ex) => ex.Message; }

    // Files, texts and the program's start.
    internal static class SignalFile { internal static FileStream Create(string path) => File.Create(path); }
    internal static class MessageFormatter
    {
        /// <summary>
        /// If file is an absolute path, Path.Combine drops folder and returns file alone.
        /// </summary>
        internal static string Combine(string folder, string file) => Path.Combine(folder, file);
        /// <summary>
        /// string.Concat treats a null argument as an empty string.
        /// </summary>
        internal static string Invoke(string a, string b) => string.Concat(a, b);
    }
    internal static class RequestSentinel { internal static string Invoke(string format, object a, object b, object c) => string.Format(format, a, b, c); }
    /// <summary>
    /// Start-up order matters: visual styles and the text-rendering default must be set before the
    /// first window is created, and setting the default after that throws
    /// InvalidOperationException. Application.Run then blocks until the form closes.
    /// </summary>
    internal static class RequestPlaceholder { internal static void Invoke() => Application.EnableVisualStyles(); }
    internal static class TextRenderingSetter { internal static void Invoke(bool value) => Application.SetCompatibleTextRenderingDefault(value); }
    internal static class FormRunner { internal static void Invoke(Form form) => Application.Run(form); }
    internal static class ResponseStub { internal static ControlPanelMainForm Invoke() => new ControlPanelMainForm(); }
    /// <summary>
    /// StartupPath is the folder that holds the executable, not the current directory.
    /// </summary>
    internal static class AppFolderGetter { internal static string Invoke() => Application.StartupPath; }
    internal static class MessageBoxProxy { internal static DialogResult Invoke(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon); }

    // The system, the user and the elevated restart (Utils).
    internal static class ChannelStub { internal static OperatingSystem Invoke() => Environment.OSVersion; }
    /// <summary>
    /// These read the parts of Environment.OSVersion: a Version of 6.1 gives Major 6 and Minor 1.
    /// </summary>
    internal static class VersionAccessor { internal static Version Call(OperatingSystem os) => os.Version; }
    internal static class MajorAccessor { internal static int Call(Version version) => version.Major; }
    internal static class SignalHandle { internal static int Call(Version version) => version.Minor; }
    internal static class ProfileAnchor { internal static PlatformID Call(OperatingSystem os) => os.Platform; }
    /// <summary>
    /// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
    /// </summary>
    internal static class ConfigMarker { internal static int Invoke() => IntPtr.Size; }
    /// <summary>
    /// A role test goes in three steps: the current WindowsIdentity, then a WindowsPrincipal built
    /// from it, then IsInRole with a built-in role.
    /// </summary>
    internal static class SessionTag { internal static WindowsIdentity Invoke() => WindowsIdentity.GetCurrent(); }
    internal static class PrincipalFactory { internal static WindowsPrincipal Invoke(WindowsIdentity identity) => new WindowsPrincipal(identity); }
    internal static class VaultStub { internal static bool Call(WindowsPrincipal principal, WindowsBuiltInRole role) => principal.IsInRole(role); }
    internal static class SessionMarker { internal static ProcessStartInfo Invoke() => new ProcessStartInfo(); }
    /// <summary>
    /// These setters fill one ProcessStartInfo before ProcessStarter runs it. The Verb is honoured
    /// only when UseShellExecute is true.
    /// </summary>
    internal static class ShellExecuteSetter { internal static void Call(ProcessStartInfo info, bool value) => info.UseShellExecute = value; }
    internal static class ProfileMarker { internal static void Call(ProcessStartInfo info, string value) => info.WorkingDirectory = value; }
    internal static class FileNameSetter { internal static void Call(ProcessStartInfo info, string value) => info.FileName = value; }
    internal static class SignalTag { internal static void Call(ProcessStartInfo info, string value) => info.Verb = value; }
    internal static class ArgumentsSetter { internal static void Call(ProcessStartInfo info, string value) => info.Arguments = value; }
    internal static class CurrentDirectoryGetter { internal static string Invoke() => Environment.CurrentDirectory; }
    internal static class ExecutablePathGetter { internal static string Invoke() => Application.ExecutablePath; }
    internal static class BufferToken { internal static string Invoke(string separator, string[] values) => string.Join(separator, values); }
    /// <summary>
    /// Process.Start may return null when no new process is started.
    /// </summary>
    internal static class ProcessStarter { internal static Process Invoke(ProcessStartInfo info) => Process.Start(info); }
    /// <summary>
    /// string.Compare is culture-sensitive and returns a negative number, zero or a positive
    /// number, with zero meaning the two strings are equal.
    /// </summary>
    internal static class TextComparer { internal static int Invoke(string a, string b) => string.Compare(a, b); }
    internal static class FormatProxy { internal static string Invoke(string format, object arg) => string.Format(format, arg); }
    internal static class CurrentProcessGetter { internal static Process Invoke() => Process.GetCurrentProcess(); }
    /// <summary>
    /// ProcessName has no ".exe" extension.
    /// </summary>
    internal static class ProcessNameAccessor { internal static string Call(Process process) => process.ProcessName; }
    /// <summary>
    /// Array.Copy copies the first length elements and throws if either array is shorter than
    /// length.
    /// </summary>
    internal static class SessionToken { internal static void Invoke(Array source, Array dest, int length) => Array.Copy(source, dest, length); }
    /// <summary>
    /// The five wrappers below forward to MomentumControlPanel.Utils and take no part in its logic.
    /// </summary>
    internal static class UacCheck { internal static bool Invoke() => MomentumControlPanel.Utils.NeedUAC(); }
    internal static class AdminCheck { internal static bool Invoke() => MomentumControlPanel.Utils.IsAdmin(); }
    internal static class RequestStub { internal static void Invoke(string[] args) => MomentumControlPanel.Utils.RestartElevated(args); }
    internal static class ArgumentHandler { internal static void Invoke(string[] args) => MomentumControlPanel.Utils.TryRestartElevated(args); }
    internal static class StartupCheck { internal static bool Invoke() => MomentumControlPanel.Utils.MustRestartElevated(); }

    // Not readable from their call sites; the calls that fit their types and the code around them.
    internal static class GuardianState { internal static bool IsEnabled() => MomentumTools.IsServiceInstalled(PelvoNo.Constants.Globals.conGuardianServiceName, out bool _); }
    /// <summary>
    /// Returns true when the two strings differ, using ordinal comparison; null and "" count as
    /// different.
    /// </summary>
    internal static class SettingComparer { internal static bool Match(string setting, string snapshot) => setting != snapshot; }
    /// <summary>
    /// Hide keeps the form object alive so it can be shown again, while Close below ends it.
    /// </summary>
    internal static class FormState { internal static void Store(Form form) => form.Hide(); }
    internal static class ConfigAnchor { internal static void Notify(Form form) => form.Close(); }
    /// <summary>
    /// Environment.NewLine is "\r\n" on Windows.
    /// </summary>
    internal static class ConfigKey { internal static string Invoke() => Environment.NewLine; }
    /// <summary>
    /// The same text goes into both message arguments at Error level.
    /// </summary>
    internal static class ErrorLogger { internal static void Invoke(string text) => PelvoNo.Logging.Common.Log(PelvoNo.Logging.LogLevel.Error, text, text); }
    /// <summary>
    /// Sets the working directory to the application's base folder, so relative paths resolve there
    /// and not in the folder it was launched from. It must run before any relative file access.
    /// </summary>
    internal static class Bootstrapper { internal static void Initialize() => Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory); }
}
