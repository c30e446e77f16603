/*
 * Handles commands arriving over IPC and sends the service's log messages to log4net, the Windows
 * event log, a service log buffer and IPC events. An alert command is copied into
 * CurrentIpcCommand, acknowledged, and handed to ProcessSeries on the thread pool. While that
 * field is set, a further alert is only logged, not processed. WriteLog is the common sink: it
 * writes locally first. Then, when a source name and dbUtils exist, it buffers a truncated record
 * and may push an IPC event through TrySendIpcEvent, which pushes under EventLock. Exceptions in
 * either logging stage are reported through LogEvent.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using log4net;
using LogicNP.CryptoLicensing;
using PelvoNo.Database;
using MomentumIPC;
using PelvoNo.Logging;
using System.Threading;
using PelvoNo.Utils;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        //Should make sure these functions return as quickly as possible.  i.e. Run the command in a background thread.
        private void HandleIpcCommand(MomentumServiceIPCCommand command)
        {
            // The command type is compared by integer value with the Ping and Pong values of
            // IPCServiceEventType, so a matching command returns at once with nothing logged or
            // answered.
            if ((int)command.CommandType == (int)IPCServiceEventType.Ping || (int)command.CommandType == (int)IPCServiceEventType.Pong)
            {
                return;
            }

            // Only SendAlert is acted on; any other command type falls through and returns without
            // a log entry.
            if (command.CommandType == IPCCommandType.SendAlert)
            {
                if (command.Params == null)
                {
                    string t = "Suppressed service log record received, source=" + command.CommandType.ToString();
                    WriteLog(LogLevel.Info, "ReceiveIPCCommand", t, t, MomentumServiceEventType.MomentumIPCCommand, false);
                    return;
                }

                // CurrentIpcCommand acts as a one-at-a-time gate: it stays set until ProcessSeries
                // clears it, and alerts arriving meanwhile reach the log line at the end instead
                // of being processed.
                if (CurrentIpcCommand == null)
                {
                    //Clone the object so it doesn't get modified on me.
                    MomentumServiceIPCCommand copy = new MomentumServiceIPCCommand();
                    copy.CopyFrom(command);
                    CurrentIpcCommand = copy;

                    string S = string.Concat(new string[] { "Decoded command: Alert PatNum=", command.Params.PatNum, ", TemplateNum=", command.Params.StuNum, ", AlertStatus=", command.Params.SerNum });
                    if (command.Params.ViewingArchive)
                        S = S + " [while ViewingArchive]";
                    else
                        S = S + " [while NOT ViewingArchive]";

                    //Send it back to master server (console).
                    WriteLog(LogLevel.Info, S, S, "ReceiveIPCCommand", MomentumServiceEventType.MomentumIPCCommand, false);

                    //This is your first response. Let the other end know you received it.
                    ThreadPool.QueueUserWorkItem(state => eventSender.PushEvent(MomentumServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(null, IPCEventType.CommandResponse, MomentumServiceEventType.MomentumIPCCommand, cmdResp: new IPCCommandResponse { CommandType = IPCCommandType.SendAlert, PatNum = command.Params.PatNum, StuNum = command.Params.StuNum, SerNum = command.Params.SerNum, ViewingArchive = command.Params.ViewingArchive, Success = true })));
                    // The series of the alert is processed in the background; ProcessSeries clears
                    // CurrentIpcCommand when it ends, so the next alert is taken.
                    ThreadPool.QueueUserWorkItem(state => ProcessSeries(copy.Params.PatNum, copy.Params.StuNum, copy.Params.SerNum, copy.Params.ViewingArchive, false));
                    return;
                }

                // Reached when an alert arrives while CurrentIpcCommand is still set; the alert is
                // dropped after this entry.
                string u = "Unknown command received!";
                WriteLog(LogLevel.Info, u, u, "ReceiveIPCCommand", MomentumServiceEventType.MomentumIPCCommand, false);
            }
        }

        /// <summary>
        /// Pushes one event to eventSender while holding EventLock, so concurrent WriteLog calls
        /// never push at the same time. With no sender it returns false without creating an event.
        /// </summary>
        private bool TrySendIpcEvent(DateTime serviceTimerTimeStamp, IPCEventType sev, MomentumServiceEventType type, string eventNotificationFrom, string txt, string txtNoPHI, Exception ex = null)
        {
            lock (EventLock)
            {
                if (eventSender == null)
                    return false;

                MomentumServiceIPCEvent<IPCCommandResponse> saei = MomentumServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(serviceTimerTimeStamp, sev, type, eventNotificationFrom, txt, txtNoPHI, ex, null);
                if (eventSender.PushEvent(saei))
                {
                    // The error text includes eventSender.IsRunning and LastExceptionMessage when
                    // a message is recorded, otherwise a fixed text.
                    string msg = "MomentumService";
                    if (string.IsNullOrEmpty(eventSender.LastExceptionMessage))
                        msg += ".ServiceTimerOnElapsed : The service failed to respond!";
                    else
                        msg = string.Concat(new string[] { msg, ".ServiceTimerOnElapsed : ", eventSender.IsRunning.ToString(), " ", eventSender.LastExceptionMessage });
                    log.Error(msg);

                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Replays every line of a MomLog through the main WriteLog, keeping each line's level,
        /// texts, title and exception, while the event type and log2EventViewer flag are shared by
        /// all lines.
        /// </summary>
        private void WriteLog(MomLog log, MomentumServiceEventType type = MomentumServiceEventType.MomentumIPCCommand, bool log2EventViewer = true)
        {
            foreach (var line in log.Lines)
            {
                WriteLog(line.Level, line.Text, line.TextNoPHI, line.Title, type, log2EventViewer, line.Ex);
            }
        }

        /// <summary>
        /// Writes a message to log4net first, or to the event log when log is null. Then, when
        /// eventNotificationFrom is non-empty and dbUtils exists, it writes to the service log
        /// buffer and possibly sends an IPC event. Exceptions from either stage are caught and
        /// reported to the event log, so the caller never sees them.
        /// </summary>
        private void WriteLog(LogLevel logLevel, string txt, string txtNoPHI, string eventNotificationFrom = "", MomentumServiceEventType type = MomentumServiceEventType.MomentumIPCCommand, bool log2EventViewer = true, Exception ex = null)
        {
            string s = txt;
            // While IsGlobalLockHeld, log4net gets the text without PHI; the buffer and IPC stages
            // below still receive both texts.
            if (IsGlobalLockHeld)
                s = txtNoPHI;

            // One timestamp is shared by the buffer record and the IPC event.
            var tmr = DateTime.Now;

            IPCEventType ev = IPCEventType.Info;

            try
            {
                switch (logLevel)
                {
                    case LogLevel.Info:
                    // Levels not listed are treated as Info.
                    default:
                        ev = IPCEventType.Info;
                        if (log != null)
                            log.Info(s, ex);
                        break;
                    case LogLevel.Warning:
                        ev = IPCEventType.Warning;
                        if (log != null)
                            log.Warn(s, ex);
                        break;
                    case LogLevel.Error:
                        ev = IPCEventType.Error;
                        if (log != null)
                            log.Error(s, ex);
                        break;
                    case LogLevel.Debug:
                        ev = IPCEventType.Debug;
                        if (log != null)
                            log.Debug(s, ex);
                        break;
                }
            }
            catch (Exception ee)
            {
                if (log != null)
                {
                    // If log4net throws, the text without PHI goes to the event log at the
                    // matching severity. A separate error entry then records the exception and
                    // inner exception messages.
                    EventLogEntryType elet = 0;
                    if (logLevel == LogLevel.Error)
                        elet = EventLogEntryType.Error;
                    else if (logLevel == LogLevel.Warning)
                        elet = EventLogEntryType.Warning;
                    else
                        elet = EventLogEntryType.Information;
                    LogEvent(txtNoPHI, elet);
                }

                string msg = ee.Message;

                if (ee.InnerException != null)
                {
                    msg = msg + " " + ee.InnerException.Message;
                }
                LogEvent("log4net : " + msg, EventLogEntryType.Error);
            }

            // Without a log4net logger the event log is the only local sink, and it always gets
            // txtNoPHI.
            if (log == null)
            {
                EventLogEntryType elet = 0;
                if (logLevel == LogLevel.Error)
                    elet = EventLogEntryType.Error;
                else if (logLevel == LogLevel.Warning)
                    elet = EventLogEntryType.Warning;
                else
                    elet = EventLogEntryType.Information;
                LogEvent(txtNoPHI, elet);
            }

            if (string.IsNullOrEmpty(eventNotificationFrom) || dbUtils == null)
                return;

            bool doit = true;

            try
            {
                // Outside debug mode only Info messages become IPC events, and only while the
                // scheduler is not running. For example, an Error in normal mode, or an Info while
                // IsSchedulerRunning, is buffered but not pushed. In debug mode every level is
                // pushed.
                if (!IsDebugMode)
                {
                    if (logLevel == LogLevel.Info)
                    {
                        if (IsSchedulerRunning)
                            doit = false;
                    }
                    else
                        doit = false;
                }

                // Only the default event type is replaced, and only when the source name is a key
                // in MomentumServiceEventMap; an explicitly passed type is kept.
                if (type == MomentumServiceEventType.MomentumIPCCommand)
                {
                    if (MomentumServiceEventMap.ContainsKey(eventNotificationFrom))
                        type = MomentumServiceEventMap[eventNotificationFrom];
                }

                // Both texts are cut to 255 characters for the buffer and the IPC event. A
                // 300-character text keeps its first 255, and null stays null.
                string cleansedLog = txt != null && txt.Length > 255 ? txt.Substring(0, 255) : txt;
                string cleansedLogNoPHI = txtNoPHI != null && txtNoPHI.Length > 255 ? txtNoPHI.Substring(0, 255) : txtNoPHI;
                // log2EventViewer decides whether the record goes to dbUtils' service log buffer.
                // The exception is reduced to its message plus the inner exception's message, or
                // an empty string when there is none.
                if (log2EventViewer)
                {
                    string exString = "";
                    if (ex != null)
                    {
                        exString = ex.Message;
                        if (ex.InnerException != null)
                        {
                            exString += " " + ex.InnerException.Message;
                        }
                    }

                    if (!dbUtils.PushToServiceLogBuffer(tmr, ev, type, eventNotificationFrom, cleansedLog, cleansedLogNoPHI, exString))
                    {
                        // A false result from the buffer push triggers DumpErrorLog with all three
                        // flags set.
                        DumpErrorLog(true, true, true);
                    }
                }

                if (doit)
                {
                    // The result is ignored; TrySendIpcEvent logs its own push failures.
                    TrySendIpcEvent(tmr, ev, type, eventNotificationFrom, cleansedLog, cleansedLogNoPHI, ex);
                }
            }
            catch (Exception ee)
            {
                if (log != null)
                {
                    EventLogEntryType elet = 0;
                    if (logLevel == LogLevel.Error)
                        elet = EventLogEntryType.Error;
                    else if (logLevel == LogLevel.Warning)
                        elet = EventLogEntryType.Warning;
                    else
                        elet = EventLogEntryType.Information;
                    LogEvent(txtNoPHI, elet);
                }

                string msg = ee.Message;

                if (ee.InnerException != null)
                {
                    msg = msg + " " + ee.InnerException.Message;
                }
                // The prefix tells a failure in the buffer, map lookup or IPC stage apart from the
                // log4net failure reported above.
                LogEvent("Failing to log: " + msg, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Writes straight to the service's EventLog with a caller-chosen event ID and category,
        /// bypassing log4net and the buffer.
        /// </summary>
        private void WriteEventLogEntry(string txt, EventLogEntryType eventLogEntryType, int eventID, short category)
        {
            EventLog.WriteEntry(txt, eventLogEntryType, eventID, category);
        }
    }
}
