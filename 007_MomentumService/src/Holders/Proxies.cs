/*
 * Static wrappers for MomentumService that forward each call unchanged to the framework,
 * MomentumTools, DBUtils, CryptoLicenseTools, Globals or the service itself. Several classes wrap
 * the same call under different names, so behaviour depends only on the target call. The ref
 * parameters are forwarded as out, so any value the caller passes in is overwritten. Service is an
 * alias for the MomentumService.MomentumService class.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using MySql.Data.MySqlClient;
using MomentumService;
using PelvoNo;
using PelvoNo.Constants;
using PelvoNo.Database;
using PelvoNo.Licensing;
using PelvoNo.Logging;
using Service = MomentumService.MomentumService;

// The one-line call proxies of MomentumService, each the plain call its callers show.
namespace Holders
{
    // Texts, numbers and arrays.
    internal static class Concat { internal static string Invoke(string a, string b) => string.Concat(a, b); internal static string Join(string a, string b) => string.Concat(a, b); }
    internal static class SingletonHolder093 { internal static string Invoke(string a, string b, string c) => string.Concat(a, b, c); }
    /// <summary>
    /// Null passes through as null here and in the other two trim wrappers. The Contains,
    /// StartsWith and Length wrappers throw on null instead.
    /// </summary>
    internal static class StringNormalizer { internal static string Call(string value) => value?.Trim(); }
    internal static class SingletonHolder107 { internal static bool Invoke(string value) => string.IsNullOrEmpty(value); }
    internal static class InstanceHolder26 { internal static bool Invoke(string value) => string.IsNullOrEmpty(value); }
    internal static class InstanceHolder69 { internal static bool Invoke(string value, string part) => value.Contains(part); }
    internal static class ValuesEqualChecker { internal static bool Invoke(string a, string b) => a == b; }
    internal static class InstanceHolder87 { internal static bool Invoke(string a, string b) => a == b; }
    internal static class SingletonHolder124 { internal static string Invoke(string value) => value?.Trim(); }
    /// <summary>
    /// Ordinal and case-insensitive, so "ABC" and "abc" are equal, and two nulls are equal too.
    /// </summary>
    internal static class SingletonHolder071 { internal static bool Invoke(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    internal static class SingletonHolder153 { internal static string Apply(string value) => value?.Trim(); }
    /// <summary>
    /// StartsWith with a string argument compares with the current culture, not ordinally.
    /// </summary>
    internal static class SingletonHolder054 { internal static bool Apply(string value, string prefix) => value.StartsWith(prefix); }
    internal static class StringLength { internal static int Apply(string value) => value.Length; }
    internal static class SingletonHolder019 { internal static char Apply(string value, int index) => value[index]; }
    internal static class InstanceHolder57 { internal static string Apply(string value, int start, int length) => value.Substring(start, length); }
    /// <summary>
    /// The ref parameter is only read; the caller's value never changes. The same holds for the
    /// other ref readers below.
    /// </summary>
    internal static class IntToStringConverter { internal static string Invoke(ref int value) => value.ToString(); }
    internal static class SingletonHolder058 { internal static string Invoke(ref uint value) => value.ToString(); }
    /// <summary>
    /// In an unchecked context the bits are reinterpreted, so -1 becomes 4294967295.
    /// </summary>
    internal static class UIntConverter { internal static uint Invoke(int value) => (uint)value; }
    /// <summary>
    /// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    internal static class NumberRounder { internal static double Invoke(double value) => Math.Round(value); }
    internal static class StringArrayFactory { internal static string[] Create(int length) => new string[length]; }
    /// <summary>
    /// Null elements count as empty text.
    /// </summary>
    internal static class ArrayJoiner { internal static string Invoke(string[] parts) => string.Concat(parts); }
    internal static class SingletonHolder109 { internal static string Call(Exception ex) => ex.Message; }

    // Dates and times.
    internal static class InstanceHolder19 { internal static DateTime Invoke() => DateTime.Now; }
    internal static class CurrentTime { internal static DateTime Now() => DateTime.Now; }
    /// <summary>
    /// Today has a time of zero, unlike the two Now wrappers above.
    /// </summary>
    internal static class CurrentDateProvider { internal static DateTime Invoke() => DateTime.Today; }
    /// <summary>
    /// The time of day takes part in the comparison. Against Today, a study dated 10:00 today
    /// counts as later than today and gives false.
    /// </summary>
    internal static class DateComparer { internal static bool Invoke(DateTime studyDate, DateTime today) => studyDate <= today; }
    internal static class InstanceHolder97 { internal static bool Invoke(DateTime a, DateTime b) => a != b; }
    internal static class SingletonHolder143 { internal static bool Invoke(DateTime a, DateTime b) => a != b; }
    internal static class DateEquals { internal static bool Invoke(DateTime a, DateTime b) => a == b; }
    /// <summary>
    /// Formatted with the current culture, so the text differs between machines.
    /// </summary>
    internal static class DateFormatter { internal static string Invoke(ref DateTime value) => value.ToString(); }
    internal static class SingletonHolder084 { internal static string Invoke() => DateTime.Now.ToString(); }
    internal static class SingletonHolder025 { internal static DateTime Invoke(long ticks) => new DateTime(ticks); }
    internal static class InstanceHolder52 { internal static long Invoke(ref DateTime value) => value.Ticks; }
    /// <summary>
    /// Fractional, so 1.5 seconds gives 1.5, not 1.
    /// </summary>
    internal static class SingletonHolder045 { internal static double Invoke(ref TimeSpan value) => value.TotalSeconds; }

    // Files and folders.
    internal static class SingletonHolder094 { internal static bool Invoke(string path) => File.Exists(path); }
    internal static class InstanceHolder25 { internal static void Invoke(string path) => Directory.CreateDirectory(path); }
    internal static class PathUtils { internal static string Invoke(string path) => Utilities.PathUtilities.AddSlash(path); }
    /// <summary>
    /// The folder of the assembly that declares the service's runtime type.
    /// </summary>
    internal static class SingletonHolder035 { internal static string Invoke(ServiceBase service) => Path.GetDirectoryName(service.GetType().Assembly.Location); }

    // Settings in the registry (the Guardian's, else the machine's own).
    internal static class ConfigSectionChecker { internal static bool Invoke(string hive, string key) => MomentumTools.RegKeyExists(hive, key); internal static bool Check(string hive, string key) => MomentumTools.RegKeyExists(hive, key); }
    internal static class InstanceHolder90 { internal static bool Invoke(string hive, string key, string name) => MomentumTools.RegValueExists(hive, key, name); }
    /// <summary>
    /// GetRegBoolValue writes the value through out, so it always replaces the caller's bool,
    /// falling back to the default given.
    /// </summary>
    internal static class BoolConfigAccessor { internal static void Invoke(string hive, string key, string name, ref bool value, bool defaultValue) => MomentumTools.GetRegBoolValue(hive, key, name, out value, defaultValue); }
    internal static class StringConfigAccessor { internal static void Invoke(string hive, string key, string name, ref string value, string defaultValue, bool defaultIfEmpty) => MomentumTools.GetRegStringValue(hive, key, name, out value, defaultValue, defaultIfEmpty); }
    internal static class InstanceHolder53 { internal static void Invoke(string hive, string key, string name, bool value) => MomentumTools.SetRegBoolValue(hive, key, name, value); internal static void SetValue(string hive, string key, string name, bool value) => MomentumTools.SetRegBoolValue(hive, key, name, value); }
    /// <summary>
    /// The string overload is named SetValue and the long overload Invoke.
    /// </summary>
    internal static class RegistryWriter { internal static void SetValue(string hive, string key, string name, string value) => MomentumTools.SetRegStringValue(hive, key, name, value); internal static void Invoke(string hive, string key, string name, long value) => MomentumTools.SetRegLongValue(hive, key, name, value); }
    internal static class SingletonHolder085 { internal static SecureString Invoke(string value) => MomentumTools.ConvertToSecureString(value); }
    internal static class SecureStringBuilder { internal static SecureString Invoke(string value) => MomentumTools.ConvertToSecureString(value); }
    internal static class InstanceHolder30 { internal static string Invoke(SecureString value) => MomentumTools.ConvertToUnsecureString(value); }

    // Licence, database and tools.
    internal static class CryptoLicenseValidator { internal static bool Validate(bool bWasLoggedIn, ref CryptoLicenseRet licenseRet, bool bShowUI, bool bServiceReload, bool bDICOMReload) => CryptoLicenseTools.CheckLicense(bWasLoggedIn, out licenseRet, bShowUI, bServiceReload, bDICOMReload); }
    /// <summary>
    /// Every call subscribes the handler again, so repeated calls deliver each progress event
    /// repeatedly.
    /// </summary>
    internal static class InstanceHolder51 { internal static void Invoke(LicenseProgressEvent handler) => CryptoLicenseTools.ProgressEventHandler += handler; }
    internal static class InstanceHolder80 { internal static bool Get(DBUtils dbUtils) => dbUtils.IsMySql56OrLater; }
    internal static class SingletonHolder131 { internal static bool Get(DBUtils dbUtils) => dbUtils.IsMySql57OrLater; }
    internal static class SingletonHolder144 { internal static bool Get(DBUtils dbUtils) => dbUtils.IsMariaDb10pt2OrLater; }
    /// <summary>
    /// Always returns true; the running state comes back only through bRunning.
    /// </summary>
    internal static class SingletonHolder049 { internal static bool Invoke(ref bool bRunning) { bRunning = MomentumTools.IsMariaDbRunning(); return true; } }
    internal static class InstanceHolder63 { internal static bool Invoke() => MomentumTools.IsMariaDbRunning(); }
    internal static class DatabaseAvailable { internal static bool Call(DBUtils dbUtils) => dbUtils.TestDBConn(); }
    internal static class SingletonHolder022 { internal static MySqlConnection Call(DBUtils dbUtils, bool bExisting) => dbUtils.GetMySqlConnection(bExisting); }
    internal static class MomLogFactory { internal static MomLog Call(DBUtils dbUtils, SvcLogType type, int maxCount, bool noPHI, bool onlyErrors, bool reverse) => dbUtils.GetRecentServiceLog(type, maxCount, noPHI, onlyErrors, reverse); }
    internal static class SeriesRecorder { internal static void Call(DBUtils dbUtils, string serID, bool bArchive) => dbUtils.UpdateDBFileSizes(serID, bArchive); }
    internal static class DbValueConverter { internal static string Invoke(object value, bool bTrim) => Utilities.ToSafeString(value, bTrim); }
    internal static class ErrorResetter { internal static void Invoke(string title, string message) => Globals.SetLastError(title, message); }
    internal static class InstanceHolder56 { internal static void Call(MomentumTools tools, out bool a, out bool b, out DateTime c, out DateTime d) => tools.IsMariaDbCorrupt(out a, out b, out c, out d); }
    internal static class CleanupTimeReader { internal static bool Call(MomentumTools tools, ref DateTime dtUnclean) => tools.IsMariaDbUncleanShutdown(out dtUnclean); }
    internal static class SingletonHolder116 { internal static MariaDbRestoreRet Call(MomentumTools tools, string path, string user, string pass, string port, uint maxBackups, uint maxIncrementals, CancellationToken token) => tools.RestoreMariaDbBackup(path, user, pass, port, maxBackups, maxIncrementals, token); }
    internal static class InstanceHolder94 { internal static void Call(MomentumTools tools, string title, string desc, MomLog log, bool bSevere) => tools.SendEmailedErrorLog(title, desc, log, bSevere); }
    internal static class TryProcess { internal static bool Call(MomentumTools tools, ref PatientStudyData psd, string stuID, ref bool bDataMissing, bool bArchive) => tools.FillPatientStudyData(ref psd, stuID, out bDataMissing, bArchive); }
    internal static class SingletonHolder062 { internal static ProcessDICOMSeriesRet Call(MomentumTools tools, string serID, ImageProcessMode mode, string output, ImageFormat format, bool bArchive, bool bAutomatic, int maxSize) => tools.ProcessDICOMSeries(serID, mode, output, format, bArchive, bAutomatic, maxSize); }
    internal static class DefaultValueProvider { internal static ImageFormat Invoke() => ImageFormat.Jpeg; }
    internal static class SingletonHolder079 { internal static ImageFormat Get() => ImageFormat.Jpeg; }
    /// <summary>
    /// Any non-zero flag passes true to the PatientStudyData constructor.
    /// </summary>
    internal static class PatientStudyLoader { internal static void Invoke(ref PatientStudyData psd, int flag) => psd = new PatientStudyData(flag != 0); }
    internal static class InstanceHolder16 { internal static string Invoke(ref PatientStudyData psd) => psd.ToString(); }
    internal static class DialogPresenter
    {
        /// <summary>
        /// All three names forward the same four flags and log to DumpErrorLog.
        /// </summary>
        internal static void Show(Service svc, bool bErrors, bool bLogToDB, bool bEventLog, MomLog log) => svc.DumpErrorLog(bErrors, bLogToDB, bEventLog, log);
        internal static void Invoke(Service svc, bool bErrors, bool bLogToDB, bool bEventLog, MomLog log) => svc.DumpErrorLog(bErrors, bLogToDB, bEventLog, log);
        internal static void Present(Service svc, bool bErrors, bool bLogToDB, bool bEventLog, MomLog log) => svc.DumpErrorLog(bErrors, bLogToDB, bEventLog, log);
    }

    // The fields nothing assigns: no last error, no global log (DumpErrorLog then reads Globals.ErrorLog).
    internal static class ErrorHolder { internal static Exception LastError; }
    internal static class LogHolder { internal static MomLog Log; }

    // Workers.
    internal static class SingletonHolder147 { internal static bool Call(RunWorkerCompletedEventArgs args) => args.Cancelled; }
    internal static class SingletonHolder034 { internal static object Call(RunWorkerCompletedEventArgs args) => args.Result; }
    /// <summary>
    /// Returns null when the worker result is some other type.
    /// </summary>
    internal static class SftpDownloadThreadDataAs { internal static SFTPDownload_ThreadData As(object value) => value as SFTPDownload_ThreadData; }

    // Start-up.
    internal static class StartupHelper { internal static void Initialize() => Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory); }
    internal static class StartupStepOne { internal static void Invoke() => Globals.ClearLog(); }
    /// <summary>
    /// Clears the last error by setting both the title and the message to empty.
    /// </summary>
    internal static class StartupStepTwo { internal static void Invoke() => Globals.SetLastError(string.Empty, string.Empty); }
    /// <summary>
    /// Elements start as null until ServiceCreator fills them.
    /// </summary>
    internal static class ServiceBaseArrayFactory { internal static ServiceBase[] Create(int length) => new ServiceBase[length]; }
    internal static class ServiceCreator { internal static ServiceBase Create() => new Service(); }
    /// <summary>
    /// ServiceBase.Run blocks until the services stop.
    /// </summary>
    internal static class SingletonHolder149 { internal static void Invoke(ServiceBase[] services) => ServiceBase.Run(services); }

    // Reflection (DelegateBinder).
    internal static class MulticastDelegateTypeHandle { internal static RuntimeTypeHandle GetTypeHandle() => typeof(MulticastDelegate).TypeHandle; }
    internal static class ObjectTypeHandle { internal static RuntimeTypeHandle GetTypeHandle() => typeof(object).TypeHandle; }
    /// <summary>
    /// Throws InvalidCastException when the method is a constructor.
    /// </summary>
    internal static class MethodInfoCast { internal static MethodInfo Cast(MethodBase method) => (MethodInfo)method; }
    internal static class FieldInfoArrayLength { internal static int Length(FieldInfo[] fields) => fields.Length; }
    internal static class ParameterInfoArrayLength { internal static int Length(ParameterInfo[] parameters) => parameters.Length; }
    internal static class TypeArrayFactory { internal static Type[] Create(int length) => new Type[length]; }
}
