/*
 * Resets a caller's non-generic TaskAwaiter to default through the ref argument.
 */
using System.Runtime.CompilerServices;

namespace Helpers
{
    internal sealed class AwaiterReset
    {
        internal static void ResetAwaiter(ref TaskAwaiter awaiter)
        {
            awaiter = default(TaskAwaiter);
        }
    }
}
