using System;
using System.Windows.Forms;
using static MomentumViewer.FormLayout;
using BrightIdeasSoftware;
using MySql.Data.MySqlClient;

namespace MomentumViewer
{
    partial class MainForm
    {
        /// <summary>
        /// The window's controls, plainly laid out: the menu on top; the study grid, the service
        /// lights and lists, the thumbnails and the image pane in the split containers; the
        /// progress and footer panels at the bottom. Every handler of the window is attached to
        /// the control and event its name and body show; the timers tick their animations, the
        /// heartbeat, the idle check, the refresh and the path filter.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new SplitContainer();
            this.mainSplitter = new SplitContainer();
            this.sidebarGroupBox = new GroupBox();
            this.dataGrid = new DataGridView();
            this.mySqlAdapter = new MySqlDataAdapter();
            this.selectStudyCommand = new MySqlCommand();
            this.insertLogCommand = new MySqlCommand();
            this.updateStudyCommand = new MySqlCommand();
            this.deleteStudyCommand = new MySqlCommand();
            this.saveDialog = new SaveFileDialog();
            this.mainMenu = new MenuStrip();
            this.fileMenuItem = new ToolStripMenuItem();
            this.viewMenuItem2 = new ToolStripMenuItem();
            this.toolsMenuItem = new ToolStripMenuItem();
            this.helpMenuItem = new ToolStripMenuItem();
            this.imageContextMenu = new ContextMenuStrip(this.components);
            this.ExcludeMenuItem = new ToolStripMenuItem();
            this.studyContextMenu = new ContextMenuStrip(this.components);
            this.studyExportMenuItem = new ToolStripMenuItem();
            this.studyDeleteMenuItem = new ToolStripMenuItem();
            this.studyPrintMenuItem = new ToolStripMenuItem();
            this.studyEmailMenuItem = new ToolStripMenuItem();
            this.studyOpenMenuItem = new ToolStripMenuItem();
            this.studyRefreshMenuItem = new ToolStripMenuItem();
            this.studySortMenuItem = new ToolStripMenuItem();
            this.studyFilterMenuItem = new ToolStripMenuItem();
            this.studyMenuSeparatorA = new ToolStripSeparator();
            this.exitMenuItem = new ToolStripMenuItem();
            this.exitMenuSeparator = new ToolStripSeparator();
            this.IncludeMenuItem = new ToolStripMenuItem();
            this.hoverToolTip = new ToolTip(this.components);
            this.aboutMenuItem = new ToolStripMenuItem();
            this.updateMenuItem = new ToolStripMenuItem();
            this.updateMenuSeparator = new ToolStripSeparator();
            this.licenseMenuItem = new ToolStripMenuItem();
            this.supportMenuItem = new ToolStripMenuItem();
            this.supportMenuSeparator = new ToolStripSeparator();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.openImageMenuItem = new ToolStripMenuItem();
            this.saveImageMenuItem = new ToolStripMenuItem();
            this.printImageMenuItem = new ToolStripMenuItem();
            this.copyImageMenuItem = new ToolStripMenuItem();
            this.folderBrowserDialog = new FolderBrowserDialog();
            this.windowMenuItem = new ToolStripMenuItem();
            this.layoutMenuItem = new ToolStripMenuItem();
            this.printMenuItem = new ToolStripMenuItem();
            this.rotateMenuItem = new ToolStripMenuItem();
            this.flipMenuItem = new ToolStripMenuItem();
            this.optionsPanel = new Panel();
            this.toolbarSeparator = new ToolStripSeparator();
            this.toggleMenuItem = new ToolStripMenuItem();
            this.modalityComboBox = new ComboBox();
            this.modalityLabel = new Label();
            this.autoPlayTimer = new System.Windows.Forms.Timer(this.components);
            this.cineMenuItem2 = new ToolStripMenuItem();
            this.cineMenuSeparator = new ToolStripSeparator();
            this.cineStartMenuItem = new ToolStripMenuItem();
            this.cineStopMenuSeparator = new ToolStripSeparator();
            this.cineStopMenuItem = new ToolStripMenuItem();
            this.cineRateSeparator = new ToolStripSeparator();
            this.cineRateMenuItem = new ToolStripMenuItem();
            this.cineFrameMenuItem = new ToolStripMenuItem();
            this.cineLoopMenuItem = new ToolStripMenuItem();
            this.annotationMenuItem = new ToolStripMenuItem();
            this.measureMenuItem = new ToolStripMenuItem();
            this.presetMenuItem = new ToolStripMenuItem();
            this.statusTimer = new System.Windows.Forms.Timer(this.components);
            this.viewMenuItem = new ToolStripMenuItem();
            this.invertMenuItem = new ToolStripMenuItem();
            this.resetViewMenuItem = new ToolStripMenuItem();
            this.resetViewSeparatorA = new ToolStripSeparator();
            this.resetViewSeparatorB = new ToolStripSeparator();
            this.thumbnailMenuItem = new ToolStripMenuItem();
            this.thumbnailMenuSeparator = new ToolStripSeparator();
            this.sortMenuItem = new ToolStripMenuItem();
            this.filterMenuItem = new ToolStripMenuItem();
            this.filterMenuSeparator = new ToolStripSeparator();
            this.adminMenuItem = new ToolStripMenuItem();
            this.applyFilterMenuItem = new ToolStripMenuItem();
            this.searchMenuItem = new ToolStripMenuItem();
            this.folderComboBox = new ComboBox();
            this.searchLabel = new Label();
            this.searchClearMenuItem = new ToolStripMenuItem();
            this.searchNextMenuItem = new ToolStripMenuItem();
            this.searchPrevMenuItem = new ToolStripMenuItem();
            this.searchOptionsMenuItem = new ToolStripMenuItem();
            this.progressPanel = new Panel();
            this.remainingLabel = new Label();
            this.percentLabel = new Label();
            this.progressBar = new ProgressBar();
            this.rateLabel = new Label();
            this.countLabel = new Label();
            this.pageMenuItem = new ToolStripMenuItem();
            this.idleTimer = new System.Windows.Forms.Timer(this.components);
            this.pageNextMenuItem = new ToolStripMenuItem();
            this.pageMenuSeparator = new ToolStripSeparator();
            this.helpMenuItem2 = new ToolStripMenuItem();
            this.pageFirstMenuItem = new ToolStripMenuItem();
            this.blinkTimer = new System.Windows.Forms.Timer(this.components);
            this.layoutPanel = new TableLayoutPanel();
            this.mainPanel2 = new CheckBox();
            this.helpLinkLabel = new LinkLabel();
            this.autoHideCheckBox = new CheckBox();
            this.mainPanel = new BlendPanel();
            this.ThirdPanel = new BlendPanel();
            this.SecondPanel = new BlendPanel();
            this.FirstPanel = new BlendPanel();
            this.radioAllViews = new RadioButton();
            this.gridLayoutRadio = new RadioButton();
            this.momentumRadio = new RadioButton();
            this.compareLayoutRadio = new RadioButton();
            this.listPanel = new Panel();
            this.listHeaderLabel = new Label();
            this.filterPanel = new Panel();
            this.dicomList = new FastDataListView();
            this.backgroundLogList = new FastDataListView();
            this.hl7List = new FastDataListView();
            this.seriesLabel = new Label();
            this.licenseTimer = new System.Windows.Forms.Timer(this.components);
            this.animationTimer = new System.Windows.Forms.Timer(this.components);
            this.idleTimer2 = new ProgressBar();
            this.actionButton = new Button();
            this.databaseLogList = new FastDataListView();
            this.heartbeatTimer = new System.Windows.Forms.Timer(this.components);
            this.statusLabel = new Label();
            this.viewSeparator = new ToolStripSeparator();
            this.viewFullScreenMenuItem = new ToolStripMenuItem();
            this.rightPaneMenuItem = new ToolStripMenuItem();
            this.viewZoomOutMenuItem = new ToolStripMenuItem();
            this.viewFitMenuItem = new ToolStripMenuItem();
            this.viewActualSizeMenuItem = new ToolStripMenuItem();
            this.messageLabel = new Label();
            this.thumbnailPanel = new ThumbnailFlowLayoutPanel();
            this.primaryPanel = new Panel();
            this.boldButton = new Button();
            this.actionButton3 = new Button();
            this.nextButton = new Button();
            this.lastButton = new Button();
            this.actionButton2 = new CheckBox();
            this.dragModeCheckBox = new CheckBox();
            this.mainButton = new Button();
            this.speedLabel = new Label();
            this.ExportTypeBox = new ComboBox();
            this.zoomTrackBar = new TrackBar();
            this.resetButton = new Button();
            this.footerPanel = new Panel();
            this.websiteLinkLabel = new LinkLabel();
            this.logLinkLabel = new LinkLabel();
            this.contextCopyMenuItem = new ToolStripMenuItem();
            this.contextSaveMenuItem = new ToolStripMenuItem();
            this.contextPrintMenuItem = new ToolStripMenuItem();
            this.contextDeleteMenuItem = new ToolStripMenuItem();
            this.contextPropertiesMenuItem = new ToolStripMenuItem();
            this.cineMenuItem = new ToolStripMenuItem();
            this.contextMenuSeparator = new ToolStripSeparator();
            this.contextSendMenuItem = new ToolStripMenuItem();
            this.contextLabel = new Label();
            this.contextFooterSeparator = new ToolStripSeparator();
            this.contextFooterMenuItem = new ToolStripMenuItem();
            this.actionButton4 = new Button();
            this.SuspendLayout();

            // menus
            this.mainMenu.Items.AddRange(new ToolStripItem[] { this.fileMenuItem, this.viewMenuItem2, this.toolsMenuItem, this.helpMenuItem });
            this.fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.openImageMenuItem, this.saveImageMenuItem, this.printImageMenuItem, this.copyImageMenuItem, this.printMenuItem, this.layoutMenuItem, this.exitMenuSeparator, this.exitMenuItem });
            this.viewMenuItem2.DropDownItems.AddRange(new ToolStripItem[] { this.viewMenuItem, this.invertMenuItem, this.rotateMenuItem, this.flipMenuItem, this.resetViewSeparatorA, this.resetViewMenuItem, this.resetViewSeparatorB, this.thumbnailMenuItem, this.thumbnailMenuSeparator, this.sortMenuItem, this.filterMenuItem, this.applyFilterMenuItem, this.filterMenuSeparator, this.pageMenuItem, this.toggleMenuItem, this.toolbarSeparator, this.viewFullScreenMenuItem, this.rightPaneMenuItem, this.viewSeparator, this.viewZoomOutMenuItem, this.viewFitMenuItem, this.viewActualSizeMenuItem });
            this.pageMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.pageFirstMenuItem, this.pageMenuSeparator, this.pageNextMenuItem });
            this.toolsMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.cineMenuItem2, this.annotationMenuItem, this.measureMenuItem, this.presetMenuItem, this.searchMenuItem, this.windowMenuItem, this.adminMenuItem });
            this.cineMenuItem2.DropDownItems.AddRange(new ToolStripItem[] { this.cineStartMenuItem, this.cineMenuSeparator, this.cineStopMenuItem, this.cineStopMenuSeparator, this.cineRateMenuItem, this.cineRateSeparator, this.cineFrameMenuItem, this.cineLoopMenuItem });
            this.searchMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.searchClearMenuItem, this.searchNextMenuItem, this.searchPrevMenuItem, this.searchOptionsMenuItem });
            this.helpMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.helpMenuItem2, this.supportMenuItem, this.supportMenuSeparator, this.updateMenuItem, this.updateMenuSeparator, this.licenseMenuItem, this.contextPropertiesMenuItem });
            this.imageContextMenu.Items.AddRange(new ToolStripItem[] { this.ExcludeMenuItem, this.IncludeMenuItem, this.contextCopyMenuItem, this.contextSaveMenuItem, this.contextPrintMenuItem, this.contextDeleteMenuItem, this.cineMenuItem, this.contextMenuSeparator, this.contextSendMenuItem, this.aboutMenuItem, this.contextFooterSeparator, this.contextFooterMenuItem });
            this.studyContextMenu.Items.AddRange(new ToolStripItem[] { this.studyOpenMenuItem, this.studyExportMenuItem, this.studyEmailMenuItem, this.studyPrintMenuItem, this.studyDeleteMenuItem, this.studyMenuSeparatorA, this.studyRefreshMenuItem, this.studySortMenuItem, this.studyFilterMenuItem });
            this.ExcludeMenuItem.CheckOnClick = true;
            this.IncludeMenuItem.CheckOnClick = true;
            this.contextSendMenuItem.CheckOnClick = true;
            // The two twins of the windows-mode layout (View menu and the images' menu).
            this.rightPaneMenuItem.CheckOnClick = true;
            this.aboutMenuItem.CheckOnClick = true;

            // the window: menu, split containers, panels
            this.splitContainer.Dock = DockStyle.Fill;
            this.mainSplitter.Dock = DockStyle.Fill;
            this.splitContainer.Panel1.Controls.Add(this.mainSplitter);
            this.dataGrid.Dock = DockStyle.Fill;
            this.dataGrid.ContextMenuStrip = this.studyContextMenu;
            this.dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.mainSplitter.Panel1.Controls.Add(this.dataGrid);
            this.thumbnailPanel.Dock = DockStyle.Fill;
            this.thumbnailPanel.ContextMenuStrip = this.imageContextMenu;
            this.mainSplitter.Panel2.Controls.Add(this.thumbnailPanel);
            this.sidebarGroupBox.Dock = DockStyle.Left;
            Place(this.sidebarGroupBox, this.FirstPanel, this.SecondPanel, this.ThirdPanel, this.mainPanel, this.mainPanel2, this.autoHideCheckBox, this.radioAllViews, this.gridLayoutRadio, this.momentumRadio, this.compareLayoutRadio, this.helpLinkLabel);
            this.splitContainer.Panel1.Controls.Add(this.sidebarGroupBox);
            this.listPanel.Dock = DockStyle.Bottom;
            Place(this.filterPanel, this.listHeaderLabel, this.dicomList, this.backgroundLogList, this.hl7List, this.databaseLogList, this.seriesLabel);
            this.filterPanel.Dock = DockStyle.Fill;
            this.listPanel.Controls.Add(this.filterPanel);
            this.splitContainer.Panel2.Controls.Add(this.listPanel);
            this.layoutPanel.Dock = DockStyle.Top;
            this.layoutPanel.Controls.Add(this.contextLabel);
            this.splitContainer.Panel2.Controls.Add(this.layoutPanel);
            this.optionsPanel.Dock = DockStyle.Top;
            Place(this.optionsPanel, this.modalityLabel, this.modalityComboBox, this.searchLabel, this.folderComboBox);
            this.primaryPanel.Dock = DockStyle.Top;
            Place(this.primaryPanel, this.mainButton, this.actionButton, this.actionButton2, this.actionButton3, this.actionButton4, this.boldButton, this.nextButton, this.lastButton, this.resetButton,
                this.dragModeCheckBox, this.speedLabel, this.ExportTypeBox, this.zoomTrackBar, this.idleTimer2, this.messageLabel, this.statusLabel);
            this.progressPanel.Dock = DockStyle.Bottom;
            Place(this.progressPanel, this.progressBar, this.percentLabel, this.countLabel, this.rateLabel, this.remainingLabel);
            this.footerPanel.Dock = DockStyle.Bottom;
            Place(this.footerPanel, this.websiteLinkLabel, this.logLinkLabel);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.primaryPanel);
            this.Controls.Add(this.optionsPanel);
            this.Controls.Add(this.progressPanel);
            this.Controls.Add(this.footerPanel);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.ClientSize = new System.Drawing.Size(1280, 800);
            this.Name = "MainForm";

            // the window's events
            this.Load += new EventHandler(this.OnFormLoad);
            this.Load += new EventHandler(this.OnFormLoad2);
            this.Load += new EventHandler(this.HandleFormLoad2);
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.Shown += new EventHandler(this.OnFormShown);
            this.Resize += new EventHandler(this.HandleResize);
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.FormClosed += new FormClosedEventHandler(this.OnFormClosed);
            this.splitContainer.SplitterMoved += new SplitterEventHandler(this.OnSplitterMoved);
            this.mainSplitter.Resize += new EventHandler(this.UpdateSplitterDistance);
            this.thumbnailPanel.Resize += new EventHandler(this.OnPanelResize);
            this.layoutPanel.Resize += new EventHandler(this.OnLayoutResized);
            this.listPanel.Click += new EventHandler(this.OnEmptyEvent);
            this.optionsPanel.Click += new EventHandler(this.OnIdleNoOp);
            this.dataGrid.CellFormatting += new DataGridViewCellFormattingEventHandler(this.OnGridCellFormatting);
            this.dataGrid.SelectionChanged += new EventHandler(this.UpdateViewerState);
            this.dataGrid.MouseDown += new MouseEventHandler(this.OnWorklistMouseDown);
            this.dataGrid.KeyDown += new KeyEventHandler(this.OnSearchKeyDown);
            this.dataGrid.KeyUp += new KeyEventHandler(this.OnSearchKeyUp);
            this.dataGrid.Leave += new EventHandler(this.OnValidateControl);
            this.modalityComboBox.Leave += new EventHandler(this.OnPathLeave);
            this.modalityComboBox.DropDownClosed += new EventHandler(this.OnPathDropDownClosed);
            this.modalityComboBox.KeyDown += new KeyEventHandler(this.OnPathKeyDown);
            this.folderComboBox.SelectedIndexChanged += new EventHandler(this.OnInitializeSelection);
            this.autoHideCheckBox.CheckedChanged += new EventHandler(this.OnSettingsChanged);
            this.mainPanel2.CheckedChanged += new EventHandler(this.OnRefreshRequested);
            this.logLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLogLinkClicked);
            this.websiteLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HandleSubscriptionLinkClicked);
            this.mainButton.Click += new EventHandler(this.CheckUsageLimit);
            this.actionButton.Click += new EventHandler(this.HandleFormLoad);
            this.actionButton3.Click += new EventHandler(this.OnStartClick);
            this.actionButton4.Click += new EventHandler(this.OnCloudAccessClick);
            this.boldButton.Click += new EventHandler(this.ToggleBoldFont);
            this.nextButton.Click += new EventHandler(this.ExportButtonClick);
            this.lastButton.Click += new EventHandler(this.RedactButtonClick);
            // The four radios choose the service event list that shows (HandleServiceStateChanged
            // on the change, HandleBusyStateChanged on the click that follows it).
            foreach (RadioButton radio in new[] { this.radioAllViews, this.gridLayoutRadio, this.momentumRadio, this.compareLayoutRadio })
            {
                radio.CheckedChanged += new EventHandler(this.HandleServiceStateChanged);
                radio.Click += new EventHandler(this.HandleBusyStateChanged);
            }
            // A chosen series goes to its thumbnails, image and cine; the cine item exports it.
            this.ExportTypeBox.SelectedIndexChanged += (sender, e) => this.LoadForm();
            this.cineMenuItem.Click += (sender, e) => this.CineExportStage();
            // The cloud upload of the chosen image (ApplySettings), which locks this item while it runs.
            this.rotateMenuItem.Click += (sender, e) => this.ApplySettings();
            this.resetButton.Click += new EventHandler(this.OnCheckAndConfirmClick);

            // the menus' events
            this.openImageMenuItem.Click += new EventHandler(this.OnExportRequested);
            this.saveImageMenuItem.Click += new EventHandler(this.SaveDicomSeries);
            this.printImageMenuItem.Click += new EventHandler(this.GenerateWebMockup);
            this.copyImageMenuItem.Click += new EventHandler(this.OpenExcelConfig);
            this.printMenuItem.Click += new EventHandler(this.OnFreeEditionCheck);
            this.layoutMenuItem.Click += new EventHandler(this.OnFullEditionCheck);
            this.exitMenuItem.Click += new EventHandler(this.OnMainFormClosed);
            this.resetViewMenuItem.Click += new EventHandler(this.OnRefreshClicked);
            this.thumbnailMenuItem.Click += new EventHandler(this.LoadThumbnailImages);
            this.pageFirstMenuItem.Click += new EventHandler(this.RefreshViewMenu);
            this.toggleMenuItem.Click += new EventHandler(this.OnToggleMenuClick);
            this.rightPaneMenuItem.CheckedChanged += new EventHandler(this.OnLayoutMenuItemClick);
            this.viewFitMenuItem.Click += new EventHandler(this.OnPlaceholderClick);
            this.cineStartMenuItem.Click += new EventHandler(this.OnTimestampCheckRequested);
            this.cineLoopMenuItem.Click += new EventHandler(this.OnIdleWatchToggled);
            this.annotationMenuItem.Click += new EventHandler(this.OpenLogFile);
            this.measureMenuItem.Click += new EventHandler(this.OpenServiceLog);
            this.presetMenuItem.Click += new EventHandler(this.OnPreferencesClicked);
            this.searchMenuItem.Click += new EventHandler(this.OnLicenseCheck);
            this.searchClearMenuItem.Click += new EventHandler(this.OnSearchClick);
            this.searchOptionsMenuItem.Click += new EventHandler(this.OnSettingsClick);
            this.windowMenuItem.Click += new EventHandler(this.OnSyncClick);
            this.adminMenuItem.Click += new EventHandler(this.OnSettingsClosed);
            this.helpMenuItem2.Click += new EventHandler(this.OnOpenHelpLink);
            this.supportMenuItem.Click += new EventHandler(this.OpenHelpLink);
            this.updateMenuItem.Click += new EventHandler(this.CheckUpdateStatus);
            this.updateMenuItem.Click += new EventHandler(this.OnCheckForUpdates);
            this.licenseMenuItem.Click += new EventHandler(this.OnCertificatePromptSetup);
            this.licenseMenuItem.DropDownOpening += new EventHandler(this.CheckLicenseStatus);
            this.aboutMenuItem.CheckedChanged += new EventHandler(this.OnLayoutMenuItemClick);
            this.contextPropertiesMenuItem.Click += new EventHandler(this.ShowLicenseDialog);
            this.contextSendMenuItem.CheckedChanged += new EventHandler(this.OnViewerSettingsChanged);
            this.contextPrintMenuItem.Click += new EventHandler(this.SubmitRequest);
            this.contextDeleteMenuItem.Click += new EventHandler(this.HandleSyncClick);
            this.contextSaveMenuItem.Click += new EventHandler(this.OnTestDatabaseClick);
            this.studyOpenMenuItem.Click += new EventHandler(this.OnLoadDataClicked);
            this.studyExportMenuItem.Click += new EventHandler(this.ExportSelectedStudies);
            this.studyEmailMenuItem.Click += new EventHandler(this.HandleSettingsRequest);
            this.studyDeleteMenuItem.Click += new EventHandler(this.HandleExportClick);
            this.studyRefreshMenuItem.Click += new EventHandler(this.HandleRefreshClick);
            this.studySortMenuItem.Click += new EventHandler(this.OnSortDirectionChanged);
            this.studyFilterMenuItem.Click += new EventHandler(this.HandlePlaceholderClick);

            // the timers
            this.blinkTimer.Tick += new EventHandler(this.AnimateFirstPanel);
            this.licenseTimer.Tick += new EventHandler(this.AnimateSecondPanel);
            this.animationTimer.Tick += new EventHandler(this.AnimateThirdPanel);
            this.statusTimer.Tick += new EventHandler(this.AnimateMainPanel);
            this.heartbeatTimer.Tick += new EventHandler(this.OnHeartbeatTick);
            // The service check every 30 seconds, the services' heartbeat (the DICOM service's
            // HeartbeatIntervalMs); the refresh, the status animation and the path filter's delay
            // at the one-second step of the idle check (OnIdleTimerTick).
            this.heartbeatTimer.Interval = 30000;
            this.refreshTimer.Interval = 1000;
            this.statusTimer.Interval = 1000;
            this.autoPlayTimer.Interval = 1000;
            this.idleTimer.Tick += new EventHandler(this.OnIdleTimerTick);
            this.refreshTimer.Tick += new EventHandler(this.OnRefreshTick);
            this.autoPlayTimer.Tick += new EventHandler(this.OnAutoPlayTimerTick);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
