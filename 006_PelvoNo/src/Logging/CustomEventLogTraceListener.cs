/*
 * Routes trace output into a Windows event log, writing every message at one entry type fixed when
 * the listener is built. The constructors parse that type from a name and, for Error, Warning and
 * Information, set a matching source-level filter; Write and WriteLine then send non-empty text as
 * entries.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace PelvoNo.Logging {
    public class CustomEventLogTraceListener : TraceListener {
        EventLog _eventLog;
        readonly EventLogEntryType eventType;

        public CustomEventLogTraceListener(EventLog eventLog) {
            _eventLog = eventLog;
            // The level name comes from settings and must match an EventLogEntryType name, or
            // Enum.Parse throws; this overload always filters at Information whatever type was
            // parsed.
            eventType = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), AppSettings.LogLevelStr);
            Filter = new EventTypeFilter(SourceLevels.Information);
        }

        public CustomEventLogTraceListener(EventLog eventLog, string logType) {
            _eventLog = eventLog;
            eventType = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), logType);

            // Other entry types, such as the audit ones, leave Filter unset.
            if (eventType == EventLogEntryType.Error) {
                Filter = new EventTypeFilter(SourceLevels.Error);
            } else if (eventType == EventLogEntryType.Warning) {
                Filter = new EventTypeFilter(SourceLevels.Warning);
            } else if (eventType == EventLogEntryType.Information) {
                Filter = new EventTypeFilter(SourceLevels.Information);
            }
        }

        public CustomEventLogTraceListener(string logType) {
            // Both the log name and the source are the executing assembly's name.
            _eventLog = new EventLog(Assembly.GetExecutingAssembly().GetName().Name);
            _eventLog.Source = Assembly.GetExecutingAssembly().GetName().Name;
            eventType = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), logType);

            if (eventType == EventLogEntryType.Error) {
                Filter = new EventTypeFilter(SourceLevels.Error);
            } else if (eventType == EventLogEntryType.Warning) {
                Filter = new EventTypeFilter(SourceLevels.Warning);
            } else if (eventType == EventLogEntryType.Information) {
                Filter = new EventTypeFilter(SourceLevels.Information);
            }
        }

        public override void Write(string message) {
            if (!string.IsNullOrEmpty(message))
                _eventLog.WriteEntry(message, eventType);
        }

        public override void WriteLine(string message) {
            // Routing through Write keeps the appended newline in the entry text.
            Write(message + Environment.NewLine);
        }
    }
}
