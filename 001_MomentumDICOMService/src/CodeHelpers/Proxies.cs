/*
 * Each static class here wraps one framework, database, licensing or service call. Every method
 * passes its arguments straight through and returns the result, with no checks, caching or state
 * of its own. Where a class has both Invoke and Call, or Get, the two bodies are the same call.
 * The ref parameters on the date-part and integer readers are only read. Only the TimeSpan setter
 * and the log-buffer wrapper write back through the caller's variable.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LogicNP.CryptoLicensing;
using MomentumDICOMService;
using MomentumIPC;
using PelvoNo.Database;
using PelvoNo.Licensing;
using PelvoNo.Logging;

// The one-line call proxies of MomentumDICOMService, each the plain call its callers show.
namespace CodeHelpers
{
    // Texts, arrays and casts.
    internal static class SingletonHolder080 { internal static string Invoke(string a, string b) => string.Concat(a, b); internal static string Call(string a, string b) => string.Concat(a, b); }
    /// <summary>
    /// string.Concat treats a null piece as empty text, so a null argument never throws here or in
    /// the four-piece overload below.
    /// </summary>
    internal static class InstanceHolder18 { internal static string Invoke(string a, string b, string c) => string.Concat(a, b, c); internal static string Call(string a, string b, string c) => string.Concat(a, b, c); }
    internal static class InstanceHolder1482 { internal static string Invoke(string a, string b, string c, string d) => string.Concat(a, b, c, d); internal static string Call(string a, string b, string c, string d) => string.Concat(a, b, c, d); }
    /// <summary>
    /// string.Format throws FormatException when the format names an index the array lacks, for
    /// example "{1}" with a one-element args array. A null args array throws ArgumentNullException.
    /// </summary>
    internal static class InstanceHolder15 { internal static string Call(string format, object[] args) => string.Format(format, args); }
    /// <summary>
    /// With an explicit cast, null stays null and any non-string object throws
    /// InvalidCastException. A DBNull read from a database reader is not a string, so it throws
    /// too.
    /// </summary>
    internal static class StringCast { internal static string ToStringValue(object value) => (string)value; }
    /// <summary>
    /// A null array throws NullReferenceException. An empty array gives 0.
    /// </summary>
    internal static class StringArrayLength { internal static int GetStringCount(string[] values) => values.Length; }
    /// <summary>
    /// Every slot starts as null. A negative length throws OverflowException.
    /// </summary>
    internal static class ObjectArrayFactory { internal static object[] CreateObjectArray(int length) => new object[length]; }

    // Exceptions.
    internal static class SingletonHolder044 { internal static string Get(Exception ex) => ex.Message; internal static string Invoke(Exception ex) => ex.Message; }
    /// <summary>
    /// This returns null when there is no inner exception, so callers have to check before using
    /// the result.
    /// </summary>
    internal static class InstanceHolder312 { internal static Exception Invoke(Exception ex) => ex.InnerException; }
    /// <summary>
    /// This always returns null and calls nothing.
    /// </summary>
    internal static class ExceptionHolder107 { internal static Exception Error => null; }
    /// <summary>
    /// Null passes through. Any object that is not an Exception throws InvalidCastException.
    /// </summary>
    internal static class ExceptionCast { internal static Exception AsException(object value) => (Exception)value; }
    /// <summary>
    /// Any other EventArgs type throws InvalidCastException. Null passes through.
    /// </summary>
    internal static class CryptoLicenseHeartBeatArgsCast { internal static CryptoLicenseFloatingHeartBeatEventArgs ToCryptoLicenseHeartBeatArgs(EventArgs args) => (CryptoLicenseFloatingHeartBeatEventArgs)args; }

    // Files and folders.
    internal static class InstanceHolder302 { internal static bool Invoke(string path) => File.Exists(path); internal static bool Call(string path) => File.Exists(path); }
    /// <summary>
    /// File.Delete does not throw when the file is absent. It does throw when the folder part of
    /// the path does not exist.
    /// </summary>
    internal static class SingletonHolder018 { internal static void Invoke(string path) => File.Delete(path); internal static void Call(string path) => File.Delete(path); }
    /// <summary>
    /// This returns false, not an exception, for a null or malformed path.
    /// </summary>
    internal static class InstanceHolder22 { internal static bool Call(string path) => Directory.Exists(path); }
    /// <summary>
    /// Only the top folder is searched, and the order of the returned names is not guaranteed.
    /// </summary>
    internal static class InstanceHolder36 { internal static string[] Call(string path, string pattern) => Directory.GetFiles(path, pattern); }
    /// <summary>
    /// This overload is not recursive, so it throws IOException while the folder still holds files
    /// or subfolders.
    /// </summary>
    internal static class InstanceHolder28 { internal static void Call(string path) => Directory.Delete(path); }
    /// <summary>
    /// The result is null for a root path such as "C:\".
    /// </summary>
    internal static class InstanceHolder1392 { internal static string Call(string path) => Path.GetDirectoryName(path); }
    /// <summary>
    /// For example, "a/b/scan.dcm" gives "scan".
    /// </summary>
    internal static class SingletonHolder138 { internal static string Call(string path) => Path.GetFileNameWithoutExtension(path); }
    /// <summary>
    /// This is the process's working folder, which can differ from the folder of the executable.
    /// </summary>
    internal static class InstanceHolder292 { internal static string Invoke() => Directory.GetCurrentDirectory(); }

    // Database commands and readers.
    internal static class InstanceHolder134 { internal static DbCommand Invoke(MomentumDICOMService.DBHelper db, string sql) => db.CreateCommand(sql); }
    /// <summary>
    /// The caller owns the returned reader and has to close it, for example through
    /// InstanceHolder222, before the connection can run another command.
    /// </summary>
    internal static class SingletonHolder028 { internal static DbDataReader Invoke(DbCommand command) => command.ExecuteReader(); }
    /// <summary>
    /// The result is the affected row count. Statements that report no count give -1.
    /// </summary>
    internal static class DefaultHolder75 { internal static int Invoke(DbCommand command) => command.ExecuteNonQuery(); }
    /// <summary>
    /// Read has to be called once before the first row can be read. It returns false when no rows
    /// remain.
    /// </summary>
    internal static class InstanceHolder040 { internal static bool Invoke(DbDataReader reader) => reader.Read(); }
    /// <summary>
    /// HasRows does not move the reader, so the first row is still unread afterwards.
    /// </summary>
    internal static class InstanceHolder070 { internal static bool Invoke(DbDataReader reader) => reader.HasRows; }
    /// <summary>
    /// A database NULL comes back as DBNull.Value, not as null.
    /// </summary>
    internal static class DefaultHolder118 { internal static object Invoke(DbDataReader reader, int ordinal) => reader[ordinal]; }
    /// <summary>
    /// Closing the reader frees the connection for the next command.
    /// </summary>
    internal static class InstanceHolder222 { internal static void Invoke(DbDataReader reader) => reader.Close(); }

    // Lists.
    internal static class SingletonHolder058 { internal static List<int> Call() => new List<int>(); }
    internal static class InstanceHolder1222 { internal static List<string> Call() => new List<string>(); }
    /// <summary>
    /// Duplicates are kept. Add does not check for an existing value.
    /// </summary>
    internal static class InstanceHolder025 { internal static void Invoke(List<int> list, int value) => list.Add(value); }
    internal static class DefaultHolder48 { internal static void Invoke(List<string> list, string value) => list.Add(value); }
    internal static class InstanceHolder083 { internal static int Invoke(List<int> list) => list.Count; }
    /// <summary>
    /// An index outside 0..Count-1 throws ArgumentOutOfRangeException. The string variant below
    /// behaves the same way.
    /// </summary>
    internal static class InstanceHolder242 { internal static int Invoke(List<int> list, int index) => list[index]; }
    internal static class DefaultHolder68 { internal static string Invoke(List<string> list, int index) => list[index]; }
    /// <summary>
    /// The ref argument is only read, never written.
    /// </summary>
    internal static class DefaultHolder085 { internal static string Call(ref int value) => value.ToString(); }

    // Time, locks and the timer.
    internal static class DefaultHolder024 { internal static DateTime Invoke() => DateTime.Now; internal static DateTime Call() => DateTime.Now; }
    /// <summary>
    /// The new span is written into the caller's variable. Parts out of range carry over: 0 hours,
    /// 90 minutes, 0 seconds gives 01:30:00.
    /// </summary>
    internal static class SingletonHolder087 { internal static void Invoke(ref TimeSpan span, int hours, int minutes, int seconds) => span = new TimeSpan(hours, minutes, seconds); }
    /// <summary>
    /// The result is negative when a is earlier than b: 10:00 minus 10:05 gives -00:05:00.
    /// </summary>
    internal static class SingletonHolder100 { internal static TimeSpan Invoke(DateTime a, DateTime b) => a - b; }
    /// <summary>
    /// The comparison is strict, so equal spans give false.
    /// </summary>
    internal static class InstanceHolder1062 { internal static bool Invoke(TimeSpan a, TimeSpan b) => a > b; }
    /// <summary>
    /// Monitor.Exit throws SynchronizationLockException unless the calling thread holds the lock on
    /// obj, so it has to pair with an Enter on the same thread.
    /// </summary>
    internal static class InstanceHolder144 { internal static void Invoke(object obj) => Monitor.Exit(obj); }
    /// <summary>
    /// Both times are in milliseconds. A period of Timeout.Infinite (-1) fires the timer only once.
    /// The result tells whether the change was applied.
    /// </summary>
    internal static class InstanceHolder086 { internal static bool Get(Timer timer, int dueTime, int period) => timer.Change(dueTime, period); }
    /// <summary>
    /// This and the date-part readers below only read the ref value and return one component as
    /// stored, with no conversion between local time and UTC.
    /// </summary>
    internal static class DefaultHolder045 { internal static int Call(ref DateTime time) => time.Year; }
    internal static class SingletonHolder140 { internal static int Call(ref DateTime time) => time.Month; }
    internal static class DefaultHolder126 { internal static int Call(ref DateTime time) => time.Day; }
    internal static class InstanceHolder133 { internal static int Call(ref DateTime time) => time.Hour; }
    internal static class InstanceHolder09 { internal static int Call(ref DateTime time) => time.Minute; }
    internal static class InstanceHolder352 { internal static int Call(ref DateTime time) => time.Second; }

    // The service and its database.
    internal static class SingletonHolder036 { internal static void Invoke(MomentumDICOMService.MomentumDICOMService service, LogLevel level, string fullMsg, string fullMsgNoPHI, string shortMsg, DICOMEventType eventType, bool logToDB, Exception ex) => service.DLog(level, fullMsg, fullMsgNoPHI, shortMsg, eventType, logToDB, ex); }
    internal static class InstanceHolder106 { internal static long Call(DICOMDB db) => db.TotalSizeKB; }
    /// <summary>
    /// Both methods set the same property.
    /// </summary>
    internal static class InstanceHolder33 { internal static void Invoke(DICOMDB db, long value) => db.TotalSizeKB = value; internal static void Call(DICOMDB db, long value) => db.TotalSizeKB = value; }
    internal static class DefaultHolder063 { internal static void Invoke(DICOMDB db, long value) => db.TotalArchiveSizeKB = value; }
    /// <summary>
    /// The out flag from InitDICOMLogBuffer lands in the caller's ref variable, so that variable is
    /// always overwritten. The method returns InitDICOMLogBuffer's own bool.
    /// </summary>
    internal static class SingletonHolder089 { internal static bool Get(DBUtils dbUtils, string logFilePath, ref bool neededInit) => dbUtils.InitDICOMLogBuffer(logFilePath, out neededInit); }
    internal static class InstanceHolder149 { internal static bool Get(DICOMDB db) => db.IsConnected; }
    internal static class InstanceHolder054 { internal static string Get(IPCEventSender<DICOMServiceIPCEvent<IPCCommandResponse>> sender) => sender.LastExceptionMessage; }
    internal static class SelfHolder42 { internal static void Invoke(DICOMDB db) => db.CheckSetup(); }

    // Not readable from their call sites; the calls that fit their types and the code around them.
    internal static class SingletonHolder043 { internal static void Invoke(MomentumDICOMService.MomentumDICOMService service) => service.ReflectSettings(); }
    internal static class DualHolder02 { internal static void Invoke(MomentumDICOMService.MomentumDICOMService service) => service.SaveOptions(); }
    internal static class InstanceHolder13 { internal static void Invoke() => PelvoNo.Constants.Globals.ClearLog(); }
    internal static class InstanceHolder73 { internal static void Invoke() => Debug.Flush(); }
    internal static class DefaultHolder62 { internal static string Get(CustomCryptoLicense license) => license.email; }
    internal static class InstanceHolder028 { internal static string Get(CustomCryptoLicense license) => license.user_key; }
}
