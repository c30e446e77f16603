using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MomentumIPC
{
    /// <summary>
    /// Names for the exception messages of the IPC classes.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// The type of the given object and the method that called this one, e.g.
        /// "IPCEventReceiver`1.Start".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName(object caller)
        {
            var method = new StackFrame(1).GetMethod();
            return string.Concat(caller == null ? method?.DeclaringType?.Name : caller.GetType().Name, ".", method?.Name);
        }

        /// <summary>
        /// The full type name of the given object, as it names a failed message.
        /// </summary>
        public static string GetClassMemberQualifiedName(object member)
        {
            return member == null ? "null" : member.GetType().FullName;
        }
    }
}
