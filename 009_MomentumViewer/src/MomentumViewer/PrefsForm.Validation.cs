/*
 * Event handlers for the preferences form that keep its controls consistent and run a cloud
 * unregistration step. One pair of handlers mirrors text between two text boxes, using two form
 * fields as guards so the updates do not bounce back and forth. A checkbox enables or disables
 * groups of dependent controls. Other handlers reset fields by mode, record a delay value before
 * the form is loaded, pick a folder and close on Escape.
 */
using PelvoNo;
using System;
using System.Windows.Forms;
using PelvoNo.Cloud;
using PelvoNo.Constants;

namespace MomentumViewer
{
    public partial class PrefsForm : Form
    {
        /// <summary>
        /// Keeps the numeric value at 3 or more whether or not the checkbox is checked. For
        /// example, 1 is raised to 3, while 7 stays 7.
        /// </summary>
        private void ClampInterval(object sender, EventArgs e)
        {
            if (this.autoUpdateCheckBox.Checked)
            {
                if (this.emailTimeoutUpDown.Value < 3)
                {
                    this.emailTimeoutUpDown.Value = 3;
                }
            }
            else
            {
                if (emailTimeoutUpDown.Value < 3)
                {
                    emailTimeoutUpDown.Value = 3;
                }
            }
        }

        private void ValidateAndImport(object sender, EventArgs e)
        {
            // A null instance stops the handler at once. The message shows the last global error
            // if one is set, or a fixed fallback text if not.
            PelvoNo.Cloud.CloudUtils cl = ConfigFile.GetCloudInstance();
            if (cl == null)
            {
                string strMessage; 
                if (string.IsNullOrWhiteSpace(Globals.strLastErrorMessage))
                {
                    strMessage = "Unable to retrieve Cloud Instance.";
                }
                else
                {
                    strMessage = Globals.strLastErrorMessage;
                }
                MessageBox.Show("Error Registering Cloud Err: " + strMessage);
                return;
            }
            // Either link being Guid.Empty ends the handler without any message or dialog.
            var strPrevLink = cl.strRegistrationLink;
            if (strPrevLink == Guid.Empty)
            {
                return;
            }
            var strUserLink = ConfigUtils.GetMomentumCloudLink();
            if (strUserLink == Guid.Empty)
            {
                return;
            }
            if (keyFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Runs only after the user confirms a file in the dialog. The chosen file name
                // goes to UnRegister along with the user link.
                if (cl.UnRegister(Guid.Empty, strUserLink, keyFileDialog.FileName, true) == false)
                {
                    string strMessage;
                    if (string.IsNullOrWhiteSpace(Globals.strLastErrorMessage))
                    {
                        strMessage = "Unable to retrieve Cloud Instance.";
                    }
                    else
                    {
                        strMessage = Globals.strLastErrorMessage;
                    }
                    MessageBox.Show("Error Registering Cloud Err: " + strMessage);
                    return;
                }
                // Shown only after UnRegister returns true.
                var drd =  MessageBox.Show("Registration Canceling");
            }

        }
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Setting DialogResult on a modal form closes it, so Escape acts like a Cancel
                // button.
                DialogResult = DialogResult.Cancel;
            }
        }

        private void ResetTextFields(object sender, EventArgs e)
        {
            // Does nothing while hardwareAcceleration is set. Index 0 gets one default name and
            // any other index gets the other name, and both cases clear the same four boxes.
            if (!hardwareAcceleration)
            {
                if (modeComboBox.SelectedIndex == 0)
                {
                    nameTextBox.Text = "MOMENTUM_PAS";
                    hostTextBox.Text = "";
                    pathTextBox.Text = "";
                    captionTextBox.Text = "";
                    networkKeyTextBox.Text = "";
                }
                else
                {
                    nameTextBox.Text = "MOMENTUM_PAC";
                    hostTextBox.Text = "";
                    pathTextBox.Text = "";
                    captionTextBox.Text = "";
                    networkKeyTextBox.Text = "";
                }
            }
        }

        private void SaveDelayValue(object sender, EventArgs e)
        {
            // Records the value only while isLoaded is false. Convert.ToInt32 rounds half to even,
            // so 2.5 is stored as "2" and 3.5 as "4".
            if (!(isLoaded))
            {
                formattedValue = Convert.ToInt32(delayNumeric.Value).ToString();
                autoSave = true;
            }
        }

        private void OnPrimaryTextChanged(object sender, EventArgs e)
        {
            // The other handler sets startMaximized while it copies text into networkNameTextBox.
            // Returning here stops that copy from bouncing back.
            if (startMaximized)
            {
                return;
            }
            // Sets the guard that OnSecondaryTextChanged checks, so the change to primaryTextBox
            // made here is not copied back.
            rememberWindowSize = true;
            primaryTextBox.Text = networkNameTextBox.Text;
            rememberWindowSize = false;
        }

        private void OnSecondaryTextChanged(object sender, EventArgs e)
        {
            if (rememberWindowSize)
            {
                return;
            }
            // Same guard pattern in the other direction. The flag is cleared after the copy so
            // later user edits sync again.
            startMaximized = true;
            networkNameTextBox.Text = primaryTextBox.Text;
            startMaximized = false;
        }

        private void OnFolderSelected(object sender, EventArgs e)
        {
            if (exportFolderDialog.ShowDialog() == DialogResult.OK)
            {
                // The text box changes only when the user confirms with OK.
                cacheNoteTextBox.Text = exportFolderDialog.SelectedPath;
            }
        }

        private void UpdateOptionsEnabled(object sender, EventArgs e)
        {
            optionsGroupBox.Enabled = groupEnableCheckBox.Checked;

        }

        private void OnApplyClicked(object sender, EventArgs e)
        {
            LoadPreferences();
        }

        private void UpdateControlStates(object sender, EventArgs e)
        {
            // All six controls follow the same checkbox, so adding a dependent control means
            // adding a line here.
            cacheNoteLabel.Enabled = masterCheckBox.Checked;
            cacheNoteTextBox.Enabled = masterCheckBox.Checked;
            clearCacheButton.Enabled = masterCheckBox.Checked;
            fullScreenCheck.Enabled = masterCheckBox.Checked;
            logCheckBox.Enabled = masterCheckBox.Checked;
            showHiddenCheckBox.Enabled = masterCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The container is released only when disposing is true, that is, when called
                // through Dispose() and not from a finalizer.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    }
}
