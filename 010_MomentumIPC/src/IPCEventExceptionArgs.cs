namespace MomentumIPC {
    /// <summary>
    ///     Event args
    /// </summary>
    public class IPCEventExceptionArgs : System.EventArgs {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IPCEventExceptionArgs(string msgArg, System.Exception exArg) : base() {
            // Both values are stored unchecked, so either the message or the exception may be null
            // for handlers.
            this.msg = msgArg;
            this.ex = exArg;
        }
        /// <summary>
        ///     Exception message
        /// </summary>
        public string msg;
        /// <summary>
        /// Exception
        /// </summary>
        public System.Exception ex;
    }
}
