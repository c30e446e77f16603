/*
 * Event handlers for the settings form's checkboxes and combo boxes enable or disable groups of
 * dependent controls, and keep paired options from being checked together. RefreshFeatureState and
 * RefreshLicensedFeatures each turn a group on only when its controlling checkbox is both checked
 * and enabled. RefreshFeatureState then makes sure the HL7 message directory exists.
 * LoadLicenseInfo copies license results into form fields. A static certificate callback decides,
 * for the whole process, whether HTTPS server certificates with policy errors are accepted, asking
 * the user when the prompt is switched on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Helpers;
using MomentumControlPanel.Properties;
using PelvoNo;
using PelvoNo.Licensing;
using ResourceStrings = Helpers.ResourceStrings;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        /// <summary>
        /// Turns the SFTP, HL7 extension, institution name and report path controls on or off
        /// together, following enableRecordCheckBox.
        /// </summary>
        private void ApplyFeatureAvailability(object sender, EventArgs e)
        {
            var status = enableRecordCheckBox.Checked == true;

            sftpIntermediateLabel.Enabled = status;
            sftpDestinationTextBox.Enabled = status;
            sftpDestinationLabel.Enabled = status;
            sftpPortUpDown.Enabled = status;
            sftpPortLabel.Enabled = status;
            sftpPortTextBox.Enabled = status;
            sftpPasswordLabel.Enabled = status;
            sftpPasswordTextBox.Enabled = status;
            hl7ExtensionLabel.Enabled = status;
            hl7ExtensionTextBox.Enabled = status;
            institutionNameLabel.Enabled = status;
            institutionNameTextBox.Enabled = status;
            reportPathLabel.Enabled = status;
            fileTextBox.Enabled = status;
            browseReportButton.Enabled = status;
        }

        /// <summary>
        /// Fills configPathTextBox with m_DefaultHL7MsgDirSFTP when it is blank or whitespace, then
        /// creates that directory. Directory.CreateDirectory also creates missing parents and does
        /// nothing if the folder already exists. Any failure is logged with the path and message
        /// and not rethrown, so callers carry on whether or not the folder exists.
        /// </summary>
        private void EnsureHl7Directory()
        {
            if (string.IsNullOrWhiteSpace(configPathTextBox.Text))
            {
                configPathTextBox.Text = m_DefaultHL7MsgDirSFTP;
            }

            if (!string.IsNullOrWhiteSpace(configPathTextBox.Text))
            {
                try
                {
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(configPathTextBox.Text);
                }
                catch (Exception ex)
                {
                    PelvoNo.Logging.Common.Log(LocalizedStrings.AppTitle, $@"{LocalizedStrings.UnhandledException} -> {configPathTextBox.Text} -> {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Creates the HL7 directory only while sftpUseUploadSettingsCheckBox is checked.
        /// </summary>
        private void OnHl7DirectoryCheck(object sender, EventArgs e)
        {
            if (sftpUseUploadSettingsCheckBox.Checked)
            {
                EnsureHl7Directory();
            }
        }

        private void OnRefreshSettingsClicked(object sender, EventArgs e)
        {
            RefreshFeatureState();
        }

        /// <summary>
        /// Uses a non-short-circuit AND so dependent controls are live only when the HL7 box is
        /// both checked and enabled. For example, if it is checked but disabled, all six controls
        /// are disabled. The directory check at the end runs whatever the checkbox state.
        /// </summary>
        private void RefreshFeatureState()
        {
            var status = hl7EnabledCheckBox.Checked;
            var enabled = hl7EnabledCheckBox.Enabled;

            // HL7 and the records option behind obmelorEnabledCheckBox may not both be checked.
            // Clearing obmelorEnabledCheckBox here keeps HL7, while RefreshLicensedFeatures makes
            // the opposite choice, so whichever box was checked last wins.
            if (status && obmelorEnabledCheckBox.Checked)
            {
                MessageBox.Show(ResourceStrings.ReadString(6574));
                obmelorEnabledCheckBox.Checked = false;
            }

            // With status false, every control below is disabled no matter what enabled holds.
            exportExtensionLabel.Enabled = status & enabled;
            exportExtensionComboBox.Enabled = status & enabled;
            saveSettingsButton.Enabled = status & enabled;
            emrSystemLabel.Enabled = status & enabled;
            emrSystemComboBox.Enabled = status & enabled;
            exportOptionsGroup.Enabled = status & enabled;

            EnsureHl7Directory();
        }

        /// <summary>
        /// Copies exportPathTextBox2 into hl7AdvancedForm only when the selected item is the entry
        /// named by resource string 3466.
        /// </summary>
        private void OnPatientLocationChanged(object sender, EventArgs e)
        {
            if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3466)))
            {
                // If that entry is not in the list, IndexOf returns -1. With nothing selected,
                // SelectedIndex is also -1, so the outer test would pass. This check stops the
                // copy in that case.
                if (exportExtensionComboBox.SelectedIndex != -1)
                {
                    hl7AdvancedForm.m_AssignedPatientLocationValue = exportPathTextBox2.Text;
                }
            }
        }

        private void OnEscapeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Close raises FormClosing before the form goes away.
                Close();
            }
        }

        private void OnLicenseStateRequested(object sender, EventArgs e)
        {
            RefreshLicensedFeatures();
        }

        /// <summary>
        /// Mirrors RefreshFeatureState. Checking obmelorEnabledCheckBox clears the HL7 box after
        /// showing a message, so the two options never stay checked together.
        /// </summary>
        private void RefreshLicensedFeatures()
        {
            var status = obmelorEnabledCheckBox.Checked;
            var enabled = obmelorEnabledCheckBox.Enabled;

            if (status)
            {
                if (hl7EnabledCheckBox.Checked)
                {
                    MessageBox.Show(ResourceStrings.ReadString(6802));
                    hl7EnabledCheckBox.Checked = false;
                }
            }

            obmelorOptionsGroup.Enabled = status & enabled;
            obmelorDepartmentIdLabel.Enabled = status & enabled;
            obmelorDepartmentIdTextBox.Enabled = status & enabled;
            obmelorPracticeIdLabel.Enabled = status & enabled;
            obmelorPracticeIdTextBox.Enabled = status & enabled;
            obmelorOrderTypesLabel.Enabled = status & enabled;
            obmelorOrderTypesTextBox.Enabled = status & enabled;
            obmelorModalityLabel.Enabled = status & enabled;
            obmelorModalityTextBox.Enabled = status & enabled;
            obmelorAppointmentTypeLabel.Enabled = status & enabled;
            obmelorAppointmentTypeTextBox.Enabled = status & enabled;
            obmelorMaxLengthLabel.Enabled = status & enabled;
            obmelorMaxLengthTextBox.Enabled = status & enabled;

            // The five validation flags are loaded only when the group is active, with any nonzero
            // value meaning true. When the group is off, the flags in hl7AdvancedForm keep
            // whatever values they had.
            if (status & enabled)
            {
                hl7AdvancedForm.m_ValidateDataFields = ResourceData.ReadInt32(1716) != 0;
                hl7AdvancedForm.m_RequireAccessionNum = ResourceData.ReadInt32(1720) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1724) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1728) != 0;
                hl7AdvancedForm.m_RequireStudyDesc = ResourceData.ReadInt32(1732) != 0;
            }
        }

        /// <summary>
        /// Runs CheckLicense with four options read from ResourceData, where nonzero means true,
        /// and returns whether the license is valid.
        /// </summary>
        private bool LoadLicenseInfo()
        {
            string message = string.Empty;
            CryptoLicenseRet license = default;

            bool isValid = CryptoLicenseTools.CheckLicense(
                ResourceData.ReadInt32(1740) != 0,
                out license,
                ResourceData.ReadInt32(1744) != 0,
                ResourceData.ReadInt32(1748) != 0,
                ResourceData.ReadInt32(1752) != 0);

            // Set before the validity test, so it is updated even when the license check fails.
            webExportEnabled = license.WebException;

            // On an invalid license these fields are not assigned and keep their previous values.
            if (isValid)
            {
                isLoaded = license.TrialMode;
                hl7ExtensionText = license.UserData;
                exportAllImages = license.HL7Licensed;
                exportReportOnly = license.CineLicensed;
                hl7SftpEnabled = license.WorklistLicensed;
                isValidating = license.ObmelorMDPLicensed;
                archivingEnabled = license.FreeEdition;
            }

            previousExportPath = message;
            return isValid;
        }

        /// <summary>
        /// nextGenOptionCheckBox is enabled for any index other than 0, including -1 when nothing
        /// is selected.
        /// </summary>
        private void UpdateRecordCountStatus(object sender, EventArgs e)
        {
            nextGenOptionCheckBox.Enabled = imagesPerPageComboBox.SelectedIndex != 0;
        }

        /// <summary>
        /// Keeps cernerOptionCheckBox and stitchedExportCheckBox from both staying checked. When
        /// both are checked, this clears cernerOptionCheckBox and leaves stitchedExportCheckBox
        /// set. SyncLinkedFlagTwo does the reverse.
        /// </summary>
        private void SyncLinkedFlagOne(object sender, EventArgs e)
        {
            if (cernerOptionCheckBox.Checked)
            {
                if (stitchedExportCheckBox.Checked)
                {
                    cernerOptionCheckBox.Checked = false;
                }
            }
        }

        private void SyncLinkedFlagTwo(object sender, EventArgs e)
        {
            if (stitchedExportCheckBox.Checked)
            {
                if (cernerOptionCheckBox.Checked)
                {
                    stitchedExportCheckBox.Checked = false;
                }
            }
        }

        /// <summary>
        /// Sets the process-wide ServicePointManager callback, so it applies to every later HTTPS
        /// connection made through that stack, not only those from this form.
        /// </summary>
        public static void SetCertificateValidationCallback()
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
        }

        /// <summary>
        /// A certificate with no SSL policy errors is always accepted. Otherwise it is accepted
        /// only if InvalidCertificatePromptEnabled is set and the user answers Yes. With the prompt
        /// switched off, every certificate with errors is rejected without asking.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled)
            {
                var result = MessageBox.Show(
                    ResourceStrings.ReadString(7018) + Environment.NewLine + ResourceStrings.ReadString(7099),
                    ResourceStrings.ReadString(7114),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Cancels cancelSource only when isCancelRequested is set and the source exists and has
        /// not already been cancelled. Closing itself is never blocked, because e.Cancel is left
        /// untouched.
        /// </summary>
        private void OnFormClosingCleanup(object sender, FormClosingEventArgs e)
        {
            if (isCancelRequested)
            {
                if (cancelSource != null)
                {
                    if (!cancelSource.IsCancellationRequested)
                    {
                        cancelSource.Cancel();
                    }
                }
            }
        }
    }
}
