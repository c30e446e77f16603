/*
 * Keeps one static IPC event sender for command responses, reachable from anywhere in the
 * assembly.
 */
using System.Runtime.CompilerServices;
using MomentumIPC;

namespace CodeHelpers;

internal sealed class CommandResponseSenderHolder
{
    internal static IPCEventSender<DICOMServiceIPCEvent<IPCCommandResponse>> CommandResponseSender;
}
