/*
 * Runs the form's side of a socket session with a server. ReceiveLoop polls the socket and reads
 * one command byte at a time. ProcessCommand moves onto the UI thread, reads that command's
 * payload from the shared reader in a fixed order and fills list views and settings controls.
 * ResetConnection sends a last byte, closes the socket and resets the connection controls; nulling
 * clientSocket is what ends ReceiveLoop. The clientSocket, reader and writer fields are shared
 * between the polling thread and the UI thread.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
    public partial class ServerSettingsForm : Form
    {
        /// <summary>
        /// The write and close failures are swallowed so the UI reset below always runs, even when
        /// the peer has already dropped.
        /// </summary>
        private void ResetConnection()
        {
            connectButton.Text = StringTable.ReadString(24039);
            // When listenerThread is null, clientSocket is left untouched and only the controls
            // are reset.
            if (listenerThread != null && clientSocket != null)
            {
                if (clientSocket.Connected)
                {
                    try
                    {
                        writer.Write((byte)EmbeddedData.ReadInt(10348));
                    }
                    catch
                    {
                    }
                    try
                    {
                        clientSocket.Close();
                    }
                    catch
                    {
                    }
                }
                // ReceiveLoop checks this field after each poll, so clearing it makes that loop
                // exit.
                clientSocket = null;
            }
            AddEvent(StringTable.ReadString(24575));
            tabControl.Enabled = EmbeddedData.ReadInt(10352) != 0;
            tabControl.SelectedTab = generalTab;
            connectionGroup.Enabled = EmbeddedData.ReadInt(10356) != 0;
            // Clearing and focusing the port box leaves the form ready for a new connection
            // attempt.
            portBox.Text = string.Empty;
            portBox.Focus();
            statusLabel.Text = string.Empty;
        }

        /// <summary>
        /// Acts as a toggle: a connected socket is torn down, while a null or disconnected one
        /// leads to a fresh TryConnect with the host and port text.
        /// </summary>
        private void OnConnectionCheck(object sender, EventArgs e)
        {
            if (clientSocket != null)
            {
                if (clientSocket.Connected)
                {
                    ResetConnection();
                    return;
                }
            }
            TryConnect(hostBox.Text, portBox.Text);
        }

        public void AddEvent(string newEvent)
        {
            // Skipping after disposal or a close request avoids invoking onto a form that is going
            // away.
            if (IsDisposed || closeRequested)
                return;

            if (InvokeRequired)
            {
                // Invoke is synchronous, so the caller waits until the item is added on the UI
                // thread.
                Invoke(new AddEventCallback(AddEvent), new object[] { newEvent });
                return;
            }
            accountsListView.Items.Add(newEvent);
            // Scrolls to the newest item so the latest event stays in view.
            accountsListView.EnsureVisible(accountsListView.Items.Count - 1);
        }

        /// <summary>
        /// Polls rather than blocking: ReadByte is only called when bytes are available. Every
        /// exception is swallowed, so a failed read does not end the loop; only a null or
        /// disconnected socket does. The pause length comes from EmbeddedData.
        /// </summary>
        private void ReceiveLoop()
        {
            while (true)
            {
                try
                {
                    if (clientSocket != null)
                    {
                        if (clientSocket.Available > 0)
                        {
                            byte command = reader.ReadByte();
                            ProcessCommand(command);
                        }
                    }
                }
                catch
                {
                }
                // These checks sit outside the try, so they run even after a failed read.
                if (clientSocket == null)
                {
                    break;
                }
                if (!clientSocket.Connected)
                {
                    break;
                }
                Thread.Sleep(EmbeddedData.ReadInt(10376));
            }
        }

        /// <summary>
        /// Each case reads its payload in exactly the order the server wrote it; reading one field
        /// too many or too few misaligns every later command. Any exception is reported through
        /// AddEvent instead of being rethrown.
        /// </summary>
        public void ProcessCommand(byte commandId)
        {
            if (IsDisposed || closeRequested)
                return;

            if (InvokeRequired)
            {
                // Because Invoke blocks, the polling thread cannot read the next command byte
                // while the UI thread is still consuming this payload.
                Invoke(new CommandIdHandler(ProcessCommand), new object[] { commandId });
                return;
            }

            try
            {
                // Cases are relative to a base value read from EmbeddedData: a byte equal to that
                // base plus 3, for example, reaches case 3.
                switch (commandId - EmbeddedData.ReadInt(10388))
                {
                    case 0:
                        // If a second case-0 message arrives while isBusy is still set, the
                        // connection is reset instead of being processed; case 2 later assigns
                        // isBusy from an EmbeddedData flag.
                        if (!isBusy)
                        {
                            isBusy = true;
                        }
                        else
                        {
                            ResetConnection();
                            return;
                        }
                        backupNameTextBox.Text = reader.ReadString();
                        backupSizeTextBox.Text = reader.ReadString();
                        // An index outside the combo box's items throws here, and the rest of this
                        // payload is then left unread.
                        backupFormatComboBox.SelectedIndex = reader.ReadByte();
                        backupPathTextBox.Text = reader.ReadString();
                        // A non-numeric string makes int.Parse throw, and a value outside the
                        // control's range makes the Value setter throw; both land in the catch
                        // below.
                        historyCountNumericUpDown.Value = int.Parse(reader.ReadString());
                        archivePathTextBox.Text = reader.ReadString();
                        archiveDaysTextBox.Text = reader.ReadUInt16().ToString();
                        archiveEnabledCheckBox.Checked = reader.ReadBoolean();
                        retentionEnabledCheckBox.Checked = reader.ReadBoolean();
                        connectionPending = reader.ReadBoolean();
                        showPasswordCheckBox.Checked = connectionPending;
                        if (dbCreated)
                        {
                            dbCreated = false;
                        }
                        pathTextBox.Text = reader.ReadString();
                        nameTextBox.Text = pathTextBox.Text;

                        // The state byte is read whether or not it is used, which keeps the stream
                        // aligned.
                        byte backupState = reader.ReadByte();
                        // isAdminUser acts as a one-shot flag: it suppresses the status update
                        // once and is then cleared.
                        if (isAdminUser)
                        {
                            isAdminUser = false;
                        }
                        else
                        {
                            if (backupState == 0)
                            {
                                backupStatusLabel.Text = StringTable.ReadString(24602);
                                bDBConnected = EmbeddedData.ReadInt(10408) != 0;
                            }
                            else if (backupState == EmbeddedData.ReadInt(10412))
                            {
                                backupStatusLabel.Text = StringTable.ReadString(24649);
                                bDBConnected = EmbeddedData.ReadInt(10416) != 0;
                            }
                            else if (backupState == EmbeddedData.ReadInt(10420))
                            {
                                backupStatusLabel.Text = StringTable.ReadString(24710);
                                bDBConnected = EmbeddedData.ReadInt(10424) != 0;
                            }
                            // Button visibility is compared against its own EmbeddedData value,
                            // independent of the branches above.
                            backupBrowseButton.Visible = backupState == EmbeddedData.ReadInt(10428);
                        }
                        passwordLabel.Text = reader.ReadBoolean() ? StringTable.ReadString(24794) : StringTable.ReadString(24767);
                        retentionLimitLabel.Text = reader.ReadUInt32().ToString();
                        retentionLimitTextBox.Text = reader.ReadUInt32().ToString();
                        autoStartCheckBox.Checked = reader.ReadBoolean();
                        // The refresh request is sent only after the whole payload has been
                        // consumed.
                        SendRefreshRequest();
                        break;
                    case 1:
                        entryListView.Items.Clear();
                        // Each record is string, string, UInt16, string. A zero or negative count
                        // adds no rows.
                        int entryCount = reader.ReadInt32();
                        for (int i = 0; i < entryCount; i++)
                        {
                            string first = reader.ReadString();
                            string second = reader.ReadString();
                            ushort number = reader.ReadUInt16();
                            string last = reader.ReadString();
                            entryListView.Items.Add(new ListViewItem(new string[]
                            {
                                first,
                                second,
                                number.ToString(),
                                last
                            }));
                        }
                        // The close request follows the entry list, chaining the next step of the
                        // exchange.
                        SendCloseRequest();
                        break;
                    case 2:
                        rolesListView.Items.Clear();
                        int roleCount = reader.ReadInt32();
                        for (int i = 0; i < roleCount; i++)
                        {
                            string first = reader.ReadString();
                            string second = reader.ReadString();
                            int kind = reader.ReadInt32();
                            // Starts from a fallback label; each matching kind overwrites it, so
                            // if two compared values were equal, the later one would win.
                            string kindText = StringTable.ReadString(24813);
                            if (kind == 0)
                            {
                                kindText = StringTable.ReadString(20338);
                            }
                            if (kind == EmbeddedData.ReadInt(10464))
                            {
                                kindText = StringTable.ReadString(20347);
                            }
                            if (kind == EmbeddedData.ReadInt(10468))
                            {
                                kindText = StringTable.ReadString(20360);
                            }
                            string last = reader.ReadString();
                            rolesListView.Items.Add(new ListViewItem(new string[]
                            {
                                first,
                                second,
                                kindText,
                                last
                            }));
                        }
                        isListening = EmbeddedData.ReadInt(10496) != 0;
                        isBusy = EmbeddedData.ReadInt(10500) != 0;
                        break;
                    case 3:
                        footerLabel.Text = reader.ReadString();
                        groupsListView.Items.Clear();
                        int groupCount = reader.ReadInt32();
                        for (int i = 0; i < groupCount; i++)
                        {
                            // The Int64 is used as a tick count; a value outside DateTime's range
                            // throws ArgumentOutOfRangeException. ToString uses the current
                            // culture.
                            DateTime timestamp = new DateTime(reader.ReadInt64());
                            string timeText = timestamp.ToString();
                            string text = reader.ReadString();
                            groupsListView.Items.Add(new ListViewItem(new string[]
                            {
                                timeText,
                                text
                            }));
                        }
                        break;
                    default:
                        // This compares the raw byte, not the offset value. Any other unknown
                        // command is ignored without reading its payload.
                        if (commandId == EmbeddedData.ReadInt(10392))
                        {
                            AddEvent(reader.ReadString());
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The command id is formatted with a format string taken from the string table,
                // followed by the exception message.
                string strInfo = StringTable.ReadString(24816) + commandId.ToString(StringTable.ReadString(24877)) + StringTable.ReadString(24882) + ex.Message;
                if (ex.InnerException != null)
                {
                    strInfo = strInfo + StringTable.ReadString(13295) + ex.InnerException.Message;
                }
                AddEvent(strInfo);
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer on its first elapsed event makes each Start fire at most once.
            refreshTimer.Stop();
        }
    }
}
