/*
 * Turns IPC events into log entries or command dispatch, and every log goes through WriteLog with
 * a level, message texts, a short tag and an event type. The command and IPC-exception handlers
 * return early in debug mode, so they neither run nor log anything then; the connection-state
 * handler always logs.
 */
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using System;
using System.Data.Entity;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        void OnConnectionStateChanged(object sender, Tuple<bool, string> msg)
        {
            MomentumServiceEventType eventType = MomentumServiceEventType.Information;
            string message, nonReadableMessage;
            bool success = msg.Item1;
            message =
                "Script output from user, success '" + success.ToString() + "': '" + msg.Item2;
            // The short text carries a fixed phrase chosen by Item1; for example, true gives the
            // writer name followed by "SCRIPT COMPILATION SUCCESSFUL".
            nonReadableMessage =
                $"{MomentumLogger.ScriptAdapterWriterName}: {(msg.Item1 ? "SCRIPT COMPILATION SUCCESSFUL" : "SCRIPT COMPILATION FAILED")}";

            WriteLog(LogLevel.Info, message, message, nonReadableMessage, eventType, false, null);
        }

        void OnIpcException(object sender, IPCEventExceptionArgs e)
        {
            if (IsDebugMode) return;
            string msg = "ERROR in '" + e.msg + "': " + MomentumLogger.GetExceptionString(e.ex);
            WriteLog(LogLevel.Error, msg, msg, "IPC EVENT EXCEPTION", MomentumServiceEventType.Error, false, e.ex);
        }

        void OnCommandReceived(object sender, IPCEventReceivedArgs<MomentumServiceIPCCommand> e)
        {
            if (IsDebugMode) return;

            // A failing command is logged and not rethrown, so the exception does not leave the
            // event callback.
            try
            {
                HandleIpcCommand(e.Message);
            }
            catch (Exception ex)
            {
                string msg = "ERROR in '" + e.Message.ToString() + "': " + MomentumLogger.GetExceptionString(ex);
                // The inner exception's text is appended because the outer one may only wrap the
                // cause; only one level is added.
                if (ex.InnerException != null)
                    msg += MomentumLogger.GetExceptionString(ex.InnerException);
                WriteLog(LogLevel.Error, msg, msg, "COMMAND PROCESSING EXCEPTION", MomentumServiceEventType.Error, false, ex);
            }
        }
    }
}
