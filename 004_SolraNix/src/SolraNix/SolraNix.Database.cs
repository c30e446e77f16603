using System;
using System.Security;
using System.ServiceProcess;
using System.Diagnostics;

using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data;
using MySql.Data.MySqlClient;

using log4net;
using log4net.Util;

using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;

#nullable enable

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        #region Setup
        /// <summary>
        /// Return a stock database connection.
        /// </summary>
        /// <returns>The new connection.</returns>
        public DbConnection? GetDBConnection(bool bMaster = false)
        {
            string? strConn = GetDBConnString(bMaster);
            DbConnection? conn = null;
            bool bOK = true;

            try
            {
                // Select the correct type of database
                if (connectionMode == 0)
                {
                    conn = new SqlConnection(strConn);
                }
                else
                {
                    conn = new MySqlConnection(strConn);
                }
                
                conn.Open();
            }
            catch (Exception ex)
            {
                bOK = false;

                // An exception occured creating the connection
                string strMsg = string.Format(Constants.Status.ERR_CONNECTION_STRING_EX, ex.ToString());
                HLog(LogLevel.Error, strMsg, strMsg, ex: ex);
            }

            // A connection that was built but failed to open is closed and discarded. Callers only
            // ever receive an open connection or null.
            if (!bOK)
            {
                // Close the connection we created
                conn?.Close();
                conn = null;
            }

            return conn;

        } // End GetDBConnection

        /// <summary>
        /// Execute an SQL query against the SQL Database.
        /// </summary>
        /// <param name="strQuery">The query to be executed.</param>
        /// <returns>True on success.  False on error</returns>
        public bool RunQuery(string strQuery)
        {
            bool bResult = false;

            using DbConnection? conn = GetDBConnection(false);
            // GetDBConnection has already logged the failure, so this path returns false without
            // logging again.
            if (conn == null)
            {
                return bResult;
            }

            try
            {
                // The cast depends on connectionMode being unchanged since GetDBConnection chose
                // the connection type.
                if (connectionMode == 0)
                {
                    using SqlCommand cmd = new SqlCommand(strQuery, (SqlConnection)conn);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    using MySqlCommand cmd = new MySqlCommand(strQuery, (MySqlConnection)conn);
                    cmd.ExecuteNonQuery();
                }

                bResult = true;
            }
            catch (Exception ex)
            {
                string strMsg = string.Format(Constants.Status.ERR_DB_COMMAND_EX, strQuery, ex.ToString());
                HLog(LogLevel.Error, strMsg, strMsg, ex: ex);
            }

            return bResult;
        } // End Run query
        #endregion

        #region IPC
        private bool ConnectIpcSender()
        {
            lock (syncLock)
            {
                // The sender is created, and its handlers attached, only while ipcReady is false.
                // Repeat calls therefore reuse the existing sender and don't subscribe the
                // handlers twice.
                if (!ipcReady)
                {
                    ipcSender =
                        new IPCEventSender<HL7ServiceIPCEvent<IPCCommandResponse>>(
                            IPCGlobals.HL7ServiceIPCEventPipeName);
                    if (ipcSender != null)
                    {
                        // Setup event handlers
                        ipcSender.OnClientConnectedChanged += OnIpcStatusChanged;
                        ipcSender.OnReceived += OnIpcEventReceived;
                        ipcSender.OnException += OnIpcEventException;

                        ipcReady = true;
                    }
                }

                if (ipcReady && ipcSender != null)
                {
                    // dbReady follows the result of starting the pipe. Callers get false if the
                    // start fails, even when the sender exists.
                    dbReady = ipcSender.Start();
                }
                else
                {
                    dbReady = false;
                    // Clearing the sender here lets the next call attempt to create it again.
                    ipcSender = null;
                }

                return dbReady;
            }
        }

        /// <summary>
        /// Called when an event is received on the IPC pipe.
        /// This will be always called in a different thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnIpcEventReceived(object? sender,
            IPCEventReceivedArgs<HL7ServiceIPCEvent<IPCCommandResponse>> e)
        {
            var strMsgLog = "HL7ServiceEventSender.OnEventReceived";
            string strMsg = $"{strMsgLog}: EventType: [{e.Message.HL7EventType.ToString()}]{Environment.NewLine}Message: [{e.Message.ToString()}]";
            if (e.Message.HL7EventType == HL7ServiceEventType.LOG_ERROR)
            {
                logger?.Error(strMsg);
            } else if (e.Message.HL7EventType == HL7ServiceEventType.LOG_WARN)
            {
                logger?.Warn(strMsg);
            }
            else
            {
                logger?.Debug(strMsg);
            }
            // The HL7 text is logged as a separate entry at the same level as the event. This only
            // happens when the text is present.
            if (!string.IsNullOrEmpty(e.Message.FullMessage))
            {
                var HL7LogMsg = $"{strMsgLog}: HL7 Message: [{e.Message.FullMessage}]";
                if (e.Message.HL7EventType == HL7ServiceEventType.LOG_ERROR)
                {
                    logger?.Error($"{HL7LogMsg}");
                } else if (e.Message.HL7EventType == HL7ServiceEventType.LOG_WARN)
                {
                    logger?.Warn($"{HL7LogMsg}");
                }
                else
                {
                    logger?.Debug($"{HL7LogMsg}");
                }
            }
        }

        private void OnIpcEventException(object? sender, IPCEventExceptionArgs e)
        {
            // This runs on the pipe's own thread. It only logs, so a pipe exception never reaches
            // the service thread.
            logger?.Error($"Event exception: {e.ex.ToString()}");
        }

        private void OnIpcStatusChanged(object? sender, Tuple<bool, string> e)
        {
            string fnName = "OnIpcStatusChanged: ";
            bool bConnected = e.Item1;
            // Item1 is the connected state and Item2 the status text. Both are logged only at
            // debug level.
            string msg = $"{fnName}[{bConnected.ToString()}], [{e.Item2}]";
            logger?.Debug(msg);
        }

        private void DisconnectIpcSender()
        {
            // Shutdown named pipe communication
            lock (syncLock)
            {
                // ipcReady stays true after Stop. A later ConnectIpcSender therefore restarts the
                // same sender instead of creating a new one.
                if (ipcReady)
                {
                    if (ipcSender != null)
                    {
                        ipcSender.Stop();
                    }
                }

                dbReady = false;
            }
        }
        #endregion
        #region Status and Error Reporting
        /// <summary>
        /// Handles logging for HL7Service
        /// </summary>
        /// <param name="logLvl">The log value of the message (i.e. WARNING or INFO</param>
        /// <param name="fullMsg">The full message to log that may contain PHI (i.e. the HL7)</param>
        /// <param name="fullMsgNoPHI">The full message to log without PHI</param>
        /// <param name="shortMsg">A short message describing the issue for the event log or database</param>
        public void HLog(LogLevel logLvl, string fullMsg, string fullMsgNoPHI, string shortMsg = "", MomentumIPC.HL7ServiceEventType hl7EventType = HL7ServiceEventType.Unknown,
            bool bLogToDB = true, Exception? ex = null)
        {
            // Determine the msg that goes to the log
            string msg;
            // maskPhi only chooses the text for the file log. The event log always gets the no-PHI
            // text. The audit record gets both versions.
            if(maskPhi)
                msg = fullMsgNoPHI;
            else
                msg = fullMsg;
            // Get the current time
            DateTime dt = DateTime.Now;

            // This stays UNKNOWN only if the switch throws before assigning it. It is then passed
            // on to the audit record and the pipe.
            IPCEventType ipcEventType = IPCEventType.Unknown;
            // Attempt to log the event first
            try
            {
                // This leads to flat file logging
                switch (logLvl)
                {
                    case LogLevel.Error:
                        ipcEventType = IPCEventType.Error;
                        logger?.Error(msg);
                        break;
                    case LogLevel.Warning:
                        ipcEventType = IPCEventType.Warning;
                        logger?.Warn(msg);
                        break;
                    case LogLevel.Info:
                        ipcEventType = IPCEventType.Info;
                        logger?.Info(msg);
                        break;
                    case LogLevel.Debug:
                        ipcEventType = IPCEventType.Trace;
                        logger?.Debug(msg);
                        break;
                    // Unknown levels are treated like debug, both for the file log and for the IPC
                    // event type.
                    default:
                        ipcEventType = IPCEventType.Trace;
                        logger?.Debug(msg);
                        break;
                }
            }
            catch (Exception err)
            {
                // A failure in file logging is reported to the event log and does not stop the
                // database and pipe steps below.
                string errMsg = $"Error attempting to log to F/S, error message: {err.ToString()}";
                if (err.InnerException != null)
                    errMsg += Environment.NewLine + $"Inner exception: {err.InnerException.ToString()}";
                WriteEventLog(errMsg, EventLogEntryType.Error);
            }

            // If attempting to log failed, log to the event log that no flat file logging was computed
            if (logger == null)
            {
                EventLogEntryType entryType;
                if (logLvl == LogLevel.Error)
                    entryType = EventLogEntryType.Error;
                else if (logLvl == LogLevel.Warning)
                    entryType = EventLogEntryType.Warning;
                else
                    entryType = EventLogEntryType.Information;
                WriteEventLog(fullMsgNoPHI, entryType);
            }
            
            // return if there is no db utils
            if (String.IsNullOrEmpty(shortMsg) || momentumTools == null || momentumTools.m_DBUtils == null)
            {
                return;
            }

            // This flag decides only whether the event is posted to the IPC pipe. The audit
            // database write is decided by bLogToDB. Unless dbLogOverride is set, INFO messages
            // are not posted while the service is paused. All other levels are always posted.
            bool bLogToDBWithLogLvl = true;
            if (dbLogOverride == false)
            {
                if (logLvl == LogLevel.Info)
                {
                    if (isPaused)
                    {
                        bLogToDBWithLogLvl = false;
                    }
                }
                else
                {
                    bLogToDBWithLogLvl = true;
                }
            }

            try
            {
                // If the event type is user, try converting it from user event to a HL7 Service event type
                if (hl7EventType == HL7ServiceEventType.USER)
                {
                    // A USER event whose short message appears in the description map takes the
                    // mapped event type. Unmapped messages stay as USER.
                    if (IPCGlobals.HL7ServiceDescToEventMap.ContainsKey(shortMsg))
                    {
                        hl7EventType = IPCGlobals.HL7ServiceDescToEventMap[shortMsg];
                    }
                }

                // Clamp down the db messages to the max amounts supported
                string dbMessage;
                // Messages longer than 2096 characters are cut to their first 2048. For example, a
                // 3000-character message is stored as 2048 characters, while one of 2096 or fewer
                // is stored whole. The same rule applies to the no-PHI text.
                if(fullMsg.Length > 2096)
                    dbMessage = fullMsg.Substring(0, 2048);
                else
                    dbMessage = fullMsg;
                string dbMessageNoPHI;
                if (fullMsgNoPHI.Length > 2096)
                    dbMessageNoPHI = fullMsgNoPHI.Substring(0, 2048);
                else
                    dbMessageNoPHI = fullMsgNoPHI;

                if (bLogToDB)
                {
                    string exceptionToString = string.Empty;
                    if (ex != null)
                    {
                        exceptionToString = ex.ToString();
                        if (ex.InnerException != null)
                        {
                            exceptionToString += $"{Environment.NewLine}Inner Exception: {ex.InnerException.ToString()}";
                        }
                    }

                    bool dbLogResult = momentumTools.m_DBUtils.PushToHL7LogBuffer(dt, ipcEventType, hl7EventType, shortMsg, 
                        dbMessage, dbMessageNoPHI, exceptionToString);
                    if (!dbLogResult)
                    {
                        // A failed audit write dumps the collected error log, but not to the
                        // database whose write just failed.
                        DumpErrorLog(isPaused, false, maskPhi);
                    }
                }

                if (bLogToDBWithLogLvl)
                {
                    LogToViewer(dt, ipcEventType, hl7EventType,
                        shortMsg, dbMessage, dbMessageNoPHI, ex);
                }
            }
            catch (Exception exDB)
            {
                // The DB logging should not cause a crash of the service
                if (logger != null)
                {
                    EventLogEntryType entryType;
                    if (logLvl == LogLevel.Error)
                        entryType = EventLogEntryType.Error;
                    else if (logLvl == LogLevel.Warning)
                        entryType = EventLogEntryType.Warning;
                    else
                        entryType = EventLogEntryType.Information;
                    WriteEventLog(fullMsgNoPHI, entryType);
                }

                // The inner exception is appended explicitly so that it appears in the event log
                // entry as well.
                string errMsg = exDB.ToString();
                if (exDB.InnerException != null)
                {
                    errMsg += $"{Environment.NewLine}Inner Exception: {exDB.InnerException.ToString()}";
                }
                WriteEventLog($"DB Message failure - error message: {errMsg}", EventLogEntryType.Error);
            }

        } // End HLog
        #endregion
    } // End class
} // End namespace

#nullable restore
