using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelvoNo.Logging;
using MomentumIPC;

namespace MomentumDICOMService
{
    /// <summary>
    /// A handler for administration messages
    /// </summary>
    public class AdministrationService
    {

        readonly DICOMSharp.Logging.ILogger logger;

        readonly DICOMDB db;

        readonly MomentumDICOMService serviceOwned;

        /// <summary>
        /// The host thread that controls all of the administration events
        /// </summary>
        readonly Thread hostThread;

        /// <summary>
        /// The socket we're listening through
        /// </summary>
        readonly Socket socket;

        readonly HashSet<AdministrationClient> clients;

        /// <summary>
        /// Constructs an administration service
        /// </summary>
        /// <param name="logger">The logger to use</param>
        /// <param name="db">The DICOM database to use</param>
        /// <param name="serviceOwned">The service constructing this administration service</param>
        public AdministrationService(DICOMSharp.Logging.ILogger logger, DICOMDB db, MomentumDICOMService serviceOwned)
        {
            this.logger = logger;
            this.db = db;
            this.serviceOwned = serviceOwned;
            this.clients = new HashSet<AdministrationClient>();
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Binds to every IPv4 interface on the administration port; this throws here if the
            // port is already in use.
            this.socket.Bind(new IPEndPoint(IPAddress.Any, DGlobals.ADMINISTRATION_PORT));

            this.hostThread = new Thread(new ThreadStart(Host));
            this.hostThread.Start();
        }

        /// <summary>
        /// Stops the administration host
        /// </summary>
        public void Stop()
        {
            // Closing the socket first unblocks a pending Accept in the host thread, which then
            // ends with a SocketException if the abort has not landed yet.
            this.socket.Close();
            this.hostThread.Abort();
            this.hostThread.Join();

            // Clients are closed only after the host thread has been joined, so no new client can
            // be added to the set while it is being walked.
            foreach (var client in this.clients)
            {
                client.Stop();
            }
        }

        /// <summary>
        /// Send a message out to all administrators
        /// </summary>
        /// <param name="message">The message to be sent</param>
        public void SendMessage(string message)
        {
            lock (this.clients)
            {
                foreach (var client in this.clients)
                {
                    // The cap is tested on each pass, but once cut the message stays cut, so only the
                    // first client's pass can shorten it; with no clients the message is never
                    // checked.
                    if (message.Length > MFSocket.CONTENT_MAX_LENGTH)
                    {
                        message = message.Substring(0, MFSocket.CONTENT_MAX_LENGTH);
                    }

                    client.SendMessage(message);
                }
            }
        }

        /// <summary>
        /// Host for administration requests and responses
        /// </summary>
        void Host()
        {
            // The listen backlog is DGlobals.ADMINISTRATION_TOLERANCE pending connections.
            this.socket.Listen(DGlobals.ADMINISTRATION_TOLERANCE);

            string methodName;

            try
            {
                methodName = "LoadAssemblies";
                DGlobals.service.DLog(LogLevel.Debug, methodName, methodName, "Loading DICOMSharp assemblies...", DICOMEventType.LOAD_ASSEMBLIES, true , null);

                while (this.socket.IsBound)
                {
                    // While no valid licence is loaded, no connection is accepted and the loop
                    // only sleeps, so callers wait in the listen backlog.
                    if (this.db.ValidLicenseLoaded)
                    {
                        Socket clientSocket = this.socket.Accept();
                        if (clientSocket != null)
                        {
                            // Dead clients are pruned just before each new one is added, so the
                            // set grows only by the clients still running.
                            this.RefreshClients();

                            AdministrationClient client = new AdministrationClient(this.logger, this.db, this.serviceOwned, clientSocket);

                            lock (this.clients)
                            {
                                this.clients.Add(client);
                            }
                            client.Start();
                        }

                    }

                    // slight optimization to save CPU cycles
                    Thread.Sleep(DGlobals.ADMINISTRATION_HOST_SLEEP);
                }
            }
            catch (ThreadAbortException)
            {
                methodName = "ThreadAbortException";
                DGlobals.service.DLog(LogLevel.Debug, methodName, methodName, "Administration service stopping", DICOMEventType.ABORT_EXCEPTION, true , null);
            }
            catch (SocketException e)
            {
                methodName = string.Format("Error occurred during administration host communication. Error: {0}", e.ErrorCode, "SocketException");
                DGlobals.service.DLog(LogLevel.Debug, methodName, methodName, "Administration service stopping", DICOMEventType.TCP_COMMUNICATION, true , e);
            }
        }

        /// <summary>
        /// Removes all client threads that are not running
        /// </summary>
        void RefreshClients()
        {
            // Locks on the set itself, as Host's add and SendMessage do; Stop walks it without this
            // lock, once the host thread has ended.
            lock (this.clients)
            {
                // Removal is gathered into a separate list because changing a HashSet while
                // enumerating it throws.
                List<AdministrationClient> remove = new List<AdministrationClient>();
                foreach (AdministrationClient client in this.clients)
                {
                    if (!client.IsAlive)
                    {
                        remove.Add(client);
                    }
                }

                foreach (AdministrationClient client in remove)
                {
                    this.clients.Remove(client);
                }
            }
        }
    }
}
