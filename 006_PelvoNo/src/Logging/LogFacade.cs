using System;
using System.Diagnostics;

namespace PelvoNo.Logging
{
    /// <summary>
    /// The library's log: each entry goes to the error log of Constants.Globals and to the trace
    /// listeners of the program.
    /// </summary>
    public static class Log
    {
        public static void Error(LogLevel logLevel, string strLogEntry, string strLogEntryNoPHI, Exception ex = null)
        {
            Constants.Globals.Log(logLevel, strLogEntry, strLogEntryNoPHI, ex);
            Trace.WriteLine(ex == null ? strLogEntry : strLogEntry + Environment.NewLine + ex, logLevel.ToString());
        }

        /// <summary>
        /// The log level of an IPC event: its warnings and errors as such, anything else as Info.
        /// </summary>
        public static LogLevel ToLogLevel(this MomentumIPC.IPCEventType eventType)
        {
            switch (eventType)
            {
                case MomentumIPC.IPCEventType.Warning:
                    return LogLevel.Warning;
                case MomentumIPC.IPCEventType.Error:
                case MomentumIPC.IPCEventType.ExceptionEvent:
                    return LogLevel.Error;
                default:
                    return LogLevel.Info;
            }
        }

        /// <summary>
        /// The text of a log line as MomLogLine.Print writes it: what follows its last tab.
        /// </summary>
        public static string GetFlanksFromSqlRecord(string strLogLine)
        {
            return strLogLine.Substring(strLogLine.LastIndexOf('\t') + 1).Trim();
        }
    }

    /// <summary>
    /// The same log under the name the media and DICOM-series code use, with a title in place of
    /// the exception where a caller gives one.
    /// </summary>
    public static class Common
    {
        public static void Log(LogLevel logLevel, string strLogEntry, string strLogEntryNoPHI, Exception ex = null)
        {
            PelvoNo.Logging.Log.Error(logLevel, strLogEntry, strLogEntryNoPHI, ex);
        }

        public static void Log(LogLevel logLevel, string strLogEntry, string strLogEntryNoPHI, string strTitle)
        {
            Constants.Globals.ErrorLog.Add(new MomLogLine(logLevel, strLogEntry, strLogEntryNoPHI, strTitle));
            Trace.WriteLine(strLogEntry, logLevel.ToString());
        }

        public static void Log(string strTitle, string strLogEntry)
        {
            Log(LogLevel.Error, strLogEntry, strLogEntry, strTitle);
        }
    }
}
