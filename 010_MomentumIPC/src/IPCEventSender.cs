/*
 * Wraps a NamedPipeWrapper server so that typed event objects can be pushed to connected clients
 * and the caller is told of connects, disconnects, incoming messages and errors through its own
 * events. Start builds the server, applies a pipe ACL on Windows, wires the server's callbacks to
 * the private handlers and sets IsRunning. PushEvent and Stop act only while IsRunning is true.
 * Every failure path records LastException and a LastExceptionMessage starting with the pipe name,
 * then raises OnException, so callers can poll or subscribe.
 */
using NamedPipeWrapper;
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MomentumIPC
{
    public class IPCEventSender<TEvent> where TEvent : class
    {
        /// <summary>
        /// Created anew on each successful pass through Start and never cleared, so after Stop it
        /// still holds the stopped server until Start replaces it.
        /// </summary>
        NamedPipeServer<TEvent> NamedPipeServer;
        private bool _IsRunning;
        private Exception _LastException;
        private string _LastExceptionMessage;
        /// <summary>
        /// Kept non-empty: the constructor throws on empty input and the setter ignores it.
        /// </summary>
        private string _PipeName;

        /// <summary>
        /// Creates and preps the pipe using the NamedPipeServer class from the NamedPipeWrapper library
        /// </summary>
        /// <param name="PipeName"></param>
        public IPCEventSender(string PipeName)
        {
            if (string.IsNullOrEmpty(PipeName)) { throw new Exception("MomentumIPC.IPCEventSender.Constructor: Pipename can not be null or empty."); }
            this.PipeName = PipeName;
        }

        /// <summary>
        /// A flag used to determind if the NamedPipeServer instance is ready to send events.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this._IsRunning;
            }
            private set
            {
                this._IsRunning = value;
            }
        }

        /// <summary>
        /// Holds the LastException thrown by the Starter or Pusher
        /// </summary>
        public Exception LastException
        {
            get
            {
                return this._LastException;
            }
            private set
            {
                this._LastException = value;
            }
        }

        /// <summary>
        /// Holds the LastException message thrown by the Starter or Pusher
        /// </summary>
        public string LastExceptionMessage
        {
            get
            {
                return this._LastExceptionMessage;
            }
            private set
            {
                this._LastExceptionMessage = value;
            }
        }

        /// <summary>
        /// The named pipe name, to be shared with the reader
        /// </summary>
        public string PipeName
        {
            get
            {
                return this._PipeName;
            }
            // Empty or null values are dropped silently here, unlike the constructor, which
            // throws. A new name has no effect on a server that is already started; it is read
            // only when Start builds the server.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this._PipeName = value;
                }
            }
        }

        /// <summary>
        /// Event Handler to return true when our client has connected and false when it has disconnected
        /// </summary>
        public event EventHandler<Tuple<bool, string>> OnClientConnectedChanged;

        /// <summary>
        /// A EventHandler that will fire when the pipe server receives an event from the IPCEventReceiver
        /// </summary>
        public event EventHandler<IPCEventReceivedArgs<TEvent>> OnReceived;

        /// <summary>
        /// An Event Handler to return the class generated exceptions
        /// </summary>
        public event EventHandler<IPCEventExceptionArgs> OnException;

        /// <summary>
        /// Used to start the NamedPipeServer instance
        /// </summary>
        public bool Start()
        {

            // A second Start on a running instance is a no-op that reports success; after Stop,
            // IsRunning is false, so a fresh server is built.
            if (this.NamedPipeServer != null && this.IsRunning) { return true; }

            try
            {
                // Cleared first so that a failure anywhere below leaves the instance marked as not
                // running.
                this.IsRunning = false;
                // The pipe ACL (read and write for everyone, full control for the service's own
                // account) exists on Windows only; Mono on Linux refuses pipe ACLs.
                PipeSecurity PipeSecurity = null;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    PipeSecurity = new PipeSecurity();
                    SecurityIdentifier SecurityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    // SetAccessRule replaces any existing rule for the everyone SID, while the
                    // next line adds a separate full-control rule for the current user.
                    PipeSecurity.SetAccessRule(new PipeAccessRule(SecurityIdentifier, PipeAccessRights.Synchronize | PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    PipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
                }
                // PipeSecurity stays null on non-Windows platforms and is passed as null.
                this.NamedPipeServer = new NamedPipeServer<TEvent>(this.PipeName, PipeSecurity);
                // Handlers are attached before Start so that no early connect, message or error is
                // missed.
                this.NamedPipeServer.ClientConnected += OnPipeServerClientConnected;
                this.NamedPipeServer.ClientDisconnected += OnPipeServerClientDisconnected;
                this.NamedPipeServer.ClientMessage += OnPipeServerClientMessageReceived;
                this.NamedPipeServer.Error += OnPipeServerException;
                this.NamedPipeServer.Start();
                this.IsRunning = true;

            }
            catch (Exception e)
            {
                this.LastException = e;
                // Subscribers get this header-only text; the exception text is appended only after
                // OnException has been raised.
                this.LastExceptionMessage = string.Concat(this.PipeName, Environment.NewLine, this.ToString(), Environment.NewLine);
                var ExceptionEvent = this.OnException;
                if (ExceptionEvent != null) { ExceptionEvent(this, new IPCEventExceptionArgs(this.LastExceptionMessage, e)); }
                this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, e.ToString());
                if (e.InnerException != null)
                {
                    this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, e.InnerException.ToString());
                }
            }

            // IsRunning is true here only if every step in the try block finished.
            if (this.NamedPipeServer != null) { return this.IsRunning; }
            else { return false; }
        }

        /// <summary>
        /// An Event Handler to return the NamedPipeServer.OnError exceptions
        /// </summary>
        /// <param name="exception"></param>
        private void OnPipeServerException(Exception exception)
        {
            this.LastException = exception;
            // Runs on the server's Error callback, so it does not touch IsRunning; the server is
            // still treated as running.
            this.LastExceptionMessage = string.Concat(this.PipeName, Environment.NewLine, this.ToString(), Environment.NewLine, "NamedPipeServer.Error Exception");
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var ExceptionEvent = this.OnException;
            if (ExceptionEvent != null) { ExceptionEvent(this, new IPCEventExceptionArgs(this.LastExceptionMessage, exception)); }
            this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, exception.ToString());
            if (exception.InnerException != null)
            {
                this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, exception.InnerException.ToString());
            }
        }

        /// <summary>
        /// An EventHandler to returns any messages sent to the NamedPipeServer
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void OnPipeServerClientMessageReceived(NamedPipeConnection<TEvent, TEvent> connection, TEvent message)
        {
            var ReceivedEvent = this.OnReceived;
            // With no subscriber the received message is simply dropped.
            if (ReceivedEvent == null) { return; }
            ReceivedEvent(this, new IPCEventReceivedArgs<TEvent>(message, true));
        }

        /// <summary>
        /// An EventHandler that returns when the NamedPipeServer has lost and connection from a client
        /// </summary>
        /// <param name="connection"></param>
        private void OnPipeServerClientDisconnected(NamedPipeConnection<TEvent, TEvent> connection)
        {
            string ClientInformation = string.Empty;
            // Gives text such as "[Name/Id: pipe/3" for a connection named pipe with Id 3, and an
            // empty string when the connection is null.
            if (connection != null) { ClientInformation = String.Concat("[Name/Id: ", connection.Name, "/", connection.Id); }
            var ClientConnectedChanged = this.OnClientConnectedChanged;
            if (ClientConnectedChanged == null) { return; }
            // The disconnect is reported with false; the connect handler below sends true with the
            // same client text.
            ClientConnectedChanged(this, new Tuple<bool, string>(false, ClientInformation));
        }

        /// <summary>
        /// An EventHandler that returns when the NamedPipeServer has a connection to a client
        /// </summary>
        /// <param name="connection"></param>
        private void OnPipeServerClientConnected(NamedPipeConnection<TEvent, TEvent> connection)
        {
            string ClientInformation = string.Empty;
            if (connection != null) { ClientInformation = String.Concat("[Name/Id: ", connection.Name, "/", connection.Id); }
            var ClientConnectedChanged = this.OnClientConnectedChanged;
            if (ClientConnectedChanged == null) { return; }
            ClientConnectedChanged(this, new Tuple<bool, string>(true, ClientInformation));
        }

        /// <summary>
        /// Used to stop the NamedPipeServer instance
        /// </summary>
        public void Stop()
        {
            // Also returns when Start never succeeded, so Stop can be called at any time.
            if (!this.IsRunning) { return; }
            try
            {
                if (this.NamedPipeServer != null) { this.NamedPipeServer.Stop(); }
                // Left true if the server's Stop throws, so a later Stop call retries.
                this.IsRunning = false;
            }
            catch (Exception e)
            {
                this.LastException = e;
                // Unlike Start, the full exception text is built before OnException is raised, so
                // subscribers see it.
                this.LastExceptionMessage = string.Concat(this.PipeName, Environment.NewLine, this.ToString(), Environment.NewLine, "Exception: ", e.ToString());
                if (e.InnerException != null)
                {
                    this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, e.InnerException.ToString());
                }
                var ExceptionEvent = this.OnException;
                if (ExceptionEvent != null) { ExceptionEvent(this, new IPCEventExceptionArgs(LastExceptionMessage, e)); }
            }
        }

        /// <summary>
        /// Used to push events (messages) to the NamedPipeServer instance to send to the NamedPipeClient instance
        /// </summary>
        /// <param name="message"></param>
        public bool PushEvent(TEvent message)
        {
            // A stopped sender returns false before the null check, so a null message throws only
            // while running.
            if ((!this.IsRunning) || (this.NamedPipeServer == null)) { return false; }
            // The text passed is used as the parameter name of the ArgumentNullException, not as
            // its message.
            if (message == null) { throw new ArgumentNullException("The IPC message can not be null."); }
            bool ExceptionReturn = false;

            try
            {
                this.NamedPipeServer.PushMessage(message);
            }
            catch (Exception e)
            {
                ExceptionReturn = true;
                this.LastException = e;
                // The error is recorded without stopping the server or clearing IsRunning, so
                // later pushes are still tried.
                this.LastExceptionMessage = string.Concat(this.PipeName, Environment.NewLine, this.ToString(), Environment.NewLine, "Push event failed for: ", e.ToString());
                if (e.InnerException != null)
                {
                    this.LastExceptionMessage = String.Concat(this.LastExceptionMessage, Environment.NewLine, e.InnerException.ToString());
                }
                var ExceptionEvent = this.OnException;
                // Only the text passed to subscribers has the message's ToString appended;
                // LastExceptionMessage leaves it out.
                if (ExceptionEvent != null) { ExceptionEvent(this, new IPCEventExceptionArgs(string.Concat(this.LastExceptionMessage, Environment.NewLine, message.ToString()), e)); }
            }
            // This is true only when PushMessage threw, and false when the push went through
            // without an exception.
            return ExceptionReturn;
        }

    }
}
