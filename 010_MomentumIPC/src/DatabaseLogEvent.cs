using System;

namespace MomentumIPC {
    /// <summary>
    ///     IPC Event for Momentum related events 
    /// </summary>
    [System.Serializable]
    public sealed class DatabaseLogEvent<T> : MomentumIPCEvent<T> {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <remarks>Only used for internal deserialization. Do not use...</remarks>
        private DatabaseLogEvent() : base() {
        }
        /// <summary>
        ///     Create an event
        /// </summary>
        public static DatabaseLogEvent<T> CreateNewEvent( DateTime? eventTime = default( DateTime? ),
            IPCEventType eventType = IPCEventType.Connected, String strMessage = "" ) {
            // A null event time becomes local now at creation.
            DateTime dtEvent = eventTime.HasValue ? eventTime.Value : DateTime.Now;
            // Only the time, type and full message are set; the short message, no-PHI message,
            // exception and response keep their base defaults.
            DatabaseLogEvent<T> actEvent = new DatabaseLogEvent<T>() {
                EventTime = dtEvent,
                EventType = eventType,
                FullMessage = strMessage
            };
            return actEvent;
        }
        /// <summary>
        ///     Copy arg structure
        /// </summary>
        public void CopyFrom( DatabaseLogEvent<T> eventArg ) {
            // Copies all shared base fields by assignment; reference values such as the exception
            // end up shared with the source.
            EventTime = eventArg.EventTime;
            EventType = eventArg.EventType;
            ShortMessage = eventArg.ShortMessage;
            FullMessage = eventArg.FullMessage;
            FullMessageNoPHI = eventArg.FullMessageNoPHI;
            Exception = eventArg.Exception;
            CommandResponse = eventArg.CommandResponse;
        }
    }
}
