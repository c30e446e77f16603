/*
 * Part of the main form that wires it to three service event pipes and two service command pipes,
 * turns database log lines into log events, and maps event types to icon names. The connect
 * methods move onto the UI thread first. Then, for each channel under its own lock, they create
 * the receiver or sender once, subscribe its handlers, set a created flag, and call Start until it
 * returns true. Disconnecting only stops the receivers and clears their ready flags, so a later
 * connect calls Start again on the same objects. The command senders' status handlers record the
 * connection state and call SendServiceCommand(true) once connected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MomentumIPC;
using PelvoNo.Database;

namespace MomentumViewer
{

    public partial class MainForm : Form
    {
        #region Log, Event Handling, and Fail Log Panel

        /// <summary>
        /// Parses the raw lines with the form's enable and append settings into (time, type, text)
        /// tuples and wraps each one in a DatabaseLogEvent. With isTranslationFailure set, events
        /// go only to databaseLogBackBuffer, and only if it exists, and no event is raised.
        /// Otherwise each event is buffered and raised through OnDatabaseLogEvent.
        /// </summary>
        private void PublishDatabaseLogs(List<string> stack, Boolean isTranslationFailure = false)
        {
            List<Tuple<DateTime, IPCEventType, string>> rawLogEvents;
            DBUtils.ParseMySqlLogLines(stack, databaseLogEnabled, databaseLogAppend, out rawLogEvents);

            foreach (Tuple<DateTime, IPCEventType, string> logTuple in rawLogEvents)
            {
                DatabaseLogEvent<IPCCommandResponse> log = DatabaseLogEvent<IPCCommandResponse>.CreateNewEvent(logTuple.Item1, logTuple.Item2, logTuple.Item3);

                // This runs before the buffer choice, so Connected entries update lastDbLogTime on
                // both paths. When several are parsed, the last one in list order wins.
                if (logTuple.Item2 == IPCEventType.Connected)
                {
                    lastDbLogTime = logTuple.Item1;
                }

                if (isTranslationFailure)
                {
                    if (databaseLogBackBuffer != null)
                        databaseLogBackBuffer.Add(log);
                }
                else
                {
                    databaseLogBuffer.Add(log);
                    OnDatabaseLogEvent(log);
                }
            }
        }

        /// <summary>
        /// Builds the name from the chosen EventTypeIconFlags member's ToString. For example,
        /// Disconnected gives "Error", and any type not listed here gives "Info".
        /// </summary>
        private string GetEventTypeIconName(IPCEventType eventType)
        {
            EventTypeIconFlags icon;

            switch (eventType)
            {
                case IPCEventType.ConnectionException:
                    icon = EventTypeIconFlags.Warning;
                    break;
                case IPCEventType.Disconnected:
                    icon = EventTypeIconFlags.Error;
                    break;
                case IPCEventType.Connected:
                    icon = EventTypeIconFlags.Success;
                    break;
                default:
                    icon = EventTypeIconFlags.Info;
                    break;
            }

            return icon.ToString();
        }
        #endregion

        #region IPC Event Handlers

        #region ConnectServiceEvents & DisconnectServiceEvents

        private void ConnectServiceEvents()
        {
            // Control.Invoke runs the call synchronously on the UI thread. The method re-enters
            // there and this call returns, so the channel setup below only runs on the UI thread.
            if (InvokeRequired)
            {
                this.Invoke(new ActionHandler(ConnectServiceEvents));
                return;
            }

            #region DICOMService IPC Channel
            lock (dicomReceiverLock)
            {
                try
                {
                    // The created flag is set only after the handlers are subscribed. If the
                    // constructor throws, the flag stays false and the next call tries creation
                    // again instead of reusing a half-built receiver.
                    if (!isDicomReceiverStarted)
                    {
                        isReceiverReady = false;
                        dicomEventReceiver = new IPCEventReceiver<DICOMServiceIPCEvent<IPCCommandResponse>>(IPCGlobals.DICOMServiceIPCEventPipeName);

                        if (dicomEventReceiver != null)
                        {
                            dicomEventReceiver.OnReceived += new EventHandler<IPCEventReceivedArgs<DICOMServiceIPCEvent<IPCCommandResponse>>>(OnDicomEventReceived);
                            dicomEventReceiver.OnConnectedChanged += new EventHandler<System.Tuple<bool, string>>(OnLicenseStatusChanged2);
                            dicomEventReceiver.OnException += new EventHandler<IPCEventExceptionArgs>(OnServiceEventException);
                            isDicomReceiverStarted = true;
                        }
                    }

                    // Start's result is kept in isReceiverReady. A false result makes a later call
                    // retry only Start, without creating or subscribing again.
                    if (isDicomReceiverStarted && isReceiverReady == false)
                    {
                        isReceiverReady = dicomEventReceiver.Start();
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged at Info level and swallowed, so the Momentum and HL7
                    // channels below are still attempted.
                    log.Info("Unable to establish a IPC channel: " + e.Message);
                }
            }
            #endregion

            #region MomentumService IPC Channel
            // Same create-once, start-until-true pattern as above. Here isMomentumReceiverRunning
            // is the created flag and isWorkerBusy holds the Start result.
            lock (momentumReceiverLock)
            {
                try
                {
                    if (!isMomentumReceiverRunning)
                    {
                        isWorkerBusy = false;
                        momentumEventReceiver = new IPCEventReceiver<MomentumServiceIPCEvent<IPCCommandResponse>>(IPCGlobals.MomentumServiceIPCEventPipeName);

                        if (momentumEventReceiver != null)
                        {
                            momentumEventReceiver.OnReceived += new EventHandler<IPCEventReceivedArgs<MomentumServiceIPCEvent<IPCCommandResponse>>>(OnServiceEventReceived);
                            momentumEventReceiver.OnConnectedChanged += new EventHandler<System.Tuple<bool, string>>(OnViewerLicenseStatusChanged);
                            momentumEventReceiver.OnException += new EventHandler<IPCEventExceptionArgs>(OnViewerEventException);
                            isMomentumReceiverRunning = true;
                        }
                    }

                    if (isMomentumReceiverRunning && isWorkerBusy == false)
                    {
                        isWorkerBusy = momentumEventReceiver.Start();
                    }
                }
                catch (Exception e)
                {
                    log.Info("Unable to establish a IPC channel: " + e.Message);
                }
            }
            #endregion

            #region HL7Service IPC Channel
            // Same pattern for HL7, with isHl7ReceiverRunning as the created flag and
            // isHl7Connected holding the Start result.
            lock (hl7ReceiverLock)
            {
                try
                {
                    if (!isHl7ReceiverRunning)
                    {
                        isHl7Connected = false;
                        hl7EventReceiver = new IPCEventReceiver<HL7ServiceIPCEvent<IPCCommandResponse>>(IPCGlobals.HL7ServiceIPCEventPipeName);

                        if (hl7EventReceiver != null)
                        {
                            hl7EventReceiver.OnReceived += new EventHandler<IPCEventReceivedArgs<HL7ServiceIPCEvent<IPCCommandResponse>>>(OnIpcEventReceived);
                            hl7EventReceiver.OnConnectedChanged += new EventHandler<System.Tuple<bool, string>>(OnLicenseStatusChanged);
                            hl7EventReceiver.OnException += new EventHandler<IPCEventExceptionArgs>(OnIpcEventException);
                            isHl7ReceiverRunning = true;
                        }
                    }

                    if (isHl7ReceiverRunning && isHl7Connected == false)
                    {
                        isHl7Connected = hl7EventReceiver.Start();
                    }
                }
                catch (Exception e)
                {
                    log.Info("Unable to establish a IPC channel: " + e.Message);
                }
            }
            #endregion
        }

        /// <summary>
        /// The null checks cover receivers that connect never created. Handlers and created flags
        /// are left in place, so reconnecting reuses the stopped receivers and only calls Start.
        /// </summary>
        private void DisconnectServiceEvents()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(DisconnectServiceEvents));
                return;
            }

            lock (dicomReceiverLock)
            {
                if (dicomEventReceiver != null) dicomEventReceiver.Stop();
                isReceiverReady = false;
            }

            lock (momentumReceiverLock)
            {
                if (momentumEventReceiver != null) momentumEventReceiver.Stop();
                isWorkerBusy = false;
            }

            lock (hl7ReceiverLock)
            {
                if (hl7EventReceiver != null) hl7EventReceiver.Stop();
                isHl7Connected = false;
            }
        }
        #endregion

        #region Command Service IPC Channels

        /// <summary>
        /// Uses the same create-once, start-until-true pattern as ConnectServiceEvents, but for the
        /// two command senders. There is no try/catch here, so an exception from a constructor or
        /// from Start reaches the caller.
        /// </summary>
        private void ConnectSecondaryServices()
        {
            if (InvokeRequired)
            {
                this.Invoke(new ActionHandler(ConnectSecondaryServices));
                return;
            }

            lock (dicomSenderLock)
            {
                if (!isDicomCommandPending)
                {
                    // Both DICOM state flags are reset before the sender is created. The
                    // connection handler later sets dicomServiceStopping to the pipe's connected
                    // state.
                    dicomServiceRunning = false;
                    dicomServiceStopping = false;
                    dicomCommandSender = new IPCEventSender<DICOMServiceIPCCommand>(IPCGlobals.DICOMServiceIPCCommandPipeName);

                    if (dicomCommandSender != null)
                    {
                        dicomCommandSender.OnClientConnectedChanged += new EventHandler<System.Tuple<bool, string>>(OnSecondaryStatusChanged);
                        dicomCommandSender.OnException += new EventHandler<IPCEventExceptionArgs>(OnServiceException);
                        isDicomCommandPending = true;
                    }
                }

                if (isDicomCommandPending && dicomServiceRunning == false)
                {
                    // Start's result is kept in dicomServiceRunning. While it is false, each call
                    // retries Start on the existing sender.
                    dicomServiceRunning = dicomCommandSender.Start();
                }
            }

            lock (momentumSenderLock)
            {
                if (!isMomentumSenderRunning)
                {
                    isCommandQueued = false;
                    isSending = false;
                    momentumCommandSender = new IPCEventSender<MomentumServiceIPCCommand>(IPCGlobals.MomentumServiceIPCCommandPipeName);

                    if (momentumCommandSender != null)
                    {
                        momentumCommandSender.OnClientConnectedChanged += new EventHandler<System.Tuple<bool, string>>(OnTertiaryStatusChanged);
                        momentumCommandSender.OnException += new EventHandler<IPCEventExceptionArgs>(HandleIpcException);
                        isMomentumSenderRunning = true;
                    }
                }

                if (isMomentumSenderRunning && isCommandQueued == false)
                {
                    // isCommandQueued holds this sender's Start result and gates retries the same
                    // way.
                    isCommandQueued = momentumCommandSender.Start();
                }
            }
        }

        /// <summary>
        /// Logs the status text at Debug level and copies the connected flag into
        /// dicomServiceStopping. When the DICOM command pipe connects, it immediately calls
        /// SendServiceCommand(true).
        /// </summary>
        private void OnSecondaryStatusChanged(object sender, System.Tuple<bool, string> e)
        {
            string message = "";
            message = message + (e.Item1 ? "" : "");
            message = message + "" + e.Item2;
            log.Debug(message);

            // This is set before SendServiceCommand runs, so that call sees the new connection
            // state.
            dicomServiceStopping = e.Item1;
            if (e.Item1)
            {
                SendServiceCommand(true);
            }
        }

        /// <summary>
        /// Ignored entirely while the form is disposing. Otherwise the exception is always logged
        /// at Error level, and it is also shown in a dialog when the ShowExceptionMessages setting
        /// is on.
        /// </summary>
        private void OnServiceException(object sender, IPCEventExceptionArgs e)
        {
            if (!isDisposing)
            {
                string message = "" + e.ex.GetType().Name + "" + e.msg + "" + e.ex.Message;

                if (Properties.Settings.Default.ShowExceptionMessages)
                {
                    // The as-cast gives null for anything that is not a TimeoutException. Timeouts
                    // therefore never open a dialog but are still logged.
                    if ((e.ex as TimeoutException) == null)
                    {
                        MessageBox.Show(message);
                    }
                }

                log.Error(message, e.ex);
            }
        }

        /// <summary>
        /// Mirrors OnSecondaryStatusChanged for the Momentum command sender. The connected flag
        /// goes into isSending, and a connect likewise calls SendServiceCommand(true).
        /// </summary>
        private void OnTertiaryStatusChanged(object sender, System.Tuple<bool, string> e)
        {
            string message = "";
            message = message + (e.Item1 ? "" : "");
            message = message + "" + e.Item2;
            log.Debug(message);

            isSending = e.Item1;
            if (e.Item1)
            {
                SendServiceCommand(true);
            }
        }
        #endregion

        #endregion
    }
}
