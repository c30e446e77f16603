/*
 * Drives the main window's lifecycle: loading, closing, and a status refresh. Loading runs the
 * startup sequence while the splash screen shows. It then checks the database and shows warnings,
 * restores the saved window placement and builds the viewer pane. Last, it queues a background
 * refresh and closes the splash screen. Closing cancels any pending update check under a lock,
 * saves the window size and position, sets isDisposing, and stops timers and services.
 * ApplyPreferences polls three services and a worklist to set indicators and flag problems. It
 * only re-enables the heartbeat timer while isDisposing is unset, the same flag the load checks.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using PelvoNo;
using PelvoNo.Database;
using PelvoNo.Logging;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void OnFormLoad(object sender, EventArgs e)
        {
            Form splash = SplashScreenThreaded.SplashScreen.GetForm();
            splash.TopMost = true;
            splash.WindowState = FormWindowState.Normal;
            splash.StartPosition = FormStartPosition.CenterScreen;

            try
            {
                RunStartupSequence();
            } catch(Exception ex)
            {
                // A startup failure is only reported over the splash screen; the load still
                // carries on with the steps below.
                DialogResult dr = MessageBox.Show(splash, StringTable.ReadString(38933) + ex.Message);
            }

            // If the flag is already set, everything below is skipped, including closing the
            // splash screen.
            if (isDisposing) return; // Stop processing here

            // A false result shows no status message, and loading continues.
            if (CreateDatabaseSchema())
            {
                SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus(StringTable.ReadString(38960), SplashScreenThreaded.TypeOfMessage.Success);
            }

            // Declare variables that will be passed by reference
            bool bHasClientBeenTerminated = false;
            bool bActivityThresholdReachedRela = false;
            DateTime dtLastActivityRela = new DateTime();
            DateTime dtLastActivityDetail = new DateTime();

            // Check db for records that need to be cleaned up/removed
            if (databaseLogAppend)
            {
                // Without databaseLogAppend this check is skipped, so both flags stay false and
                // the two dates keep their default values.
                momentumTools.IsMariaDbCorrupt(out bHasClientBeenTerminated, out bActivityThresholdReachedRela, out dtLastActivityRela, out dtLastActivityDetail);
            }

            // Check if this client had been terminated: warn user
            if (bHasClientBeenTerminated)
            {
                ShowPopup(StringTable.ReadString(39029), StringTable.ReadString(39082), PopupNotificationType.WarningOrInfo, 8);
            }

            // Check if last known activity (for any user on any machine) EXCEEDS thresholds for clean up
            if (bActivityThresholdReachedRela)
            {
                // The message puts a blank line after the first text and a line break before the
                // last text.
                string[] msgParts = new string[6];
                msgParts[0] = StringTable.ReadString(39131);
                msgParts[1] = Environment.NewLine;
                msgParts[2] = Environment.NewLine;
                msgParts[3] = StringTable.ReadString(39301);
                msgParts[4] = Environment.NewLine;
                msgParts[5] = StringTable.ReadString(39483);
                DialogResult dr = MessageBox.Show(string.Concat(msgParts), StringTable.ReadString(39538));
            }

            // Check if any updates records have been left LOCKED
            bool bLockedUpdatesFound = false;
            // The locked-updates check runs only when neither earlier warning applies, and it
            // overwrites dtLastActivityDetail through its out parameter.
            if (!bActivityThresholdReachedRela && !bHasClientBeenTerminated)
            {
                bLockedUpdatesFound = momentumTools.IsMariaDbUncleanShutdown(out dtLastActivityDetail);
            }

            // Display Popup Notifiers if necessary
            if (bLockedUpdatesFound | bActivityThresholdReachedRela | bHasClientBeenTerminated)
            {
                // Only one of these two popups is shown, chosen by whether locked updates were
                // found. The popup after them is shown whenever any of the three flags is set.
                if (bLockedUpdatesFound)
                {
                    ShowPopup(StringTable.ReadString(39599), string.Concat(StringTable.ReadString(39658), Environment.NewLine, Environment.NewLine, StringTable.ReadString(39785)), PopupNotificationType.WarningOrInfo, 4);
                }
                else
                {
                    ShowPopup(StringTable.ReadString(39931), StringTable.ReadString(39954), PopupNotificationType.WarningOrInfo, EmbeddedData.ReadInt(14756));
                }
                ShowPopup(StringTable.ReadString(40128), StringTable.ReadString(40153), PopupNotificationType.WarningOrInfo, EmbeddedData.ReadInt(14764));
            }

            // Check if we need to merge/move any files back into the db
            if (!DBUtils.IsMergeNeeded(database)) { DBUtils.CloseAllDBConnections(); }

            // Restore the saved window placement when it is valid
            if (Properties.Settings.Default.MainFormLeft > EmbeddedData.ReadInt(14768))
            {
                if (Properties.Settings.Default.MainFormTop > EmbeddedData.ReadInt(14772))
                {
                    if (Properties.Settings.Default.MainFormWidth > EmbeddedData.ReadInt(14776))
                    {
                        if (Properties.Settings.Default.MainFormHeight > EmbeddedData.ReadInt(14780))
                        {
                            // The saved placement is applied only when all four saved values
                            // exceed their thresholds. If any one fails, the form keeps its
                            // existing bounds.
                            Left = Properties.Settings.Default.MainFormLeft;
                            Top = Properties.Settings.Default.MainFormTop;
                            Width = Properties.Settings.Default.MainFormWidth;
                            Height = Properties.Settings.Default.MainFormHeight;
                        }
                    }
                }
            }

            // Maximizing after the saved bounds are applied leaves those bounds as the size a
            // later restore returns to.
            if (Properties.Settings.Default.MainFormMaximized || forceMaximize)
            {
                WindowState = FormWindowState.Maximized;
            }

            // If the viewer pane cannot be built, the session is reset and the load ends. The
            // sidebar, page list, refresh and skin steps are skipped, and the splash screen is not
            // closed here.
            if (!CreateViewerPane())
            {
                DialogResult dr = MessageBox.Show(splash, StringTable.ReadString(40331), StringTable.ReadString(40436));
                ResetSession();
                return;
            }
            ResizeSidebar();
            RefreshPageList("");
            // OnRefreshTick runs on a thread-pool thread with null state, so the load does not
            // wait for it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnRefreshTick));
            SkinFormManager.SetFormSkin(this); //Main Form is skinned & being displayed now
            // The splash screen closes only after the skin is applied, so the main form is never
            // shown unskinned behind it.
            SplashScreenThreaded.SplashScreen.CloseSplashScreen();
            this.Activate();
        }
        
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // cancelLock serialises access to cancelSource. The IsCancellationRequested test makes
            // sure Cancel is called at most once.
            lock (cancelLock)
            {
                // A running update check is cancelled once, so it does not go on against a
                // closing form.
                if (cancelSource != null && !cancelSource.IsCancellationRequested)
                {
                    cancelSource.Cancel();
                }
            }
            // Controls are bound before the size and position are saved.
            BindControls();
            SettingsManager.SaveFormSizeAndPosition(this);
            // Once this flag is set, ApplyPreferences no longer re-enables heartbeatTimer, and
            // OnFormLoad stops at its flag check.
            isDisposing = true;
            SettingsManager.RegisterMomViewerClosed();
            thumbnailController.IsScanning = false;
            refreshTimer.Stop();
            DeleteReportIfExists();
            DisconnectServiceEvents();
            DisposeIpcSenders();
        }

        /// <summary>
        /// Performs all needed actions to close all resources.
        /// </summary>
        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // The logout is logged before the connections are closed, because logging it uses the
            // database.
            database.LogActivity(DBUtils.ActivityAction.Logout, string.Empty);
            DBUtils.CloseAllDBConnections();
            StopLog4Net();
        }

        /// <summary>
        /// Each block follows the same rule. When the installed or running query itself fails, the
        /// service is assumed installed or running, so a failed query never raises needsAttention.
        /// Any block that finds its item missing or stopped sets the indicator to off, starts its
        /// sequence and raises needsAttention, and it does this on every call. forceRefresh makes
        /// the "good" indicator repaint even when the item was already running.
        /// </summary>
        private void ApplyPreferences(bool forceRefresh = true)
        {
            bool needsAttention = false;
            bool wasRunning;
            bool running;
            bool serviceOk;
            bool queryFailed = false;

            // queryFailed is shared by every install and running check below; each call sets it
            // anew through its out parameter, so it tells only that call's failure.
            serviceOk = MomentumTools.IsServiceInstalled(StringTable.ReadString(26633), out queryFailed);
            // Here a failed query is treated as installed.
            if (!serviceOk && queryFailed)
            {
                serviceOk = true;
            }
            if (serviceOk)
            {
                // The previous state is captured before dicomStarted is overwritten, so a change
                // from stopped to running can be detected.
                wasRunning = dicomStarted;
                running = MomentumTools.IsServiceRunning(StringTable.ReadString(26633), out queryFailed);
                if (!running && queryFailed)
                {
                    running = true;
                }
                dicomStarted = running;
                if (dicomStarted)
                {
                    // Example: with forceRefresh false, running before and running now, no
                    // indicator call is made. With it stopped before and running now, the blink
                    // state is set and its sequence stopped.
                    if (forceRefresh || !wasRunning)
                    {
                        SetBlinkState(true);
                        StopBlinkSequence();
                    }
                }
                else
                {
                    SetBlinkState(false);
                    StartBlinkSequence();
                    needsAttention = true;
                }
            }
            else
            {
                SetBlinkState(false);
                StartBlinkSequence();
                needsAttention = true;
            }

            // This block applies the same rule to the second service, keeping its state in
            // isAutoPlaying.
            serviceOk = MomentumTools.IsServiceInstalled(StringTable.ReadString(36932), out queryFailed);
            if (!serviceOk && queryFailed)
            {
                serviceOk = true;
            }
            if (serviceOk)
            {
                wasRunning = isAutoPlaying;
                running = MomentumTools.IsServiceRunning(StringTable.ReadString(36932), out queryFailed);
                if (!running && queryFailed)
                {
                    running = true;
                }
                isAutoPlaying = running;
                if (isAutoPlaying)
                {
                    if (forceRefresh || !wasRunning)
                    {
                        SetSecondaryState(true);
                        StopSecondarySequence();
                    }
                }
                else
                {
                    SetSecondaryState(false);
                    StartSecondarySequence();
                    needsAttention = true;
                }
            }
            else
            {
                SetSecondaryState(false);
                StartSecondarySequence();
                needsAttention = true;
            }

            // This block applies the same rule to the third service, keeping its state in
            // isConnected and using the status icon with the tertiary sequence.
            serviceOk = MomentumTools.IsServiceInstalled(StringTable.ReadString(36587), out queryFailed);
            if (!serviceOk && queryFailed)
            {
                serviceOk = true;
            }
            if (serviceOk)
            {
                wasRunning = isConnected;
                running = MomentumTools.IsServiceRunning(StringTable.ReadString(36587), out queryFailed);
                if (!running && queryFailed)
                {
                    running = true;
                }
                isConnected = running;
                if (isConnected)
                {
                    if (forceRefresh || !wasRunning)
                    {
                        UpdateStatusIcon(true);
                        StopTertiarySequence();
                    }
                }
                else
                {
                    UpdateStatusIcon(false);
                    StartTertiarySequence();
                    needsAttention = true;
                }
            }
            else
            {
                UpdateStatusIcon(false);
                StartTertiarySequence();
                needsAttention = true;
            }

            // This block keys the installed check on configKey.
            serviceOk = MomentumTools.IsServiceInstalled(configKey, out queryFailed);
            if (!serviceOk && queryFailed)
            {
                serviceOk = true;
            }
            if (serviceOk)
            {
                wasRunning = fallbackHintShown;
                // Here the "running" state comes from worklist availability, not from a service
                // query. The query-failure fallback therefore does not apply to this step.
                fallbackHintShown = WorklistHelper.IsWorklistAvailable(database);
                if (fallbackHintShown)
                {
                    if (forceRefresh || !wasRunning)
                    {
                        SetWorklistIcon(true);
                        ResetCheckIcon();
                    }
                }
                else
                {
                    SetWorklistIcon(false);
                    AdvanceCheckAnimation();
                    needsAttention = true;
                }
            }
            else
            {
                SetWorklistIcon(false);
                AdvanceCheckAnimation();
                needsAttention = true;
            }

            // This tests isConnected2, which is a separate field from the isConnected set above.
            if (!isConnected2)
            {
                FlushLogBuffers(SvcLogType.BackgroundService);
            }

            if (needsAttention)
            {
                pageFirstMenuItem.Visible = true;
                // This block only ever shows the panel, never hides it. UpdateLicenseLabel is
                // called only when the panel goes from hidden to visible.
                if (!mainPanel2.Visible)
                {
                    mainPanel2.Visible = true;
                    UpdateLicenseLabel(mainPanel2.Visible);
                }
            }

            UpdateStatusLabel();
            RebuildStatusText();
            // The heartbeat timer is re-enabled only while the form is not closing.
            if (!isDisposing)
            {
                heartbeatTimer.Enabled = true;
            }
        }
    }
}
