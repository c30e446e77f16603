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
    }
}
