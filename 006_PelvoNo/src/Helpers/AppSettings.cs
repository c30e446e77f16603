using System.Configuration;

namespace PelvoNo
{
    /// <summary>
    /// Settings of the running program, from its configuration file.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// The "LogLevel" setting: the EventLogEntryType name that log entries take, Information
        /// when unset.
        /// </summary>
        public static string LogLevelStr
        {
            get { return ConfigurationManager.AppSettings["LogLevel"] ?? "Information"; }
        }
    }
}
