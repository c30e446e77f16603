using System;
using System.IO;
using System.Windows.Forms;

namespace MomentumControlPanel
{
    partial class ControlPanelMainForm
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void CheckBoxEnableFileMonitoring_CheckedChanged(object sender, EventArgs e)
        {
            bool isFileMonitoringChecked = limitCheckBox.Checked == true;

            this.reportNameTextBox.Enabled = isFileMonitoringChecked;
            this.sizeTextBox.Enabled = isFileMonitoringChecked;
            this.unitTextBox.Enabled = isFileMonitoringChecked;
            this.imagesPerPageUpDown.Enabled = isFileMonitoringChecked;
            this.reportNameLabel.Enabled = isFileMonitoringChecked;
            this.sizeLabel.Enabled = isFileMonitoringChecked;
            this.unitLabel.Enabled = isFileMonitoringChecked;
            this.limitLabel.Enabled = isFileMonitoringChecked; ;
            this.ageLabel.Enabled = isFileMonitoringChecked;
            this.ageTextBox.Enabled = isFileMonitoringChecked;
            this.browseButton.Enabled = isFileMonitoringChecked;
        }

        private void CheckBoxEnableFileMonitoring_CheckedChanged_MouseUp(object sender, EventArgs e)
        {
            EnableFileLoggingGroupBox();
        }

        private void EnableFileLoggingGroupBox()
        {
            var fileLoggingEnabled = this.subfoldersCheckBox.Checked == true;
            this.optionsGroupBox.Enabled = fileLoggingEnabled & this.subfoldersCheckBox.Enabled;
        }

        private void TextBoxSourceDestinationFolderFile_TextChanged(object sender, EventArgs e)
        {
            if (Directory.Exists(this.pathTextBox.Text))
            {
                this.folderBrowserDialog.SelectedPath = this.pathTextBox.Text;
            }
            else
            {
                this.folderBrowserDialog.SelectedPath = String.Empty;
            }

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.pathTextBox.Text = folderBrowserDialog.SelectedPath.ToString();
            }
        }

        private void TxtbxSourceDestinationFolderPath_TextChanged(object sender, EventArgs e)
        {
            string sourceDestinationFolderPath = String.Empty;

            try
            {
                if (!string.IsNullOrEmpty(this.fileTextBox.Text))
                    sourceDestinationFolderPath = System.IO.Path.GetDirectoryName(this.fileTextBox.Text.ToString());
            }
            catch
            {
                sourceDestinationFolderPath = String.Empty;
            }

            if (!Directory.Exists(sourceDestinationFolderPath))
            {
                this.openFileDialog.InitialDirectory = myAppObject.folderPath_LogMonitoring;
            }
            else
            {
                this.openFileDialog.InitialDirectory = sourceDestinationFolderPath;
            }

            if (File.Exists(this.fileTextBox.Text))
            {
                this.openFileDialog.FileName = System.IO.Path.GetFileName(this.fileTextBox.Text);
            }
            else
            {
                this.openFileDialog.FileName = String.Empty;
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.fileTextBox.Text = openFileDialog.FileName;
            }
        }

        private void TxtbxDestinationFolderPath_TextChanged(object sender, EventArgs e)
        {
            var sourceDestinationFolderPath = String.Empty;
            try
            {
                if (!string.IsNullOrEmpty(this.reportNameTextBox.Text))
                    sourceDestinationFolderPath = System.IO.Path.GetDirectoryName(this.reportNameTextBox.Text.ToString());
            }
            catch
            {
                sourceDestinationFolderPath = String.Empty;
            }

            if (!Directory.Exists(sourceDestinationFolderPath))
            {
                this.openFileDialog.InitialDirectory = myAppObject.folderPath_LogMonitoring;
            }
            else
            {
                this.openFileDialog.InitialDirectory = sourceDestinationFolderPath;
            }

            if (File.Exists(this.reportNameTextBox.Text))
            {
                this.openFileDialog.FileName = System.IO.Path.GetFileName(this.reportNameTextBox.Text);
            }
            else
            {
                this.openFileDialog.FileName = String.Empty;
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.reportNameTextBox.Text = openFileDialog.FileName;
            }
        }

    }
}
