/*
 * Sets up a Windows Forms settings window and prepares it in two steps. The constructor reads two
 * flags from EmbeddedData, builds the controls, loads the window icon from an embedded resource,
 * and puts "root" into hostBox when the stored MySQL user name, once decrypted, equals "root".
 * HandleFormLoad2 then hides the log tab, sets tabAdded again, sets the control states and the
 * starting tab from EmbeddedData, and attaches six groups of tooltips whose text comes from
 * StringTable. Last, it fills the log path box from APPSettings. Both steps use the controls, so
 * InitializeComponent must have run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using MomentumIPC;
using PelvoNo;
using Singletons;

namespace MomentumViewer
{
    public partial class ServerSettingsForm : Form
    {
        private bool connectionPending;
        private bool tabAdded;
        private bool isBusy;
        private Socket clientSocket;
        private NetworkStream networkStream;
        private BinaryWriter writer;
        private BinaryReader reader;
        private Thread listenerThread;
        /// <summary>
        /// These public flags are the form's outward state. Of them, only bDBExists is assigned
        /// here, in the constructor.
        /// </summary>
        public bool bFirstRun;
        public bool bDBConnected;
        public bool bDBExists;
        public bool bEnforcePasswordPolicy;
        private bool closeRequested;
        private bool isPasswordValid;
        private bool isAdminUser;
        private bool dbCreated;
        private bool isListening;
        public bool bModifiedDatabase;
        public bool bModifiedArchive;
        /// <summary>
        /// Each ToolTip is created lazily in HandleFormLoad2 and then reused. Each one has its own
        /// AutoPopDelay, so one tooltip covers a group of controls.
        /// </summary>
        private ToolTip toolTipPrimaryAction;
        private ToolTip toolTipSecondaryAction;
        private ToolTip toolTipThirdAction;
        private ToolTip toolTipDatabaseAction;
        private ToolTip toolTipArchiveAction;
        private ToolTip toolTipBackupAction;
        private const string DefaultUserName = "root";
        private System.ComponentModel.IContainer componentContainer;
        private System.Windows.Forms.GroupBox connectionGroup;
        private System.Windows.Forms.TextBox hostBox;
        private System.Windows.Forms.Label serverHostLabel;
        private System.Windows.Forms.TextBox portBox;
        private System.Windows.Forms.Label serverPortLabel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.TextBox hostTextBox;
        private System.Windows.Forms.Label serverUserLabel;
        private System.Windows.Forms.Button serverSaveButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTab;
        private System.Windows.Forms.TabPage databaseTab;
        private System.Windows.Forms.TabPage archiveTab;
        private System.Windows.Forms.TabPage usersTab;
        private System.Windows.Forms.TabPage logTab;
        private System.Windows.Forms.ListView entryListView;
        private System.Windows.Forms.ColumnHeader usersNameColumn;
        private System.Windows.Forms.ColumnHeader usersEmailColumn;
        private System.Windows.Forms.ColumnHeader usersStatusColumn;
        private System.Windows.Forms.ColumnHeader usersDateColumn;
        private System.Windows.Forms.ListView rolesListView;
        private System.Windows.Forms.ColumnHeader rolesNameColumn;
        private System.Windows.Forms.ColumnHeader rolesDescriptionColumn;
        private System.Windows.Forms.ColumnHeader rolesStatusColumn;
        private System.Windows.Forms.ColumnHeader rolesDateColumn;
        private System.Windows.Forms.ListView groupsListView;
        private System.Windows.Forms.ColumnHeader groupsNameColumn;
        private System.Windows.Forms.ColumnHeader groupsDescriptionColumn;
        private System.Windows.Forms.ListView accountsListView;
        private System.Windows.Forms.ColumnHeader accountsNameColumn;
        private System.Windows.Forms.GroupBox backupGroupBox;
        private System.Windows.Forms.Button backupBrowseButton;
        private System.Windows.Forms.TextBox backupPathTextBox;
        private System.Windows.Forms.Label backupPathLabel;
        private System.Windows.Forms.ComboBox backupFormatComboBox;
        private System.Windows.Forms.Label backupFormatLabel;
        private System.Windows.Forms.TextBox backupNameTextBox;
        private System.Windows.Forms.Label backupNameLabel;
        private System.Windows.Forms.TextBox backupSizeTextBox;
        private System.Windows.Forms.Label backupSizeLabel;
        private System.Windows.Forms.Button backupRunButton;
        private System.Windows.Forms.Label backupStatusLabel;
        private System.Windows.Forms.GroupBox archiveGroupBox;
        private System.Windows.Forms.CheckBox archiveEnabledCheckBox;
        private System.Windows.Forms.Label archivePathLabel;
        private System.Windows.Forms.TextBox archivePathTextBox;
        private System.Windows.Forms.Label archiveDaysLabel;
        private System.Windows.Forms.TextBox archiveDaysTextBox;
        private System.Windows.Forms.Button archiveBrowseButton;
        private System.Windows.Forms.GroupBox retentionGroupBox;
        private System.Windows.Forms.CheckBox retentionEnabledCheckBox;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button retentionApplyButton;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Label retentionLabel;
        private System.Windows.Forms.Label retentionUnitLabel;
        private System.Windows.Forms.Label retentionHintLabel;
        private System.Windows.Forms.TextBox retentionLimitTextBox;
        private System.Windows.Forms.Label retentionLimitLabel;
        private System.Windows.Forms.Label retentionCountLabel;
        private System.Windows.Forms.Button usersAddButton;
        private System.Windows.Forms.Button usersEditButton;
        private System.Windows.Forms.Button usersDeleteButton;
        private System.Windows.Forms.Button rolesAddButton;
        private System.Windows.Forms.Button rolesEditButton;
        private System.Windows.Forms.Button rolesDeleteButton;
        private System.Windows.Forms.Button groupsAddButton;
        private System.Windows.Forms.Button groupsEditButton;
        private System.Windows.Forms.Button groupsDeleteButton;
        private System.Windows.Forms.Button accountsAddButton;
        private System.Windows.Forms.Button accountsDeleteButton;
        private System.Windows.Forms.Label footerLabel;
        private System.Windows.Forms.Label versionLabel;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless SynchronizingObject is
        /// set. Handlers that touch controls must marshal to the UI thread.
        /// </summary>
        private System.Timers.Timer refreshTimer;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button rolesRefreshButton;
        private System.Timers.Timer heartbeatTimer;
        private System.Timers.Timer idleTimer;
        private System.Windows.Forms.GroupBox logGroupBox;
        private System.Windows.Forms.TextBox logPathTextBox;
        private System.Windows.Forms.Button logClearButton;
        private System.Windows.Forms.Button logRefreshButton;
        private System.Windows.Forms.Button logOpenButton;
        private System.Windows.Forms.Button logCopyButton;
        private System.Windows.Forms.Button logBrowseButton;
        private System.Windows.Forms.FolderBrowserDialog backupFolderDialog;
        private System.Windows.Forms.CheckBox showPasswordCheckBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.Label hostLabel;
        private System.Windows.Forms.NumericUpDown historyCountNumericUpDown;
        private System.Windows.Forms.Label historyCountLabel;
        private System.Windows.Forms.CheckBox autoStartCheckBox;
        public ServerSettingsForm()
        {
            // A nonzero embedded integer means true. HandleFormLoad2 assigns tabAdded again from a
            // different offset, so after load the value set here no longer holds.
            tabAdded = EmbeddedData.ReadInt(13624) != 0;
            bDBExists = EmbeddedData.ReadInt(13628) != 0;
            // This has to come before any control access: statusLabel and hostBox are only
            // non-null after InitializeComponent has created them.
            InitializeComponent();
            LoadFormIcon();
            this.statusLabel.Text = string.Empty;
            // The stored user name is decrypted with a fixed key and compared to the literal. Only
            // an exact, case-sensitive match of "root" fills hostBox; any other result leaves it
            // as the designer set it.
            if (StringCipher.Decrypt(APPSettings.Get("MySQLUsername"), "ENCRYPTION_KEY_PLACEHOLDER") == "root")
            {
                this.hostBox.Text = "root";
            }
        }

        /// <summary>
        /// The resource name has to match the embedded resource exactly. If it doesn't,
        /// GetManifestResourceStream returns null, and the form keeps its default icon instead of
        /// throwing.
        /// </summary>
        private void LoadFormIcon()
        {
            Stream logostream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MomentumViewer.Momentum_Viewer.ico");
            if (logostream != null)
            {
                Icon ico = new Icon(logostream);
                this.Icon = ico;
            }
        }

        /// /////////////////////////////////////////////////////////
        // Program Initialization Methods
        /// /////////////////////////////////////////////////////////

        private void HandleFormLoad2(object sender, EventArgs e)
        {
            // Remove detaches logTab without disposing it, so the page stays reachable through the
            // field. Because this runs first, the tab index set below counts only the remaining
            // pages.
            tabControl.TabPages.Remove(logTab);
            // This replaces the constructor's value, so code that runs after load sees this
            // offset's value for tabAdded.
            tabAdded = EmbeddedData.ReadInt(10012) != 0;
            // SetControlStates receives a boolean made from an embedded integer: nonzero gives
            // true and zero gives false.
            SetControlStates(EmbeddedData.ReadInt(10016) != 0);
            // The index counts pages after logTab was removed. For example, an embedded value of 1
            // selects whatever page now sits second, not the page that was second in the designer.
            tabControl.SelectedIndex = EmbeddedData.ReadInt(10020);
            // Select gives hostBox the keyboard focus when the window opens.
            hostBox.Select();

            // The three strings are joined with Environment.NewLine between them, so the tooltip
            // shows three lines separated by two line breaks.
            string tipText = string.Concat(
                StringTable.ReadString(21413), Environment.NewLine,
                StringTable.ReadString(21603), Environment.NewLine,
                StringTable.ReadString(21865));
            // The null check means that running the handler again reuses the existing ToolTip.
            // Without it, each run would make a new instance holding its own tip for the same
            // control.
            if (toolTipPrimaryAction == null)
            {
                toolTipPrimaryAction = new ToolTip();
            }
            // AutoPopDelay is in milliseconds and controls how long the tip stays visible. The
            // value is read from EmbeddedData rather than using the ToolTip default.
            toolTipPrimaryAction.AutoPopDelay = EmbeddedData.ReadInt(10048);
            toolTipPrimaryAction.SetToolTip(backupRunButton, tipText);

            // This tip has four lines. Its last two lines come from the same StringTable entries
            // as the first tip's last two.
            tipText = string.Concat(
                StringTable.ReadString(21990), Environment.NewLine,
                StringTable.ReadString(22152), Environment.NewLine,
                StringTable.ReadString(21603), Environment.NewLine,
                StringTable.ReadString(21865));
            if (toolTipSecondaryAction == null)
            {
                toolTipSecondaryAction = new ToolTip();
            }
            toolTipSecondaryAction.AutoPopDelay = EmbeddedData.ReadInt(10084);
            toolTipSecondaryAction.SetToolTip(backupBrowseButton, tipText);

            // Its middle line reuses the second tip's second entry, so changing that StringTable
            // entry changes both tooltips.
            tipText = string.Concat(
                StringTable.ReadString(22249), Environment.NewLine,
                StringTable.ReadString(22152), Environment.NewLine,
                StringTable.ReadString(22344));
            if (toolTipThirdAction == null)
            {
                toolTipThirdAction = new ToolTip();
            }
            toolTipThirdAction.AutoPopDelay = EmbeddedData.ReadInt(10112);
            toolTipThirdAction.SetToolTip(logRefreshButton, tipText);

            // Here the ToolTip is set up before its text is read, unlike the blocks above. Order
            // doesn't matter, because SetToolTip is called only after both are ready.
            if (toolTipDatabaseAction == null)
            {
                toolTipDatabaseAction = new ToolTip();
            }
            toolTipDatabaseAction.AutoPopDelay = EmbeddedData.ReadInt(10116);
            // The same single-line text is registered on two controls through one ToolTip, so both
            // share its AutoPopDelay.
            tipText = StringTable.ReadString(22608);
            toolTipDatabaseAction.SetToolTip(pathTextBox, tipText);
            toolTipDatabaseAction.SetToolTip(logCopyButton, tipText);

            if (toolTipArchiveAction == null)
            {
                toolTipArchiveAction = new ToolTip();
            }
            toolTipArchiveAction.AutoPopDelay = EmbeddedData.ReadInt(10120);
            // As with the database group, one string and one delay serve two controls.
            tipText = StringTable.ReadString(22703);
            toolTipArchiveAction.SetToolTip(nameTextBox, tipText);
            toolTipArchiveAction.SetToolTip(logBrowseButton, tipText);

            if (toolTipBackupAction == null)
            {
                toolTipBackupAction = new ToolTip();
            }
            toolTipBackupAction.AutoPopDelay = EmbeddedData.ReadInt(10124);
            // The same text is attached to logPathTextBox and logOpenButton. Each control shows it
            // with the AutoPopDelay of the ToolTip it was registered on.
            tipText = StringTable.ReadString(22921);
            toolTipBackupAction.SetToolTip(logPathTextBox, tipText);
            toolTipArchiveAction.SetToolTip(logOpenButton, tipText);

            // This shows the configured log path. A missing setting that returns null leaves the
            // box empty, because TextBox turns a null Text into an empty string.
            logPathTextBox.Text = APPSettings.Get("LogPath");
        }
    }
}
