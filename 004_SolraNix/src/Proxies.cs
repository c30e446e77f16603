/*
 * Wraps single framework and MomentumTools calls in small static classes for SolraNix's code, each
 * forwarding its arguments unchanged. Three readonly fields hold fixed nulls for an Exception, a
 * string and a Timer. The rest cover logging through the service's HLog, string building,
 * exception parts, locking, registry flags, timers, random picks from enum values, and inbound
 * file paths. None holds state, except that the Monitor pair must be used together around a block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;

namespace Helpers
{
	// The one-line call proxies of SolraNix, each the plain call that its call sites show.

	internal static class InstanceHolder062
	{
		/// <summary>
		/// The arguments go to HLog in the same order they arrive.
		/// </summary>
		internal static void Invoke(SolraNix.SolraNix service, LogLevel level, string fullMsg, string fullMsgNoPHI, string shortMsg, HL7ServiceEventType eventType, bool logToDB, Exception ex) => service.HLog(level, fullMsg, fullMsgNoPHI, shortMsg, eventType, logToDB, ex);
	}

	internal static class EventCategory
	{
		/// <summary>
		/// EventCategory.Value, StringHolder.Value and TimerHolder.Value are readonly fields that
		/// are never assigned, so they always stay null.
		/// </summary>
		internal static readonly Exception Value = null;
	}

	internal static class InstanceHolder114
	{
		internal static string Invoke(string a, string b) => string.Concat(a, b);
	}

	internal static class InstanceHolder116
	{
		internal static string Invoke(string a, string b, string c) => string.Concat(a, b, c);
	}

	internal static class InstanceHolder066
	{
		internal static string Invoke(string[] values) => string.Concat(values);
	}

	internal static class ErrorMessageFormatter
	{
		internal static string Invoke(string a, string b, string c, string d) => string.Concat(a, b, c, d);
	}

	internal static class FormattedStringBuilder
	{
		/// <summary>
		/// Each {n} in format needs n &lt; args.Length, or string.Format throws FormatException.
		/// </summary>
		internal static string Invoke(string format, object[] args) => string.Format(format, args);
	}

	internal static class StringJoiner
	{
		internal static string Invoke(string separator, string[] values) => string.Join(separator, values);
	}

	internal static class InstanceHolder107
	{
		internal static string Call(Exception ex) => ex.Message;
	}

	internal static class InstanceHolder070
	{
		/// <summary>
		/// InnerException is null when the exception wraps no other.
		/// </summary>
		internal static Exception Call(Exception ex) => ex.InnerException;
	}

	internal static class ExceptionFactory
	{
		internal static Exception Invoke(string message) => new Exception(message);
	}

	internal static class IntToString
	{
		/// <summary>
		/// ref only avoids copying the int; the value itself is never changed.
		/// </summary>
		internal static string Invoke(ref int value) => value.ToString();
	}

	internal static class StringArrayFactory
	{
		/// <summary>
		/// Both array factories return arrays whose slots start as null.
		/// </summary>
		internal static string[] CreateStringArray(int length) => new string[length];
	}

	internal static class ObjectArrayFactory
	{
		internal static object[] CreateObjectArray(int length) => new object[length];
	}

	internal static class StringHolder
	{
		internal static readonly string Value = null;
	}

	internal static class MonitorEnter
	{
		/// <summary>
		/// lockTaken must be false when passed in and is set to true once the lock is held.
		/// MonitorExit should be called only when lockTaken is true, since Exit from a thread that
		/// does not hold the lock throws SynchronizationLockException.
		/// </summary>
		internal static void Invoke(object obj, ref bool lockTaken) => Monitor.Enter(obj, ref lockTaken);
	}

	internal static class MonitorExit
	{
		internal static void Invoke(object obj) => Monitor.Exit(obj);
	}

	internal static class InstanceHolder065
	{
		/// <summary>
		/// The flag comes back through the ref parameter; defaultValue is passed on to
		/// GetRegBoolValue.
		/// </summary>
		internal static void ReadRegistryFlag(string hive, string key, string name, ref bool value, bool defaultValue) => MomentumTools.GetRegBoolValue(hive, key, name, out value, defaultValue);
	}

	internal static class StringChecker
	{
		/// <summary>
		/// IsNullOrEmpty is true for null and "", but false for " ".
		/// </summary>
		internal static bool Invoke(string value) => string.IsNullOrEmpty(value);
	}

	internal static class InstanceHolder109
	{
		internal static bool Invoke(string value) => string.IsNullOrEmpty(value);
	}

	internal static class InstanceHolder029
	{
		internal static string Invoke(ref KeyValuePair<string, string> pair) => pair.Key;
	}

	internal static class PairValueReader
	{
		internal static string Invoke(ref KeyValuePair<string, string> pair) => pair.Value;
	}

	internal static class InstanceHolder010
	{
		/// <summary>
		/// Close flushes the writer and releases the underlying stream.
		/// </summary>
		internal static void Call(StreamWriter writer) => writer.Close();
	}

	internal static class DirectoryInfoFactory
	{
		internal static DirectoryInfo Invoke(string path) => new DirectoryInfo(path);
	}

	internal static class TimerFactory
	{
		/// <summary>
		/// The first callback runs after dueTime ms and then repeats every period ms, while a
		/// period of Timeout.Infinite fires it only once. The Timer must stay referenced, or it can
		/// be collected and stop firing.
		/// </summary>
		internal static Timer Invoke(TimerCallback callback, object state, int dueTime, int period) => new Timer(callback, state, dueTime, period);
	}

	internal static class InstanceHolder117
	{
		/// <summary>
		/// Dispose stops all future callbacks.
		/// </summary>
		internal static void Call(Timer timer) => timer.Dispose();
	}

	internal static class TimerHolder
	{
		internal static readonly Timer Value = null;
	}

	internal static class InstanceHolder003
	{
		internal static Type Invoke(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);
	}

	internal static class InstanceHolder046
	{
		/// <summary>
		/// A random enum value comes from these calls together. GetValues returns the members
		/// sorted by their underlying value, and Next(Length) gives an index from 0 to Length-1 for
		/// GetValue; with five members that is 0 to 4.
		/// </summary>
		internal static Array Invoke(Type enumType) => Enum.GetValues(enumType);
	}

	internal static class InstanceHolder071
	{
		internal static object Call(Array values, int index) => values.GetValue(index);
	}

	internal static class RandomNext
	{
		/// <summary>
		/// Next(maxValue) never returns maxValue itself and throws ArgumentOutOfRangeException when
		/// maxValue is negative.
		/// </summary>
		internal static int Call(Random random, int maxValue) => random.Next(maxValue);
	}

	internal static class ArrayLength
	{
		internal static int Call(Array values) => values.Length;
	}

	internal static class InstanceHolder080
	{
		/// <summary>
		/// Enum.ToObject also converts a value that matches no named member.
		/// </summary>
		internal static object Invoke(object value, Type enumType) => Enum.ToObject(enumType, value);
	}

	internal static class InstanceHolder057
	{
		internal static string Call<T>(IPCEventSender<T> sender) where T : class => sender.LastExceptionMessage;
	}

	internal static class StringArrayLength
	{
		internal static int GetLength(string[] values) => values.Length;
	}

	internal static class PathName
	{
		/// <summary>
		/// GetFileName returns the part after the last separator, so @"C:\in\a.hl7" gives "a.hl7".
		/// </summary>
		internal static string Invoke(string path) => Path.GetFileName(path);
	}

	internal static class FileCopier
	{
		/// <summary>
		/// File.Copy here does not overwrite, so it throws IOException if dest already exists.
		/// </summary>
		internal static void Invoke(string source, string dest) => File.Copy(source, dest);
	}

	// Not readable from their call sites; the framework and PelvoNo calls that fit their types and
	// the code around them: the inbound file's path, its check, and the touch that marks it.
	internal static class PathBuilder
	{
		/// <summary>
		/// All three arguments are joined as path segments with separators between them, so ("in",
		/// "a", "b") gives @"in\a\b".
		/// </summary>
		internal static string Invoke(string folder, string name, string extension) => Path.Combine(folder, name, extension);
	}

	internal static class PathCheck
	{
		/// <summary>
		/// File.Exists returns false for a missing file, an invalid path or a denied one; it does
		/// not throw.
		/// </summary>
		internal static bool Invoke(string path) => File.Exists(path);
	}

	internal static class PathAction
	{
		internal static void Invoke(string path) => MomentumTools.TouchFile(path);
	}

	// The base folder under which the output folder is made, and the test of the SQL Server
	// configuration string (the position of a name in it).
	internal static class InstanceHolder006
	{
		internal static string Invoke() => PelvoNo.Utils.Utils.GetDirectory_CommonApplicationData();
	}

	internal static class InstanceHolder037
	{
		/// <summary>
		/// ToUpper and IndexOf both use the current culture; IndexOf returns -1 when name is not
		/// found.
		/// </summary>
		internal static string Call(string value) => value.ToUpper();
	}

	internal static class FileAttributeReader
	{
		internal static int Call(string value, string name) => value.IndexOf(name);
	}
}
