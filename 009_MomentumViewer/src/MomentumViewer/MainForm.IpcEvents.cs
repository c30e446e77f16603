/*
 * Handles events from the IPC service connection on the main form: connection status changes,
 * exceptions sent from the client, HL7 service events and database log events.
 * OnLicenseStatusChanged, OnIpcEventException, OnIpcEventReceived and HandleHl7Event do nothing
 * more unless m_WorklistLicensed is set; the first still logs before checking. Flag and enum
 * values are read from EmbeddedData rather than written as literals. HL7 events arrive through
 * OnIpcEventReceived, which either caches them while isConnected2 is set or passes them to
 * HandleHl7Event. There the isReplay argument decides whether outcomes go into hl7State or
 * straight to the status icon, menu and status text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using log4net;
using MomentumIPC;
using PelvoNo.Logging;
using Singletons;


namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Item1 is the success flag and Item2 the service's message; for (false, "timeout") the
        /// logged text is "Connection to MeltazoIPC service status:  - FAILED.  Status Message:
        /// timeout", with a double space because both pieces carry one.
        /// </summary>
        private void OnLicenseStatusChanged(object sender,
                                            Tuple<bool, string> status)
        {
            var message = "Connection to MeltazoIPC service status: ";
            string result;

            if (!status.Item1)
            {
                result = " - FAILED";
            }
            else
            {
                result = " - SUCCESSFUL";
            }

            message = string.Concat(message, result);

            message += ".  Status Message: " + status.Item2;
            log.Info(message);

            // Logging comes before this check, so status changes are recorded even when the
            // worklist is unlicensed.
            if (!m_WorklistLicensed) return;

            if (status.Item1)
            {
                // On success isConnected is only reassigned while it is still false; on failure it
                // is always overwritten.
                if (!isConnected)
                    isConnected = EmbeddedData.ReadInt(15304) != 0;

                // UI updates are skipped while the form is being disposed, so controls are not
                // touched during teardown.
                if (!isDisposing)
                {
                    // OnLogErrorClicked runs on a thread-pool thread, so the event-raising thread
                    // does not wait for it.
                    var queued =
                        ThreadPool.QueueUserWorkItem(OnLogErrorClicked);
                    UpdateStatusIcon(EmbeddedData.ReadInt(15308) != 0);
                }
            }
            else
            {
                isConnected = EmbeddedData.ReadInt(15312) != 0;

                if (!isDisposing)
                {
                    FlushLogBuffers((SvcLogType)EmbeddedData.ReadInt(15316));
                    UpdateStatusIcon(EmbeddedData.ReadInt(15320) != 0);
                    UpdateMenuState();
                }
            }
        }

        private void OnIpcEventException(object sender,
                                         IPCEventExceptionArgs eventArgs)
        {
            if(!m_WorklistLicensed) return;

            if (!isDisposing)
            {
                // Concatenated in this order: fixed prefix, stack trace, CRLF, client message,
                // CRLF, exception message; the exception object is also handed to the logger.
                var parts = new string[]
                {
                    "Exception sent from client! Msg: ",
                    eventArgs.ex.StackTrace,
                    "\r\n",
                    eventArgs.msg,
                    "\r\n",
                    eventArgs.ex.Message
                };
                var text = string.Concat(parts);
                log.Error(text, eventArgs.ex);
            }
        }

        private void OnIpcEventReceived(object sender,
                                        IPCEventReceivedArgs<HL7ServiceIPCEvent<IPCCommandResponse>>
                                            eventArgs)
        {
            if(!m_WorklistLicensed) return;

            // While isConnected2 is set, events are only cached, not handled. The status text is
            // refreshed only while the cache is below a size read from EmbeddedData and the last
            // refresh is older than an interval in minutes.
            if (isConnected2)
            {
                hl7EventCache.Add(eventArgs.Message);
                if (hl7EventCache.Count < EmbeddedData.ReadInt(15352))
                {
                    if (DateTime.Now.Subtract(lastCommandTime) >
                        TimeSpan.FromMinutes(EmbeddedData.ReadDouble(15356)))
                    {
                        UpdateStatusText();
                        // Resetting the timestamp throttles refreshes; further events inside the
                        // interval leave the status text unchanged.
                        lastCommandTime = DateTime.Now;
                    }
                }
            }
            else
            {
                HandleHl7Event(eventArgs.Message, EmbeddedData.ReadInt(15364) != 0);
            }
        }

        /// <summary>
        /// With isReplay true, state changes are stored in hl7State and the UI is left alone; with
        /// it false, icon, menu and status text are updated directly.
        /// </summary>
        private void HandleHl7Event(HL7ServiceIPCEvent<IPCCommandResponse> hl7Event,
                          bool isReplay = false)
        {
            if(!m_WorklistLicensed) return;

            #region  code to manage client-server heartbeat

            // A live MessageReceived event flushes the log buffers and returns early, so it never
            // reaches eventBuffer; a replayed one falls through.
            if (hl7Event.HL7EventType == HL7ServiceEventType.MessageReceived && !isReplay)
            {

                FlushLogBuffers((SvcLogType)EmbeddedData.ReadInt(15372));
                return;
            }
            /// common code for connected and disconnection.
            if (hl7Event.HL7EventType == HL7ServiceEventType.Connected)
            {
                // isClosing is set only by Connected and Disconnected events and later decides
                // whether the idle check and panel display run.
                isClosing = EmbeddedData.ReadInt(15380) != 0;
                if (!isDisposing)
                {
                    if (isReplay)
                    {
                        hl7State = (LicenseLevel)EmbeddedData.ReadInt(15384);
                    }
                    else
                    {
                        UpdateStatusIcon(EmbeddedData.ReadInt(15388) != 0);
                    }
                  
                }

            }
            else if(hl7Event.HL7EventType == HL7ServiceEventType.Disconnected)
            {
                isClosing = EmbeddedData.ReadInt(15396) != 0;
                if (!isDisposing)
                {
                    if (isReplay)
                    {
                        hl7State = (LicenseLevel)EmbeddedData.ReadInt(15400);
                    }
                    else
                    {
                        UpdateStatusIcon(EmbeddedData.ReadInt(15404) != 0);
                    }
                }
            }
            else if (!isReplay)
            {
                // Other live event types start the animation sequence only if animationTimer is
                // not already running, so an active sequence is not restarted.
                if (!animationTimer.Enabled)
                {
                    StartTertiarySequence();
                }
            }

            #endregion

            // Every event that gets past the MessageReceived return is buffered, whatever its
            // type.
            var r = eventBuffer.Add(hl7Event);
            // Requests and responses also go into hl7EventBackBuffer, but only requests move
            // lastLogTime, which the idle check below compares against.
            if (hl7Event.HL7EventType == HL7ServiceEventType.RequestReceived
                || hl7Event.HL7EventType == HL7ServiceEventType.ResponseSent)
            {
               
                if (hl7Event.HL7EventType == HL7ServiceEventType.RequestReceived)
                {
                    lastLogTime = hl7Event.EventTime;
                    if (isReplay)
                    {
                        hl7State = (LicenseLevel)EmbeddedData.ReadInt(15420);
                    }
                    else
                    {
                        UpdateStatusIcon(EmbeddedData.ReadInt(15424) != 0);
                        UpdateMenuState();
                    }
                        
                }

                hl7EventBackBuffer.Add(hl7Event);
            }
            else if (!isClosing)
            {

                // lastLogTime comes from the event's own EventTime and is compared with the local
                // clock against a number of seconds read from EmbeddedData.
                if (DateTime.Now.Subtract(lastLogTime) > TimeSpan.FromSeconds(EmbeddedData.ReadDouble(15428)))
                {
                            
                    if (isReplay)
                        hl7State = (LicenseLevel)EmbeddedData.ReadInt(15436);
                    else
                        UpdateStatusIcon(EmbeddedData.ReadInt(15440) != 0);
                   
                }

                // Panels are shown only for live events, when all three UseGreen flags and
                // archiveReady are set and the worklist count is not zero.
                if (!isReplay && FirstUseGreen && SecondUseGreen && ThirdUseGreen && archiveReady)
                {
                    var isCountZero = WorklistCounter.IsCountZero(database);
                    if(!isCountZero)
                    { 
                        ShowMainPanels();
                    }
                }


            }

            if (!isReplay)
            {
                // Replayed events skip the status text rebuild.
                RebuildStatusText();
            }
        }

        /// <summary>
        /// No licence check here; a LogInitialized event sets the worklist icon and menu, then
        /// returns without the time or panel checks.
        /// </summary>
        private void OnDatabaseLogEvent(DatabaseLogEvent<IPCCommandResponse> logEvent)
        {
            if (logEvent.EventType == IPCEventType.LogInitialized)
            {
                SetWorklistIcon(EmbeddedData.ReadInt(15448) != 0);
                UpdateMenuState();
                return;
            }

            if (DateTime.Now.Subtract(lastDbLogTime) > TimeSpan.FromSeconds(EmbeddedData.ReadDouble(15452)))
            {
                SetWorklistIcon(EmbeddedData.ReadInt(15460) != 0);
            }

            if (FirstUseGreen && SecondUseGreen
                && ThirdUseGreen && archiveReady)
            {
                if (!WorklistCounter.IsCountZero(database))
                {
                    ShowMainPanels();
                }
            }
        }

        /// <summary>
        /// Called off the UI thread, it posts itself with BeginInvoke and returns at once, so the
        /// work happens later on the UI thread and the caller does not wait.
        /// </summary>
        private void UpdateMenuState()
        {
            if(InvokeRequired)
            {
                var asyncResult = BeginInvoke(new MethodInvoker(UpdateMenuState));
                return;
            }

            // Visibility is changed only while mainPanel2 is hidden; the licence label is
            // refreshed every time from the panel's current visibility.
            if (!mainPanel2.Visible)
            {
                pageFirstMenuItem.Visible = EmbeddedData.ReadInt(15464) != 0;
                mainPanel2.Visible = EmbeddedData.ReadInt(15468) != 0;
            }

            UpdateLicenseLabel(mainPanel2.Visible);
    
        }

        private void ShowMainPanels()
        {
            if (InvokeRequired)
            {
                var asyncResult = BeginInvoke(new MethodInvoker(ShowMainPanels));
                return;
            }

            // Same pattern as UpdateMenuState, but filterPanel visibility is also set.
            if (!mainPanel2.Visible)
            {
                pageFirstMenuItem.Visible = EmbeddedData.ReadInt(15472) != 0;
                mainPanel2.Visible = EmbeddedData.ReadInt(15476) != 0;
                filterPanel.Visible = EmbeddedData.ReadInt(15480) != 0;
            }

            UpdateLicenseLabel(mainPanel2.Visible);
        }

        private void ShowErrorMessage(string message, Exception exception)
        {
            if (InvokeRequired)
            {
                // The anonymous delegate captures message and exception so the call can be
                // reposted to the UI thread with its arguments.
                var asyncResult = BeginInvoke(new MethodInvoker(delegate
                {
                    ShowErrorMessage(message, exception);
                }));
                return;
            }
            var text = message;

            // Only one level of inner exception is shown: "Load failed" with exception "Timeout"
            // wrapping "Socket closed" displays three CRLF-separated lines.
            if (exception != null)
            {
                text += ("\r\n" + exception.Message);

                if (exception.InnerException != null)
                    text += ("\r\n" + exception.InnerException.Message);
            }

            var dialogResult = MessageBox.Show(text);
        }
    }
}
