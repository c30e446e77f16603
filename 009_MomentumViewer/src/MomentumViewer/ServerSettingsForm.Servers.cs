/*
 * Lets the user drive a locally installed service and its socket link from this form by sending
 * one-byte-tagged string messages through writer, starting or stopping the service, and keeping
 * the buttons in line with the service's state. SetControlStates is the hub. The click handlers
 * call it first to refresh isPasswordValid and the buttons, and then act only if the relevant
 * button is still enabled. When neither the test service runs nor the user is an administrator,
 * they offer to relaunch elevated and exit. FirstRun and the timer handlers coordinate idleTimer,
 * heartbeatTimer and the first-connection messages.
 */
using System;
using System.Linq;
using System.Timers;
using System.Net.Sockets;

using DICOMSharp;
using System.Windows.Forms;

using PelvoNo;
using Singletons;

namespace MomentumViewer
{
    public partial class ServerSettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sends the selected row's text followed by a close request, but only when a socket
        /// exists, enough rows are selected, and the text matches a stored string.
        /// </summary>
        private void SaveSelectedServer(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Because || short-circuits, the SelectedItems indexing on the right runs only once
            // the selection count has reached the stored minimum.
            if (rolesListView.SelectedItems.Count < EmbeddedData.ReadInt(10932) || string.IsNullOrEmpty(rolesListView.SelectedItems[EmbeddedData.ReadInt(10936)].SubItems[EmbeddedData.ReadInt(10940)].Text))
                return;

            string server = rolesListView.SelectedItems[EmbeddedData.ReadInt(10944)].SubItems[EmbeddedData.ReadInt(10948)].Text;
            // Only the row text is lowercased, so the match holds when its lowercase form equals
            // the stored string exactly.
            if (server.ToLower() == StringTable.ReadString(26624))
            {
                WriteEntry(server);
                SendCloseRequest();
            }
        }

        /// <summary>
        /// Writes a tag byte and then the string, so the receiver can tell this message from
        /// WriteRecord's, which has the same shape but reads its tag from another stored value.
        /// </summary>
        private void WriteEntry(string value)
        {
            writer.Write((byte)EmbeddedData.ReadInt(10952));
            writer.Write(value);
        }

        /// <summary>
        /// Sends the selected row's text as a record and brings the log tab forward, doing nothing
        /// when there is no socket, no selection or empty text.
        /// </summary>
        private void RefreshServerTab(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            if (rolesListView.SelectedIndices.Count == 0)
                return;

            string server = rolesListView.SelectedItems[EmbeddedData.ReadInt(10956)].SubItems[EmbeddedData.ReadInt(10960)].Text;
            if (!string.IsNullOrEmpty(server))
            {
                WriteRecord(server);
                // tabAdded keeps logTab from being added twice, but only once the stored value
                // makes the flag true.
                if (!tabAdded)
                {
                    tabControl.TabPages.Add(logTab);
                    tabAdded = EmbeddedData.ReadInt(10964) != 0;
                }
                tabControl.SelectedTab = logTab;
            }
        }

        private void WriteRecord(string value)
        {
            writer.Write((byte)EmbeddedData.ReadInt(10968));
            writer.Write(value);
        }

        /// <summary>
        /// Starts the service, but only while rolesRefreshButton is enabled after the refresh.
        /// Failures are shown and do not stop the final state refresh and host focus.
        /// </summary>
        private void OnConnectClick(object sender, EventArgs e)
        {
            SetControlStates(EmbeddedData.ReadInt(10972) != 0);
            if (!rolesRefreshButton.Enabled)
                return;

            // The elevation prompt appears only when the test service is not running and the user
            // is not an administrator.
            if (!isPasswordValid)
            {
                if (!WindowsAccountUtils.IsAdministrator())
                {
                    if (MessageBox.Show(null, StringTable.ReadString(17266), StringTable.ReadString(17448), (MessageBoxButtons)EmbeddedData.ReadInt(10976), (MessageBoxIcon)EmbeddedData.ReadInt(10980), (MessageBoxDefaultButton)EmbeddedData.ReadInt(10984)) != (DialogResult)EmbeddedData.ReadInt(10988))
                        return;

                    // The singleton is disabled and released before the relaunch attempt. If
                    // relaunch fails, the handler returns with it already released and without
                    // starting the service.
                    AppServices.Instance.Enabled = EmbeddedData.ReadInt(10992) != 0;
                    AppServices.Release();
                    if (!Utils.TryRestartElevated())
                        return;

                    Application.Exit();
                    return;
                }
            }

            try
            {
                MomentumTools.StartService(StringTable.ReadString(26633), EmbeddedData.ReadInt(10996));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringTable.ReadString(26674), (MessageBoxButtons)EmbeddedData.ReadInt(11000), (MessageBoxIcon)EmbeddedData.ReadInt(11004));
            }

            SetControlStates(EmbeddedData.ReadInt(11008) != 0);
            hostBox.Focus();
        }

        /// <summary>
        /// Despite its name, this handler stops the service named by the same key that
        /// OnConnectClick starts, and it acts only while startButton is enabled after the refresh.
        /// </summary>
        private void OnStartClick(object sender, EventArgs e)
        {
            SetControlStates(EmbeddedData.ReadInt(11012) != 0);
            if (!startButton.Enabled)
                return;

            // Unlike OnConnectClick, a declined prompt or a failed relaunch simply ends the
            // handler, because the stop branch is in the else.
            if (!isPasswordValid && !WindowsAccountUtils.IsAdministrator())
            {
                if (MessageBox.Show(null, StringTable.ReadString(17266), StringTable.ReadString(17448), (MessageBoxButtons)EmbeddedData.ReadInt(11016), (MessageBoxIcon)EmbeddedData.ReadInt(11020), (MessageBoxDefaultButton)EmbeddedData.ReadInt(11024)) == (DialogResult)EmbeddedData.ReadInt(11028))
                {
                    AppServices.Instance.Enabled = EmbeddedData.ReadInt(11032) != 0;
                    AppServices.Release();
                    if (Utils.TryRestartElevated())
                    {
                        Application.Exit();
                        return;
                    }
                }
            }
            else
            {
                // ResetConnection runs before the stop attempt, so it takes effect even when
                // StopService throws.
                ResetConnection();
                try
                {
                    MomentumTools.StopService(StringTable.ReadString(26633), EmbeddedData.ReadInt(11036));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, StringTable.ReadString(26713), (MessageBoxButtons)EmbeddedData.ReadInt(11040), (MessageBoxIcon)EmbeddedData.ReadInt(11044));
                }
                SetControlStates(EmbeddedData.ReadInt(11048) != 0);
            }
        }

        /// <summary>
        /// Socket.Connected reflects the state at the last I/O operation. With no socket, a stored
        /// value is returned.
        /// </summary>
        private bool IsSocketConnected()
        {
            if (clientSocket != null)
                return clientSocket.Connected;

            return EmbeddedData.ReadInt(11052) != 0;
        }

        /// <summary>
        /// Recomputes isPasswordValid from whether the test service runs, then sets button
        /// visibility and enablement from the main service's installed and running state. When
        /// showWarnings is set, it also checks registry access and reports problems.
        /// </summary>
        private void SetControlStates(bool showWarnings)
        {
            // failed is overwritten by every out call, so its initial false is never read.
            bool installed, running, failed = false;
            isPasswordValid = MomentumTools.IsServiceRunning(StringTable.ReadString(26750), out failed);
            if (isPasswordValid & showWarnings)
            {
                string testValue = StringTable.ReadString(26783);
                MomentumTools.GuardianTestResult result = MomentumTools.TestGuardianRegistryAccess(StringTable.ReadString(26838), testValue);
                // Any result other than the stored one resets isPasswordValid and shows one of two
                // messages chosen by the result.
                if (result != (MomentumTools.GuardianTestResult)EmbeddedData.ReadInt(11056))
                {
                    isPasswordValid = EmbeddedData.ReadInt(11060) != 0;
                    string message;
                    if (result == (MomentumTools.GuardianTestResult)EmbeddedData.ReadInt(11064))
                        message = StringTable.ReadString(26847);
                    else
                        message = StringTable.ReadString(27127);

                    MessageBox.Show(message, StringTable.ReadString(17251), (MessageBoxButtons)EmbeddedData.ReadInt(11068), (MessageBoxIcon)EmbeddedData.ReadInt(11072));
                }
            }

            installed = MomentumTools.IsServiceInstalled(StringTable.ReadString(26633), out failed);
            // & on two ready bools acts like &&. installed is overridden only when the query
            // reported failure and its value equals the stored one.
            if (((installed ? 1 : 0) == EmbeddedData.ReadInt(11076)) & failed)
                installed = EmbeddedData.ReadInt(11080) != 0;

            if (installed)
            {
                rolesRefreshButton.Visible = EmbeddedData.ReadInt(11084) != 0;
                startButton.Visible = EmbeddedData.ReadInt(11088) != 0;

                running = MomentumTools.IsServiceRunning(StringTable.ReadString(26633), out failed);
                if (((running ? 1 : 0) == EmbeddedData.ReadInt(11092)) & failed)
                    running = EmbeddedData.ReadInt(11096) != 0;

                // With the service running and a live socket, connectButton is left unchanged.
                // Otherwise it is set from a stored value and the method returns.
                if (running)
                {
                    rolesRefreshButton.Enabled = EmbeddedData.ReadInt(11100) != 0;
                    startButton.Enabled = EmbeddedData.ReadInt(11104) != 0;
                    if (!IsSocketConnected())
                    {
                        connectButton.Enabled = EmbeddedData.ReadInt(11108) != 0;
                        return;
                    }
                }
                else
                {
                    // A stopped service also resets the connection group, the tabs and
                    // connectButton's caption.
                    rolesRefreshButton.Enabled = EmbeddedData.ReadInt(11112) != 0;
                    startButton.Enabled = EmbeddedData.ReadInt(11116) != 0;
                    connectionGroup.Visible = EmbeddedData.ReadInt(11120) != 0;
                    tabControl.Visible = EmbeddedData.ReadInt(11124) != 0;
                    connectButton.Text = StringTable.ReadString(24039);
                    connectButton.Enabled = EmbeddedData.ReadInt(11128) != 0;
                    return;
                }
            }
            else
            {
                rolesRefreshButton.Visible = EmbeddedData.ReadInt(11132) != 0;
                startButton.Visible = EmbeddedData.ReadInt(11136) != 0;
            }
        }

        /// <summary>
        /// If connecting with the stored host and key fails, it reports this and stops. Otherwise
        /// it selects a stored tab and takes one of two first-run branches depending on whether the
        /// database exists.
        /// </summary>
        public void FirstRun(bool inp_bDBExists)
        {
            if (!TryConnect(StringTable.ReadString(26624), StringTable.ReadString(27265)))
            {
                MessageBox.Show(StringTable.ReadString(27274));
                return;
            }

            tabControl.SelectTab(EmbeddedData.ReadInt(11140));

            if (!inp_bDBExists)
            {
                SaveDatabaseState();
                dbCreated = EmbeddedData.ReadInt(11144) != 0;

                // idleTimer is stopped before the blocking message so it does not raise Elapsed
                // while the box is open.
                idleTimer.Stop();
                // Array size and slot positions come from stored values. String.Concat treats any
                // unassigned null slot as empty.
                string[] lines = new string[EmbeddedData.ReadInt(11148)];
                lines[EmbeddedData.ReadInt(11152)] = StringTable.ReadString(27311);
                lines[EmbeddedData.ReadInt(11156)] = Environment.NewLine;
                lines[EmbeddedData.ReadInt(11160)] = StringTable.ReadString(27348);
                lines[EmbeddedData.ReadInt(11164)] = Environment.NewLine;
                lines[EmbeddedData.ReadInt(11168)] = StringTable.ReadString(27484);
                lines[EmbeddedData.ReadInt(11172)] = Environment.NewLine;
                lines[EmbeddedData.ReadInt(11176)] = StringTable.ReadString(27650);
                lines[EmbeddedData.ReadInt(11180)] = Environment.NewLine;
                lines[EmbeddedData.ReadInt(11184)] = StringTable.ReadString(27802);
                MessageBox.Show(string.Concat(lines));

                return;
            }

            // With a database present, the message appears only when no connection is pending.
            if (!connectionPending)
            {
                ClearEnabledState();

                idleTimer.Stop();
                MessageBox.Show(StringTable.ReadString(27869));
            }
        }

        /// <summary>
        /// Only starts heartbeatTimer; any heartbeat work belongs to that timer's own handler.
        /// </summary>
        private void OnRefreshTick(object sender, ElapsedEventArgs e)
        {
            heartbeatTimer.Start();
        }

        /// <summary>
        /// While bFirstRun is set, this hands off to FirstRun instead of moving focus. Otherwise
        /// focus moves to portBox only when the host box has text.
        /// </summary>
        private void OnPortEntered(object sender, EventArgs e)
        {
            if (bFirstRun)
            {
                FirstRun(bDBExists);
                return;
            }

            if (!string.IsNullOrEmpty(hostBox.Text))
                portBox.Focus();
        }

        /// <summary>
        /// Restarts idleTimer, which FirstRun stops, before WriteSettings runs.
        /// </summary>
        private void OnRetryTick(object sender, ElapsedEventArgs e)
        {
            idleTimer.Start();
            WriteSettings();
        }
    }
}
