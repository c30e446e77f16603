/*
 * Keeps a single assembly-wide static slot for an IPC command response.
 */
namespace Singletons
{
    using MomentumIPC;

    internal sealed class SingletonHolder36
    {
        /// <summary>
        /// Starts null and is shared by all threads without locking.
        /// </summary>
        internal static IPCCommandResponse PendingResponse;
    }
}
