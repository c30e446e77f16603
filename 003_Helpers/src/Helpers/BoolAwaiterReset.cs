/*
 * Resets a caller's TaskAwaiter<bool> to its default value through the ref argument.
 */
using System.Runtime.CompilerServices;

namespace Helpers
{
    internal sealed class BoolAwaiterReset
    {
        internal static void ResetBoolAwaiter(ref TaskAwaiter<bool> awaiter)
        {
            awaiter = default(TaskAwaiter<bool>);
        }
    }
}
