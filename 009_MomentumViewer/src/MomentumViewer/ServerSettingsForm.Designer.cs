using System;
using System.Windows.Forms;
using static MomentumViewer.FormLayout;

namespace MomentumViewer
{
    partial class ServerSettingsForm
    {
        /// <summary>
        /// The form's controls, plainly laid out: the connection group above the tab control, whose
        /// pages hold the application entities, the users, the database and archive settings and
        /// the server's log, each page and group box flowing its controls; the three timers.
        /// </summary>
        private void InitializeComponent()
        {
            this.componentContainer = new System.ComponentModel.Container();
            this.toolTipPrimaryAction = new ToolTip(this.componentContainer);
            this.toolTipSecondaryAction = new ToolTip(this.componentContainer);
            this.toolTipThirdAction = new ToolTip(this.componentContainer);
            this.toolTipDatabaseAction = new ToolTip(this.componentContainer);
            this.toolTipArchiveAction = new ToolTip(this.componentContainer);
            this.toolTipBackupAction = new ToolTip(this.componentContainer);
            this.connectionGroup = new GroupBox();
            this.hostBox = new TextBox();
            this.serverHostLabel = new Label();
            this.portBox = new TextBox();
            this.serverPortLabel = new Label();
            this.connectButton = new Button();
            this.hostTextBox = new TextBox();
            this.serverUserLabel = new Label();
            this.serverSaveButton = new Button();
            this.statusLabel = new Label();
            this.tabControl = new TabControl();
            this.generalTab = new TabPage();
            this.databaseTab = new TabPage();
            this.archiveTab = new TabPage();
            this.usersTab = new TabPage();
            this.logTab = new TabPage();
            this.entryListView = new ListView();
            this.usersNameColumn = new ColumnHeader();
            this.usersEmailColumn = new ColumnHeader();
            this.usersStatusColumn = new ColumnHeader();
            this.usersDateColumn = new ColumnHeader();
            this.rolesListView = new ListView();
            this.rolesNameColumn = new ColumnHeader();
            this.rolesDescriptionColumn = new ColumnHeader();
            this.rolesStatusColumn = new ColumnHeader();
            this.rolesDateColumn = new ColumnHeader();
            this.groupsListView = new ListView();
            this.groupsNameColumn = new ColumnHeader();
            this.groupsDescriptionColumn = new ColumnHeader();
            this.accountsListView = new ListView();
            this.accountsNameColumn = new ColumnHeader();
            this.backupGroupBox = new GroupBox();
            this.backupBrowseButton = new Button();
            this.backupPathTextBox = new TextBox();
            this.backupPathLabel = new Label();
            this.backupFormatComboBox = new ComboBox();
            this.backupFormatLabel = new Label();
            this.backupNameTextBox = new TextBox();
            this.backupNameLabel = new Label();
            this.backupSizeTextBox = new TextBox();
            this.backupSizeLabel = new Label();
            this.backupRunButton = new Button();
            this.backupStatusLabel = new Label();
            this.archiveGroupBox = new GroupBox();
            this.archiveEnabledCheckBox = new CheckBox();
            this.archivePathLabel = new Label();
            this.archivePathTextBox = new TextBox();
            this.archiveDaysLabel = new Label();
            this.archiveDaysTextBox = new TextBox();
            this.archiveBrowseButton = new Button();
            this.retentionGroupBox = new GroupBox();
            this.retentionEnabledCheckBox = new CheckBox();
            this.nameTextBox = new TextBox();
            this.retentionApplyButton = new Button();
            this.pathTextBox = new TextBox();
            this.retentionLabel = new Label();
            this.retentionUnitLabel = new Label();
            this.retentionHintLabel = new Label();
            this.retentionLimitTextBox = new TextBox();
            this.retentionLimitLabel = new Label();
            this.retentionCountLabel = new Label();
            this.usersAddButton = new Button();
            this.usersEditButton = new Button();
            this.usersDeleteButton = new Button();
            this.rolesAddButton = new Button();
            this.rolesEditButton = new Button();
            this.rolesDeleteButton = new Button();
            this.groupsAddButton = new Button();
            this.groupsEditButton = new Button();
            this.groupsDeleteButton = new Button();
            this.accountsAddButton = new Button();
            this.accountsDeleteButton = new Button();
            this.footerLabel = new Label();
            this.versionLabel = new Label();
            this.refreshTimer = new System.Timers.Timer { SynchronizingObject = this, AutoReset = false };
            this.startButton = new Button();
            this.rolesRefreshButton = new Button();
            this.heartbeatTimer = new System.Timers.Timer { SynchronizingObject = this, AutoReset = false };
            this.idleTimer = new System.Timers.Timer { SynchronizingObject = this, AutoReset = false };
            this.logGroupBox = new GroupBox();
            this.logPathTextBox = new TextBox();
            this.logClearButton = new Button();
            this.logRefreshButton = new Button();
            this.logOpenButton = new Button();
            this.logCopyButton = new Button();
            this.logBrowseButton = new Button();
            this.backupFolderDialog = new FolderBrowserDialog();
            this.showPasswordCheckBox = new CheckBox();
            this.passwordLabel = new Label();
            this.portLabel = new Label();
            this.hostLabel = new Label();
            this.historyCountNumericUpDown = new NumericUpDown();
            this.historyCountLabel = new Label();
            this.autoStartCheckBox = new CheckBox();

            this.entryListView.Columns.AddRange(new ColumnHeader[] { this.usersNameColumn, this.usersEmailColumn, this.usersStatusColumn, this.usersDateColumn });
            this.rolesListView.Columns.AddRange(new ColumnHeader[] { this.rolesNameColumn, this.rolesDescriptionColumn, this.rolesStatusColumn, this.rolesDateColumn });
            this.groupsListView.Columns.AddRange(new ColumnHeader[] { this.groupsNameColumn, this.groupsDescriptionColumn });
            this.accountsListView.Columns.Add(this.accountsNameColumn);
            foreach (ListView list in new[] { this.entryListView, this.rolesListView, this.groupsListView, this.accountsListView })
            {
                list.View = View.Details;
                list.FullRowSelect = true;
                list.Size = new System.Drawing.Size(600, 200);
            }
            this.historyCountNumericUpDown.Maximum = 1000;

            Place(this.connectionGroup, this.serverHostLabel, this.hostBox, this.serverPortLabel, this.portBox, this.serverUserLabel, this.hostTextBox, this.connectButton, this.serverSaveButton, this.startButton, this.rolesRefreshButton, this.hostLabel, this.portLabel, this.passwordLabel, this.statusLabel);
            Place(this.generalTab, this.entryListView, this.usersAddButton, this.usersEditButton, this.usersDeleteButton);
            Place(this.usersTab, this.rolesListView, this.rolesAddButton, this.rolesEditButton, this.rolesDeleteButton);
            Place(this.backupGroupBox, this.backupNameLabel, this.backupNameTextBox, this.backupSizeLabel, this.backupSizeTextBox, this.backupFormatLabel, this.backupFormatComboBox, this.backupPathLabel, this.backupPathTextBox, this.backupBrowseButton, this.backupRunButton, this.backupStatusLabel);
            Place(this.retentionGroupBox, this.retentionEnabledCheckBox, this.retentionLabel, this.nameTextBox, this.pathTextBox, this.retentionLimitLabel, this.retentionLimitTextBox, this.retentionUnitLabel, this.retentionCountLabel, this.retentionHintLabel, this.retentionApplyButton);
            Place(this.databaseTab, this.backupGroupBox, this.retentionGroupBox, this.historyCountLabel, this.historyCountNumericUpDown, this.showPasswordCheckBox, this.autoStartCheckBox, this.groupsAddButton, this.groupsEditButton, this.groupsDeleteButton);
            Place(this.archiveGroupBox, this.archiveEnabledCheckBox, this.archivePathLabel, this.archivePathTextBox, this.archiveDaysLabel, this.archiveDaysTextBox, this.archiveBrowseButton);
            Place(this.archiveTab, this.archiveGroupBox, this.accountsListView, this.accountsAddButton, this.accountsDeleteButton);
            Place(this.logGroupBox, this.logPathTextBox, this.logBrowseButton, this.logOpenButton, this.logRefreshButton, this.logClearButton, this.logCopyButton);
            Place(this.logTab, this.footerLabel, this.groupsListView, this.logGroupBox, this.versionLabel);
            foreach (GroupBox group in new[] { this.backupGroupBox, this.retentionGroupBox, this.archiveGroupBox, this.logGroupBox })
                group.Size = new System.Drawing.Size(600, 160);
            this.connectionGroup.Dock = DockStyle.Top;
            this.connectionGroup.Height = 120;
            this.tabControl.TabPages.AddRange(new TabPage[] { this.generalTab, this.databaseTab, this.archiveTab, this.usersTab, this.logTab });
            this.tabControl.Dock = DockStyle.Fill;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.connectionGroup);
            this.ClientSize = new System.Drawing.Size(660, 560);
            this.KeyPreview = true;

            this.connectButton.Click += new EventHandler(this.OnConnectionCheck);
            this.serverSaveButton.Click += new EventHandler(this.OnSaveRequested);
            this.rolesRefreshButton.Click += new EventHandler(this.OnConnectClick);
            this.startButton.Click += new EventHandler(this.OnStartClick);
            this.hostBox.Leave += new EventHandler(this.OnPortEntered);
            this.portBox.KeyDown += new KeyEventHandler(this.HandleKeyDown2);
            this.usersAddButton.Click += new EventHandler(this.OnAddEntryClick);
            this.usersEditButton.Click += new EventHandler(this.OnEditEntryClick);
            this.usersDeleteButton.Click += new EventHandler(this.OnDeleteEntryClick);
            this.entryListView.ItemActivate += new EventHandler(this.OnSelectedItemActivated);
            this.rolesAddButton.Click += new EventHandler(this.OnAddUserClick);
            this.rolesEditButton.Click += new EventHandler(this.OnEditUserClick);
            this.rolesDeleteButton.Click += new EventHandler(this.SaveSelectedServer);
            this.rolesListView.ItemActivate += new EventHandler(this.RefreshServerTab);
            this.groupsAddButton.Click += new EventHandler(this.OnAddDatabaseRequested);
            this.groupsDeleteButton.Click += new EventHandler(this.OnDeleteDatabaseRequested);
            this.retentionApplyButton.Click += new EventHandler(this.OnConfirmImport);
            this.accountsAddButton.Click += new EventHandler(this.OnAddArchiveRequested);
            this.accountsDeleteButton.Click += new EventHandler(this.OnDeleteArchiveRequested);
            this.archiveEnabledCheckBox.CheckedChanged += new EventHandler(this.OnUseArchiveModeChanged);
            this.backupRunButton.Click += new EventHandler(this.OnSaveSizeChecked);
            this.backupBrowseButton.Click += new EventHandler(this.ValidatePathInput);
            this.archiveBrowseButton.Click += new EventHandler(this.ValidateNameInput);
            this.logBrowseButton.Click += new EventHandler(this.ValidateUrlInput);
            this.logOpenButton.Click += new EventHandler(this.OnUseDefaultPathChanged);
            this.refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerElapsed);
            this.idleTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnRefreshTick);
            this.heartbeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnRetryTick);
            // The settings are saved to the server on the services' heartbeat (30 seconds, the
            // DICOM service's HeartbeatIntervalMs), the idle and refresh steps take one second
            // (the viewer's idle check).
            this.heartbeatTimer.Interval = 30000;
            this.idleTimer.Interval = 1000;
            this.refreshTimer.Interval = 1000;
            this.KeyDown += new KeyEventHandler(this.HandleKeyDown);
            this.Load += new EventHandler(this.HandleFormLoad);
            this.Load += new EventHandler(this.HandleFormLoad2);
            this.FormClosing += new FormClosingEventHandler(this.HandleFormClosing);
        }

        /// <summary>
        /// The columns of the application entity list (name, host, port, description) and of the
        /// user list (login, name, role), as the server's answers fill them.
        /// </summary>
        private const int empname = 0, emphost = 1, empport = 2, empae = 3, empuser = 0, empdispuser = 1, emprole = 2;

        /// <summary>
        /// The dialog's options: 0 shows the advanced fields of the entity and user editors.
        /// </summary>
        private static class mLib
        {
            internal static int AdvancedInterface;
        }
    }
}
