/*
 * Builds and copies IPC events for the HL7 service: each event carries the shared base fields plus
 * an HL7-specific event type. Events come from the public constructor or from CreateNewEvent,
 * which fills every field; CopyFrom overwrites an existing instance in place. Changing the HL7
 * type through its property raises a change notification.
 */
using System;

namespace MomentumIPC {
    /// <summary>
    ///     IPC Event for HL7 related events 
    /// </summary>
    [System.Serializable]
    public sealed class HL7ServiceIPCEvent<T> : MomentumIPCEvent<T> {
        private HL7ServiceEventType _HL7EventType;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <remarks>Only used for internal deserialization. Do not use...</remarks>
        private HL7ServiceIPCEvent()
            : base() {
            // Deserialized instances start at None so the type always holds a defined value before
            // any data is applied.
            this._HL7EventType = global::MomentumIPC.HL7ServiceEventType.None;
        }
        /// <summary>
        ///     Constructor
        /// </summary>
        public HL7ServiceIPCEvent( HL7ServiceEventType et, T cmdResp = default( T ) )
            : base() {
            this._HL7EventType = et;
            this.CommandResponse = cmdResp;
        }

        /// <summary>
        /// Event-specific data piped along in this event
        /// </summary>
        public HL7ServiceEventType HL7EventType {
            get {
                return _HL7EventType;
            }
            set {
                // Notification fires only on a real change; assigning None to a freshly built
                // instance raises nothing.
                if ( value != _HL7EventType ) {
                    _HL7EventType = value;
                    NotifyPropertyChanged( global::Momentum.Support.EmbeddedStringTable.ReadString( 3804 ) );
                }
            }
        }
        /// <summary>
        ///     Create an event
        /// </summary>
        public static HL7ServiceIPCEvent<T> CreateNewEvent( DateTime? eventTime = default( DateTime? ),
            IPCEventType eventType = IPCEventType.Connected, HL7ServiceEventType eventTypeHL7 = HL7ServiceEventType.None,
            String strShortMessage = "", String strFullMessage = "", String strFullMessageNoPHI = "", Exception ex = null, T cmdResp = default( T ) ) {
            // A null eventTime falls back to the local time at the moment of the call.
            DateTime dtEvent = eventTime.HasValue ? eventTime.Value : DateTime.Now;
            // The initializer runs after the private constructor set None, so HL7EventType
            // notifies only when eventTypeHL7 is not None.
            HL7ServiceIPCEvent<T> actEvent = new HL7ServiceIPCEvent<T>() {
                EventTime = dtEvent,
                EventType = eventType,
                HL7EventType = eventTypeHL7,
                ShortMessage = strShortMessage,
                FullMessage = strFullMessage,
                FullMessageNoPHI = strFullMessageNoPHI,
                Exception = ex,
                CommandResponse = cmdResp
            };

            return actEvent;
        }

        /// <summary>
        ///     Copy arg structure
        /// </summary>
        public void CopyFrom( HL7ServiceIPCEvent<T> eventArg ) {
            // A null eventArg throws NullReferenceException before any field is changed.
            EventTime = eventArg.EventTime;
            EventType = eventArg.EventType;
            ShortMessage = eventArg.ShortMessage;
            FullMessage = eventArg.FullMessage;
            FullMessageNoPHI = eventArg.FullMessageNoPHI;
            Exception = eventArg.Exception;
            // Assigned through the property, so listeners are notified when the copied type
            // differs.
            HL7EventType = eventArg.HL7EventType;
            CommandResponse = eventArg.CommandResponse;
        }
    }
}
