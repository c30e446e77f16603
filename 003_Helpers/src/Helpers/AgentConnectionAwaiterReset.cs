/*
 * Overwrites a caller-held awaiter of an ObmelorMDPAgentConnection task with its default value,
 * through a ref parameter.
 */
using PelvoNo.Cloud;
using System.Runtime.CompilerServices;

namespace Helpers
{
    internal sealed class AgentConnectionAwaiterReset
    {
        internal static void ResetConnectionAwaiter(ref TaskAwaiter<ObmelorMDPAgentConnection> awaiter)
        {
            awaiter = default(TaskAwaiter<ObmelorMDPAgentConnection>);
        }
    }
}
