/*
 * Sends commands from a server settings form to a server through a shared writer. Each command is
 * a one-byte code from IPCUtil.CommandCode, followed by its arguments. Most handlers check the
 * client socket first: with no socket they do nothing, and with a disconnected one they call
 * ResetConnection and stop. Commands that change the database or archive set flags such as
 * dbCreated, bModifiedDatabase and bModifiedArchive, and several paths start idleTimer. Many
 * handlers finish with WriteSettings, which sends one more command code.
 */
using PelvoNo;
using Singletons;
using System;
using MomentumIPC;
using System.IO;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class ServerSettingsForm : Form
    {
        private void OnSaveRequested(object sender, EventArgs e)
        {
            WriteSettings();
        }

        private void WriteSettings()
        {
            // The lock on writer is held just for this single write, which sends the code with no
            // arguments.
            lock (writer)
            {
                writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_SET_INSTANCE_CONFIGURATION);
            }
        }

        private void OnUseDefaultPathChanged(object sender, EventArgs e)
        {
            // Adds logTab to the tab control and records in tabAdded that it was added.
            tabControl.TabPages.Add(logTab);
            tabAdded = true;
        }

        private void OnConfirmImport(object sender, System.EventArgs e)
        {
            if (clientSocket == null) return;

            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            bool bError;

            // On first run there is no prompt and bError is true, so the save goes ahead at once.
            // Otherwise bError is true only when the user picks Yes, and No or Cancel skips the
            // save.
            if (bFirstRun)
                bError = true;
            else
            {
                // The seven strings join into one message body with a line break between each
                // labelled choice. The dialog's real buttons come from
                // MessageBoxButtons.YesNoCancel.
                string[] strButtons = new string[7];
                strButtons[0] = "Yes";
                strButtons[1] = Environment.NewLine;
                strButtons[2] = "All Files";
                strButtons[3] = Environment.NewLine;
                strButtons[4] = "Only found in DICOM Anon Index";
                strButtons[5] = Environment.NewLine;
                strButtons[6] = "Only found in Study Index";
                bError = MessageBox.Show(string.Concat(strButtons), "The server must be restarted for changes to take effect.", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes;
            }

            if (bError)
            {
                SaveDatabaseState();
                // SaveDatabaseState catches its own write errors, so idleTimer starts here even
                // when the write failed.
                idleTimer.Start();
            }
        }

        private void SaveDatabaseState()
        {
            try
            {
                // The flags are set only after the write returns. If it throws, they keep their
                // old values and the error is shown instead.
                writer.Write((byte)IPCUtil.CommandCode.Save_Database);
                dbCreated = true;
                bModifiedDatabase = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error exporting files: " + ex.Message);
            }
        }

        private void OnDeleteDatabaseRequested(object sender, EventArgs e)
        {
            if (clientSocket == null) return;

            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            string[] strButtons = new string[5];
            strButtons[0] = "Yes";
            strButtons[1] = Environment.NewLine;
            strButtons[2] = "Yes, remove all files";
            strButtons[3] = Environment.NewLine;
            strButtons[4] = "No";

            if (MessageBox.Show(string.Concat(strButtons), "The server must be restarted for changes to take effect.", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                DeleteDatabase();
        }

        private void DeleteDatabase()
        {
            try
            {
                writer.Write((byte)IPCUtil.CommandCode.Delete_Database);
                dbCreated = true;
                bModifiedDatabase = true;
                // The timer starts inside the try, so a failed write leaves it stopped, unlike the
                // save path in OnConfirmImport.
                idleTimer.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error restoring database: " + ex.Message);
            }
        }

        private void OnDeleteArchiveRequested(object sender, EventArgs e)
        {
            if (clientSocket == null) return;

            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            string[] strButtons = new string[5];
            strButtons[0] = "Yes";
            strButtons[1] = Environment.NewLine;
            strButtons[2] = "Yes, remove all files";
            strButtons[3] = Environment.NewLine;
            strButtons[4] = "No";

            if (MessageBox.Show(string.Concat(strButtons), "The server must be restarted for changes to take effect.", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                DeleteArchive();
        }

        private void DeleteArchive()
        {
            // There is no try here, so an exception from the write reaches whoever raised the
            // event. The flags are also left unchanged.
            writer.Write((byte)IPCUtil.CommandCode.Delete_Archive);
            dbCreated = true;
            bModifiedArchive = true;
            idleTimer.Start();
        }

        private void OnAddDatabaseRequested(object sender, EventArgs e)
        {
            if (clientSocket == null)
            {
                return;
            }
            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            // Uses the name box as a database path, since bArchive is false.
            ApplyPathSetting(nameTextBox.Text, false);
        }

        private void OnAddArchiveRequested(object sender, EventArgs e)
        {
            if (clientSocket == null)
            {
                return;
            }
            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            ApplyPathSetting(logPathTextBox.Text, true);
        }

        private void ApplyPathSetting(string strFilename, bool bArchive)
        {
            // An empty or missing path, or one that is not an existing local file, returns without
            // sending anything or touching any flag.
            if (string.IsNullOrEmpty(strFilename))
                return;

            if (!File.Exists(strFilename))
                return;

            isListening = true;
            // bArchive picks the command: true sends DICOM_SERVER_CREATE_LOG for the log path box,
            // and false sends DICOM_SERVER_SET_CURRENT_LOG for the name box. Either way the path
            // string follows the code.
            if (bArchive)
                writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_CREATE_LOG);
            else
                writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_SET_CURRENT_LOG);
            writer.Write(strFilename);
            // Switches back to the first tab once the command is written.
            tabControl.SelectedIndex = 0;
            if (bArchive)
                bModifiedArchive = true;
            else
                bModifiedDatabase = true;
            WriteSettings();
        }

        private void OnUseArchiveModeChanged(object sender, EventArgs e)
        {
            if (clientSocket == null)
            {
                return;
            }
            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            // connectionPending decides whether showPasswordCheckBox is enabled. WriteSettings is
            // sent in both cases.
            if (connectionPending)
                ApplyEnabledState();
            else
                ClearEnabledState();
            WriteSettings();
        }

        private void ApplyEnabledState()
        {
            showPasswordCheckBox.Enabled = true;
        }

        private void ClearEnabledState()
        {
            showPasswordCheckBox.Enabled = false;
        }

        private void OnSaveSizeChecked(object sender, EventArgs e)
        {
            if (clientSocket == null)
            {
                return;
            }
            // An empty backup size shows a warning read from StringTable and stops. This check
            // comes before the connection check, so it applies even when the socket is
            // disconnected.
            if (backupSizeTextBox.Text.Length < 1)
            {
                MessageBox.Show(null, StringTable.ReadString(26508), StringTable.ReadString(26613), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            try
            {
                // If the payload throws, for example because a number box cannot be parsed, the
                // error is shown, isAdminUser is left unchanged and WriteSettings is not sent.
                WriteSettingsPayload();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving settings: " + ex.Message);
                return;
            }
            isAdminUser = true;
            WriteSettings();
        }

        private void WriteSettingsPayload()
        {
            // Both numbers are parsed before the first write, so a box that is empty or not a
            // number throws before any part of the message is sent.
            int archiveDays = int.Parse(archiveDaysTextBox.Text);
            long retentionLimit = long.Parse(retentionLimitTextBox.Text);
            // The fields below form one message whose layout is fixed by the order of writes.
            // Reordering, adding or removing a write changes what the receiver reads at each
            // position.
            writer.Write((byte)IPCUtil.CommandCode.Backup_Settings);
            writer.Write(backupNameTextBox.Text);
            writer.Write(backupSizeTextBox.Text);
            // SelectedIndex is cast to a byte, so no selection (-1) is sent as 255.
            writer.Write((byte)backupFormatComboBox.SelectedIndex);
            writer.Write(backupPathTextBox.Text);
            // The decimal value is truncated toward zero and sent as text, for example 3 becomes
            // "3", while archiveDays is sent as an int.
            int historyCount = (int)historyCountNumericUpDown.Value;
            writer.Write(historyCount.ToString());
            writer.Write(archivePathTextBox.Text);
            writer.Write(archiveDays);
            writer.Write(archiveEnabledCheckBox.Checked);
            writer.Write(retentionEnabledCheckBox.Checked);
            writer.Write(showPasswordCheckBox.Checked);
            writer.Write(pathTextBox.Text);
            // The retention limit is sent as a 64-bit value.
            writer.Write(retentionLimit);
            writer.Write(autoStartCheckBox.Checked);
        }

        private void OnSelectedItemActivated(object sender, EventArgs e)
        {
            if (clientSocket == null)
            {
                return;
            }
            if (!clientSocket.Connected)
            {
                ResetConnection();
                return;
            }

            // With nothing selected, nothing is written.
            if (entryListView.SelectedItems.Count == 0)
                return;

            ListViewItem item = entryListView.SelectedItems[0];
            // Sends the second column's text of the first selected item. An item with fewer than
            // two sub-items makes SubItems[1] throw.
            WriteSettingsEntry(item.SubItems[1].Text);
            // A refresh is requested only after the selection has been written.
            SendRefreshRequest();
        }

        private void WriteSettingsEntry(string strEntry)
        {
            // The entry string follows its command code directly.
            writer.Write((byte)IPCUtil.CommandCode.Select_Entry);
            writer.Write(strEntry);
        }
    }
}
