/*
 * Handles the main form's save and service-control actions. SaveSettings saves the panel settings
 * through SaveControlPanelSettings and continues only when that succeeds. It then works through
 * three configured paths in turn: it may install, stop and restart a service, create flag files in
 * shared directories when tracked values have changed, and store the form state, before calling
 * ConfigAnchor.Notify last. UpdateButtonStates sets the visibility and enabled state of two
 * buttons from service status, and the start and stop handlers call it before acting so they read
 * current values. The other handlers seed and show one shared folder browser dialog or open the
 * two advanced option forms.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Helpers;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        #region Event handlers
        private void SaveSettings(object sender, EventArgs e)
        {
            // serviceFlag is passed by ref to every service query below, so any value a query
            // writes back carries into the later queries in this method.
            bool serviceFlag = ResourceData.ReadInt32(1364) != 0;

            // If saving fails, none of the service or flag-file work below runs.
            if (this.SaveControlPanelSettings())
            {
                if (File.Exists(this.hl7MessageDirectory))
                {
                    // When GuardianState.IsEnabled returns false the running check is skipped;
                    // otherwise the block runs only if the service named by resource 6051 is
                    // reported running.
                    if (!GuardianState.IsEnabled() || ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6051), ref serviceFlag))
                    {
                        // Install is attempted only when the service named by resource 6084 is not
                        // reported installed, so repeated saves do not install it again.
                        if (!BufferAnchor.IsServiceInstalled(ResourceStrings.ReadString(6084), ref serviceFlag))
                        {
                            ServiceSetup.InstallService(this.hl7MessageDirectory, ResourceData.ReadInt32(1368) != 0);
                        }

                        if (ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6084), ref serviceFlag))
                        {
                            // Stop comes before start, so a running service is restarted after the
                            // save; a service that is not running is left as it is.
                            ServiceStopper.StopService(ResourceStrings.ReadString(6084), this.emrSystemIndex);
                            ConfigSlot.StartService(ResourceStrings.ReadString(6084), this.emrSystemIndex);
                        }
                    }
                }

                if (File.Exists(this.proxyConfigPath))
                {
                    // When the proxy server setting matches pdfPaperSizeText one flag file is
                    // written; otherwise a different flag file is written only if isSaving differs
                    // from commonDirFlagSnapshot. Both cases also need the service named by
                    // resource 6115 reported running.
                    if (SettingComparer.Match(this.advancedForm.m_WebProxyServer, this.pdfPaperSizeText))
                    {
                        if (ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6115), ref serviceFlag))
                        {
                            string proxyFlagPath = MessageFormatter.Combine(this.m_CommonDir, ResourceStrings.ReadString(6156));
                            // The flag file is created only when absent, so an existing one is
                            // left untouched.
                            if (!File.Exists(proxyFlagPath))
                            {
                                SignalFile.Create(proxyFlagPath);
                            }
                        }
                    }
                    else if (this.isSaving != this.commonDirFlagSnapshot && ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6115), ref serviceFlag))
                    {
                        string commonDirFlagPath = MessageFormatter.Combine(this.m_CommonDir, ResourceStrings.ReadString(6221));
                        if (!File.Exists(commonDirFlagPath))
                        {
                            SignalFile.Create(commonDirFlagPath);
                        }
                    }
                }

                // The form state is stored whether or not either of the two paths above exists.
                FormState.Store(this);

                if (File.Exists(this.secondaryLogPath))
                {
                    // Install of the service named by resource 6051 is attempted only when
                    // GuardianState.IsEnabled returns false and the service is not reported
                    // installed.
                    if (!GuardianState.IsEnabled())
                    {
                        if (!BufferAnchor.IsServiceInstalled(ResourceStrings.ReadString(6051), ref serviceFlag))
                        {
                            ZetaHolder.InstallService(this.secondaryLogPath, ResourceData.ReadInt32(1372) != 0);
                        }
                    }

                    // Either difference is enough. For example, a changed guardian interval with
                    // an unchanged watchdog setting still leads to the flag file in
                    // guardianDirectory being written.
                    if (this.advancedForm.m_GuardianInterval != this.jpegCompressionLevel || this.advancedForm.m_WatchdogEnabled != this.lastWatchdogEnabled)
                    {
                        if (ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6051), ref serviceFlag))
                        {
                            string guardianFlagPath = MessageFormatter.Combine(this.guardianDirectory, ResourceStrings.ReadString(6284));
                            if (!File.Exists(guardianFlagPath))
                            {
                                SignalFile.Create(guardianFlagPath);
                            }
                        }
                    }
                }

                // Notify runs last, after all service and flag-file work for this save.
                ConfigAnchor.Notify(this);
            }
        }

        private void NotifyGuardianChanged(object sender, EventArgs e)
        {
            ConfigAnchor.Notify(this);
        }

        private void OnNoOpClick(object sender, EventArgs e)
        {
        }

        private void RefreshRecordingOptions(object sender, EventArgs e)
        {
            CheckBox recordCheckBox = this.enableRecordCheckBox;
            bool enableRecord;

            // Only when the selected item is the string at resource 3466 does the result depend on
            // the index again. There the index test becomes 1 or 0 and is compared with resource
            // 1416; every other selection takes a fixed value from resource 1420.
            if (this.exportExtensionComboBox.SelectedIndex == this.exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3466)))
            {
                enableRecord = (this.exportExtensionComboBox.SelectedIndex == ResourceData.ReadInt32(1412) ? 1 : 0) == ResourceData.ReadInt32(1416);
            }
            else
            {
                enableRecord = ResourceData.ReadInt32(1420) != 0;
            }

            recordCheckBox.Enabled = enableRecord;
            // The HL7 form's setting follows whether the selected item is the string at resource
            // 3598, and it is pushed on every call, not only when it changes.
            this.hl7AdvancedForm.setEMReClinical(this.exportExtensionComboBox.SelectedIndex == this.exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3598)));
        }

        /// <summary>
        /// There are three outcomes. When the service is not installed, only visibility is set.
        /// When it is installed, visibility is set and the enabled state comes from separate
        /// resource values for running and not running.
        /// </summary>
        private void UpdateButtonStates()
        {
            // Starts false here, unlike in SaveSettings, and is shared by ref between both
            // queries.
            bool serviceFlag = false;

            if (BufferAnchor.IsServiceInstalled(ResourceStrings.ReadString(6084), ref serviceFlag))
            {
                this.browsePdfButton.Visible = ResourceData.ReadInt32(1376) != 0;
                this.browseActivityLogButton.Visible = ResourceData.ReadInt32(1380) != 0;

                if (ChannelToken.IsServiceRunning(ResourceStrings.ReadString(6084), ref serviceFlag))
                {
                    this.browsePdfButton.Enabled = ResourceData.ReadInt32(1384) != 0;
                    this.browseActivityLogButton.Enabled = ResourceData.ReadInt32(1388) != 0;
                    // The returns stop the installed branches from falling through to the
                    // not-installed visibility lines at the end.
                    return;
                }

                this.browsePdfButton.Enabled = ResourceData.ReadInt32(1392) != 0;
                this.browseActivityLogButton.Enabled = ResourceData.ReadInt32(1396) != 0;
                return;
            }

            this.browsePdfButton.Visible = ResourceData.ReadInt32(1400) != 0;
            this.browseActivityLogButton.Visible = ResourceData.ReadInt32(1404) != 0;
        }
        #endregion

        #region Button event handlers
        private void SyncFolderPath(object sender, EventArgs e)
        {
            // All five browse handlers share one dialog. The typed path is used as the start only
            // if that directory exists; otherwise it is cleared so a path from an earlier browse
            // is not reused.
            if (Directory.Exists(this.folderPathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.folderPathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = string.Empty;
            }

            // The DialogResult is cast to int and compared with a resource value; any other result
            // leaves the text box unchanged.
            if ((int)this.folderBrowserDialog.ShowDialog() == ResourceData.ReadInt32(1348))
            {
                this.folderPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void SyncReportPath(object sender, EventArgs e)
        {
            // Same pattern as SyncFolderPath, applied to the report path text box.
            if (Directory.Exists(this.exportUncPathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.exportUncPathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = string.Empty;
            }

            if ((int)this.folderBrowserDialog.ShowDialog() == ResourceData.ReadInt32(1352))
            {
                this.exportUncPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void SyncConfigPath(object sender, EventArgs e)
        {
            // Same pattern as SyncFolderPath, applied to the config path text box.
            if (Directory.Exists(this.configPathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.configPathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = string.Empty;
            }

            if ((int)this.folderBrowserDialog.ShowDialog() == ResourceData.ReadInt32(1356))
            {
                this.configPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void SyncExportPath(object sender, EventArgs e)
        {
            // Same pattern as SyncFolderPath, applied to the export path text box.
            if (Directory.Exists(this.exportPathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.exportPathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = string.Empty;
            }

            if ((int)this.folderBrowserDialog.ShowDialog() == ResourceData.ReadInt32(1360))
            {
                this.exportPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void SyncBackupPath(object sender, EventArgs e)
        {
            // Same pattern as SyncFolderPath, applied to the backup path text box.
            if (Directory.Exists(this.backupPathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.backupPathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = string.Empty;
            }

            if ((int)this.folderBrowserDialog.ShowDialog() == ResourceData.ReadInt32(1408))
            {
                this.backupPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void OnPrimaryButtonClick(object sender, EventArgs e)
        {
            // Refreshing first makes the Enabled check below reflect the service's current status
            // rather than an earlier one.
            this.UpdateButtonStates();
            if (this.browsePdfButton.Enabled)
            {
                // Settings are saved before the start, and the start is skipped if saving fails;
                // the states are refreshed afterwards to match the new status.
                if (this.SaveControlPanelSettings())
                {
                    ConfigSlot.StartService(ResourceStrings.ReadString(6084), this.emrSystemIndex);
                    this.UpdateButtonStates();
                }
            }
        }

        private void OnSecondaryButtonClick(object sender, EventArgs e)
        {
            this.UpdateButtonStates();

            if (this.browseActivityLogButton.Enabled)
            {
                // Stops without saving anything, then refreshes the states so the buttons match
                // the result.
                ServiceStopper.StopService(ResourceStrings.ReadString(6084), this.emrSystemIndex);
                this.UpdateButtonStates();
            }
        }

        private void OpenAdvancedOptions(object sender, EventArgs e)
        {
            // LoadSettings runs before the form is shown modally.
            this.advancedForm.LoadSettings();
            this.advancedForm.ShowDialog();
        }

        private void OpenHl7Options(object sender, EventArgs e)
        {
            // The checkbox value is copied in before LoadSettings runs, so it is already set
            // during that call.
            this.hl7AdvancedForm.m_ExportEmbedded = this.exportEmbeddedCheckBox2.Checked;
            this.hl7AdvancedForm.LoadSettings();
            this.hl7AdvancedForm.ShowDialog();
        }
        #endregion
    }
}
