using System;
using System.Diagnostics;
using System.ServiceProcess;
using MomentumIPC;

namespace SolraNix
{
    /// <summary>
    /// The service's own constants: its name, the line break of event-log texts and the formats of
    /// its database error messages.
    /// </summary>
    public static class Constants
    {
        public const string SERVICE_NAME = PelvoNo.Constants.Globals.conHL7ServiceName;
        public static readonly string LINE_BREAK = Environment.NewLine;

        public static class Status
        {
            public const string ERR_CONNECTION_STRING_EX = "Unable to open the database connection: {0}";
            public const string ERR_DB_COMMAND_EX = "Database command failed: {0}, {1}";
        }
    }

    public partial class SolraNix : ServiceBase
    {
        /// <summary>
        /// The work step of each poll tick: the inbound files are copied.
        /// </summary>
        private static class ServiceStep
        {
            internal static void Invoke(SolraNix service)
            {
                service.TryProcessFiles();
            }
        }

        private static DateTime CreateEventId()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// OnStart could not queue the startup: the failure goes to the event log and the service stops.
        /// </summary>
        private void HandleStartFailure()
        {
            WriteEventLog(ServiceName + ": the startup could not be queued.", EventLogEntryType.Error);
            Stop();
        }

        /// <summary>
        /// The text of an event that could not be sent to the viewer.
        /// </summary>
        private static string GenerateLogMessage(DateTime dtEventTime, IPCEventType eventType, HL7ServiceEventType hl7EventType, string shortMessage, Exception ex)
        {
            return string.Format("{0} [{1}/{2}] {3}{4}", dtEventTime, eventType, hl7EventType, shortMessage, ex == null ? string.Empty : " - " + ex.Message);
        }
    }
}
