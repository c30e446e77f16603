using System;

namespace MomentumIPC
{
    /// <summary>
    /// Factory class used to create IPC commands
    /// </summary>
    public static class MomentumIPCCommandFactory
    {
        /// <summary>
        /// Create a momentum service IPC command of type T (T must derive from MomentumIPCCommand)
        /// and derived from the default MomentumIPCCommand
        /// </summary>
        /// <typeparam name="T">MomentumIPCCommand type to create</typeparam>
        /// <returns>T deriving from MomentumIPCCommand (When T is MomentumIPCCommand, a DICOMServiceIPCCommand is created)</returns>
        public static T Create<T>() where T : MomentumIPCCommand, new()
        {
            // The base type is replaced by a concrete command because new T() would build a bare
            // MomentumIPCCommand; the substitute is a DICOMServiceIPCCommand already set to
            // DBGetPatientRecord with the current time.
            if (typeof(T) == typeof(MomentumIPCCommand))
            {
                // If IPC Command requested is the base type MomentumIPCCommand, return a valid DICOMServiceIPCCommand
                return (T)(object)DICOMServiceIPCCommand.CreateNewCmd(IPCCommandType.DBGetPatientRecord);
            }
            else
            {
                // For any derived T this uses its public parameterless constructor, so the caller
                // gets whatever defaults that type sets, not the DBGetPatientRecord default.
                return new T();
            }
        }
    }
    /// <summary>
    /// Object describing a DICOM event sent between IPCServer and IPCClient
    /// </summary>
    /// <typeparam name="T">Command Response type</typeparam>
    [System.Serializable]
    public sealed class DICOMServiceIPCEvent<T> : MomentumIPCEvent<T>
    {
        #region Fields
        /// <summary>
        /// Stored separately from the base event fields so the setter can raise change notification
        /// only when the value really differs.
        /// </summary>
        private DICOMEventType _DICOMEventType;
        #endregion

        #region Properties
        /// <summary>
        /// Default Constructor
        /// </summary>
        DICOMServiceIPCEvent()
        {
            // The private default constructor exists for CreateNewEvent's object initializer; the
            // event kind starts as None until that initializer sets it.
            _DICOMEventType = DICOMEventType.None;
        }

        /// <summary>
        /// Constructor with initialization
        /// </summary>
        /// <param name="et"></param>
        public DICOMServiceIPCEvent(DICOMEventType et, T cmdResp = default(T))
        {
            // The backing field is written directly here, so constructing an event never raises
            // DICOMEventType change notification.
            _DICOMEventType = et;
            CommandResponse = cmdResp;
        }

        /// <summary>
        /// Constructor with initialization of all fields
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ipcET"></param>
        /// <param name="cmdResp"></param>
        /// <param name="shortMsg"></param>
        /// <param name="fullMsg"></param>
        /// <param name="fullMsgNoPHI"></param>
        /// <param name="ex"></param>
        /// <param name="dicomET"></param>
        public DICOMServiceIPCEvent(DateTime dt, IPCEventType ipcET, T cmdResp, string shortMsg, string fullMsg, string fullMsgNoPHI, Exception ex, DICOMEventType dicomET)
        {
            // Unlike the two-argument constructor, this one assigns every value through its
            // property, so change notification may fire during construction.
            EventTime = dt;
            EventType = ipcET;
            CommandResponse = cmdResp;
            ShortMessage = shortMsg;
            FullMessage = fullMsg;
            FullMessageNoPHI = fullMsgNoPHI;
            Exception = ex;
            DICOMEventType = dicomET;
        }

        /// <summary>
        /// Interop Event type
        /// </summary>
        public DICOMEventType DICOMEventType
        {
            get
            {
                return _DICOMEventType;
            }

            set
            {
                // Assigning the same value is a no-op, which keeps CopyFrom and repeated
                // assignments from raising spurious change events.
                if (value != _DICOMEventType)
                {
                    _DICOMEventType = value;
                    NotifyPropertyChanged("DICOMEventType");
                }
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a new instance of a DICOM Service IPC eventt
        /// </summary>
        /// <returns>DICOMServiceIPCEvent populated with input info</returns>
        public static DICOMServiceIPCEvent<T> CreateNewEvent(
            DateTime? eventTime = null,
            IPCEventType eventType = IPCEventType.Connected,
            DICOMEventType eventTypeDICOM = DICOMEventType.None,
            string strShortMessage = "",
            string strFullMessage = "",
            string strFullMessageNoPHI = "",
            Exception ex = null,
            T cmdResp = default(T))
        {
            DateTime eventTimeTemp;
            // A null time means "now" in local time; a caller-supplied time is kept as given,
            // including its DateTimeKind.
            if (eventTime.HasValue)
            {
                eventTimeTemp = eventTime.Value;
            }
            else
            {
                eventTimeTemp = DateTime.Now;
            }

            // Properties are set in initializer order after the private constructor runs, so
            // DICOMEventType moves from None to the requested value through the notifying setter.
            return new DICOMServiceIPCEvent<T>()
            {
                EventTime = eventTimeTemp,
                EventType = eventType,
                DICOMEventType = eventTypeDICOM,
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
        public void CopyFrom(DICOMServiceIPCEvent<T> eventArg)
        {
            // Every field of the source is copied, including CommandResponse and Exception, which
            // are assigned by reference rather than cloned. A null eventArg throws
            // NullReferenceException.
            EventTime = eventArg.EventTime;
            EventType = eventArg.EventType;
            ShortMessage = eventArg.ShortMessage;
            FullMessage = eventArg.FullMessage;
            FullMessageNoPHI = eventArg.FullMessageNoPHI;
            Exception = eventArg.Exception;
            DICOMEventType = eventArg.DICOMEventType;
            CommandResponse = eventArg.CommandResponse;
        }
        #endregion Methods
    }
    /// <summary>
    /// Object describing a DICOM event sent between IPCServer and IPCClient
    /// </summary>
    [System.Serializable]
    public sealed class DICOMServiceIPCCommand : MomentumIPCCommand
    {
        #region BaseConstructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        DICOMServiceIPCCommand()
        {
            // The private constructor defaults to DBGetPatientRecord, whereas the public
            // constructor defaults to None; CreateNewCmd overwrites the type either way.
            this.CommandTime = DateTime.Now;
            this.CommandType = IPCCommandType.DBGetPatientRecord;
        }
        #endregion BaseConstructors

        /// <summary>
        /// Constructor with initialization
        /// </summary>
        /// <param name="cmdType"></param>
        public DICOMServiceIPCCommand(IPCCommandType cmdType = IPCCommandType.None)
        {
            this.CommandTime = DateTime.Now;
            this.CommandType = cmdType;
        }

        #region Methods
        /// <summary>
        /// Creates a new instance of a DICOM Service IPC Command
        /// </summary>
        /// <returns>DICOMServiceIPCCommand populated with input info</returns>
        public static DICOMServiceIPCCommand CreateNewCmd(IPCCommandType cmdType = IPCCommandType.None)
        {
            // CommandTime comes from the private constructor as the local time of creation; the
            // initializer then replaces the default command type, so an omitted argument yields
            // None.
            DICOMServiceIPCCommand eventToReturn = new DICOMServiceIPCCommand() { CommandType = cmdType };
            return eventToReturn;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="eventArg"></param>
        public void CopyFrom(DICOMServiceIPCCommand eventArg)
        {
            // The source's CommandTime is copied rather than refreshed, so a copied command keeps
            // its original creation time. A null eventArg throws NullReferenceException.
            this.CommandTime = eventArg.CommandTime;
            this.CommandType = eventArg.CommandType;
        }
        #endregion Methods
    }
}
