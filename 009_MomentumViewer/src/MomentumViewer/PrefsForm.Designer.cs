using System;
using System.Windows.Forms;
using static MomentumViewer.FormLayout;

namespace MomentumViewer
{
    partial class PrefsForm
    {
        /// <summary>
        /// The form's controls, plainly laid out: the tab control with its four pages, each page and
        /// group box flowing its controls, and the browse and reset buttons below the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.helpTooltip = new ToolTip(this.components);
            this.browseButton = new Button();
            this.resetButton = new Button();
            this.cacheFolderDialog = new FolderBrowserDialog();
            this.settingsTabs = new TabControl();
            this.generalTab = new TabPage();
            this.themeComboBox = new ComboBox();
            this.languageComboBox = new ComboBox();
            this.formatComboBox = new ComboBox();
            this.sortComboBox = new ComboBox();
            this.themeLabel = new Label();
            this.languageLabel = new Label();
            this.formatLabel = new Label();
            this.sortLabel = new Label();
            this.viewerTab = new TabPage();
            this.masterCheckBox = new CheckBox();
            this.autoSaveCheck = new CheckBox();
            this.confirmExitCheck = new CheckBox();
            this.pathTextBox2 = new TextBox();
            this.startupTextBox = new TextBox();
            this.pathLabel = new Label();
            this.startupLabel = new Label();
            this.pathBrowseButton = new Button();
            this.cacheTextBox = new TextBox();
            this.cacheLabel = new Label();
            this.groupEnableCheckBox = new CheckBox();
            this.passwordTextBox = new TextBox();
            this.heightTextBox = new TextBox();
            this.databaseTextBox = new TextBox();
            this.offsetYTextBox = new TextBox();
            this.widthLabel = new Label();
            this.heightLabel = new Label();
            this.offsetXLabel = new Label();
            this.offsetYLabel = new Label();
            this.advancedTab = new TabPage();
            this.autoUpdateCheckBox = new CheckBox();
            this.emailTimeoutUpDown = new NumericUpDown();
            this.emailBodyTextBox = new TextBox();
            this.emailSubjectTextBox = new TextBox();
            this.emailRecipientTextBox = new TextBox();
            this.emailSenderTextBox = new TextBox();
            this.logPathLabel = new Label();
            this.proxyHostLabel = new Label();
            this.proxyPortLabel = new Label();
            this.proxyUserLabel = new Label();
            this.memoryLimitLabel = new Label();
            this.memoryUnitLabel = new Label();
            this.primaryTextBox = new TextBox();
            this.timeoutLabel = new Label();
            this.emailHostTextBox = new TextBox();
            this.keepAliveCheck = new CheckBox();
            this.verboseCheck = new CheckBox();
            this.networkTab = new TabPage();
            this.networkNameTextBox = new TextBox();
            this.networkNameLabel = new Label();
            this.networkKeyLabel = new Label();
            this.keyFileButton = new Button();
            this.keyFileDialog = new OpenFileDialog();
            this.useProxyCheck = new CheckBox();
            this.hostTextBox = new TextBox();
            this.keyFileLabel = new Label();
            this.networkKeyTextBox = new TextBox();
            this.proxyLabel = new Label();
            this.pathTextBox = new TextBox();
            this.proxyAddressLabel = new Label();
            this.nameTextBox = new TextBox();
            this.proxyPasswordLabel = new Label();
            this.proxyTypeLabel = new Label();
            this.modeComboBox = new ComboBox();
            this.optionsGroupBox = new GroupBox();
            this.proxyDomainTextBox = new TextBox();
            this.proxyDomainLabel = new Label();
            this.proxyBypassTextBox = new TextBox();
            this.proxyBypassLabel = new Label();
            this.proxyExceptionsTextBox = new TextBox();
            this.proxyExceptionsLabel = new Label();
            this.proxyAuthTextBox = new TextBox();
            this.proxyAuthLabel = new Label();
            this.proxyTimeoutTextBox = new TextBox();
            this.proxyTimeoutLabel = new Label();
            this.proxyRetryTextBox = new TextBox();
            this.proxyRetryLabel = new Label();
            this.proxyAgentTextBox = new TextBox();
            this.proxyAgentLabel = new Label();
            this.proxyRealmTextBox = new TextBox();
            this.proxyRealmLabel = new Label();
            this.proxyNoteTextBox = new TextBox();
            this.proxyNoteLabel = new Label();
            this.cineEnabledCheckBox = new CheckBox();
            this.cineAltCheckBox = new CheckBox();
            this.delayNumeric = new NumericUpDown();
            this.proxyCountLabel = new Label();
            this.cacheEnabledCheck = new CheckBox();
            this.cacheCompressCheck = new CheckBox();
            this.cacheSizeLabel = new Label();
            this.cacheSizeUpDown = new NumericUpDown();
            this.clearCacheButton = new Button();
            this.cacheNoteTextBox = new TextBox();
            this.cacheNoteLabel = new Label();
            this.exportFolderDialog = new FolderBrowserDialog();
            this.showHiddenCheckBox = new CheckBox();
            this.logCheckBox = new CheckBox();
            this.fullScreenCheck = new CheckBox();
            this.slideshowCheck = new CheckBox();
            this.displayGroup = new GroupBox();
            this.wrapCheck = new CheckBox();
            this.loopCheck = new CheckBox();
            this.autoRotateCheck = new CheckBox();
            this.zoomToFitCheck = new CheckBox();
            this.thumbnailCheck = new CheckBox();
            this.captionTextBox = new TextBox();
            this.captionLabel = new Label();

            this.delayNumeric.Maximum = 65535;
            Place(this.optionsGroupBox, this.proxyDomainTextBox, this.proxyDomainLabel, this.proxyBypassTextBox, this.proxyBypassLabel, this.proxyExceptionsTextBox, this.proxyExceptionsLabel, this.proxyAuthTextBox, this.proxyAuthLabel, this.proxyTimeoutTextBox, this.proxyTimeoutLabel, this.proxyRetryTextBox, this.proxyRetryLabel, this.proxyAgentTextBox, this.proxyAgentLabel, this.proxyRealmTextBox, this.proxyRealmLabel, this.proxyNoteTextBox, this.proxyNoteLabel, this.cineEnabledCheckBox, this.cineAltCheckBox, this.delayNumeric, this.proxyCountLabel, this.cacheEnabledCheck, this.cacheCompressCheck, this.cacheSizeLabel, this.cacheSizeUpDown, this.clearCacheButton, this.cacheNoteTextBox, this.cacheNoteLabel, this.showHiddenCheckBox, this.logCheckBox, this.fullScreenCheck, this.slideshowCheck, this.displayGroup);
            Place(this.displayGroup, this.wrapCheck, this.loopCheck, this.autoRotateCheck, this.zoomToFitCheck, this.thumbnailCheck, this.captionTextBox, this.captionLabel);
            Place(this.generalTab, this.themeComboBox, this.languageComboBox, this.formatComboBox, this.sortComboBox, this.themeLabel, this.languageLabel, this.formatLabel, this.sortLabel);
            Place(this.viewerTab, this.masterCheckBox, this.autoSaveCheck, this.confirmExitCheck, this.pathTextBox2, this.startupTextBox, this.pathLabel, this.startupLabel, this.pathBrowseButton, this.cacheTextBox, this.cacheLabel, this.groupEnableCheckBox, this.passwordTextBox, this.heightTextBox, this.databaseTextBox, this.offsetYTextBox, this.widthLabel, this.heightLabel, this.offsetXLabel, this.offsetYLabel);
            Place(this.advancedTab, this.autoUpdateCheckBox, this.emailTimeoutUpDown, this.emailBodyTextBox, this.emailSubjectTextBox, this.emailRecipientTextBox, this.emailSenderTextBox, this.logPathLabel, this.proxyHostLabel, this.proxyPortLabel, this.proxyUserLabel, this.memoryLimitLabel, this.memoryUnitLabel, this.primaryTextBox, this.timeoutLabel, this.emailHostTextBox, this.keepAliveCheck, this.verboseCheck);
            Place(this.networkTab, this.networkNameTextBox, this.networkNameLabel, this.networkKeyLabel, this.keyFileButton, this.useProxyCheck, this.hostTextBox, this.keyFileLabel, this.networkKeyTextBox, this.proxyLabel, this.pathTextBox, this.proxyAddressLabel, this.nameTextBox, this.proxyPasswordLabel, this.proxyTypeLabel, this.modeComboBox, this.optionsGroupBox);
            this.settingsTabs.TabPages.AddRange(new TabPage[] { this.generalTab, this.viewerTab, this.advancedTab, this.networkTab });
            this.settingsTabs.Dock = DockStyle.Fill;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { this.browseButton, this.resetButton });
            this.Controls.Add(this.settingsTabs);
            this.Controls.Add(buttons);
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.KeyPreview = true;
            // The dialog's OK (browseButton) and Cancel (resetButton), which the viewer's
            // preferences menu tests.
            this.browseButton.Text = "OK";
            this.browseButton.DialogResult = DialogResult.OK;
            this.resetButton.Text = "Cancel";
            this.resetButton.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.browseButton;
            this.CancelButton = this.resetButton;

            this.emailTimeoutUpDown.ValueChanged += new EventHandler(this.ClampInterval);
            this.autoUpdateCheckBox.CheckedChanged += new EventHandler(this.ClampInterval);
            this.keyFileButton.Click += new EventHandler(this.ValidateAndImport);
            this.modeComboBox.SelectedIndexChanged += new EventHandler(this.ResetTextFields);
            this.delayNumeric.ValueChanged += new EventHandler(this.SaveDelayValue);
            this.networkNameTextBox.TextChanged += new EventHandler(this.OnPrimaryTextChanged);
            this.primaryTextBox.TextChanged += new EventHandler(this.OnSecondaryTextChanged);
            this.clearCacheButton.Click += new EventHandler(this.OnFolderSelected);
            this.groupEnableCheckBox.CheckedChanged += new EventHandler(this.UpdateOptionsEnabled);
            this.Load += new EventHandler(this.OnApplyClicked);
            this.browseButton.Click += new EventHandler(this.OnOKClicked);
            this.masterCheckBox.CheckedChanged += new EventHandler(this.UpdateControlStates);
            this.offsetYTextBox.TextChanged += new EventHandler(this.OnServerChanged);
            this.databaseTextBox.TextChanged += new EventHandler(this.OnDatabaseChanged);
            this.heightTextBox.TextChanged += new EventHandler(this.OnUserChanged);
            this.passwordTextBox.TextChanged += new EventHandler(this.OnPasswordChanged);
            this.KeyDown += new KeyEventHandler(this.HandleKeyDown);
        }

        /// <summary>
        /// Fills the database fields from the stored connection settings; the change handlers
        /// ignore what is loaded (isLoaded).
        /// </summary>
        private void LoadPreferences()
        {
            isLoaded = true;
            offsetYTextBox.Text = cachePath = Properties.Settings.Default.ServerIP;
            databaseTextBox.Text = databaseName = Properties.Settings.Default.DatabaseName;
            heightTextBox.Text = languageCode = Properties.Settings.Default.ServerUsername;
            passwordTextBox.Text = exportFormat = Properties.Settings.Default.ServerPassword;
            formattedValue = Properties.Settings.Default.ServerPort;
            delayNumeric.Value = int.TryParse(formattedValue, out int port) ? port : 3306;
            isLoaded = false;
        }

        /// <summary>
        /// Changed database settings are kept only when they connect; otherwise the dialog stays
        /// open.
        /// </summary>
        private void OnOKClicked(object sender, EventArgs e)
        {
            if (!DBPrefsChanged)
                return;
            if (!TestConnection())
            {
                MessageBox.Show(this, "The database does not answer with these settings.", Text);
                DialogResult = DialogResult.None;
                return;
            }
            Properties.Settings.Default.ServerIP = cachePath;
            Properties.Settings.Default.DatabaseName = databaseName;
            Properties.Settings.Default.ServerUsername = languageCode;
            Properties.Settings.Default.ServerPassword = exportFormat;
            Properties.Settings.Default.ServerPort = formattedValue;
            Properties.Settings.Default.Save();
        }
    }
}
