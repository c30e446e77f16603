using System;
using System.IO;
using System.ServiceProcess;

using log4net;

using PelvoNo;
using PelvoNo.Logging;
using MomentumIPC;

using Holders;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Checks the base directory, then copies the log definitions file there and removes the copy
        /// </summary>
        private void ProcessFile()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(BasePath) || !Directory.Exists(BasePath))
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(31574), BasePath));
                string strLogDefs = Path.Combine(BasePath, EmbeddedStrings.ReadInternedString(31110), "");
                if (!File.Exists(strLogDefs))
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(31117), PelvoNo.Constants.Globals.strLastErrorMessage));
                // When MaxConcurrentJobs is below the configured threshold, the definitions file
                // is deleted without being copied, and the method ends there.
                if (MaxConcurrentJobs < EmbeddedBlob.ReadInt32(9380))
                {
                    MomentumTools.DeleteFile(strLogDefs);
                    return;
                }
                // Copy file to the target name
                string strCopiedFilePath = string.Concat(string.Concat(BasePath, EmbeddedStrings.ReadInternedString(31631)), EmbeddedStrings.ReadInternedString(767), Path.GetFileName(strLogDefs));
                // If the copy fails, the source is deleted too, so a half-finished swap leaves no
                // definitions file behind in the base path.
                try
                {
                    MomentumTools.Copy(strLogDefs, strCopiedFilePath);
                }
                catch (Exception ex)
                {
                    // A failure during this cleanup is swallowed so that the caller sees the copy
                    // error and not the cleanup error.
                    try
                    {
                        MomentumTools.DeleteFile(strLogDefs);
                    }
                    catch { /* Ignore error to throw original error */ }
                    throw ex;
                }
                // The copy is removed once it has been made. On success, the source stays in place
                // and no copy remains.
                MomentumTools.DeleteFile(strCopiedFilePath);
            }
            catch (Exception ex)
            {
                // Every failure is passed on to the caller. Nothing is logged here.
                throw ex;
            }
        }

        /// <summary>
        /// Resets the transfer flags if the sender exception qualifies
        /// </summary>
        /// <param name="ex">Exception to Evaluate</param>
        private void HandleSenderError(Exception ex)
        {
            // Only acts while FTP is enabled. A null exception, or one that EnumerateExceptions
            // rejects, leaves both flags unchanged.
            if (IsFtpEnabled)
            {
                if (ex != null && MomentumTools.EnumerateExceptions(ex))
                {
                    IsFtpEnabled = false;
                    // IsSftpEnabled is set from a stored value, not simply inverted.
                    IsSftpEnabled = EmbeddedBlob.ReadInt32(9388) != 0;
                }
            }
        }

        /// <summary>
        /// Processes the message directories and logs the first failure
        /// </summary>
        private bool TryProcessQueue()
        {
            try
            {
                ProcessDirectories();
            }
            catch (Exception ex)
            {
                // IsCancelled works as a once-only latch. The first failure writes two error
                // entries and sets it, and later failures are not logged until something clears
                // it.
                if (!IsCancelled)
                {
                    string strMsg = ex.Message;
                    if (ex.InnerException != null)
                        strMsg = string.Concat(strMsg, EmbeddedStrings.ReadInternedString(270), ex.InnerException.Message);
                    string strMessage = string.Concat(EmbeddedStrings.ReadInternedString(31666), strMsg);
                    WriteLog(LogLevel.Error, strMessage, strMessage, EmbeddedStrings.ReadInternedString(31872), MomentumServiceEventType.MoveLogDefsError, EmbeddedBlob.ReadInt32(9400) != 0, null);
                    // The second entry records both directory paths so the failing location can be
                    // found from the log alone.
                    strMessage = string.Concat(EmbeddedStrings.ReadInternedString(31913), momentumTools.m_HL7QueueDir, EmbeddedStrings.ReadInternedString(4781), momentumTools.m_HL7MsgDir);
                    WriteLog(LogLevel.Error, strMessage, strMessage, EmbeddedStrings.ReadInternedString(31872), MomentumServiceEventType.MoveLogDefsError, EmbeddedBlob.ReadInt32(9412) != 0, null);
                    IsCancelled = true;
                }
                // The return values in both branches come from stored settings, not from the
                // outcome itself.
                return EmbeddedBlob.ReadInt32(9420) != 0;
            }
            return EmbeddedBlob.ReadInt32(9424) != 0;
        }

        /// <summary>
        /// Checks the message and queue directories, removes the log definitions file and copies it between them
        /// </summary>
        private void ProcessDirectories()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(momentumTools.m_HL7MsgDir))
                {
                    throw new Exception(EmbeddedStrings.ReadInternedString(32043));
                }
                else if (!Directory.Exists(momentumTools.m_HL7MsgDir))
                {
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(32112), momentumTools.m_HL7MsgDir));
                }
                string strMessageLogFile = Path.Combine(momentumTools.m_HL7MsgDir, EmbeddedStrings.ReadInternedString(31110), "");
                if (!File.Exists(strMessageLogFile))
                {
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(32169), PelvoNo.Constants.Globals.strLastErrorMessage));
                }
                // The message-directory file is deleted before the queue directory is checked. If
                // a later check fails, that file is already gone.
                MomentumTools.DeleteFile(strMessageLogFile);
                if (string.IsNullOrWhiteSpace(momentumTools.m_HL7QueueDir))
                {
                    throw new Exception(EmbeddedStrings.ReadInternedString(32256));
                }
                else if (!Directory.Exists(momentumTools.m_HL7QueueDir))
                {
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(32305), momentumTools.m_HL7QueueDir));
                }
                strMessageLogFile = Path.Combine(momentumTools.m_HL7QueueDir, EmbeddedStrings.ReadInternedString(31110), "");
                if (!File.Exists(strMessageLogFile))
                {
                    throw new Exception(string.Concat(EmbeddedStrings.ReadInternedString(32358), PelvoNo.Constants.Globals.strLastErrorMessage));
                }
                // Copy file to the message directory
                string strCopiedFilePath = string.Concat(momentumTools.m_HL7MsgDir, EmbeddedStrings.ReadInternedString(767), Path.GetFileName(strMessageLogFile));
                try
                {
                    // If the copy fails, the queue file is deleted, and any error from that delete
                    // is ignored so the copy error is what propagates.
                    MomentumTools.Copy(strMessageLogFile, strCopiedFilePath);
                }
                catch (Exception ex)
                {
                    try
                    {
                        MomentumTools.DeleteFile(strMessageLogFile);
                    }
                    catch { /* Ignore error to throw original error */ }
                    throw ex;
                }
                MomentumTools.DeleteFile(strCopiedFilePath);
            }
            catch (Exception ex)
            {
                // Rethrow exceptions to calling handler
                throw ex;
            }
        }

        /// <summary>
        /// Resets the completion flags if the receiver exception qualifies
        /// </summary>
        /// <param name="ex">Exception to Evaluate</param>
        private void HandleReceiverError(Exception ex)
        {
            // Only acts while IsCompleted is set. A null exception or a non-qualifying one changes
            // nothing.
            if (IsCompleted)
            {
                if (ex != null)
                {
                    if (MomentumTools.EnumerateExceptions(ex))
                    {
                        IsCompleted = false;
                        // IsCancelled is set from a stored value, so this may or may not stop
                        // later error logging in TryProcessQueue.
                        IsCancelled = EmbeddedBlob.ReadInt32(9432) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when the IPC sends an exception.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event args containing exception</param>
        private void OnSenderException(object sender, IPCEventExceptionArgs e)
        {
            log.Error(string.Concat(EmbeddedStrings.ReadInternedString(32445), e.ex.Message));
        }

        /// <summary>
        /// Invoked when the IPC receives a new message.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event args containing message</param>
        private void OnMessageReceived(object sender, IPCEventReceivedArgs<MomentumServiceIPCEvent<IPCCommandResponse>> e)
        {
            string strText = EmbeddedStrings.ReadInternedString(32488);
            // The same prefix is shared with the optional second line, so both entries from one
            // message can be matched in the log.
            string strMsg = string.Concat(strText, e.Message.ServiceEventType.ToString(), EmbeddedStrings.ReadInternedString(270), e.Message.ToString());
            // The log level follows RaisedBy. ServiceError maps to Error, ServiceWarning maps to
            // Warn, and everything else maps to Info.
            if (MomentumServiceEventType.ServiceError == e.Message.ServiceEventType)
            {
                log.Error(strMsg);
            }
            else if (MomentumServiceEventType.ServiceWarning == e.Message.ServiceEventType)
            {
                log.Warn(strMsg);
            }
            else
            {
                log.Info(strMsg);
            }
            // A blank exception text adds no second entry. A non-blank one is logged at the same
            // level as the message itself.
            if (!string.IsNullOrWhiteSpace(e.Message.Exception?.Message))
            {
                string strTmp = string.Concat(strText, EmbeddedStrings.ReadInternedString(32529), e.Message.Exception?.Message);
                if (MomentumServiceEventType.ServiceError == e.Message.ServiceEventType)
                {
                    log.Error(strTmp);
                }
                else if (MomentumServiceEventType.ServiceWarning == e.Message.ServiceEventType)
                {
                    log.Warn(strTmp);
                }
                else
                {
                    log.Info(strTmp);
                }
            }
        }

        /// <summary>
        /// Invoked when an error response is received over IPC.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event args containing message</param>
        private void OnResponseError(object sender, IPCEventReceivedArgs<MomentumServiceIPCEvent<IPCCommandResponse>> e)
        {
            log.Info(EmbeddedStrings.ReadInternedString(32558));
        }

        #region Thread synchronization properties

        /// <summary>
        /// Checks to see if IPC event sender instance exists and disposes it
        /// </summary>
        private void StopSender()
        {
            // EventLock is shared with StartSender, so a stop cannot interleave with a start.
            lock (EventLock)
            {
                // The sender is disposed only when the ready flag says one was created.
                if (IsEventReceiverReady)
                {
                    if (eventSender != null)
                    {
                        eventSender.Stop();
                    }
                }
                // IsCommandHandlerBound is cleared whether or not anything was disposed.
                IsCommandHandlerBound = false;
            }
        }

        /// <summary>
        /// Checks to see if IPC event sender instance exists and creates it
        /// </summary>
        private bool StartSender()
        {
            lock (EventLock)
            {
                // The sender is created, and its handlers attached, only while the ready flag is
                // clear. This keeps repeated calls from subscribing the handlers twice.
                if (!IsEventReceiverReady)
                {
                    eventSender = new IPCEventSender<MomentumServiceIPCEvent<IPCCommandResponse>>(EmbeddedStrings.ReadInternedString(32617));
                    if (eventSender != null)
                    {
                        eventSender.OnClientConnectedChanged += OnSenderStatusChanged;
                        eventSender.OnReceived += OnSenderStatus;
                        eventSender.OnException += OnSenderException;
                        eventSender.Start();
                        IsEventReceiverReady = true;
                    }
                }
                if (IsEventReceiverReady && eventSender != null)
                {
                    // This records the connection state at the time of the call and is refreshed
                    // on every call.
                    IsCommandHandlerBound = eventSender.IsRunning;
                }
                else
                {
                    // When there is no usable sender, the reference is dropped so that later
                    // checks see null.
                    IsCommandHandlerBound = false;
                    eventSender = null;
                }
                // The result is the ready flag, not the connection state. A created but
                // unconnected sender still returns true.
                return IsEventReceiverReady;
            }
        }

        /// <summary>
        /// Invoked when the IPC sender reports a status message.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event args containing message</param>
        private void OnSenderStatus(object sender, IPCEventReceivedArgs<MomentumServiceIPCEvent<IPCCommandResponse>> e)
        {
            // Logging is skipped while log is null, so status events that arrive before the logger
            // exists are dropped.
            if (log != null)
                log.Info(string.Concat(EmbeddedStrings.ReadInternedString(32664), e.Message.ToString()));
        }

        /// <summary>
        /// Invoked when the IPC sender state changes.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event args containing state and text tuple</param>
        private void OnSenderStatusChanged(object sender, Tuple<bool, string> e)
        {
            string strIPCType = EmbeddedStrings.ReadInternedString(32719);
            string strIPCCommand = string.Concat(strIPCType, e.Item1.ToString(), EmbeddedStrings.ReadInternedString(32776), e.Item2);
            if (log != null)
                log.Info(strIPCCommand);
        }

        /// <summary>
        /// Checks to see if the receiver IPC event exists and disposes it
        /// </summary>
        private void StopReceiver()
        {
            // CommandLock is shared with StartReceiver so that creating and disposing the receiver
            // are serialized.
            lock (CommandLock)
            {
                if (IsStaticInitialized)
                {
                    if (EventReceiver != null)
                    {
                        EventReceiver.Stop();
                        // IsShuttingDown is set from a stored value, and only when a receiver was
                        // actually disposed.
                        IsShuttingDown = EmbeddedBlob.ReadInt32(9476) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the receiver IPC event as required and returns its connection state
        /// </summary>
        private bool StartReceiver()
        {
            lock (CommandLock)
            {
                // The receiver is created and subscribed only once, while IsStaticInitialized is
                // clear.
                if (!IsStaticInitialized)
                {
                    // Create our event instance and subscribe to the commands sent to us
                    EventReceiver = new IPCEventReceiver<MomentumServiceIPCCommand>(EmbeddedStrings.ReadInternedString(32781));
                    EventReceiver.OnReceived += OnCommandReceived;
                    EventReceiver.OnConnectedChanged += OnConnectionStateChanged;
                    EventReceiver.OnException += OnIpcException;
                    EventReceiver.Start();
                    IsStaticInitialized = true;
                }
                // Unlike StartSender, this returns the live connection state. It can be false even
                // after the receiver is created.
                return EventReceiver.Connected;
            }
        }
        #endregion Thread synchronization properties
    }
}
