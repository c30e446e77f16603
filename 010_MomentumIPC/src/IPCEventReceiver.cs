/*
 * Wraps a typed named-pipe client so a caller can connect to a pipe server by name, receive TEvent
 * messages and push TEvent messages back, with all outcomes reported through three events. Start
 * creates the client, attaches its message, error and disconnect callbacks, and starts it. Those
 * callbacks then update Connected, LastException and LastExceptionMessage, and raise
 * OnConnectedChanged, OnReceived or OnException. Connected becomes true only when a first message
 * arrives, not when the pipe opens, and becomes false on disconnect. PushEvent and Stop act only
 * after a successful Start.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using NamedPipeWrapper;
using System.Collections.Generic;
using System.Threading;

namespace MomentumIPC
{
    /// <summary>
    /// TEvent is restricted to reference types, and the same type is used for messages in both
    /// directions.
    /// </summary>
    public class IPCEventReceiver<TEvent> where TEvent : class
    {
        private bool __Started;
        private bool __Connected;
        private Exception __LastException;
        private string __LastExceptionMessage;
        /// <summary>
        /// This field is non-null from a successful Start onward. Start treats a non-null value as
        /// already started and refuses a second start, and Stop leaves the field set.
        /// </summary>
        private NamedPipeClient<TEvent> m_objNamedPipeClient = null;
        private String __PipeName;
        private EventHandler<Tuple<bool,string> > _OnConnectedChangedHandler;
        private EventHandler<IPCEventReceivedArgs<TEvent>> _OnReceivedHandler;
        private EventHandler<IPCEventExceptionArgs> _OnExceptionHandler;


        /// <summary>
        /// Null, empty or whitespace-only names are rejected by throwing a plain Exception. The
        /// name is only used later, when Start creates the client.
        /// </summary>
        public IPCEventReceiver(string PipeName)
        {
            if (string.IsNullOrWhiteSpace(PipeName))
            {
                throw new Exception("PipeName cannot be null or empty string");
            }

            __PipeName = PipeName;
        }

        public bool Started { get => __Started;  private set => __Started = value; }
        public bool Connected { get => __Connected; private set => __Connected = value; }
        public Exception LastException { get => __LastException; private set => __LastException = value; }
        public string LastExceptionMessage { get => __LastExceptionMessage; private set => __LastExceptionMessage = value; }

        public string PipeName
        {
            get => __PipeName;
            // Invalid names are silently ignored, so the previous name stays. A change only
            // affects the next client that Start creates.
            set
            {
                if (string.IsNullOrWhiteSpace(value) == false)
                {
                    __PipeName = value;
                }
            }
        }

        /// <summary>
        /// Each accessor below uses a compare-and-swap loop instead of a lock. It builds the
        /// combined or reduced delegate from the value it read, and if another thread replaced the
        /// field meanwhile, CompareExchange returns that newer value and the loop retries from it.
        /// The Tuple carries the new connected state and a server description, which is empty when
        /// the connection object is null.
        /// </summary>
        public event EventHandler<Tuple<bool,string> > OnConnectedChanged
        {
            add
            {
                EventHandler<Tuple<bool, string>> handler = _OnConnectedChangedHandler;
                EventHandler<Tuple<bool, string>> previous;
                do
                {
                    previous = handler;
                    EventHandler<Tuple<bool, string>> newHandler = (EventHandler<Tuple<bool, string>>)EventHandler<Tuple<bool, string>>.Combine(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnConnectedChangedHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
            remove
            {
                EventHandler<Tuple<bool, string>> handler = _OnConnectedChangedHandler;
                EventHandler<Tuple<bool, string>> previous;
                do
                {
                    previous = handler;
                    EventHandler<Tuple<bool, string>> newHandler = (EventHandler<Tuple<bool, string>>)EventHandler<Tuple<bool, string>>.Remove(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnConnectedChangedHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
        }

        public event EventHandler<IPCEventReceivedArgs<TEvent>> OnReceived
        {
            add
            {
                EventHandler<IPCEventReceivedArgs<TEvent>> handler = _OnReceivedHandler;
                EventHandler<IPCEventReceivedArgs<TEvent>> previous;
                do
                {
                    previous = handler;
                    EventHandler<IPCEventReceivedArgs<TEvent>> newHandler = (EventHandler<IPCEventReceivedArgs<TEvent>>)EventHandler<IPCEventReceivedArgs<TEvent>>.Combine(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnReceivedHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
            remove
            {
                EventHandler<IPCEventReceivedArgs<TEvent>> handler = _OnReceivedHandler;
                EventHandler<IPCEventReceivedArgs<TEvent>> previous;
                do
                {
                    previous = handler;
                    EventHandler<IPCEventReceivedArgs<TEvent>> newHandler = (EventHandler<IPCEventReceivedArgs<TEvent>>)EventHandler<IPCEventReceivedArgs<TEvent>>.Remove(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnReceivedHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
        }

        public event EventHandler<IPCEventExceptionArgs> OnException
        {
            add
            {
                EventHandler<IPCEventExceptionArgs> handler = _OnExceptionHandler;
                EventHandler<IPCEventExceptionArgs> previous;
                do
                {
                    previous = handler;
                    EventHandler<IPCEventExceptionArgs> newHandler = (EventHandler<IPCEventExceptionArgs>)EventHandler<IPCEventExceptionArgs>.Combine(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnExceptionHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
            remove
            {
                EventHandler<IPCEventExceptionArgs> handler = _OnExceptionHandler;
                EventHandler<IPCEventExceptionArgs> previous;
                do
                {
                    previous = handler;
                    EventHandler<IPCEventExceptionArgs> newHandler = (EventHandler<IPCEventExceptionArgs>)EventHandler<IPCEventExceptionArgs>.Remove(previous, value);
                    handler = Interlocked.CompareExchange(ref _OnExceptionHandler, newHandler, previous);
                } while (!ReferenceEquals(handler, previous));
            }
        }

        /// <summary>
        /// If a client already exists, this returns false and does nothing. Otherwise both flags
        /// are reset and the three callbacks are attached before the client starts, so no early
        /// callback is missed. The result is true only if creating and starting the client did not
        /// throw.
        /// </summary>
        public bool Start()
        {
            if (m_objNamedPipeClient != null)
            {
                return false;
            }

            try
            {
                Started = false;
                Connected = false;

                m_objNamedPipeClient = new NamedPipeClient<TEvent>(PipeName);
                m_objNamedPipeClient.ServerMessage += OnEventReceived;
                m_objNamedPipeClient.Error += OnError;
                m_objNamedPipeClient.Disconnected += OnDisconnected;
                m_objNamedPipeClient.Start();
                Started = true; // this much can be set since the PipeClient's is Async
            }
            catch(System.TimeoutException)
            {
                // A timeout drops the client and returns false without recording or reporting the
                // exception.
                m_objNamedPipeClient = null;
            }
            catch (Exception objException)
            {
                // Other failures are recorded and reported. The handler receives the short message
                // before the exception text and inner exception are appended to
                // LastExceptionMessage.
                m_objNamedPipeClient = null;
                LastException = objException;
                LastExceptionMessage = "IPCEventReceiver('" + PipeName + "').Start: @ " + Utils.GetMethodName(this);
                if (_OnExceptionHandler != null)
                {
                    _OnExceptionHandler(this, new IPCEventExceptionArgs(LastExceptionMessage, objException));
                }
                LastExceptionMessage += ", Exception = " + objException.ToString();
                if (objException.InnerException != null)
                {
                    LastExceptionMessage += ", Inner-Exception = " + objException.InnerException.ToString();
                }
            }

            // For example, if the client constructor throws, the field is null and false is
            // returned, with Started left at the false it was reset to.
            return (m_objNamedPipeClient == null) ? false : Started;
        }

        /// <summary>
        /// The pipe client calls this when the server connection ends. It always raises
        /// OnConnectedChanged with false, even if Connected was already false.
        /// </summary>
        void OnDisconnected(NamedPipeConnection<TEvent, TEvent> connection)
        {
            string strServerInfo = string.Empty;
            if (connection != null)
            {
                strServerInfo = "Server(" + connection.Name + ", Id=" + connection.Id.ToString();
            }
            Connected = false;
            if (_OnConnectedChangedHandler != null)
            {
                _OnConnectedChangedHandler(this, new Tuple<bool, string>(false, strServerInfo));
            }
        }

        /// <summary>
        /// Records the error reported by the pipe client. As in Start, OnException sees the message
        /// before the exception details are appended.
        /// </summary>
        void OnError(System.Exception exception)
        {
            LastException = exception;
            LastExceptionMessage = "IPCEventReceiver('" + PipeName + "').OnError: @ " + Utils.GetMethodName(this);
            if (_OnExceptionHandler != null)
            {
                _OnExceptionHandler(this, new IPCEventExceptionArgs(LastExceptionMessage, exception));
            }
            LastExceptionMessage += ", Exception = " + exception.ToString();
            if (exception.InnerException != null)
            {
                LastExceptionMessage += ", Inner-Exception = " + exception.InnerException.ToString();
            }
        }

        /// <summary>
        /// The first message after a start or a disconnect flips Connected to true and raises
        /// OnConnectedChanged before OnReceived, so handlers see the connection change first. Every
        /// message is then passed on with false as the second argument.
        /// </summary>
        void OnEventReceived(NamedPipeConnection<TEvent, TEvent> connection, TEvent message)
        {
            if (Connected == false)
            {
                string strServerInfo = string.Empty;
                if (connection != null)
                {
                    strServerInfo = "Server(" + connection.Name + ", Id=" + connection.Id.ToString();
                }
                Connected = true;
                if (_OnConnectedChangedHandler != null)
                {
                    _OnConnectedChangedHandler(this, new Tuple<bool, string>(true, strServerInfo));
                }
            }
            _OnReceivedHandler?.Invoke(this, new IPCEventReceivedArgs<TEvent>(message, false));
        }

        /// <summary>
        /// Does nothing unless Start succeeded. Started becomes false only if the client's Stop
        /// returns normally. The client field is kept, so a later Start returns false.
        /// </summary>
        public void Stop()
        {
            if (Started)
            {
                try
                {
                    if (m_objNamedPipeClient != null)
                    {
                        m_objNamedPipeClient.Stop();
                        Started = false;
                    }
                }
                catch (Exception objException)
                {
                    LastException = objException;
                    // Here the full message is built before OnException is raised, and the handler
                    // gets a fixed label instead of LastExceptionMessage.
                    LastExceptionMessage = "Exception stopping services: " + objException.ToString();
                    if (objException.InnerException != null)
                    {
                        LastExceptionMessage += ", Inner-Exception = " + objException.InnerException.ToString();
                    }
                    if (_OnExceptionHandler != null)
                    {
                        _OnExceptionHandler(this, new IPCEventExceptionArgs("IPCEventReceiver.Stop:", objException));
                    }
                }
            }
        }

        /// <summary>
        /// Returns false before a successful Start or after Stop, true once the client accepted the
        /// message, and false if PushMessage threw.
        /// </summary>
        public bool PushEvent(TEvent message)
        {
            // This check runs first, so a null message while not started returns false instead of
            // throwing.
            if ((Started == false) || (m_objNamedPipeClient == null))
            {
                return false;
            }

            if (message == null)
            {
                throw new ArgumentNullException("message cannot not be null");
            }

            bool bPushed = false;
            try
            {
                m_objNamedPipeClient.PushMessage(message);
                bPushed = true;
            }
            catch (Exception objException)
            {
                bPushed = false;
                LastException = objException;
                // Joins the pipe name, the method name from Utils and the exception text into one
                // string.
                string[] strMessage = new string[5];
                strMessage[0] = PipeName;
                strMessage[1] = ", ";
                strMessage[2] = Utils.GetMethodName(this);
                strMessage[3] = ", Exception: ";
                strMessage[4] = objException.ToString();
                LastExceptionMessage = String.Concat(strMessage);
                if (objException.InnerException != null)
                {
                    LastExceptionMessage += ", Inner-Exception = " + objException.InnerException.ToString();
                }
                if (_OnExceptionHandler != null)
                {
                    // Unlike in Start and OnError, the handler here gets the fully built message
                    // plus a description of the message that failed to send.
                    _OnExceptionHandler(this, new IPCEventExceptionArgs(LastExceptionMessage + ", " + Utils.GetClassMemberQualifiedName(message), objException));
                }
            }
            return bPushed;
        }
    }
}
