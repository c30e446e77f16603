/*
 * Small internal helper types that wrap single framework or project calls behind static methods.
 * The calls clear task awaiters, cast reflection objects, fetch runtime type handles, read integer
 * configuration values, convert or dispose SecureStrings, and pull text from exceptions. A few
 * types hold process-wide mutable static state: a MySQL connection, an IPC command and a Type
 * array. Any caller can read or replace that state, so whichever code assigns it last decides what
 * every other reader sees. Apart from those fields, the helpers keep nothing between calls, so
 * their methods can be called in any order. One COM interface declaration maps a managed interface
 * onto an unmanaged vtable identified by its GUID attribute.
 */
#pragma warning disable 1591

namespace Holders
{
    internal sealed class ObmelorConnectionAwaiterReset
    {
        /// <summary>
        /// Overwrites the caller's awaiter with its default value through the ref parameter, so the
        /// change lands in the caller's own storage. Once the awaited ObmelorMDPAgentConnection
        /// result has been read, this drops the awaiter's reference to the finished task. Calling
        /// GetResult on the cleared awaiter afterwards is not valid, so reset only after the result
        /// has been taken.
        /// </summary>
        internal static void ResetAwaiter(ref System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.Cloud.ObmelorMDPAgentConnection> awaiter)
        {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.Cloud.ObmelorMDPAgentConnection>);
        }
    }

    internal sealed class WorklistDataAwaiterReset
    {
        /// <summary>
        /// Same reset as the connection awaiter, but for a task yielding WorklistPatientDataRet. It
        /// writes default into the caller's variable, so the task it referred to is no longer
        /// reachable through that awaiter.
        /// </summary>
        internal static void ResetAwaiter(ref System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.WorklistPatientDataRet> awaiter)
        {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.WorklistPatientDataRet>);
        }
    }

    internal sealed class ObmelorAgentAwaiterReset
    {
        /// <summary>
        /// Resets an awaiter for a task yielding ObmelorMDPAgentRet by assigning default through
        /// ref. The caller must have read the result before this runs, since the cleared awaiter no
        /// longer points at any task.
        /// </summary>
        internal static void ResetAwaiter(ref System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.ObmelorMDPAgentRet> awaiter)
        {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<PelvoNo.ObmelorMDPAgentRet>);
        }
    }

    internal sealed class ArrayHelper
    {
        /// <summary>
        /// Returns the array length as a native unsigned integer; for a three-element array the
        /// result is 3. Length is never negative, so the cast cannot wrap. A null array throws
        /// NullReferenceException because Length is read directly.
        /// </summary>
        internal static nuint GetLength(string[] values)
        {
            return (nuint)values.Length;
        }
    }

    internal sealed class ConstructorInfoCast
    {
        /// <summary>
        /// Uses a direct cast, so an object of any other type throws InvalidCastException, while
        /// null passes through and comes back as null. FieldInfoCast behaves differently: it
        /// returns null on a type mismatch, so pick the helper whose failure mode the caller
        /// expects.
        /// </summary>
        internal static System.Reflection.ConstructorInfo AsConstructorInfo(object value)
        {
            return (System.Reflection.ConstructorInfo)value;
        }
    }

    internal sealed class ParameterTypeProvider
    {
        /// <summary>
        /// Always yields the runtime handle of bool. Type.GetTypeFromHandle turns this handle back
        /// into the System.Type, for example to build a parameter-type array for reflection
        /// lookups.
        /// </summary>
        internal static System.RuntimeTypeHandle GetTypeHandle()
        {
            return typeof(bool).TypeHandle;
        }
    }

    internal sealed class MomentumServiceTypeHandle
    {
        internal static System.RuntimeTypeHandle GetTypeHandle()
        {
            // Returns the handle of the MomentumService class in the MomentumService namespace;
            // the doubled name is namespace plus type. The handle is resolved when the method is
            // compiled, so no string-based type lookup happens at run time.
            return typeof(MomentumService.MomentumService).TypeHandle;
        }
    }

    internal sealed class TrueValueProvider
    {
        internal static System.RuntimeTypeHandle GetTypeHandle()
        {
            // Despite the class name, this returns the handle of the type Nullable<bool>, not a
            // boolean value. It is distinct from the plain bool handle returned by
            // ParameterTypeProvider, so reflection matches that depend on exact parameter types
            // must use the right one.
            return typeof(System.Nullable<bool>).TypeHandle;
        }
    }

    internal sealed class FieldInfoCast
    {
        internal static System.Reflection.FieldInfo AsFieldInfo(object value)
        {
            // Uses the as operator, so an argument that is not a FieldInfo, including null, yields
            // null instead of throwing. Callers must check the result for null before
            // dereferencing it.
            return value as System.Reflection.FieldInfo;
        }
    }
}


namespace Holders
{
    internal sealed class Splitter
    {
        #pragma warning disable 1591
        /// <summary>
        /// A protected internal member of a sealed class is reachable only as internal, because no
        /// type can derive from the class. The same holds for every Instance field declared this
        /// way in the classes below.
        /// </summary>
        protected internal static readonly Splitter Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken02
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken02 Instance;
        #pragma warning restore 1591
    }

    internal sealed class ErrorSources
    {
        #pragma warning disable 1591
        protected internal static readonly ErrorSources Instance;
        #pragma warning restore 1591
    }

    internal sealed class ImageDirectory
    {
        #pragma warning disable 1591
        internal static readonly ImageDirectory Value;
        #pragma warning restore 1591
        /// <summary>
        /// Forwards to AppSettings.GetImageDirectory on each call. Nothing is cached here, so every
        /// caller sees whatever that method returns at the moment of the call.
        /// </summary>
        internal static string Invoke() => PelvoNo.AppSettings.GetImageDirectory();
    }

    internal sealed class ServiceBaseDisposer
    {
        #pragma warning disable 1591
        internal static readonly ServiceBaseDisposer Value;
        #pragma warning restore 1591
    }

    internal sealed class TypeExpressionFactory
    {
        #pragma warning disable 1591
        internal static readonly TypeExpressionFactory Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken04
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken04 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SecureStringConverter
    {
        #pragma warning disable 1591
        internal static readonly SecureStringConverter Value;
        #pragma warning restore 1591
        /// <summary>
        /// Hands the SecureString to MomentumTools.ConvertToUnsecureString and returns its plain
        /// string result. The returned string is an ordinary managed string, independent of any
        /// later Dispose on the SecureString passed in.
        /// </summary>
        internal static string Invoke(System.Security.SecureString value) => PelvoNo.MomentumTools.ConvertToUnsecureString(value);
    }

    internal sealed class SingletonToken05
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken05 Instance;
        #pragma warning restore 1591
    }

    internal sealed class WaitHandleWaiter
    {
        #pragma warning disable 1591
        protected internal static readonly WaitHandleWaiter Instance;
        #pragma warning restore 1591
    }

    internal sealed class ContextSaver
    {
        #pragma warning disable 1591
        protected internal static readonly ContextSaver Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken08
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken08 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken05
    {
        #pragma warning disable 1591
        internal static readonly StaticToken05 Value;
        #pragma warning restore 1591
    }

    internal sealed class FileChecks
    {
        #pragma warning disable 1591
        internal static readonly FileChecks Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken07
    {
        #pragma warning disable 1591
        internal static readonly StaticToken07 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken08
    {
        #pragma warning disable 1591
        internal static readonly StaticToken08 Value;
        #pragma warning restore 1591
    }

    internal sealed class RecordFactory
    {
        #pragma warning disable 1591
        internal static readonly RecordFactory Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken09
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken09 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken10
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken10 Instance;
        #pragma warning restore 1591
    }

    internal sealed class FieldHandles
    {
        #pragma warning disable 1591
        internal static readonly FieldHandles Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken11
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken11 Instance;
        #pragma warning restore 1591
    }

    internal sealed class DicomSeriesLoader
    {
        #pragma warning disable 1591
        internal static readonly DicomSeriesLoader Value;
        #pragma warning restore 1591
        /// <summary>
        /// Replaces whatever the caller's variable held with a new ProcessDICOMSeriesRet built from
        /// the success flag. The ref parameter is what lets the new value reach the caller, for
        /// example setting it to a result constructed with false after a failed step.
        /// </summary>
        internal static void Invoke(ref PelvoNo.ProcessDICOMSeriesRet ret, bool bSuccess) => ret = new PelvoNo.ProcessDICOMSeriesRet(bSuccess);
    }

    internal sealed class SingletonToken12
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken12 Instance;
        #pragma warning restore 1591
    }

    internal sealed class DbFetch
    {
        #pragma warning disable 1591
        protected internal static readonly DbFetch Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken14
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken14 Instance;
        #pragma warning restore 1591
    }

    internal sealed class DatabaseConnectionHolder
    {
        #pragma warning disable 1591
        /// <summary>
        /// One MySqlConnection shared by every piece of code that reads this static field.
        /// Reassigning it swaps the connection for all users at once. A MySqlConnection handles one
        /// open data reader at a time, so code sharing it from several threads has to coordinate
        /// access.
        /// </summary>
        internal static MySql.Data.MySqlClient.MySqlConnection Connection;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken12
    {
        #pragma warning disable 1591
        internal static readonly StaticToken12 Value;
        #pragma warning restore 1591
    }

    internal sealed class ValidationTypes
    {
        #pragma warning disable 1591
        protected internal static readonly ValidationTypes Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken16
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken16 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken17
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken17 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken13
    {
        #pragma warning disable 1591
        internal static readonly StaticToken13 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken14
    {
        #pragma warning disable 1591
        internal static readonly StaticToken14 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken18
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken18 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken15
    {
        #pragma warning disable 1591
        internal static readonly StaticToken15 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken19
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken19 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken16
    {
        #pragma warning disable 1591
        internal static readonly StaticToken16 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken20
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken20 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken21
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken21 Instance;
        #pragma warning restore 1591
    }

    internal sealed class ErrorCollections
    {
        #pragma warning disable 1591
        protected internal static readonly ErrorCollections Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken23
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken23 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken24
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken24 Instance;
        #pragma warning restore 1591
    }

    /// <summary>
    /// ComImport with this Guid tells the runtime to obtain the interface from a COM object through
    /// QueryInterface for that identifier. InterfaceIsIUnknown means the methods below occupy the
    /// vtable slots right after the three IUnknown slots, in declaration order. Reordering,
    /// inserting or removing a member therefore makes calls land on the wrong native function.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("B196B28F-BAB4-101A-B69C-00AA00341D07")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IClassFactoryLicensed
    {
        /// <summary>
        /// The Guid is marshalled as LPStruct, so the native side receives a pointer to the GUID
        /// rather than a copy of it. The result comes back as an interface pointer wrapped in a
        /// runtime-callable wrapper. Under default interop rules, a failing HRESULT from the native
        /// call is raised as an exception rather than returned.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        object CreateInstance([global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] object outer, [global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPStruct)] global::System.Guid interfaceId);

        /// <summary>
        /// Occupies the second vtable slot after IUnknown. The int flag is passed through unchanged
        /// as a 32-bit value.
        /// </summary>
        void LockServer(int lockFlag);

        /// <summary>
        /// Occupies the third slot and returns a native-sized integer. On 32-bit processes that is
        /// 4 bytes and on 64-bit processes 8 bytes, matching the native pointer width.
        /// </summary>
        nint GetHandle();

        /// <summary>
        /// The reserved argument is marshalled as a 4-byte unsigned value, so a negative int
        /// arrives with the same bit pattern, for example -1 arriving as 4294967295. The returned
        /// BSTR is converted to a managed string and the native BSTR is freed by the marshaller.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLicenseKey([global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U4)] int reserved);

        /// <summary>
        /// Takes two interface pointers, the interface identifier passed by pointer, and a managed
        /// string marshalled as a BSTR that the marshaller allocates for the call. A null string is
        /// passed as a null BSTR. As with CreateInstance, the returned interface pointer is wrapped
        /// for managed use.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        object CreateInstanceWithLicense([global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] object outer, [global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] object reserved, [global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.LPStruct)] global::System.Guid interfaceId, [global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseKey);
    }

    internal sealed class RetryCounts
    {
        #pragma warning disable 1591
        protected internal static readonly RetryCounts Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken17
    {
        #pragma warning disable 1591
        internal static readonly StaticToken17 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken18
    {
        #pragma warning disable 1591
        internal static readonly StaticToken18 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken26
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken26 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken19
    {
        #pragma warning disable 1591
        internal static readonly StaticToken19 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken20
    {
        #pragma warning disable 1591
        internal static readonly StaticToken20 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken27
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken27 Instance;
        #pragma warning restore 1591
    }

    internal sealed class CommandDisposer
    {
        #pragma warning disable 1591
        protected internal static readonly CommandDisposer Instance;
        #pragma warning restore 1591
        /// <summary>
        /// Disposes the given SecureString despite the class name. After this call, any further use
        /// of that SecureString throws ObjectDisposedException, so callers must finish all
        /// conversions first, for example through SecureStringConverter. A null argument throws
        /// NullReferenceException.
        /// </summary>
        internal static void Invoke(System.Security.SecureString value) => value.Dispose();
    }

    internal sealed class PatientSaver
    {
        #pragma warning disable 1591
        protected internal static readonly PatientSaver Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken21
    {
        #pragma warning disable 1591
        internal static readonly StaticToken21 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken30
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken30 Instance;
        #pragma warning restore 1591
    }

    internal sealed class DirectoryExists
    {
        #pragma warning disable 1591
        internal static readonly DirectoryExists Value;
        #pragma warning restore 1591
        /// <summary>
        /// Directory.Exists returns false instead of throwing for null, empty or malformed paths,
        /// and when the caller lacks permission to see the directory. A false result therefore does
        /// not prove the directory is absent.
        /// </summary>
        internal static bool Invoke(string path) => System.IO.Directory.Exists(path);
    }

    internal sealed class DbResolver
    {
        #pragma warning disable 1591
        protected internal static readonly DbResolver Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken32
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken32 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken33
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken33 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken34
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken34 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken35
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken35 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken36
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken36 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken23
    {
        #pragma warning disable 1591
        internal static readonly StaticToken23 Value;
        #pragma warning restore 1591
    }

    internal sealed class TaskBuilderProvider
    {
        #pragma warning disable 1591
        internal static readonly TaskBuilderProvider Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken37
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken37 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken38
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken38 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken39
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken39 Instance;
        #pragma warning restore 1591
    }

    internal sealed class PrivateKeyProvider
    {
        #pragma warning disable 1591
        internal static readonly PrivateKeyProvider Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken40
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken40 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken26
    {
        #pragma warning disable 1591
        internal static readonly StaticToken26 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken27
    {
        #pragma warning disable 1591
        internal static readonly StaticToken27 Value;
        #pragma warning restore 1591
    }

    internal sealed class BaseDirectory
    {
        #pragma warning disable 1591
        internal static readonly BaseDirectory Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken29
    {
        #pragma warning disable 1591
        internal static readonly StaticToken29 Value;
        #pragma warning restore 1591
    }

    internal sealed class RecordAdder
    {
        #pragma warning disable 1591
        protected internal static readonly RecordAdder Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken30
    {
        #pragma warning disable 1591
        internal static readonly StaticToken30 Value;
        #pragma warning restore 1591
    }

    internal sealed class DateTimeConfigAccessor
    {
        #pragma warning disable 1591
        internal static readonly DateTimeConfigAccessor Value;
        #pragma warning restore 1591
        /// <summary>
        /// Passes the caller's long variable as the out argument of GetRegLongValue. Because it is
        /// an out argument, the callee must assign it, so any value the caller stored beforehand is
        /// ignored and overwritten. The default is an int and widens to long without loss.
        /// </summary>
        internal static void Invoke(string hive, string key, string name, ref long value, int defaultValue) => PelvoNo.MomentumTools.GetRegLongValue(hive, key, name, out value, defaultValue);
    }

    internal sealed class SingletonToken42
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken42 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken43
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken43 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken44
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken44 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken45
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken45 Instance;
        #pragma warning restore 1591
    }

    internal sealed class ContextFactory
    {
        #pragma warning disable 1591
        internal static readonly ContextFactory Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken46
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken46 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken33
    {
        #pragma warning disable 1591
        internal static readonly StaticToken33 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken34
    {
        #pragma warning disable 1591
        internal static readonly StaticToken34 Value;
        #pragma warning restore 1591
    }

    internal sealed class FileStreamFactory
    {
        #pragma warning disable 1591
        internal static readonly FileStreamFactory Value;
        #pragma warning restore 1591
    }

    internal sealed class SafeFileName
    {
        #pragma warning disable 1591
        internal static readonly SafeFileName Value;
        #pragma warning restore 1591
    }

    internal sealed class ExceptionFormatter
    {
        #pragma warning disable 1591
        protected internal static readonly ExceptionFormatter Instance;
        #pragma warning restore 1591
        /// <summary>
        /// Returns only the exception's Message text, without the type name, stack trace or inner
        /// exception messages. A null exception throws NullReferenceException.
        /// </summary>
        internal static string Invoke(System.Exception ex) => ex.Message;
        /// <summary>
        /// Identical in result to Invoke; both read Message, so either can be used interchangeably.
        /// </summary>
        internal static string Format(System.Exception ex) => ex.Message;
    }

    internal sealed class SingletonToken48
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken48 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken37
    {
        #pragma warning disable 1591
        internal static readonly StaticToken37 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken38
    {
        #pragma warning disable 1591
        internal static readonly StaticToken38 Value;
        #pragma warning restore 1591
    }

    internal sealed class DataSetClearer
    {
        #pragma warning disable 1591
        protected internal static readonly DataSetClearer Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken39
    {
        #pragma warning disable 1591
        internal static readonly StaticToken39 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken50
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken50 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken40
    {
        #pragma warning disable 1591
        internal static readonly StaticToken40 Value;
        #pragma warning restore 1591
    }

    internal sealed class IpcCommandHolder
    {
        #pragma warning disable 1591
        /// <summary>
        /// Process-wide mutable slot for one MomentumIPCCommand. Any code can read or replace it,
        /// so the value seen depends on which writer ran last.
        /// </summary>
        internal static MomentumIPC.MomentumIPCCommand Command;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken41
    {
        #pragma warning disable 1591
        internal static readonly StaticToken41 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken51
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken51 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken42
    {
        #pragma warning disable 1591
        internal static readonly StaticToken42 Value;
        #pragma warning restore 1591
    }

    internal sealed class AssemblyProvider
    {
        #pragma warning disable 1591
        internal static readonly AssemblyProvider Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken44
    {
        #pragma warning disable 1591
        internal static readonly StaticToken44 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken52
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken52 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken45
    {
        #pragma warning disable 1591
        internal static readonly StaticToken45 Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken46
    {
        #pragma warning disable 1591
        internal static readonly StaticToken46 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken53
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken53 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken54
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken54 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken47
    {
        #pragma warning disable 1591
        internal static readonly StaticToken47 Value;
        #pragma warning restore 1591
    }

    internal sealed class LicenseKeyReader
    {
        #pragma warning disable 1591
        protected internal static readonly LicenseKeyReader Instance;
        #pragma warning restore 1591
    }

    internal sealed class WorkerBusyCheck
    {
        #pragma warning disable 1591
        protected internal static readonly WorkerBusyCheck Instance;
        #pragma warning restore 1591
        /// <summary>
        /// Reports whether the BackgroundWorker is still running a job. Checking this before
        /// RunWorkerAsync matters because starting a worker that is already busy throws
        /// InvalidOperationException.
        /// </summary>
        internal static bool Call(System.ComponentModel.BackgroundWorker worker) => worker.IsBusy;
    }

    internal sealed class IntConfigAccessor
    {
        #pragma warning disable 1591
        internal static readonly IntConfigAccessor Value;
        #pragma warning restore 1591
        /// <summary>
        /// Same pattern as DateTimeConfigAccessor but for an int value. The ref variable is passed
        /// as out to GetRegIntValue, so the callee always overwrites it; the hive, key and name
        /// strings are forwarded unchanged.
        /// </summary>
        internal static void Invoke(string hive, string key, string name, ref int value, int defaultValue) => PelvoNo.MomentumTools.GetRegIntValue(hive, key, name, out value, defaultValue);
    }

    internal sealed class SingletonToken57
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken57 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken58
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken58 Instance;
        #pragma warning restore 1591
    }

    internal sealed class ErrorMessageBuilder
    {
        #pragma warning disable 1591
        internal static readonly ErrorMessageBuilder Value;
        #pragma warning restore 1591
        /// <summary>
        /// string.Concat treats null arguments as empty strings, so ("a", "b", null, "d") yields
        /// "abd" and four nulls yield an empty string. It adds no separators, so callers must put
        /// any spaces or punctuation in the pieces themselves.
        /// </summary>
        internal static string Invoke(string a, string b, string c, string d) => string.Concat(a, b, c, d);
    }

    internal sealed class StaticToken50
    {
        #pragma warning disable 1591
        internal static readonly StaticToken50 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken59
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken59 Instance;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken60
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken60 Instance;
        #pragma warning restore 1591
    }

    internal sealed class UIntConstants
    {
        #pragma warning disable 1591
        internal static readonly UIntConstants Value;
        #pragma warning restore 1591
        /// <summary>
        /// Reinterprets the unsigned bits as signed. In the default unchecked context, 4294967295
        /// becomes -1 and 2147483648 becomes -2147483648, while values up to 2147483647 keep their
        /// value. If the project compiles with overflow checking enabled, values above int.MaxValue
        /// throw OverflowException instead.
        /// </summary>
        internal static int Invoke(uint value) => (int)value;
    }

    internal sealed class SingletonToken61
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken61 Instance;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken52
    {
        #pragma warning disable 1591
        internal static readonly StaticToken52 Value;
        #pragma warning restore 1591
    }

    internal sealed class SingletonToken62
    {
        #pragma warning disable 1591
        protected internal static readonly SingletonToken62 Instance;
        #pragma warning restore 1591
    }

    internal sealed class TypeArrayHolder
    {
        #pragma warning disable 1591
        /// <summary>
        /// A shared, non-readonly Type array. Both the array reference and its individual elements
        /// can be replaced by any code in the assembly, and every reader sees those changes.
        /// </summary>
        internal static System.Type[] Types;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken53
    {
        #pragma warning disable 1591
        internal static readonly StaticToken53 Value;
        #pragma warning restore 1591
    }

    internal sealed class EqualityBuilder
    {
        #pragma warning disable 1591
        internal static readonly EqualityBuilder Value;
        #pragma warning restore 1591
    }

    internal sealed class StaticToken55
    {
        #pragma warning disable 1591
        internal static readonly StaticToken55 Value;
        #pragma warning restore 1591
    }
}
