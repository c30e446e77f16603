/*
 * Runs the service's side of the plugin IPC link. ConnectIpc starts one command receiver under a
 * lock and subscribes the handlers below, so no command, connection or exception event reaches
 * them before it runs. Received commands go to CarryOutIPCCommand, and results go back to the
 * plugin through SendCommandResponse and eventSender. Handler failures are logged through DLog
 * rather than thrown, and the ipcDisabled flag silences the command and exception handlers.
 * FlushErrorLog drains the shared Globals error log and last-error message, either through DLog or
 * only into the local event log, and then resets that shared state.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using DICOMSharp;
using DICOMSharp.Network.QueryRetrieve;
using DICOMSharp.Data;
using DICOMSharp.Network;
using DICOMSharp.Util;
using System.Configuration.Install;
using MomentumIPC;
using System.ServiceProcess;
using System.Threading;
using PelvoNo;
using PelvoNo.Constants;
using PelvoNo.Logging;
using Newtonsoft.Json;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        /// Initialize the communication channels used to communicate with the plugin.
        bool ConnectIpc()
        {
            // The lock object is read into a local once, so the same object is used for both
            // Monitor.Enter and Monitor.Exit.
            object tmpIPCLock = commandReceiverLock;
            bool lockTaken = false;
            try
            {
                // The ref lockTaken form lets the finally block release the monitor only if it was
                // really acquired, even if Enter is interrupted.
                Monitor.Enter(tmpIPCLock, ref lockTaken);

                // The flag makes setup run once, so repeated calls never create a second receiver
                // or attach the handlers twice; later calls only report the current connection
                // state.
                if (!commandReceiverInitialized)
                {
                    commandReceiver = new IPCEventReceiver<DICOMServiceIPCCommand>(IPCGlobals.DICOMServiceIPCCommandPipeName);
                    commandReceiver.OnReceived += new EventHandler<IPCEventReceivedArgs<DICOMServiceIPCCommand>>(OnCommandReceived);
                    commandReceiver.OnConnectedChanged += new EventHandler<Tuple<bool, string>>(OnCommandCompleted);
                    commandReceiver.OnException += new EventHandler<IPCEventExceptionArgs>(OnIpcEventException);
                    // The flag is set before Start, so a call that follows a throwing Start does
                    // not build a new receiver.
                    commandReceiverInitialized = true;
                    commandReceiver.Start();
                }
                // The returned value is whatever the receiver reports right now, so a first call
                // may return false while Start is still connecting.
                return commandReceiver.Connected;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(tmpIPCLock);
            }
        }

        /// <summary>
        /// Handles OnConnectedChanged: Item1 is the connected flag and Item2 the reason text, and
        /// both are logged at Debug level only.
        /// </summary>
        private void OnCommandCompleted(object sender, Tuple<bool, string> e)
        {
            string strMsg = "Subscription to IPCPluginCommandReceiver receiver failed, StatusCode=" + e.Item1.ToString() + ", ReasonPhrase=" + e.Item2;
            string strSource = "IPCPluginCommandReceiver_MessageError: " + (e.Item1 ? "Subscribed" : "NotSubscribed");

            // note that the MomentumService may not be running. We don't want to error on this.
            DLog(PelvoNo.Logging.LogLevel.Debug, strMsg, strMsg, strSource, DICOMEventType.LOG_ENTRY, true, null);
        }

        private void OnIpcEventException(object sender, IPCEventExceptionArgs e)
        {
            // Once IPC is disabled, receiver exceptions are dropped without logging.
            if (ipcDisabled)
                return;

            // The receiver's own message comes before HEADER_CHAR and the exception text after it,
            // the same split FlushErrorLog uses to cut a short message.
            string strMsg = "IPCPluginCommandReceiver exception: " + e.msg + Globals.HEADER_CHAR + e.ex.Message;

            // log exception and send to the server as an event
            DLog(PelvoNo.Logging.LogLevel.Warning, strMsg, strMsg, "IPCPluginCommandReceiver_MessageException", DICOMEventType.LOG_ENTRY, true, e.ex);
        }

        /// Received a IPC command from the plugin.
        private void OnCommandReceived(object sender, IPCEventReceivedArgs<DICOMServiceIPCCommand> e)
        {
            // Commands that arrive after IPC is disabled are ignored, not queued.
            if (ipcDisabled)
                return;
            try
            {
                // Any exception from command handling is caught here so it does not propagate back
                // into the receiver's event dispatch.
                CarryOutIPCCommand(e.Message);
            }
            catch (Exception ex)
            {
                // The whole command is serialized to JSON so the log shows which command failed.
                string strMsg = "IPCPluginCommandReceiver exception: " + JsonConvert.SerializeObject(e.Message).ToString() + Globals.HEADER_CHAR + ex.Message;
                // The inner exception message is appended straight after the outer one, with no
                // separator.
                if (ex.InnerException != null)
                    strMsg += ex.InnerException.Message;

                // log exception and send to the server as an event
                DLog(PelvoNo.Logging.LogLevel.Error, strMsg, strMsg, "IPCPluginCommandReceiver_Message", DICOMEventType.LOG_ENTRY, true, ex);
            }
        }

        /// <summary>
        /// Wraps AddLogRecord so a failure to record a log entry is only written to the local log
        /// and never reaches the caller.
        /// </summary>
        private void WriteLogEntry(string message, DateTime timestamp, bool notify, bool persist)
        {
            try
            {
                AddLogRecord(message, timestamp, notify, persist);
            }
            catch (Exception ex)
            {
                log.Error("WriteLogEntry failed: " + ex.Message);
            }
        }

        /// <summary>
        /// All text arguments default to empty strings, so callers pass only the fields that apply
        /// to the command they answer.
        /// </summary>
        void SendCommandResponse(IPCCommandType commandType, bool success, bool viewingArchive = false, string pluginMd5 = "", string msg = "",
            string errorMsg = "", string patNum = "", string stuNum = "", string serNum = "")
        {
            DICOMServiceIPCEvent<IPCCommandResponse> dicomSvcEvent;
            // The success flag picks both the event type and the fixed status text, and msg fills
            // both message slots of the event.
            DICOMEventType dicomEvent = success ? DICOMEventType.SUCCESS : DICOMEventType.Error;
            string strMsg = success ? Globals.IPC_EVENT_SUCCESS : Globals.IPC_EVENT_ERROR;

            dicomSvcEvent = DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(DateTime.Now, IPCEventType.CommandResponse, dicomEvent, strMsg, msg, msg, null,
                                new IPCCommandResponse()
                                {
                                    CommandType = commandType,
                                    Success = success,
                                    ErrorMsg = errorMsg,
                                    PatNum = patNum,
                                    StuNum = stuNum,
                                    SerNum = serNum,
                                    ViewingArchive = viewingArchive
                                });

            // send response
            if (eventSender.PushEvent(dicomSvcEvent))
            {
                // When the push result takes this branch, an error line is logged, with extra
                // detail only if the sender kept an exception message.
                string strError = "Failed to send IPC command response";
                if (String.IsNullOrEmpty(eventSender.LastExceptionMessage))
                    strError += " (no error details)";
                else
                {
                    // The five parts are joined in order: the base text, the channel-failure
                    // constant, the exception message passed through
                    // StringArrayToStringPHIReduction, HEADER_CHAR, then the raw exception
                    // message.
                    string[] strExceptionMsgs = new string[5];
                    strExceptionMsgs[0] = strError;
                    strExceptionMsgs[1] = Globals.IPC_CHANNEL_FAILURE;
                    strExceptionMsgs[2] = Globals.StringArrayToStringPHIReduction(new[] { eventSender.LastExceptionMessage });
                    strExceptionMsgs[3] = Globals.HEADER_CHAR.ToString();
                    strExceptionMsgs[4] = eventSender.LastExceptionMessage;
                    strError = String.Concat(strExceptionMsgs);
                }

                log.Error(strError);
            }
        }

        #region Common Methods
        /// Store all errors that have occurred in the database to view from the remote device.
        void FlushErrorLog(bool bLevelTrace = true, bool bLogEntry = true, bool bSendOnly = false)
        {
            // Queued lines take priority; the single last-error message is only used when the
            // queue is empty.
            if (PelvoNo.Constants.Globals.ErrorLog.Lines.Any())
            {
                LogLevel logLevel = LogLevel.Error;
                // With bLevelTrace every line is sent at Trace level; otherwise each line keeps
                // its own recorded level.
                if (bLevelTrace)
                    logLevel = LogLevel.Trace;

                int index;
                string strLineMessage;
                foreach (MomLogLine logLine in PelvoNo.Constants.Globals.ErrorLog.Lines)
                {
                    // The short message is the text before the first HEADER_CHAR; for example,
                    // "Disk full" followed by HEADER_CHAR and details gives "Disk full".
                    index = logLine.Text.IndexOf(Globals.HEADER_CHAR);
                    // IndexOf returns -1 when the character is absent, and 0 would give an empty
                    // message, so both fall back to the start of the text capped at MAX_SMALL.
                    if (index <= 0)
                    {
                        // just grab the length of up to the maximum size, cleaning up lines so size 
                        // meets the db table field requirement.
                        index = Math.Min(logLine.Text.Length, Globals.MAX_SMALL);
                    }

                    strLineMessage = logLine.Text.Substring(0, index);

                    if (!bLevelTrace)
                        logLevel = logLine.Level;

                    // In send-only mode the line goes to the Windows event log instead of DLog,
                    // built from the PHI-free text plus the outer and inner exception messages.
                    if (bSendOnly)
                    {
                        // only send errors, no need to store a remote event in the db
                        string strEventText = logLine.TextNoPHI;
                        if (logLine.Ex != null)
                        {
                            strEventText += Globals.HEADER_CHAR + logLine.Ex.Message;
                            if (logLine.Ex.InnerException != null)
                            {
                                strEventText += Globals.HEADER_CHAR + logLine.Ex.InnerException.Message;
                            }
                        }

                        // write an error to the local event log and skip sending this error to the database
                        EventLogEntryType eventEntryType;
                        // Only Error and Warning map to their own entry types; every other level,
                        // including Trace when bLevelTrace is set, becomes Information.
                        if (logLevel == LogLevel.Error)
                            eventEntryType = EventLogEntryType.Error;
                        else if (logLevel == LogLevel.Warning)
                            eventEntryType = EventLogEntryType.Warning;
                        else
                            eventEntryType = EventLogEntryType.Information;

                        WriteEventLog(strEventText, eventEntryType);
                        continue;
                    }

                    // send error event to remote device
                    DLog(logLevel, logLine.Text, logLine.TextNoPHI, strLineMessage, DICOMEventType.LOG_ENTRY, bLogEntry, logLine.Ex);
                }

                // Clear out the error list
                PelvoNo.Constants.Globals.ErrorLog.Clear();
            }
            // send last error to the plugin if defined
            else if (!String.IsNullOrEmpty(PelvoNo.Constants.Globals.strLastErrorMessage))
            {
                // The last-error fallback is always sent at Error level, whatever bLevelTrace
                // says.
                if (bSendOnly)
                {
                    // only send errors, no need to store remote event in the db
                    WriteEventLog(PelvoNo.Constants.Globals.strLastErrorMessage, EventLogEntryType.Error);
                }
                else
                {
                    // send error event to remote device
                    DLog(LogLevel.Error, PelvoNo.Constants.Globals.strLastErrorMessage, PelvoNo.Constants.Globals.strLastErrorMessage, "DumpErrorLogData()", DICOMEventType.LOG_ENTRY, bLogEntry, null);
                }
            }

            // The last error is reset on every call, including when nothing was flushed, so the
            // same message is not reported again.
            PelvoNo.Constants.Globals.SetLastError(string.Empty, string.Empty);
        }

        /// Dispose and stop services.
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit dispose, before the
            // base ServiceBase cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// Informs the User to stop the service properly
        void LogStartup()
        {
            // The same text is passed as both the full and the PHI-free message.
            DLog(LogLevel.Warning, "Please Stop the Service before Images load", "Please Stop the Service before Images load");
        }
        #endregion

        /// <summary>
        /// Holds one log entry as plain fields; Visible starts true for every new record.
        /// </summary>
        private class LogRecord
        {
            public string Message = string.Empty;
            /// <summary>
            /// DateTime.MinValue marks a record whose time has not been set.
            /// </summary>
            public DateTime Timestamp = DateTime.MinValue;
            public bool Notify;
            public bool Persist;
            public bool Visible = true;

            public LogRecord()
            {
            }

            /// <summary>
            /// Persist defaults to false when omitted.
            /// </summary>
            public LogRecord(string message, DateTime timestamp, bool notify, bool persist = false)
            {
                Message = message;
                Timestamp = timestamp;
                Notify = notify;
                Persist = persist;
                Visible = true;
            }

            /// <summary>
            /// Copies all five fields, so the copy's Visible matches the source instead of being
            /// reset to true.
            /// </summary>
            public LogRecord(LogRecord other)
            {
                Message = other.Message;
                Timestamp = other.Timestamp;
                Notify = other.Notify;
                Persist = other.Persist;
                Visible = other.Visible;
            }
        }
    }
}
