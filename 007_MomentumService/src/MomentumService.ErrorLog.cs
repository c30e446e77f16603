/*
 * Sets up the service's three background workers and its log routing, and writes collected error
 * lines to the service log, the database or the Windows event log. The constructor builds the
 * workers, their signals and thread data, applies the service timeout, and gives one DBUtils
 * instance to the tools object. It also subscribes MomLogHandler so that tool messages reach
 * WriteLog. DumpErrorLog either takes a caller's log or copies the global error log, and only in
 * the second case does it reset the global log and the last-error text afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

using MomentumIPC;
using PelvoNo;
using PelvoNo.Constants;
using PelvoNo.Database;
using PelvoNo.Logging;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        public MomentumService()
        {
            // The workers, their signals (the upload pass waits on workerSignal first, so it starts
            // signalled), their thread data, and the lock of the IPC sender.
            UploadWorker = new BackgroundWorker();
            workerSignal = new AutoResetEvent(true);
            DownloadWorker = new BackgroundWorker();
            DownloadSignal = new AutoResetEvent(false);
            ArchiveWorker = new BackgroundWorker();
            ArchiveSignal = new AutoResetEvent(false);
            UploadThreadData = new SFTPUpload_ThreadData();
            DownloadThreadData = new SFTPDownload_ThreadData();
            EventLock = new object();

            ApplyServiceTimeout();

            dbUtils = new DBUtils();
            // The tools object gets the same DBUtils instance that the service holds, so both use
            // one database helper.
            momentumTools = new MomentumTools() { m_DBUtils = dbUtils };
            momentumTools.m_MomLogHandler += new MomLogEventHandler(MomLogHandler);

            UploadWorker.WorkerSupportsCancellation = true;
            UploadWorker.DoWork += new DoWorkEventHandler(UploadWork);
            UploadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnUploadCompleted);

            DownloadWorker.WorkerSupportsCancellation = true;
            DownloadWorker.DoWork += new DoWorkEventHandler(DoDownloadWork);
            DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);

            ArchiveWorker.WorkerSupportsCancellation = true;
            ArchiveWorker.DoWork += new DoWorkEventHandler(OnWorkerDoWork);
            ArchiveWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted2);
        }

        public void MomLogHandler(MomLogLine e)
        {
            // Every tool message is forwarded as an Information entry with database logging on,
            // keeping its level, both texts, title and exception.
            WriteLog(
                e.Level,
                e.Text,
                e.TextNoPHI,
                e.Title,
                MomentumServiceEventType.Information,
                true,
                e.Ex);
        }

        public void DumpErrorLog(MomLog ErrorLog, Boolean bErrors = true, Boolean bLogToDB = true, Boolean bLogAsWindowsEvent = false)
        {
            // Only reorders the arguments; because a log is passed in, the other overload leaves
            // the global error log and last error in place.
            DumpErrorLog(bErrors, bLogToDB, bLogAsWindowsEvent, ErrorLog);
        }

        public void DumpErrorLog(Boolean bErrors = true, Boolean bLogToDB = true, Boolean bLogAsWindowsEvent = false, MomLog ErrorLog = null)
        {
            // Stays true only when the global log is the source, and it gates both resets below.
            Boolean bClearAfterDump = false;
            if (ErrorLog == null)
            {
                bClearAfterDump = true;
                ErrorLog = new MomLog();
                if (Globals.ErrorLog.Lines.Any()) {
                    // The global lines are added to a fresh log, and the loop below reads that
                    // log.
                    ErrorLog.Lines.AddRange(Globals.ErrorLog.Lines);
                }
            }

            // With no lines, the last error message is reported instead: as a Warning event, or as
            // an Error-type entry with a placeholder title.
            if (!ErrorLog.Lines.Any()) {
                if (!String.IsNullOrEmpty(Globals.strLastErrorMessage)) {
                    if (bLogAsWindowsEvent) {
                        LogEvent(Globals.strLastErrorMessage, EventLogEntryType.Warning);
                    }
                    else {
                        WriteLog(
                            LogLevel.CUSTOM,
                            Globals.strLastErrorMessage,
                            Globals.strLastErrorMessage,
                            "<<<unknown>>>",
                            MomentumServiceEventType.Error,
                            bLogToDB,
                            null);
                    }
                }

                if (bClearAfterDump) {
                    Globals.SetLastError(String.Empty, String.Empty);
                }
                return;
            }

            try
            {
                // With bErrors true, level starts as Error and is only reassigned from lines that
                // are themselves Error, so every line is written as Error; with bErrors false,
                // each line gets its own level.
                LogLevel level = LogLevel.CUSTOM;

                if (bErrors)
                {
                    level = LogLevel.Error;
                }

                foreach (MomLogLine line in ErrorLog.Lines)
                {
                    // The title is the text before the first '['. If there is no '[' or it is at
                    // index 0, the title is capped at 128 characters. For example, "Upload failed
                    // [x.txt]" gives "Upload failed " (14 characters), and a 200-character text
                    // without '[' gives its first 128 characters.
                    Int32 TextDesiredLength = line.Text.IndexOf('[');
                    if (TextDesiredLength <= 0)
                    {
                        if (line.Text.Length >= 128)
                        {
                            TextDesiredLength = 128;
                        }
                        else
                        {
                            TextDesiredLength = line.Text.Length;
                        }
                    }

                    string textTitle = line.Text.Substring(0, TextDesiredLength);

                    if (!bErrors || line.Level == LogLevel.Error)
                    {
                        level = line.Level;
                    }

                    if (bLogAsWindowsEvent)
                    {
                        // Event-log messages use the PHI-free text, followed by the exception and
                        // its inner exception, each joined with "|" and a newline.
                        String sMessage = line.TextNoPHI;
                        if (line.Ex != null)
                        {
                            sMessage += "|" + Environment.NewLine + line.Ex.ToString();
                            if (line.Ex.InnerException != null)
                            {
                                sMessage += "|" + Environment.NewLine + line.Ex.InnerException.ToString();
                            }
                        }

                        // CUSTOM maps to SuccessAudit, Error maps to Error, and any other level
                        // stays Information.
                        EventLogEntryType ELET = EventLogEntryType.Information;

                        if (level == LogLevel.CUSTOM)
                        {
                            ELET = EventLogEntryType.SuccessAudit;
                        }
                        else if (level == LogLevel.Error)
                        {
                            ELET = EventLogEntryType.Error;
                        }

                        LogEvent(sMessage, ELET);
                    }
                    else
                    {
                        // The normal path passes both the full and the PHI-free text, so WriteLog
                        // decides which one goes where.
                        WriteLog(level, line.Text, line.TextNoPHI, textTitle, MomentumServiceEventType.Error, bLogToDB, line.Ex);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while dumping is reported as a Warning event prefixed "DumpErrorLog|"
                // and is not rethrown.
                String strException = e.ToString();
                if (e.InnerException != null)
                {
                    strException += "|" + Environment.NewLine + e.InnerException.ToString();
                }
                LogEvent("DumpErrorLog|" + strException, EventLogEntryType.Warning);
            }

            // This runs after the catch, so the global log is cleared even if a write failed
            // partway through the loop.
            if (bClearAfterDump)
            {
                Globals.ErrorLog.Clear();
                Globals.SetLastError("", "");
            }
        }
    }
}
