/*
 * Resets a caller's ObmelorMDPAgentRet task awaiter to default by writing through the ref
 * argument.
 */
using PelvoNo;
using System.Runtime.CompilerServices;

namespace Helpers
{
    internal sealed class AgentRetAwaiterReset
    {
        internal static void ResetAgentRetAwaiter(ref TaskAwaiter<ObmelorMDPAgentRet> awaiter)
        {
            awaiter = default(TaskAwaiter<ObmelorMDPAgentRet>);
        }
    }
}
