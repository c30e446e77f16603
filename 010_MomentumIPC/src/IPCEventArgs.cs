namespace MomentumIPC {
    /// <summary>
    ///     Event args
    /// </summary>
    public class IPCEventReceivedArgs<TEvent> : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IPCEventReceivedArgs(TEvent messageArg, bool connectedArg = true) : base() {
            // Connected defaults to true, so a handler sees a live connection unless the raiser
            // passes false explicitly.
            this.Connected = connectedArg;
            this.Message = messageArg;
        }
        /// <summary>
        ///     Use to detect the connection by clients
        /// </summary>
        public bool Connected;
        /// <summary>
        ///     Event message
        /// </summary>
        public TEvent Message;
    }

    /// <summary>
    ///     Event args
    /// </summary>
    public class DICOMServiceIPCEventReceivedArgs<T> : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DICOMServiceIPCEventReceivedArgs(DICOMServiceIPCEvent<T> messageArg, bool connectedArg = true) : base() {
            // Same rule as the generic args: Connected is true unless the caller states otherwise.
            this.Connected = connectedArg;
            this.Message = messageArg;
        }
        /// <summary>
        ///     Use to detect the connection by clients
        /// </summary>
        public bool Connected;
        /// <summary>
        ///     Event message
        /// </summary>
        public DICOMServiceIPCEvent<T> Message;
    }

    /// <summary>
    ///     Event args
    /// </summary>
    public class MomentumServiceIPCEventReceivedArgs<T> : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public MomentumServiceIPCEventReceivedArgs(MomentumServiceIPCEvent<T> messageArg, bool connectedArg = true) : base() {
            // The message is stored as given, so a null event is passed on to handlers without a
            // check.
            this.Connected = connectedArg;
            this.Message = messageArg;
        }
        /// <summary>
        ///     Use to detect the connection by clients
        /// </summary>
        public bool Connected;
        /// <summary>
        ///     Event message
        /// </summary>
        public MomentumServiceIPCEvent<T> Message;
    }
    /// <summary>
    ///     Event args for a command
    /// </summary>
    public class MomentumServiceIPCCommandReceivedArgs : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public MomentumServiceIPCCommandReceivedArgs(MomentumServiceIPCCommand commandArg, bool connectedArg = true) : base() {
            // The command is kept by reference; a handler that changes it changes the sender's
            // object too.
            this.Connected = connectedArg;
            this.Command = commandArg;
        }
        /// <summary>
        ///     Use to detect the connection by clients
        /// </summary>
        public bool Connected;
        /// <summary>
        ///     Command received
        /// </summary>
        public MomentumServiceIPCCommand Command;
    }

    /// <summary>
    ///     Event args
    /// </summary>
    public class HL7ServiceIPCEventReceivedArgs<T> : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public HL7ServiceIPCEventReceivedArgs(HL7ServiceIPCEvent<T> messageArg, bool connectedArg = true) : base() {
            // Connected defaults to true and the message is stored without a null check.
            this.Connected = connectedArg;
            this.Message = messageArg;
        }
        /// <summary>
        ///     Use to detect the connection by clients
        /// </summary>
        public bool Connected;
        /// <summary>
        ///     Event message
        /// </summary>
        public HL7ServiceIPCEvent<T> Message;
    }
}
