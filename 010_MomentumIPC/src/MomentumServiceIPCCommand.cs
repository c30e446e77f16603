namespace MomentumIPC {

    /// <summary>
    ///     IPC Command used for commands/communication from Momentum and its child processes
    /// </summary>
    [System.Serializable]
    public sealed class MomentumServiceIPCCommand : MomentumIPCCommand {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <remarks>Only used for internal deserialization. Do not use...</remarks>
        private MomentumServiceIPCCommand() : base() {
            // CommandTime is stamped with local time when the object is built, so a deserialized
            // command holds its own creation time until the serialized value overwrites it.
            this.CommandTime = System.DateTime.Now;
            this.CommandType = IPCCommandType.None;
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public MomentumServiceIPCCommand(global::MomentumIPC.IPCCommandType cmdType = IPCCommandType.None) {
            // The timestamp is local time at construction, not the time the command is sent or
            // received.
            this.CommandTime = System.DateTime.Now;
            this.CommandType = cmdType;
        }

        /// <summary>
        ///     Create New.
        /// </summary>
        public static MomentumServiceIPCCommand CreateNewCmd(IPCCommandType cmdType = IPCCommandType.None) {
            // Built through the private constructor, so the time is stamped here and only the type
            // is set afterwards.
            MomentumServiceIPCCommand actCmd = new MomentumServiceIPCCommand();

            actCmd.CommandType = cmdType;
            return actCmd;
        }

        /// <summary>
        ///     Copy arg
        /// </summary>
        public void CopyFrom( MomentumServiceIPCCommand eventArg ) {
            // Only the time and type are copied; nothing else of the base command is carried over.
            this.CommandTime = eventArg.CommandTime;
            this.CommandType = eventArg.CommandType;
        }
    }
}
