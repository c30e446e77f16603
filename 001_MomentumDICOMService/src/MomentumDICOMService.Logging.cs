/*
 * Routes one service log message to several sinks: an attached listener or else the Windows event
 * log, and, when a short message is given and the database utilities exist, a DB log buffer and an
 * IPC event sender. DLog picks the message variant and maps the service level to both an IPC event
 * type and a DICOMSharp level. It then cleans and shortens the text before handing it to the
 * buffer and to SendIpcEvent. Failures in the listener stage or the DB/IPC stage fall back to
 * event log entries instead of propagating. SendIpcEvent serializes use of the shared event sender
 * through ipcLock, and the WriteEventLog overloads forward straight to the service's EventLog.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using DICOMSharp;
using DICOMSharp.Logging;
using log4net;
using log4net.Core;
using LogicNP.CryptoLicensing;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogLevel = PelvoNo.Logging.LogLevel;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        #region LOGGING
        /// <summary>
        /// fullMsgNoPHI is the variant written to the event log, shortMsg gates the DB and IPC
        /// stages, and bLogToDB controls only the DB buffer push. Exceptions from the listener
        /// stage and from the DB/IPC stage are each caught inside this method, so none reach the
        /// caller from those stages.
        /// </summary>
        public void DLog(LogLevel logLvl, string fullMsg, string fullMsgNoPHI, string shortMsg = "", DICOMEventType dcmEventType = DICOMEventType.Unknown, bool bLogToDB = true, Exception excep = null)
        {
            string eventlogMsg;

            // With debugMode set, the PHI-free text is the one sent to the listener; otherwise the
            // full text is. If the chosen text is null or empty, the method returns before
            // touching any sink.
            if (debugMode)
            {
                eventlogMsg = fullMsgNoPHI;
            }
            else
            {
                eventlogMsg = fullMsg;
            }

            if (string.IsNullOrEmpty(eventlogMsg))
            {
                return;
            }

            // One UTC timestamp is taken up front so the DB buffer row and the IPC event carry the
            // same time.
            DateTime utcDateTime = DateTime.Now.ToUniversalTime();

            // varibles for logging to IPC
            IPCEventType ipcEventType;
            DICOMSharp.Logging.LogLevel ipcLogLevel;
            // FATAL becomes Error for IPC and ERROR for the listener; any level not listed here
            // becomes Unknown for IPC and INFO for the listener.
            switch (logLvl)
            {
                case LogLevel.VERBOSE:
                    ipcEventType = IPCEventType.VERBOSE;
                    ipcLogLevel = DICOMSharp.Logging.LogLevel.VERBOSE;
                    break;
                case LogLevel.Info:
                    ipcEventType = IPCEventType.Info;
                    ipcLogLevel = DICOMSharp.Logging.LogLevel.INFO;
                    break;
                case LogLevel.Warning:
                    ipcEventType = IPCEventType.Warning;
                    ipcLogLevel = DICOMSharp.Logging.LogLevel.WARNING;
                    break;
                case LogLevel.FATAL:
                    ipcEventType = IPCEventType.Error;
                    ipcLogLevel = DICOMSharp.Logging.LogLevel.ERROR;
                    break;
                default:
                    ipcEventType = IPCEventType.Unknown;
                    ipcLogLevel = DICOMSharp.Logging.LogLevel.INFO;
                    break;
            }

            // When the listener call succeeds, nothing is written to the event log in this stage;
            // the event log is used here only if the listener throws or no listener is attached.
            if (logListener != null)
            {
                try
                {
                    logListener.eventListHandler(ipcLogLevel, eventlogMsg);
                }
                catch (Exception ex)
                {
                    // Log to server log
                    EventLogEntryType eventLogEntryType;
                    // Levels are compared by integer value: Info maps to Information, Warning to
                    // Warning, and every other level, VERBOSE and FATAL included, maps to Error.
                    if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Info)
                    {
                        eventLogEntryType = EventLogEntryType.Information;
                    }
                    else if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Warning)
                    {
                        eventLogEntryType = EventLogEntryType.Warning;
                    }
                    else
                    {
                        // error and verbose (probably) messages
                        eventLogEntryType = EventLogEntryType.Error;
                    }
                    this.WriteEventLog(fullMsgNoPHI, eventLogEntryType);

                    // log the inner exception once via event viewer
                    string errMsg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        errMsg = errMsg + ". InnerException: " + ex.InnerException.Message;
                    }
                    // The second entry is a warning that joins the listener's exception message,
                    // plus its inner exception message one level deep, with the message that was
                    // being logged.
                    eventlogMsg = "Error logging to the event log: " + errMsg + ". " + eventlogMsg;
                    this.WriteEventLog(eventlogMsg, EventLogEntryType.Warning);
                }
            }
            else
            {
                EventLogEntryType eventLogEntryType;
                if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Info)
                {
                    eventLogEntryType = EventLogEntryType.Information;
                }
                else if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Warning)
                {
                    eventLogEntryType = EventLogEntryType.Warning;
                }
                else
                {
                    // error and verbose (probably) messages
                    eventLogEntryType = EventLogEntryType.Error;
                }
                // Without a listener, the PHI-free text is what reaches the event log here,
                // whatever debugMode says.
                this.WriteEventLog(fullMsgNoPHI, eventLogEntryType);
            }

            // The DB and IPC stages run only when shortMsg is non-empty and the whole chain
            // Database, momentumTools, m_DBUtils is non-null.
            if (!string.IsNullOrEmpty(shortMsg) && this.Database != null && Database.momentumTools != null && Database.momentumTools.m_DBUtils != null)
            {
                // by default we will only log warnings (ipc) or warnings lower (db)
                bool logToIPC = false;
                // Every non-VERBOSE level goes to IPC unless ipcDisabled is set; VERBOSE goes only
                // when DICOMDB.LOG_VERBOSE_TO_DB is also set.
                if (!ipcDisabled)
                {
                    if ((int)logLvl == (int)LogLevel.VERBOSE)
                    {
                        if (DICOMDB.LOG_VERBOSE_TO_DB)
                        {
                            logToIPC = true;
                        }
                    }
                    else
                    {
                        logToIPC = true;
                    }
                }

                try
                {
                    //don't allow an element to have a DICOMEventType of anything but UNKNOWN unless
                    //the UI knows it's associated with a certain pipe
                    if (dcmEventType == DICOMEventType.Unknown)
                    {
                        // An Unknown event type is replaced by the entry that
                        // IPCGlobals.DICOMDescToEventMap holds for shortMsg; a type passed in by
                        // the caller is never overwritten.
                        if (IPCGlobals.DICOMDescToEventMap.ContainsKey(shortMsg))
                        {
                            dcmEventType = IPCGlobals.DICOMDescToEventMap[shortMsg];
                        }
                    }
                    //get rid of the Filesystem:\\ in the location
                    string replStr = "Filesystem:\\";

                    // These clean-ups touch fullMsg only. For example, Filesystem:\D:\\img\\1.dcm
                    // first loses the Filesystem:\ prefix and then has each doubled backslash
                    // collapsed, giving D:\img\1.dcm.
                    if (fullMsg.Length > replStr.Length)
                    {
                        fullMsg = fullMsg.Replace(replStr, "");
                    }

                    //replace tabs
                    if (fullMsg.Length > 2)
                    {
                        fullMsg = fullMsg.Replace("\t", "");
                    }

                    //some messages use doubles '\\' for separation - switch this to single
                    if (fullMsg.Length > 4)
                    {
                        fullMsg = fullMsg.Replace("\\\\", "\\");
                    }

                    // ASCII encoding yields one byte per character, so the byte count equals the
                    // string length and Substring(0, 300) stays in range. A 450-character message
                    // becomes its first 300 characters plus "...", 303 in all.
                    byte[] byteArray = Encoding.ASCII.GetBytes(fullMsg);

                    if (byteArray.Length > 300)
                    {
                        fullMsg = fullMsg.Substring(0, 300) + "...";
                    }

                    byte[] byteArray2 = Encoding.ASCII.GetBytes(fullMsgNoPHI);

                    if (byteArray2.Length > 300)
                    {
                        fullMsgNoPHI = fullMsgNoPHI.Substring(0, 300) + "...";
                    }

                    if (bLogToDB)
                    {
                        // Only the exception message and its immediate inner exception message are
                        // kept; deeper inner exceptions and stack traces are not recorded.
                        string ExceptionOrInnermostException = String.Empty;
                        if (excep != null)
                        {
                            ExceptionOrInnermostException = excep.Message;
                            if (excep.InnerException != null)
                            {
                                ExceptionOrInnermostException =
                                    ExceptionOrInnermostException + ". InnerException: " +
                                    excep.InnerException.Message;
                            }
                        }

                        // A false return from the buffer push leads to one VERBOSE DLog call. That
                        // call passes bLogToDB false, so it cannot push to the buffer again and
                        // recurse further.
                        if (!Database.momentumTools.m_DBUtils.PushToDICOMLogBuffer(utcDateTime, ipcEventType, dcmEventType, shortMsg,
                            fullMsg, fullMsgNoPHI, ExceptionOrInnermostException))
                        {
                            DLog(LogLevel.VERBOSE, "DL() possible DB issues - attempting to get new connection and retry the log insert", "DL() possible DB issues - attempting to get new connection and retry the log insert", "DBCONFIG", DICOMEventType.DBCONFIG, false);
                        }

                    }

                    if (logToIPC)
                    {
                        // The send result is not used here.
                        bool ret = SendIpcEvent(utcDateTime, ipcEventType, dcmEventType, shortMsg,
                                fullMsg, fullMsgNoPHI, excep);
                    }
                }
                catch (Exception ex)
                {
                    // Log to server log
                    if (logListener != null)
                    {
                        // Inside this catch, the original message goes to the event log only when
                        // a listener exists, because without one it was already written above. A
                        // warning carrying the exception text follows in both cases.
                        EventLogEntryType eventLogEntryType;
                        if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Info)
                        {
                            eventLogEntryType = EventLogEntryType.Information;
                        }
                        else if ((int)logLvl == (int)PelvoNo.Logging.LogLevel.Warning)
                        {
                            eventLogEntryType = EventLogEntryType.Warning;
                        }
                        else
                        {
                            // error and verbose (probably) messages
                            eventLogEntryType = EventLogEntryType.Error;
                        }
                        this.WriteEventLog(fullMsgNoPHI, eventLogEntryType);
                    }

                    string errMsg = ex.Message;

                    if (ex.InnerException != null)
                    {
                        errMsg = errMsg + ". InnerException: " + ex.InnerException.Message;
                    }

                    eventlogMsg = "Error writing to DICOM DB: " + errMsg;
                    this.WriteEventLog(eventlogMsg, EventLogEntryType.Warning);
                }
            }
        }

        /// <summary>
        /// Writes log event to IPC event sender.
        /// </summary>
        private bool SendIpcEvent(DateTime dateTime, IPCEventType ipcEventType, DICOMEventType dcmEventType, string shortMsg, string longMessage, string longMessageNoPHI, Exception excep = null)
        {
            // Every call shares ipcLock, so pushes to eventSender from different threads are
            // serialized. Passing lockTaken to Monitor.Enter lets the finally block call Exit only
            // for a lock that was actually acquired.
            var locker = ipcLock;
            bool lockTaken = false;
            try
            {
                // Enter waits until the lock is free; the finally block
                // releases the lock only if it was taken.
                Monitor.Enter(locker, ref lockTaken);

                // If no sender is set, the method returns false without building an event.
                if (eventSender == null)
                {
                    return false;
                }

                // The event is built from the same fields DLog writes to the DB buffer, plus the
                // exception, and is pushed while the lock is held.
                var ret = eventSender.PushEvent(DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(dateTime, ipcEventType, dcmEventType, shortMsg,
                                    longMessage, longMessageNoPHI, excep));

                // A failed push is recorded in the log4net log.
                if (ret)
                {
                    log.Error("Unable to send logResult: " + JsonConvert.SerializeObject(ret));
                    return false;
                }
                return true;

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(locker);
                }
            }
        }

        /// <summary>
        /// These overloads differ only in how many arguments they forward to EventLog.WriteEntry;
        /// DLog uses the message-and-type form.
        /// </summary>
        private void WriteEventLog(string message, EventLogEntryType entryType, int eventId, short category)
        {
            this.EventLog.WriteEntry(message, entryType, eventId, category);
        }

        private void WriteEventLog(string message, EventLogEntryType entryType, int eventId)
        {
            this.EventLog.WriteEntry(message, entryType, eventId);
        }

        private void WriteEventLog(string message, EventLogEntryType entryType)
        {
            this.EventLog.WriteEntry(message, entryType);
        }

        private void WriteEventLog(string message)
        {
            this.EventLog.WriteEntry(message);
        }
        #endregion -- LOGGING
    }
}
