/*
 * Sends the service's diagnostics to three places: events pushed to a viewer through ipcSender,
 * entries in the Windows event log under the service's own name, and HLog calls for the lines
 * buffered in Globals.ErrorLog. DumpErrorLog drains that shared buffer. When the buffer is empty
 * it falls back to Globals.strLastErrorMessage instead. It clears both afterwards, so a second
 * call logs nothing new. Every WriteEventLog overload uses ServiceName as the event source, and
 * ConfigureLogging is where ServiceName is set. InitDBUtils hands the connection settings to
 * momentumTools.m_DBUtils, then tests them and connects.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Collections.Concurrent;
using System.Diagnostics;

using log4net;

using PelvoNo;
using PelvoNo.Constants;
using PelvoNo.Logging;
using MomentumIPC;

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        public bool LogToViewer(DateTime dtEventTime,
                                IPCEventType eventType, 
                                HL7ServiceEventType hl7EventType,
                                string shortMessage,
                                string fullMessage,
                                string fullMessageNoPHI,
                                Exception ex = null)
        {
            // Holding syncLock keeps the ipcSender check and the push together against any other
            // code that takes the same lock.
            lock (syncLock)
            {
                if (ipcSender == null)
                {
                    // A missing sender is the only case that returns false. When a sender exists,
                    // the method returns true whatever PushEvent returns.
                    return false;
                }
                else if (ipcSender.PushEvent(HL7ServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(dtEventTime, eventType, hl7EventType, shortMessage, fullMessage, fullMessageNoPHI, ex)))
                {
                    logger.Error("Momentum BCS Service: Failed to send Event: " + GenerateLogMessage(dtEventTime, eventType, hl7EventType, shortMessage, ex));
                }
            }

            return true;
        }

        /// <summary>
        /// The four overloads differ only in how much they pass on to EventLog.WriteEntry: event
        /// ID, category, entry type or just the text. All of them write under ServiceName as the
        /// source.
        /// </summary>
        private void WriteEventLog(string sMessage, EventLogEntryType eLogType, int nEventCode, short nCategoryCode)
        {
            System.Diagnostics.EventLog.WriteEntry(this.ServiceName, sMessage, eLogType, nEventCode, nCategoryCode);
        }

        private void WriteEventLog(string sMessage, EventLogEntryType eLogType, int nEventCode)
        {
            System.Diagnostics.EventLog.WriteEntry(this.ServiceName, sMessage, eLogType, nEventCode);
        }

        private void WriteEventLog(string sMessage, EventLogEntryType eLogType)
        {
            System.Diagnostics.EventLog.WriteEntry(this.ServiceName, sMessage, eLogType);
        }

        private void WriteEventLog(string sMessage)
        {
            System.Diagnostics.EventLog.WriteEntry(this.ServiceName, sMessage);
        }

        public bool InitDBUtils()
        {
            // The five settings are handed over first so that TestDBConn below tests exactly these
            // values.
            momentumTools.m_DBUtils.SetConnectInfo(dbServer, 
                                        dbName, 
                                        archivePath, 
                                        databaseName, 
                                        connectionState);

            var bGoodToGo = momentumTools.m_DBUtils.TestDBConn();

            // ConnectDBHelper is tried only after a successful test. A failed test returns false
            // without attempting it, and a failed helper connection also returns false.
            if (bGoodToGo)
            {
                bGoodToGo = momentumTools.m_DBUtils.ConnectDBHelper();
            }

            return bGoodToGo;
        }



        /// <summary>
        /// bErrors forces every line to LogLevel.Error; when it is false, each line keeps its own
        /// Level. bLogAsWindowsEvent sends the lines to the Windows event log instead of HLog, and
        /// in that case bLogToDB has no effect.
        /// </summary>
        public void DumpErrorLog(bool bErrors = true, bool bLogToDB = true, bool bLogAsWindowsEvent = false)
        {
            if (Globals.ErrorLog.Lines.Any())
            {
                var chosenLevel = LogLevel.Info;

                if (bErrors)
                {
                    chosenLevel = LogLevel.Error;
                }

                foreach (var line in Globals.ErrorLog.Lines)
                {
                    // sText is the line cut at its first newline, so the text "Timeout\nat X"
                    // gives "Timeout". Only this cut version goes to HLog as the fourth argument.
                    int crIndex = line.Text.IndexOf('\n');

                    if (crIndex <= 0) // not found (-1) or at the first position
                    {
                        // With no newline, or with a newline at position 0, the whole text is kept
                        // up to 10000 characters. A 12000-character line yields its first 10000
                        // and a 300-character line all 300. A newline found after position 10000
                        // is used as it is, without the cap.
                        if (line.Text.Length >= 10000)
                        {
                            crIndex = 10000;
                        }
                        else
                        {
                            crIndex = line.Text.Length;
                        }
                    }

                    string sText = line.Text.Substring(0, crIndex);

                    if (!bErrors)
                    {
                        chosenLevel = line.Level;
                    }

                    if (bLogAsWindowsEvent)
                    {
                        // Only the no-PHI text reaches the event log. The exception and its inner
                        // exception are appended on separate lines, and the full Text is never
                        // written there.
                        string sSummaryNoPHI = line.TextNoPHI;

                        if (line.Ex != null)
                        {
                            sSummaryNoPHI = sSummaryNoPHI + Constants.LINE_BREAK + line.Ex.ToString();

                            if (line.Ex.InnerException != null)
                            {
                                sSummaryNoPHI = sSummaryNoPHI + Constants.LINE_BREAK + line.Ex.InnerException.ToString();
                            }
                        }

                        EventLogEntryType eLogType;

                        // Error and Warning map to the matching entry types. Every other level,
                        // Info included, is written as Information.
                        if (chosenLevel == LogLevel.Error)
                        {
                            eLogType = EventLogEntryType.Error;
                        }
                        else if (chosenLevel == LogLevel.Warning)
                        {
                            eLogType = EventLogEntryType.Warning;
                        }
                        else
                        {
                            eLogType = EventLogEntryType.Information;
                        }

                        WriteEventLog(sSummaryNoPHI, eLogType);
                    }
                    else
                    {
                        // The full text, the no-PHI text and the cut summary all go to HLog
                        // together, with the event type fixed to Unknown and the line's own
                        // exception.
                        HLog(chosenLevel, line.Text, line.TextNoPHI, sText, HL7ServiceEventType.Unknown, bLogToDB, line.Ex);
                    }
                }

                // The buffer is cleared only after the loop. If a write throws partway through,
                // every line stays buffered, including the lines already written.
                Globals.ErrorLog.Clear();
            }
            else if (!string.IsNullOrEmpty(Globals.strLastErrorMessage))
            {
                // The same message fills all three text arguments, so the no-PHI and summary slots
                // carry the full text unchanged.
                HLog(LogLevel.Error, Globals.strLastErrorMessage, Globals.strLastErrorMessage, Globals.strLastErrorMessage, HL7ServiceEventType.Unknown, bLogToDB);
            }

            // This runs on both paths, including when the buffer had lines. The fallback message
            // is therefore never logged again on a later call.
            Globals.strLastErrorMessage = string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose(true). It is not disposed when
            // disposing is false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ConfigureLogging()
        {
            this.ServiceName = Constants.SERVICE_NAME;
        }
    }
}
