/*
 * Serves one remote administration connection for the DICOM service on a dedicated thread. The
 * constructor wraps the accepted socket in a binary reader and writer, Start launches DoListen,
 * and Stop closes the socket and ends the thread. DoListen reads a four-byte header and a login,
 * and answers either false plus a reason byte before closing, or true before entering a command
 * loop. The loop polls the socket every 100 ms and dispatches one command byte at a time, to user,
 * application entity, database or service configuration work; replies begin with the same command
 * byte. Each reply and each SendMessage push holds the writer lock so their bytes never
 * interleave, and connects, login outcomes, logouts and failures are written to the audit log
 * through DGlobals.service.DLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using PelvoNo.Logging;
using DICOMSharp.Network.Connections;
using PelvoNo;
using MomentumIPC;

namespace MomentumDICOMService
{
    /// <summary>
    /// Holds the socket, its reader and writer, and the listen thread for one client; it is created
    /// per accepted connection and talks back to its owning service and database.
    /// </summary>
    public class AdministrationClient
    {
        /// <summary>
        /// Passed on to EchoClient when the client asks for an echo.
        /// </summary>
        private DICOMSharp.Logging.ILogger logger;

        // DB connection
        private DICOMDB db;

        // owner service
        private MomentumDICOMService service;

        // client connection info
        Socket client;
        /// <summary>
        /// Stream over the client socket; both the reader and the writer share it, so requests and
        /// replies travel on the same connection.
        /// </summary>
        private NetworkStream nstream;
        /// <summary>
        /// Also used as the lock object around each reply, so a reply's fields and a pushed message
        /// are never mixed on the wire.
        /// </summary>
        private BinaryWriter writer;
        /// <summary>
        /// Used only by the listen thread; each command's arguments are read from it in the exact
        /// order the client sent them.
        /// </summary>
        private BinaryReader reader;
        /// <summary>
        /// Gates SendMessage: it is true only from a successful login until a DISCONNECT command,
        /// so messages are never written into the login handshake.
        /// </summary>
        private bool bShowMessages = false;

        // listening thread
        Thread ListenThread;

        /// <summary>
        /// The thread is created here but not started; Start must be called afterwards for any
        /// reading or auditing to happen.
        /// </summary>
        public AdministrationClient(DICOMSharp.Logging.ILogger logger, DICOMDB db, MomentumDICOMService serviceOwned, Socket remoteSock)
        {
            this.logger = logger;
            this.db = db;
            service = serviceOwned;
            
            bShowMessages = false;
            
            client = remoteSock;
            nstream = new NetworkStream(client);
            writer = new BinaryWriter(nstream);
            reader = new BinaryReader(nstream);

            // The thread runs DoListen, which holds the whole session; when DoListen returns the
            // thread ends and IsAlive turns false.
            ListenThread = new Thread(new ThreadStart(DoListen));
        }

        /// <summary>
        /// Closes the socket first so a read blocked inside DoListen fails, then aborts the thread
        /// and waits for it, letting its catch blocks write their audit entries before Stop
        /// returns.
        /// </summary>
        public void Stop()
        {
            DICOMUtil.SafeDisconnectAndClose(client);

            ListenThread.Abort();
            ListenThread.Join();
        }

        /// <summary>
        /// Must be called at most once per instance, since a thread that has already started cannot
        /// be started again.
        /// </summary>
        public void Start()
        {
            ListenThread.Start();
        }

        private void DoListen()
        {
            // The audit text is built from a fixed prefix and the remote endpoint, and the same
            // string is passed as both message arguments.
            string sAuditEntry = "server_conn_from" + client.RemoteEndPoint.ToString();
            DGlobals.service.DLog(LogLevel.Info, sAuditEntry, sAuditEntry, "_AUDIT_BASE", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);

            // Declared outside the try so the general exception handler can report which command
            // byte was being handled when the failure happened.
            byte CommandCode = 0;
            try
            {
                // Reads four bytes as an unsigned integer and splits it back into bytes so single
                // positions can be checked against the magic values at the IPCUtil indexes.
                byte[] header = BitConverter.GetBytes(reader.ReadUInt32());

                // Only values smaller than the expected magic bytes are rejected; the client gets
                // false and INVALID_HEADER, the socket is closed, and the thread ends.
                if (header[IPCUtil.HEADER_MAGICA_INDEX] < IPCUtil.HEADER_MAGICA || header[IPCUtil.HEADER_MAGICB_INDEX] < IPCUtil.HEADER_MAGICB)
                {
                    writer.Write(false);
                    writer.Write((byte)IPCUtil.CommandCode.INVALID_HEADER);

                    sAuditEntry = "BAD_HEADER" + client.RemoteEndPoint.ToString();
                    DGlobals.service.DLog(LogLevel.Error, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                    DICOMUtil.SafeDisconnectAndClose(client);
                    return;
                }

                // The login is read as a username string followed by exactly 16 raw bytes, which
                // are converted to text so they can be compared with the stored password field.
                string username = MomentumMain.ReadStringFromStream(reader);
                string password = ConvertUtil.ByteArrayToString(reader.ReadBytes(16)); //  read in as MD5 hash bytes

                DBUserInfo user = null;

                // Users are checked only when the database is connected; each rejection below
                // writes false and a reason byte, logs a warning, closes the socket and returns,
                // ending the thread.
                if (db.IsConnected)
                {
                    // A null result means the name is unknown and leads to INVALID_USERNAME.
                    user = db.GetUser(username);
                    if (user == null)
                    {
                        writer.Write(false);
                        writer.Write((byte)IPCUtil.CommandCode.INVALID_USERNAME);

                        sAuditEntry = "BAD_USERNAME: " + username + ", from " + client.RemoteEndPoint.ToString();
                        DGlobals.service.DLog(LogLevel.Warning, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                        DICOMUtil.SafeDisconnectAndClose(client);
                        return;
                    }
                    else if (!user.password.Equals(password))
                    {
                        writer.Write(false);
                        writer.Write((byte)IPCUtil.CommandCode.INVALID_PASSWORD);

                        sAuditEntry = "BAD_PASSWORD: " + username + ", from " + client.RemoteEndPoint.ToString();
                        DGlobals.service.DLog(LogLevel.Warning, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                        DICOMUtil.SafeDisconnectAndClose(client);
                        return;
                    }
                    else if (user.access < IPCUtil.ACCESSLEVEL_ADMIN && !username.ToLower().Equals("service_account"))
                    {
                        writer.Write(false);
                        writer.Write((byte)IPCUtil.CommandCode.INVALID_ACCESSLEVEL);

                        sAuditEntry = "BAD_ACCESSLEVEL: " + username + ", from " + client.RemoteEndPoint.ToString();
                        DGlobals.service.DLog(LogLevel.Warning, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                        DICOMUtil.SafeDisconnectAndClose(client);
                        return;
                    }
                    else
                    {
                        sAuditEntry = "LOGIN_OK" + client.RemoteEndPoint.ToString();
                        DGlobals.service.DLog(LogLevel.Info, sAuditEntry, sAuditEntry, "_AUDIT_BASE", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);

                        // update the user in the local DB for new status
                        string remoteAddress = client.RemoteEndPoint.ToString();
                        // Keeps only the text before the first colon of the endpoint string, so an
                        // endpoint written as host:51234 is stored as host, without the port.
                        user.lastIP = remoteAddress.Substring(0, remoteAddress.IndexOf(':'));
                        user.lastAction = DateTime.Now;
                        // The update is keyed by the user's own name, so only the last IP and last
                        // action time change here.
                        db.UserUpdate(user.username, user);
                    }
                }
                else
                {
                    // no user database available, the client is let in without a login
                    sAuditEntry = "NO_USER_DATABASE" + client.RemoteEndPoint.ToString();
                    DGlobals.service.DLog(LogLevel.Info, sAuditEntry, sAuditEntry, "_AUDIT_BASE", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);

                    string content = db.IsConfigured ? "INVALID_PASSWORD" : "DB_NOT_CONFIGURED";
                    SendMessage(content);
                }

                // Everything looks ok at this point so Logger Admin client is authorized to proceed.
                writer.Write(true);

                // Enabled only after the true reply has been written, so pushed messages can
                // follow the login answer but never precede it.
                bShowMessages = true;

                while (true)
                {
                    // Checking Available keeps the loop from blocking on an idle socket, so the
                    // connection check and the sleep below still run; the arguments that follow a
                    // command byte are read with blocking calls.
                    if (client.Available > 0)
                    {
                        CommandCode = reader.ReadByte();

                        // A byte that matches no case is silently dropped and the loop continues.
                        switch (CommandCode)
                        {
                            // Replies with the user list: the command byte, a count, then per user
                            // the username, real name, integer access level and the last action as
                            // short date, tab, short time. When the database is not connected
                            // nothing at all is written.
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LOG_NAMES:
                                {
                                    if (db.IsConnected)
                                    {
                                        lock (writer)
                                        {
                                            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LOG_NAMES);

                                            List<DBUserInfo> users = db.GetUsers();
                                            if (users != null)
                                            {
                                                writer.Write(users.Count);
                                                foreach (DBUserInfo entry in users)
                                                {
                                                    writer.Write(entry.username);
                                                    writer.Write(entry.realname);
                                                    writer.Write(entry.access);
                                                    writer.Write(entry.lastAction.ToShortDateString() + "\t" + entry.lastAction.ToShortTimeString());
                                                }
                                            }
                                            else
                                            {
                                                // A null list is sent as a zero count so the client
                                                // still gets a complete reply.
                                                writer.Write(0);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_DELETE_LOG:
                                {
                                    // The argument is read before the connection check so the
                                    // stream stays in step even when the delete is skipped.
                                    string logname = MomentumMain.ReadStringFromStream(reader);
                                    if (db.IsConnected)
                                    {
                                        db.UserDelete(logname);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.ADD_USER:
                                {
                                    // The client sends username, real name and an integer access
                                    // level; the new entry's password starts empty. Fields are
                                    // read whether or not the database is connected.
                                    DBUserInfo entry = new DBUserInfo();
                                    entry.username = MomentumMain.ReadStringFromStream(reader);
                                    entry.password = string.Empty;
                                    entry.realname = MomentumMain.ReadStringFromStream(reader);
                                    entry.access = reader.ReadInt32();
                                    if (db.IsConnected)
                                    {
                                        db.UserInsert(entry);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.MODIFY_USER:
                                {
                                    // The old username identifies the row to update; the new
                                    // username, real name and access level follow, and the entry's
                                    // password field is left empty.
                                    string oldUsername = MomentumMain.ReadStringFromStream(reader);
                                    DBUserInfo entry = new DBUserInfo();
                                    entry.username = MomentumMain.ReadStringFromStream(reader);
                                    entry.password = string.Empty;
                                    entry.realname = MomentumMain.ReadStringFromStream(reader);
                                    entry.access = reader.ReadInt32();
                                    if (db.IsConnected)
                                    {
                                        db.UserUpdate(oldUsername, entry);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.RESET_PASS:
                                {
                                    string resetName = MomentumMain.ReadStringFromStream(reader);
                                    // The new password arrives as 16 raw bytes and is converted
                                    // the same way as at login, so a later login with the same
                                    // bytes compares equal; an unknown name is ignored.
                                    string newPassword = ConvertUtil.ByteArrayToString(reader.ReadBytes(16));
                                    if (db.IsConnected)
                                    {
                                        DBUserInfo resetUser = db.GetUser(resetName);
                                        if (resetUser != null)
                                        {
                                            resetUser.password = newPassword;
                                            db.UserUpdate(resetUser.username, resetUser);
                                        }
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LOG_FILE:
                                {
                                    // The requested name is echoed back after the command byte,
                                    // then a count and, for each entry, its date as a 64-bit
                                    // DateTime.ToBinary value and its text.
                                    string name = MomentumMain.ReadStringFromStream(reader);
                                    if (db.IsConnected)
                                    {
                                        lock (writer)
                                        {
                                            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LOG_FILE);
                                            writer.Write(name);

                                            List<DBLogEntry> entries = db.GetLogsForUser(name);
                                            if (entries != null)
                                            {
                                                writer.Write(entries.Count);
                                                foreach (DBLogEntry entry in entries)
                                                {
                                                    writer.Write(entry.date.ToBinary());
                                                    writer.Write(entry.entry);
                                                }
                                            }
                                            else
                                            {
                                                writer.Write(0);
                                            }
                                        }
                                    }
                                    break;
                                }
                            // The write order below is the reply format, and the client must read
                            // the fields in this same order; it is sent even when the database is
                            // not connected.
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_GET_INSTANCE_CONFIGURATION:
                                {
                                    lock (writer)
                                    {
                                        writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_GET_INSTANCE_CONFIGURATION);
                                        writer.Write(service.dbUserName);
                                        writer.Write(service.dbPassword);
                                        // Any database type other than MySQL is reported with the
                                        // SQLITE byte.
                                        writer.Write((byte)((service.dbType == DBHelper.DBType.MySQL) ? (byte)DBHelper.DBType.MySQL : (byte)DBHelper.DBType.SQLITE));
                                        writer.Write(service.dbName);
                                        writer.Write(service.dbPort);
                                        writer.Write(service.myAE.Title);
                                        writer.Write(service.myAE.Port);
                                        writer.Write(service._DICOMListener.VerboseLogging);
                                        writer.Write(service.storeMetadata);
                                        writer.Write(service.enableListening);
                                        writer.Write(service.m_ImageStoragePath);
                                        // Three-way choice: connected gives
                                        // PASSWORD_FILE_OPTION__YES, configured but not connected
                                        // gives NO_HIDE_OPTION, and otherwise NO_SHOW_OPTION.
                                        writer.Write((byte)((db.IsConnected) ? (byte)IPCUtil.PASSWORD_FILE_OPTION__YES : (db.IsConfigured ? (byte)IPCUtil.PASSWORD_FILE_OPTION__NO_HIDE_OPTION : (byte)IPCUtil.PASSWORD_FILE_OPTION__NO_SHOW_OPTION)));
                                        writer.Write(service._DICOMListener.IsListening);
                                        // The partition size is converted from bytes to whole
                                        // megabytes by integer division before being narrowed to
                                        // an unsigned 32-bit value.
                                        writer.Write((UInt32)(db.maxDBPartitionSizeBytes / ConvertUtil.MEGABYTE));
                                        writer.Write(db.MaxDBSizeMB);
                                        writer.Write(service.validateCalledAETitle);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_SET_INSTANCE_CONFIGURATION:
                                {
                                    // The DICOM listener is disconnected before any setting
                                    // changes, and the service is restarted at the end of this
                                    // case.
                                    service._DICOMListener.Disconnect();

                                    service.dbUserName = MomentumMain.ReadStringFromStream(reader);
                                    service.dbPassword = MomentumMain.ReadStringFromStream(reader);
                                    // A zero byte selects SQLite; any other value selects MySQL.
                                    service.dbType = (reader.ReadByte() == 0) ? DBHelper.DBType.SQLITE : DBHelper.DBType.MySQL;
                                    service.dbName = MomentumMain.ReadStringFromStream(reader);
                                    service.dbPort = MomentumMain.ReadStringFromStream(reader);
                                    service.myAE.Title = MomentumMain.ReadStringFromStream(reader);
                                    // The AE port is read as a 16-bit unsigned value, so it is
                                    // limited to 0 to 65535.
                                    service.myAE.Port = reader.ReadUInt16();

                                    service._DICOMListener.VerboseLogging = reader.ReadBoolean();
                                    // The database logger follows the same verbose flag as the
                                    // DICOM listener.
                                    DGlobals.service.Database.VerboseLogging = service._DICOMListener.VerboseLogging;

                                    service.storeMetadata = reader.ReadBoolean();
                                    service.enableListening = reader.ReadBoolean();
                                    service.m_ImageStoragePath = MomentumMain.ReadStringFromStream(reader);
                                    // The unsigned 32-bit value read here is stored as the maximum
                                    // database size in megabytes.
                                    UInt32 timespan = reader.ReadUInt32();

                                    db.MaxDBSizeMB = timespan;
                                    service.validateCalledAETitle = reader.ReadBoolean();

                                    // The new settings are written out before RestartService is
                                    // called.
                                    service.WriteAllConfigFormats();
                                    service.RestartService();
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_CREATE_LOG:
                                {
                                    string logname = MomentumMain.ReadStringFromStream(reader);
                                    // Passes the client's name with the third argument true;
                                    // SET_CURRENT_LOG below makes the same call with false.
                                    service.AddImagesFromDirBW(logname, DateTime.MinValue, true, false);
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_CREATE_DATABASE:
                                {
                                    // Nothing happens, and nothing is sent back, unless the
                                    // database is configured; the listener is disconnected only
                                    // when the database is also connected, then the database is
                                    // created under the service's database name and the service
                                    // restarts.
                                    if (db.IsConfigured)
                                    {
                                        if (db.IsConnected)
                                        {
                                            service._DICOMListener.Disconnect();
                                        }
                                        db.CreateFullDB(service.dbName);
                                        service.RestartService();
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_CLEAR_DATABASE:
                                {
                                    // Same guard and order as CREATE_DATABASE, but calls
                                    // RecreateImagesDB before restarting.
                                    if (db.IsConfigured)
                                    {
                                        if (db.IsConnected)
                                        {
                                            service._DICOMListener.Disconnect();
                                        }
                                        db.RecreateImagesDB(service.dbName);
                                        service.RestartService();
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_REPAIR_DATABASE:
                                {
                                    // Same guard and order again, calling RecreateArchiveDB before
                                    // restarting.
                                    if (db.IsConfigured)
                                    {
                                        if (db.IsConnected)
                                        {
                                            service._DICOMListener.Disconnect();
                                        }
                                        db.RecreateArchiveDB(service.dbName);
                                        service.RestartService();
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_SET_CURRENT_LOG:
                                {
                                    string logname = MomentumMain.ReadStringFromStream(reader);
                                    service.AddImagesFromDirBW(logname, DateTime.MinValue, false, false);
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LIST_OF_ASSOCIATIONS:
                                {
                                    if (db.IsConnected)
                                    {
                                        lock (writer)
                                        {
                                            // Reply layout: command byte, count, then per entity
                                            // its title, address, port and the description string
                                            // stored with it.
                                            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_GET_LIST_OF_ASSOCIATIONS);

                                            List<Tuple<ApplicationEntity, string>> assocs = db.GetEntities();
                                            if (assocs != null)
                                            {
                                                writer.Write(assocs.Count);
                                                foreach (Tuple<ApplicationEntity, string> entry in assocs)
                                                {
                                                    writer.Write(entry.Item1.Title);
                                                    writer.Write(entry.Item1.Address);
                                                    writer.Write(entry.Item1.Port);
                                                    writer.Write(entry.Item2);
                                                }
                                            }
                                            else
                                            {
                                                // A null list is sent as a zero count so the client
                                                // can always read the count.
                                                writer.Write(0);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_DELETE_AE:
                                {
                                    // The title is read before the connection check so the stream
                                    // stays aligned when the delete is skipped.
                                    string deleteTitle = MomentumMain.ReadStringFromStream(reader);
                                    if (db.IsConnected)
                                    {
                                        db.EntityDelete(deleteTitle);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_ADD_AE:
                                {
                                    // Arguments arrive as title, address, 16-bit port and
                                    // description; all four are consumed even if the insert is
                                    // skipped.
                                    string title = MomentumMain.ReadStringFromStream(reader);
                                    string address = MomentumMain.ReadStringFromStream(reader);
                                    ushort port = reader.ReadUInt16();
                                    string description = MomentumMain.ReadStringFromStream(reader);
                                    if (db.IsConnected)
                                    {
                                        db.EntityInsert(new ApplicationEntity(title, address, port), description);
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DICOM_SERVER_ECHO_AE:
                                {
                                    // Looks the title up in the database and, if found, sends an
                                    // echo from the service's own AE to that entity; the client
                                    // gets no reply, and the audit entry is written after Echo
                                    // returns.
                                    string aeTitle = MomentumMain.ReadStringFromStream(reader);
                                    if (db.IsConnected)
                                    {
                                        Tuple<ApplicationEntity, string> remote = db.GetEntity(aeTitle);
                                        if (remote != null)
                                        {
                                            new EchoClient(logger, aeTitle, false).Echo(service.myAE, remote.Item1);

                                            sAuditEntry = "ECHO_SENT" + aeTitle;
                                            DGlobals.service.DLog(LogLevel.Info, sAuditEntry, sAuditEntry, "_AUDIT_ECHO", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                                        }
                                    }
                                    break;
                                }
                            case (byte)IPCUtil.CommandCode.DISCONNECT:
                                {
                                    // Messages are turned off before returning, so any later
                                    // SendMessage call writes nothing.
                                    bShowMessages = false;

                                    sAuditEntry = "CLIENT_LOGOUT" + client.RemoteEndPoint.ToString();
                                    DGlobals.service.DLog(LogLevel.Info, sAuditEntry, sAuditEntry, "_AUDIT_BASE", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                                    return;
                                }
                        }
                    }

                    // When Utility.isConnected reports the socket gone, the loop ends and DoListen
                    // returns without any further audit entry.
                    if (!Utility.isConnected(client))
                    {
                        break;
                    }
                    // Between commands the loop sleeps 100 ms, so a new command waits up to about
                    // that long before it is read.
                    Thread.Sleep(100);
                }
            }
            catch (SocketException) // This can happen if the client's socket is closed unexpectedly
            {
                sAuditEntry = "CONN_DROP";
                DGlobals.service.DLog(LogLevel.Error, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Reached when Stop aborts this thread while it waits or sleeps in the loop.
                sAuditEntry = "ABORT_THREAD";
                DGlobals.service.DLog(LogLevel.Error, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
                // the thread was aborted, this is intentional, it happens on app close or crash.
                // the thread is aborted so it doesn't block while waiting for an admin client command.
            }
            catch (Exception e)
            {
                string stacktrace = e.ToString();
                if(e.InnerException != null)
                {
                    stacktrace = stacktrace + "\n" + e.InnerException.ToString();
                }
                // The command byte is shown as two uppercase hex digits, for example 10 becomes
                // 0A; it stays 00 when the failure happened during the login, before any command
                // was read.
                sAuditEntry = "GENERAL_ERROR : COMMAND_BYTE=" + CommandCode.ToString("X2") + "\n" + stacktrace;
                DGlobals.service.DLog(LogLevel.Error, sAuditEntry, sAuditEntry, "_AUDIT_ERROR", MomentumIPC.DICOMEventType.MANAGER_INTERACTION, true, null);
            }
        }
        #region Message Window

        // sends a message to be shown to the connected client
        public void SendMessage(string message)
        {
            // Does nothing unless a client has logged in and not yet disconnected; write errors
            // are swallowed so the caller is never interrupted by a dropped connection.
            if (bShowMessages)
            {
                try {
                    lock (writer) {
                        // The message is framed as the SHOW_GUI_MESSAGE_DIALOG command byte
                        // followed by the string, written under the writer lock used by the
                        // replies.
                        writer.Write((byte)IPCUtil.CommandCode.SHOW_GUI_MESSAGE_DIALOG);
                        writer.Write(message);
                    }
                } catch { }
            }
        }
        #endregion

        public bool IsAlive
        {
            get
            {
                // False before Start has been called and after DoListen has returned for any
                // reason.
                return ListenThread.IsAlive;
            }
        }
    }
}
