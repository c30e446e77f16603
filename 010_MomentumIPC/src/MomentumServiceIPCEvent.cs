/*
 * Defines a serializable event that adds a Momentum service event kind to the base
 * MomentumIPCEvent<T>, which carries a command response of type T. Instances come either from the
 * public constructor, which sets only the event kind and response, or from CreateNewEvent, which
 * fills every field. CopyFrom overwrites an existing instance's fields with those of another
 * event.
 */
using System;

namespace MomentumIPC
{
    /// <summary>
    /// Object describing a Momentum event sent between IPCServer and IPCClient
    /// </summary>
    /// <typeparam name="T">Command Response type</typeparam>
    [System.Serializable]
    public sealed class MomentumServiceIPCEvent<T> : MomentumIPCEvent<T>
    {
        #region Fields
        /// <summary>
        /// Backing store for ServiceEventType; the private constructor starts it at None.
        /// </summary>
        private MomentumServiceEventType _ServiceEventType;
        #endregion

        #region Properties
        /// <summary>
        /// Default Constructor
        /// </summary>
        private MomentumServiceIPCEvent()
        {
            _ServiceEventType = MomentumServiceEventType.None;
        }

        /// <summary>
        /// Constructor with initialization
        /// </summary>
        /// <param name="et"></param>
        public MomentumServiceIPCEvent(MomentumServiceEventType et, T cmdResp = default(T))
        {
            // Writes the field directly rather than through the property, so construction raises
            // no change notification.
            _ServiceEventType = et;
            CommandResponse = cmdResp;
        }

        /// <summary>
        /// Describes the content of the event
        /// </summary>
        public MomentumServiceEventType ServiceEventType
        {
            get
            {
                return _ServiceEventType;
            }

            set
            {
                // Assigning the current value raises nothing, so only a real change notifies
                // listeners of "ServiceEventType".
                if (value != _ServiceEventType)
                {
                    _ServiceEventType = value;
                    NotifyPropertyChanged("ServiceEventType");
                }
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a new instance of a Momentum Service IPC Event
        /// </summary>
        /// <returns>MomentumServiceIPCEvent populated with input info</returns>
        public static MomentumServiceIPCEvent<T> CreateNewEvent(
            DateTime? eventTime = null,
            IPCEventType eventType = IPCEventType.Connected,
            MomentumServiceEventType eventTypeService = MomentumServiceEventType.None,
            string strShortMessage = "",
            string strFullMessage = "",
            string strFullMessageNoPHI = "",
            Exception ex = null,
            T cmdResp = default(T))
        {
            DateTime eventTimeTemp;
            DateTime? eventTimeCopy = eventTime;
            // A null eventTime falls back to the local clock at the moment of the call.
            eventTimeTemp = eventTimeCopy.HasValue ? eventTimeCopy.Value : DateTime.Now;

            // The private constructor runs first and sets None, so when eventTypeService is None
            // the initializer's ServiceEventType assignment matches and raises no notification.
            return new MomentumServiceIPCEvent<T>()
            {
                EventTime = eventTimeTemp,
                EventType = eventType,
                ServiceEventType = eventTypeService,
                ShortMessage = strShortMessage,
                FullMessage = strFullMessage,
                FullMessageNoPHI = strFullMessageNoPHI,
                Exception = ex,
                CommandResponse = cmdResp,
            };
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="eventArg"></param>
        public void CopyFrom(MomentumServiceIPCEvent<T> eventArg)
        {
            // eventArg must not be null, since its members are read with no check. Fields are
            // assigned one by one through their property setters.
            EventTime = eventArg.EventTime;
            EventType = eventArg.EventType;
            ShortMessage = eventArg.ShortMessage;
            FullMessage = eventArg.FullMessage;
            FullMessageNoPHI = eventArg.FullMessageNoPHI;
            Exception = eventArg.Exception;
            ServiceEventType = eventArg.ServiceEventType;
            CommandResponse = eventArg.CommandResponse;
        }
        #endregion Methods
    }
}
