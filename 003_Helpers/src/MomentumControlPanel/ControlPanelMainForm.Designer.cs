using System;
using System.IO;
using System.Windows.Forms;
using ResourceStrings = Helpers.ResourceStrings;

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

        /// <summary>
        /// The form's controls, plainly laid out: the tab control with its five pages, each page
        /// and group box flowing its controls, and the service's start and stop buttons with the
        /// export and archive pickers below the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.browseExportButton = new System.Windows.Forms.Button();
            this.browseArchiveButton = new System.Windows.Forms.Button();
            this.browsePdfButton = new System.Windows.Forms.Button();
            this.browseActivityLogButton = new System.Windows.Forms.Button();
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.exportExtensionComboBox = new System.Windows.Forms.ComboBox();
            this.exportExtensionLabel = new System.Windows.Forms.Label();
            this.exportOptionsGroup = new System.Windows.Forms.GroupBox();
            this.exportPathTextBox2 = new System.Windows.Forms.TextBox();
            this.exportPathLabel = new System.Windows.Forms.Label();
            this.archivePathTextBox = new System.Windows.Forms.TextBox();
            this.archivePathLabel = new System.Windows.Forms.Label();
            this.pdfReportPathTextBox = new System.Windows.Forms.TextBox();
            this.pdfReportPathLabel = new System.Windows.Forms.Label();
            this.activityLogPathTextBox = new System.Windows.Forms.TextBox();
            this.activityLogPathLabel = new System.Windows.Forms.Label();
            this.configPathTextBox = new System.Windows.Forms.TextBox();
            this.hl7MessagePathLabel = new System.Windows.Forms.Label();
            this.exportPathTextBox = new System.Windows.Forms.TextBox();
            this.sftpHostLabel = new System.Windows.Forms.Label();
            this.sftpUserTextBox = new System.Windows.Forms.TextBox();
            this.sftpUserLabel = new System.Windows.Forms.Label();
            this.testSftpButton = new System.Windows.Forms.Button();
            this.sftpPasswordTextBox = new System.Windows.Forms.TextBox();
            this.sftpPasswordLabel = new System.Windows.Forms.Label();
            this.sftpPortTextBox = new System.Windows.Forms.TextBox();
            this.sftpPortLabel = new System.Windows.Forms.Label();
            this.sftpDestinationLabel = new System.Windows.Forms.Label();
            this.sftpDestinationTextBox = new System.Windows.Forms.TextBox();
            this.sftpIntermediateLabel = new System.Windows.Forms.Label();
            this.sftpPortUpDown = new System.Windows.Forms.NumericUpDown();
            this.exportEmbeddedCheckBox2 = new System.Windows.Forms.CheckBox();
            this.enableRecordCheckBox = new System.Windows.Forms.CheckBox();
            this.sftpUseUploadSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.hl7ExtensionTextBox = new System.Windows.Forms.TextBox();
            this.hl7ExtensionLabel = new System.Windows.Forms.Label();
            this.hl7EnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.emrSystemComboBox = new System.Windows.Forms.ComboBox();
            this.emrSystemLabel = new System.Windows.Forms.Label();
            this.browseHl7MessageButton = new System.Windows.Forms.Button();
            this.browseSftpKeyButton = new System.Windows.Forms.Button();
            this.hl7SftpGlobalCheckBox = new System.Windows.Forms.CheckBox();
            this.saveSettingsButton = new System.Windows.Forms.Button();
            this.hl7TabPage = new System.Windows.Forms.TabPage();
            this.hl7OptionsGroup = new System.Windows.Forms.GroupBox();
            this.obmelorMdpCheckBox = new System.Windows.Forms.CheckBox();
            this.hl7AllscriptsCheckBox = new System.Windows.Forms.CheckBox();
            this.hl7EpicCheckBox = new System.Windows.Forms.CheckBox();
            this.hl7CernerCheckBox = new System.Windows.Forms.CheckBox();
            this.hl7AppTitleComboBox = new System.Windows.Forms.ComboBox();
            this.hl7AppTitleLabel = new System.Windows.Forms.Label();
            this.hl7ResetButton = new System.Windows.Forms.Button();
            this.hl7TestButton = new System.Windows.Forms.Button();
            this.hl7BrowseButton = new System.Windows.Forms.Button();
            this.pdfForwardingCheckBox = new System.Windows.Forms.CheckBox();
            this.pdfPaperSizeComboBox = new System.Windows.Forms.ComboBox();
            this.jpegCompressionComboBox = new System.Windows.Forms.ComboBox();
            this.tiffCompressionComboBox = new System.Windows.Forms.ComboBox();
            this.pdfPaperSizeLabel = new System.Windows.Forms.Label();
            this.jpegCompressionLabel = new System.Windows.Forms.Label();
            this.tiffCompressionLabel = new System.Windows.Forms.Label();
            this.exportAllExceptReportCheckBox = new System.Windows.Forms.CheckBox();
            this.backupPathTextBox = new System.Windows.Forms.TextBox();
            this.exportSuffixLabel = new System.Windows.Forms.Label();
            this.exportEmbeddedCheckBox = new System.Windows.Forms.CheckBox();
            this.exportUncPathTextBox = new System.Windows.Forms.TextBox();
            this.exportUncPathLabel = new System.Windows.Forms.Label();
            this.imagesPerPageComboBox = new System.Windows.Forms.ComboBox();
            this.imagesPerPageLabel = new System.Windows.Forms.Label();
            this.browseUncButton = new System.Windows.Forms.Button();
            this.folderPathTextBox = new System.Windows.Forms.TextBox();
            this.urlRootLabel = new System.Windows.Forms.Label();
            this.exportGroup = new System.Windows.Forms.GroupBox();
            this.cineExportCheckBox = new System.Windows.Forms.CheckBox();
            this.stitchedExportCheckBox = new System.Windows.Forms.CheckBox();
            this.institutionNameTextBox = new System.Windows.Forms.TextBox();
            this.institutionNameLabel = new System.Windows.Forms.Label();
            this.obmelorTabPage = new System.Windows.Forms.TabPage();
            this.obmelorOptionsGroup = new System.Windows.Forms.GroupBox();
            this.obmelorPracticeIdTextBox = new System.Windows.Forms.TextBox();
            this.obmelorPracticeIdLabel = new System.Windows.Forms.Label();
            this.obmelorDepartmentIdTextBox = new System.Windows.Forms.TextBox();
            this.obmelorDepartmentIdLabel = new System.Windows.Forms.Label();
            this.obmelorEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.obmelorOrderTypesTextBox = new System.Windows.Forms.TextBox();
            this.obmelorOrderTypesLabel = new System.Windows.Forms.Label();
            this.obmelorAppointmentTypeTextBox = new System.Windows.Forms.TextBox();
            this.obmelorAppointmentTypeLabel = new System.Windows.Forms.Label();
            this.obmelorModalityTextBox = new System.Windows.Forms.TextBox();
            this.obmelorModalityLabel = new System.Windows.Forms.Label();
            this.obmelorMaxLengthTextBox = new System.Windows.Forms.TextBox();
            this.obmelorMaxLengthLabel = new System.Windows.Forms.Label();
            this.obmelorWorklistLabel = new System.Windows.Forms.Label();
            this.obmelorWorklistTextBox = new System.Windows.Forms.TextBox();
            this.epicOptionsGroup = new System.Windows.Forms.GroupBox();
            this.epicEmbeddedCheckBox = new System.Windows.Forms.CheckBox();
            this.epicAlsoCheckBox = new System.Windows.Forms.CheckBox();
            this.ecwOptionCheckBox = new System.Windows.Forms.CheckBox();
            this.nextGenOptionCheckBox = new System.Windows.Forms.CheckBox();
            this.misysOptionCheckBox = new System.Windows.Forms.CheckBox();
            this.centricityOptionCheckBox = new System.Windows.Forms.CheckBox();
            this.cernerOptionCheckBox = new System.Windows.Forms.CheckBox();
            this.webTabPage = new System.Windows.Forms.TabPage();
            this.reportsTabPage = new System.Windows.Forms.TabPage();
            this.subfoldersCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.webUrlTextBox = new System.Windows.Forms.TextBox();
            this.webUrlLabel = new System.Windows.Forms.Label();
            this.limitCheckBox = new System.Windows.Forms.CheckBox();
            this.imagesPerPageUpDown = new System.Windows.Forms.NumericUpDown();
            this.sizeTextBox = new System.Windows.Forms.TextBox();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.unitTextBox = new System.Windows.Forms.TextBox();
            this.unitLabel = new System.Windows.Forms.Label();
            this.limitLabel = new System.Windows.Forms.Label();
            this.ageTextBox = new System.Windows.Forms.TextBox();
            this.ageLabel = new System.Windows.Forms.Label();
            this.browseWebPathButton = new System.Windows.Forms.Button();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.reportTemplateLabel = new System.Windows.Forms.Label();
            this.reportTemplateComboBox = new System.Windows.Forms.ComboBox();
            this.reportFormatLabel = new System.Windows.Forms.Label();
            this.browseReportButton = new System.Windows.Forms.Button();
            this.fileTextBox = new System.Windows.Forms.TextBox();
            this.reportPathLabel = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.reportNameTextBox = new System.Windows.Forms.TextBox();
            this.reportNameLabel = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();

            this.exportExtensionComboBox.Items.AddRange(new object[] { ResourceStrings.ReadString(3426), ResourceStrings.ReadString(3466), ResourceStrings.ReadString(3502), ResourceStrings.ReadString(3560), ResourceStrings.ReadString(3598), ResourceStrings.ReadString(3642), ResourceStrings.ReadString(3668), ResourceStrings.ReadString(3700) });
            this.sftpPortUpDown.Maximum = 65535;
            // The combos that the save reads, with their items and first selection: the export type
            // at its default index; the TIFF compression stores its item's number, the encoder
            // values that MediaUtils.CreateMultiPageTiff takes; the JPEG compression stores its
            // index, the levels of MediaUtils.GetEncoderQuality up to the default; the HL7
            // application title its index, among the default titles; the paper size and the images
            // per page their text, the default's number.
            this.exportExtensionComboBox.SelectedIndex = m_DefaultExportExtensionIndex;
            this.tiffCompressionComboBox.Items.AddRange(new object[] { System.Drawing.Imaging.EncoderValue.CompressionLZW, System.Drawing.Imaging.EncoderValue.CompressionCCITT4, System.Drawing.Imaging.EncoderValue.CompressionNone });
            this.tiffCompressionComboBox.SelectedIndex = m_DefaultTiffCompression;
            this.jpegCompressionComboBox.Items.AddRange(new object[] { 0, 1, 2 });
            this.jpegCompressionComboBox.SelectedIndex = m_DefaultJPEGCompression;
            this.hl7AppTitleComboBox.Items.AddRange(new object[] { m_DefaultHL7AppTitle, m_DefaultHL7AppTitleObmelor });
            this.hl7AppTitleComboBox.SelectedIndex = 0;
            this.pdfPaperSizeComboBox.Items.Add(m_DefaultPDFPaperSize.ToString());
            this.pdfPaperSizeComboBox.SelectedIndex = 0;
            this.imagesPerPageComboBox.Items.Add(m_DefaultPDFImagesPerPage.ToString());
            this.imagesPerPageComboBox.SelectedIndex = 0;

            Place(this.exportOptionsGroup, this.exportPathLabel, this.exportPathTextBox2, this.archivePathLabel, this.archivePathTextBox, this.pdfReportPathLabel, this.pdfReportPathTextBox, this.activityLogPathLabel, this.activityLogPathTextBox, this.hl7MessagePathLabel, this.configPathTextBox, this.browseHl7MessageButton, this.sftpHostLabel, this.exportPathTextBox, this.sftpUserLabel, this.sftpUserTextBox, this.sftpPasswordLabel, this.sftpPasswordTextBox, this.sftpPortLabel, this.sftpPortTextBox, this.sftpPortUpDown, this.sftpDestinationLabel, this.sftpDestinationTextBox, this.sftpIntermediateLabel, this.testSftpButton, this.exportEmbeddedCheckBox2, this.enableRecordCheckBox, this.sftpUseUploadSettingsCheckBox, this.hl7ExtensionLabel, this.hl7ExtensionTextBox);
            Place(this.generalTabPage, this.hl7EnabledCheckBox, this.emrSystemLabel, this.emrSystemComboBox, this.exportExtensionLabel, this.exportExtensionComboBox, this.exportOptionsGroup, this.browseSftpKeyButton, this.hl7SftpGlobalCheckBox, this.saveSettingsButton);
            Place(this.hl7OptionsGroup, this.obmelorMdpCheckBox, this.hl7AllscriptsCheckBox, this.hl7EpicCheckBox, this.hl7CernerCheckBox, this.hl7AppTitleLabel, this.hl7AppTitleComboBox, this.hl7ResetButton, this.hl7TestButton, this.pdfForwardingCheckBox, this.pdfPaperSizeLabel, this.pdfPaperSizeComboBox, this.jpegCompressionLabel, this.jpegCompressionComboBox, this.tiffCompressionLabel, this.tiffCompressionComboBox, this.exportAllExceptReportCheckBox, this.exportSuffixLabel, this.backupPathTextBox, this.exportEmbeddedCheckBox, this.exportUncPathLabel, this.exportUncPathTextBox, this.browseUncButton, this.imagesPerPageLabel, this.imagesPerPageComboBox, this.urlRootLabel, this.folderPathTextBox, this.hl7BrowseButton);
            Place(this.exportGroup, this.cineExportCheckBox, this.stitchedExportCheckBox, this.institutionNameLabel, this.institutionNameTextBox);
            Place(this.hl7TabPage, this.hl7OptionsGroup, this.exportGroup);
            Place(this.obmelorOptionsGroup, this.obmelorPracticeIdLabel, this.obmelorPracticeIdTextBox, this.obmelorDepartmentIdLabel, this.obmelorDepartmentIdTextBox, this.obmelorOrderTypesLabel, this.obmelorOrderTypesTextBox, this.obmelorAppointmentTypeLabel, this.obmelorAppointmentTypeTextBox, this.obmelorModalityLabel, this.obmelorModalityTextBox, this.obmelorMaxLengthLabel, this.obmelorMaxLengthTextBox);
            Place(this.epicOptionsGroup, this.epicEmbeddedCheckBox, this.epicAlsoCheckBox, this.ecwOptionCheckBox, this.nextGenOptionCheckBox, this.misysOptionCheckBox, this.centricityOptionCheckBox, this.cernerOptionCheckBox);
            Place(this.obmelorTabPage, this.obmelorEnabledCheckBox, this.obmelorOptionsGroup, this.obmelorWorklistLabel, this.obmelorWorklistTextBox, this.epicOptionsGroup);
            Place(this.optionsGroupBox, this.webUrlLabel, this.webUrlTextBox, this.limitCheckBox, this.limitLabel, this.imagesPerPageUpDown, this.sizeLabel, this.sizeTextBox, this.unitLabel, this.unitTextBox, this.ageLabel, this.ageTextBox, this.pathTextBox, this.browseWebPathButton);
            Place(this.webTabPage, this.subfoldersCheckBox, this.optionsGroupBox);
            Place(this.reportsTabPage, this.reportTemplateLabel, this.reportTemplateComboBox, this.reportFormatLabel, this.reportPathLabel, this.fileTextBox, this.browseReportButton, this.reportNameLabel, this.reportNameTextBox, this.browseButton);
            this.obmelorWorklistTextBox.Multiline = true;
            this.obmelorWorklistTextBox.ScrollBars = ScrollBars.Both;
            this.obmelorWorklistTextBox.Size = new System.Drawing.Size(700, 200);
            foreach (GroupBox group in new[] { this.exportOptionsGroup, this.hl7OptionsGroup, this.exportGroup, this.obmelorOptionsGroup, this.epicOptionsGroup, this.optionsGroupBox })
                group.Size = new System.Drawing.Size(760, 220);

            this.mainTabControl.TabPages.AddRange(new TabPage[] { this.generalTabPage, this.hl7TabPage, this.obmelorTabPage, this.webTabPage, this.reportsTabPage });
            this.mainTabControl.Dock = DockStyle.Fill;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { this.browseExportButton, this.browseArchiveButton, this.browsePdfButton, this.browseActivityLogButton });
            this.Controls.Add(this.mainTabControl);
            this.Controls.Add(buttons);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.KeyPreview = true;

            this.saveSettingsButton.Click += new EventHandler(this.SaveSettings);
            this.browsePdfButton.Click += new EventHandler(this.OnPrimaryButtonClick);
            this.browseActivityLogButton.Click += new EventHandler(this.OnSecondaryButtonClick);
            this.browseSftpKeyButton.Click += new EventHandler(this.OpenAdvancedOptions);
            this.hl7TestButton.Click += new EventHandler(this.OpenHl7Options);
            this.hl7ResetButton.Click += new EventHandler(this.NotifyGuardianChanged);
            this.testSftpButton.Click += new EventHandler(this.OnNoOpClick);
            this.hl7BrowseButton.Click += new EventHandler(this.SyncFolderPath);
            this.browseUncButton.Click += new EventHandler(this.SyncReportPath);
            this.browseHl7MessageButton.Click += new EventHandler(this.SyncConfigPath);
            this.browseExportButton.Click += new EventHandler(this.SyncExportPath);
            this.browseArchiveButton.Click += new EventHandler(this.SyncBackupPath);
            this.browseWebPathButton.Click += new EventHandler(this.TextBoxSourceDestinationFolderFile_TextChanged);
            this.browseReportButton.Click += new EventHandler(this.TxtbxSourceDestinationFolderPath_TextChanged);
            this.browseButton.Click += new EventHandler(this.TxtbxDestinationFolderPath_TextChanged);
            this.exportExtensionComboBox.SelectedIndexChanged += new EventHandler(this.RefreshRecordingOptions);
            this.exportExtensionComboBox.SelectedIndexChanged += new EventHandler(this.ApplyMessageOptions);
            this.limitCheckBox.CheckedChanged += new EventHandler(this.CheckBoxEnableFileMonitoring_CheckedChanged);
            this.subfoldersCheckBox.MouseUp += new MouseEventHandler(this.CheckBoxEnableFileMonitoring_CheckedChanged_MouseUp);
            this.enableRecordCheckBox.CheckedChanged += new EventHandler(this.ApplyFeatureAvailability);
            this.sftpUseUploadSettingsCheckBox.CheckedChanged += new EventHandler(this.OnHl7DirectoryCheck);
            this.hl7EnabledCheckBox.CheckedChanged += new EventHandler(this.OnRefreshSettingsClicked);
            this.obmelorEnabledCheckBox.CheckedChanged += new EventHandler(this.OnLicenseStateRequested);
            this.exportPathTextBox2.TextChanged += new EventHandler(this.OnPatientLocationChanged);
            this.imagesPerPageComboBox.SelectedIndexChanged += new EventHandler(this.UpdateRecordCountStatus);
            this.cernerOptionCheckBox.CheckedChanged += new EventHandler(this.SyncLinkedFlagOne);
            this.stitchedExportCheckBox.CheckedChanged += new EventHandler(this.SyncLinkedFlagTwo);
            this.mainTabControl.Selected += new TabControlEventHandler(this.tabControl_Selected);
            this.KeyDown += new KeyEventHandler(this.OnEscapeKeyDown);
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosingCleanup);
            this.Load += new EventHandler(this.ControlPanelMainForm_Load);
        }

        /// <summary>
        /// Puts the controls on the page or group box, flowing, in their order.
        /// </summary>
        private static void Place(Control parent, params Control[] controls)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            panel.Controls.AddRange(controls);
            parent.Controls.Add(panel);
        }

        /// <summary>
        /// Once the form is up: the licence and its Obmelor options, and the prompt for HTTPS
        /// certificates.
        /// </summary>
        private void ControlPanelMainForm_Load(object sender, EventArgs e)
        {
            initObmelorTimerJob();
            SetCertificateValidationCallback();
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
