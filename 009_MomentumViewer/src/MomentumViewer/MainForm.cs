/*
 * Holds the main window's state as one part of the partial MainForm class. It declares flags,
 * timestamps and counters, event buffers for each service, IPC receivers and senders with their
 * lock objects, license and configuration values, the Windows Forms controls, and a Win32 import
 * for the time of the last input. The only code that runs here is the field initializers, which
 * set the public license fields before any constructor body. Readonly fields without an
 * initializer, including every lock object, must be assigned in a constructor or they stay null.
 * Fields that differ only by case or by a trailing 2 are separate variables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AxWMPLib;
using BrightIdeasSoftware;
using DICOMSharp.Logging;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Database;
using MySql.Data.MySqlClient;

namespace MomentumViewer
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Being readonly with no initializer, this can only be set in a constructor; if no
		/// constructor sets it, it stays 0.0f.
		/// </summary>
		private readonly float StepFactor;
		private bool isConnected2;
		private MainForm.DisplayMode currentDisplayMode;
		/// <summary>
		/// An unassigned DateTime field equals DateTime.MinValue, so the time elapsed since this
		/// value starts out very large rather than zero.
		/// </summary>
		private DateTime lastCommandTime;
		private bool dicomStarted;
		/// <summary>
		/// The First, Second and Third field groups each hold a float phase, a reverse flag, an int
		/// index and a green flag. A field added to one group has no counterpart in the other two
		/// unless it is added there as well.
		/// </summary>
		private float FirstPhase;
		private bool FirstReverse;
		private int FirstIndex;
		/// <summary>
		/// dicomState, momentumState and hl7State share the nested LicenseLevel type, and each
		/// holds that type's default value until it is assigned.
		/// </summary>
		private MainForm.LicenseLevel dicomState;
		private bool FirstUseGreen;
		private bool isSearchPending;
		private DateTime lastSearchTime;
		private bool isAutoPlaying;
		private float SecondPhase;
		private bool SecondReverse;
		private int SecondIndex;
		private MainForm.LicenseLevel momentumState;
		private bool SecondUseGreen;
		private bool isDirty;
		private DateTime lastServiceTime;
		private bool isConnected;
		private float ThirdPhase;
		private bool ThirdReverse;
		private int ThirdIndex;
		private MainForm.LicenseLevel hl7State;
		private bool ThirdUseGreen;
		private bool isClosing;
		private DateTime lastLogTime;
		private bool fallbackHintShown;
		private float contrast;
		private bool isAnimating;
		private int frameIndex;
		private bool archiveReady;
		private DateTime lastDbLogTime;
		/// <summary>
		/// Each of the DICOM, Momentum and HL7 event types has three buffers, and the database log
		/// has two. Every element type wraps IPCCommandResponse.
		/// </summary>
		private CircularBufferFastObjectListDataSource<DICOMServiceIPCEvent<IPCCommandResponse>> dicomEventBuffer;
		private CircularBufferFastObjectListDataSource<DICOMServiceIPCEvent<IPCCommandResponse>> dicomEventBackBuffer;
		private CircularBufferFastObjectListDataSource<DICOMServiceIPCEvent<IPCCommandResponse>> dicomEvents;
		private CircularBufferFastObjectListDataSource<MomentumServiceIPCEvent<IPCCommandResponse>> momentumEventBuffer;
		private CircularBufferFastObjectListDataSource<MomentumServiceIPCEvent<IPCCommandResponse>> momentumEventBackBuffer;
		private CircularBufferFastObjectListDataSource<MomentumServiceIPCEvent<IPCCommandResponse>> momentumEventCache;
		private CircularBufferFastObjectListDataSource<HL7ServiceIPCEvent<IPCCommandResponse>> eventBuffer;
		private CircularBufferFastObjectListDataSource<HL7ServiceIPCEvent<IPCCommandResponse>> hl7EventBackBuffer;
		private CircularBufferFastObjectListDataSource<HL7ServiceIPCEvent<IPCCommandResponse>> hl7EventCache;
		private CircularBufferFastObjectListDataSource<DatabaseLogEvent<IPCCommandResponse>> databaseLogBuffer;
		private CircularBufferFastObjectListDataSource<DatabaseLogEvent<IPCCommandResponse>> databaseLogBackBuffer;
		private bool isBusy;
		private int retryCount;
		private int reconnectAttempts;
		private int timeoutSeconds;
		private int pollIntervalMs;
		/// <summary>
		/// Three receivers exist, one each for DICOM, Momentum and HL7. Only DICOM and Momentum
		/// also have a command sender further down.
		/// </summary>
		private IPCEventReceiver<DICOMServiceIPCEvent<IPCCommandResponse>> dicomEventReceiver;
		private bool isDicomReceiverStarted;
		private bool isReceiverReady;
		/// <summary>
		/// Lock objects are readonly so that every lock statement contends on the same monitor,
		/// since reassigning one would let two threads lock different objects. Locking on a lock
		/// object while it is still null throws ArgumentNullException.
		/// </summary>
		private readonly object dicomReceiverLock;
		private IPCEventReceiver<MomentumServiceIPCEvent<IPCCommandResponse>> momentumEventReceiver;
		private bool isMomentumReceiverRunning;
		private bool isWorkerBusy;
		private readonly object momentumReceiverLock;
		private IPCEventReceiver<HL7ServiceIPCEvent<IPCCommandResponse>> hl7EventReceiver;
		private bool isHl7ReceiverRunning;
		private bool isHl7Connected;
		private readonly object hl7ReceiverLock;
		private readonly ImageList thumbnailImages;
		private IPCEventSender<DICOMServiceIPCCommand> dicomCommandSender;
		private bool isDicomCommandPending;
		private bool dicomServiceRunning;
		private bool dicomServiceStopping;
		private readonly object dicomSenderLock;
		private IPCEventSender<MomentumServiceIPCCommand> momentumCommandSender;
		private bool isMomentumSenderRunning;
		private bool isCommandQueued;
		private bool isSending;
		private readonly object momentumSenderLock;
		private string configKey;
		private string selectedPatientName;
		private bool databaseLogEnabled;
		private bool databaseLogAppend;
		private bool isDisposing;
		private bool isImageLoaded;
		private bool isToolbarVisible;
		/// <summary>
		/// These public fields can be read and written from outside the form. Their initializers
		/// run on each construction before the constructor body, so these defaults are in place
		/// before any constructor code reads them.
		/// </summary>
		public bool m_TrialMode = false;
		public bool m_StructuredReportingEnabled = false;
		public bool m_WebExportEnabled = false;
		public bool m_EmailImagesEnabled = false;
		public bool m_HL7Licensed = false;
		public bool m_CineLicensed = false;
		public bool m_WorklistLicensed = false;
		public bool m_ObmelorMDPLicensed = false;
		public bool m_FreeEdition = false;
		/// <summary>
		/// Because this starts at DateTime.MinValue, it compares as earlier than any real date
		/// until a value is assigned.
		/// </summary>
		public DateTime m_SubExpirationDate = DateTime.MinValue;
		public bool m_SubPaymentFailure = false;
		public bool m_SubPaymentMethodInvalid = false;
		public bool m_BabyFlixEnabled = false;
		/// <summary>
		/// These three strings start out empty rather than null, so calling string methods on them
		/// before assignment does not throw.
		/// </summary>
		public string m_LicensePostalCode = "";
		public string m_LicenseCountryCode = "";
		public string m_LicenseUserData = "";
		private int exportCount;
		private string exportFolderPath;
		private string exportFileName;
		private bool isExportEnabled;
		private bool cineActive;
		private bool isLicenseChecked;
		/// <summary>
		/// This field has the type that GetLastInputInfo fills through its ref parameter.
		/// </summary>
		private MainForm.LastInputInfo lastInputInfo;
		private readonly BackgroundWorker backgroundWorker;
		/// <summary>
		/// An AutoResetEvent releases a single waiting thread for each Set call and then returns to
		/// the unsignalled state by itself. Two Set calls made before any thread waits count as
		/// one.
		/// </summary>
		private readonly AutoResetEvent workerSignal;
		private readonly PopupNotifierCollection popupNotifiers;
		/// <summary>
		/// The three DataSets are readonly references, but their tables and rows can still change.
		/// </summary>
		private readonly DataSet PrimaryDataSet;
		private readonly DataSet SecondaryDataSet;
		private readonly DataSet TertiaryDataSet;
		private bool forceMaximize;
		private readonly string appDataFolder;
		private string defaultCustomerName;
		private bool bgrFlip;
		private int cineFrameBatchSize;
		private bool cropClinicalCine;
		private bool useFoDicom;
		private bool isSessionActive;
		private string customerName;
		private string serverPort;
		private string databaseName;
		private string databaseUser;
		private string databasePassword;
		private string archivePath;
		private string fileExtension;
		private bool isAutoSaveEnabled;
		private int autoSaveIntervalMinutes;
		private bool isPrintPreviewOpen;
		private bool samsungMedisonReports;
		private bool samsungMedisonAccuvixReports;
		private bool philipsAffinitiReports;
		private bool ShowHeaders;
		private bool HL7Enabled;
		private bool HL7ProductionMode;
		private bool ObmelorMDPEnabled;
		private bool isImageRotated;
		private string obmelorBaseUrl;
		private string obmelorAgentToken;
		private DateTime obmelorAgentTokenExpiration;
		private string obmelorPracticeId;
		private string obmelorDepartmentId;
		private bool obmelorClinicEmulationMode;
		private bool isEmailSending;
		private int emailRetryCount;
		private bool ValidateDataFields;
		private bool AssumeFemale;
		private bool RequirePatientSex;
		private bool RequireRefPhysician;
		private bool RequirePerfPhysician;
		private bool RequireAccessionNum;
		private bool RequireStudyDesc;
		private bool isLogExportRunning;
		private string currentFolder;
		private string ExportPath;
		private string RecipientName;
		private string RecipientCode;
		private string RecipientId;
		private bool IsSeriesMode;
		private string PatientIdSource;
		private string PatientId;
		private string PatientName;
		private string PatientBirthDate;
		private DateTime lastAcquisitionDate;
		private string PatientSex;
		private string currentStatus;
		private string category;
		/// <summary>
		/// Qualified with PelvoNo because the field shares its type's name.
		/// </summary>
		private PelvoNo.ExportFailCode ExportFailCode;
		private int exportRetryCount;
		private string StudyIdSource;
		private string SecondaryCode;
		private string exportTemplateName;
		private string exportFormatName;
		private DateTime exportStartTime;
		private DateTime exportEndTime;
		private string DestinationPath;
		private string emailSubject;
		private string FileSuffix;
		private string ReferringPhysician;
		private string PerformingPhysician;
		private string AccessionNumber;
		private string SourcePath;
		private string printerName;
		private string printFilmSize;
		private string printLayoutName;
		private string printCopies;
		private int pageWidth;
		/// <summary>
		/// C# is case-sensitive, so RetryCount and retryCount are separate fields, and changing one
		/// leaves the other unchanged. isLoading and isLoading2, and isConnected and isConnected2,
		/// are likewise distinct.
		/// </summary>
		private int RetryCount;
		/// <summary>
		/// Readonly keeps these list references fixed, but their contents can still be added to and
		/// removed. They also need assignment in a constructor, or any call on them throws
		/// NullReferenceException.
		/// </summary>
		private readonly List<string> imagePaths;
		private readonly List<string> SelectedItems;
		private bool isRecentListChanged;
		private bool autoRefreshEnabled;
		private bool isKeyboardShortcutsOn;
		private bool AppendResults;
		/// <summary>
		/// A BindingList raises ListChanged when items are added, removed or replaced, which is how
		/// a bound control learns of edits.
		/// </summary>
		private BindingList<string> fileList;
		private bool isLoading;
		private bool isAutoHideEnabled;
		private bool isLoading2;
		private readonly object cancelLock;
		/// <summary>
		/// This field is not readonly, so it can be replaced with a new source. A
		/// CancellationTokenSource stays cancelled once Cancel has been called on it.
		/// </summary>
		private CancellationTokenSource cancelSource;
		private int progressPercent;
		private bool AppendSuffix;
		private ToolTip mainToolTip;
		private string firstConnectionValue;
		private string databaseName2;
		private string lastWarningText;
		private string fourthConnectionValue;
		/// <summary>
		/// As const fields, these three strings are fixed at compile time and cannot be changed
		/// from configuration at run time.
		/// </summary>
		private const string serviceIdPrimary = "3311";
		private const string serviceIdSecondary = "3310";
		private const string serviceIdTertiary = "3306";
		private string configFilePath;
		private readonly DBUtils database;
		private readonly MomentumTools momentumTools;
		private readonly CommonConfigManager configManager;
		private string exportSuffix;
		private int maxRetryCount;
		private int paperSize;
		/// <summary>
		/// Static, so this value is shared by every MainForm instance rather than held per window.
		/// </summary>
		private static int compressionLevel;
		private bool allowWrapSelect;
		private DateTime lastActivityTime;
		private ThumbnailImageEventHandler imageSizeChanged;
		private readonly ThumbnailController thumbnailController;
		private ImageViewer currentViewer;
		private MomentumViewerPane viewerPane;
		private AxWindowsMediaPlayer mediaPlayer;
		private bool isMediaPlaying;
		private SizeF baseFontSize;
		/// <summary>
		/// Static, so one listener is shared by all MainForm instances in the process.
		/// </summary>
		private static SubscribableListener logListener;
		private readonly MainForm.PaneState paneState;
		private readonly MainForm.ImageFilter eventSink;
		private string activeStudyKey;

		/// <summary>
		/// When the designer's container is disposed, it disposes each component registered with
		/// it, such as timers and tooltips.
		/// </summary>
		private IContainer components;

		private SplitContainer splitContainer;

		private SplitContainer mainSplitter;

		private GroupBox sidebarGroupBox;

		private DataGridView dataGrid;

		/// <summary>
		/// A MySqlDataAdapter runs the commands set on its Select, Insert, Update and Delete
		/// properties. The four command fields that follow only take effect once they are attached
		/// there.
		/// </summary>
		private MySqlDataAdapter mySqlAdapter;

		private MySqlCommand selectStudyCommand;

		private MySqlCommand insertLogCommand;

		private MySqlCommand updateStudyCommand;

		private MySqlCommand deleteStudyCommand;

		private SaveFileDialog saveDialog;

		private MenuStrip mainMenu;

		private ToolStripMenuItem fileMenuItem;

		private ToolStripMenuItem viewMenuItem2;

		private ToolStripMenuItem toolsMenuItem;

		private ToolStripMenuItem helpMenuItem;

		private ContextMenuStrip imageContextMenu;

		private ToolStripMenuItem ExcludeMenuItem;

		private ContextMenuStrip studyContextMenu;

		private ToolStripMenuItem studyExportMenuItem;

		private ToolStripMenuItem studyDeleteMenuItem;

		private ToolStripMenuItem studyPrintMenuItem;

		private ToolStripMenuItem studyEmailMenuItem;

		private ToolStripMenuItem studyOpenMenuItem;

		private ToolStripMenuItem studyRefreshMenuItem;

		private ToolStripMenuItem studySortMenuItem;

		private ToolStripMenuItem studyFilterMenuItem;

		private ToolStripSeparator studyMenuSeparatorA;

		private ToolStripMenuItem exitMenuItem;

		private ToolStripSeparator exitMenuSeparator;

		private ToolStripMenuItem IncludeMenuItem;

		private ToolTip hoverToolTip;

		private ToolStripMenuItem aboutMenuItem;

		private ToolStripMenuItem updateMenuItem;

		private ToolStripSeparator updateMenuSeparator;

		private ToolStripMenuItem licenseMenuItem;

		private ToolStripMenuItem supportMenuItem;

		private ToolStripSeparator supportMenuSeparator;

		/// <summary>
		/// This is qualified because System.Threading is also imported and defines its own Timer,
		/// so the bare name would be ambiguous and fail to compile. A Windows Forms timer raises
		/// Tick on the UI thread.
		/// </summary>
		private System.Windows.Forms.Timer refreshTimer;

		private ToolStripMenuItem openImageMenuItem;

		private ToolStripMenuItem saveImageMenuItem;

		private ToolStripMenuItem printImageMenuItem;

		private ToolStripMenuItem copyImageMenuItem;

		private FolderBrowserDialog folderBrowserDialog;

		private ToolStripMenuItem windowMenuItem;

		private ToolStripMenuItem layoutMenuItem;

		private ToolStripMenuItem printMenuItem;

		private ToolStripMenuItem rotateMenuItem;

		private ToolStripMenuItem flipMenuItem;

		private Panel optionsPanel;

		private ToolStripSeparator toolbarSeparator;

		private ToolStripMenuItem toggleMenuItem;

		private ComboBox modalityComboBox;

		private Label modalityLabel;

		private System.Windows.Forms.Timer autoPlayTimer;

		private ToolStripMenuItem cineMenuItem2;

		private ToolStripSeparator cineMenuSeparator;

		private ToolStripMenuItem cineStartMenuItem;

		private ToolStripSeparator cineStopMenuSeparator;

		private ToolStripMenuItem cineStopMenuItem;

		private ToolStripSeparator cineRateSeparator;

		private ToolStripMenuItem cineRateMenuItem;

		private ToolStripMenuItem cineFrameMenuItem;

		private ToolStripMenuItem cineLoopMenuItem;

		private ToolStripMenuItem annotationMenuItem;

		private ToolStripMenuItem measureMenuItem;

		private ToolStripMenuItem presetMenuItem;

		private System.Windows.Forms.Timer statusTimer;

		private ToolStripMenuItem viewMenuItem;

		private ToolStripMenuItem invertMenuItem;

		private ToolStripMenuItem resetViewMenuItem;

		private ToolStripSeparator resetViewSeparatorA;

		private ToolStripSeparator resetViewSeparatorB;

		private ToolStripMenuItem thumbnailMenuItem;

		private ToolStripSeparator thumbnailMenuSeparator;

		private ToolStripMenuItem sortMenuItem;

		private ToolStripMenuItem filterMenuItem;

		private ToolStripSeparator filterMenuSeparator;

		private ToolStripMenuItem adminMenuItem;

		private ToolStripMenuItem applyFilterMenuItem;

		private ToolStripMenuItem searchMenuItem;

		private ComboBox folderComboBox;

		private Label searchLabel;

		private ToolStripMenuItem searchClearMenuItem;

		private ToolStripMenuItem searchNextMenuItem;

		private ToolStripMenuItem searchPrevMenuItem;

		private ToolStripMenuItem searchOptionsMenuItem;

		private Panel progressPanel;

		private Label remainingLabel;

		private Label percentLabel;

		private ProgressBar progressBar;

		private Label rateLabel;

		private Label countLabel;

		private ToolStripMenuItem pageMenuItem;

		private System.Windows.Forms.Timer idleTimer;

		private ToolStripMenuItem pageNextMenuItem;

		private ToolStripSeparator pageMenuSeparator;

		private ToolStripMenuItem helpMenuItem2;

		private ToolStripMenuItem pageFirstMenuItem;

		private System.Windows.Forms.Timer blinkTimer;

		private TableLayoutPanel layoutPanel;

		/// <summary>
		/// mainPanel2 is a CheckBox, not a panel.
		/// </summary>
		private CheckBox mainPanel2;

		private LinkLabel helpLinkLabel;

		private CheckBox autoHideCheckBox;

		private BlendPanel mainPanel;

		private BlendPanel ThirdPanel;

		private BlendPanel SecondPanel;

		private BlendPanel FirstPanel;

		private RadioButton radioAllViews;

		private RadioButton gridLayoutRadio;

		private RadioButton momentumRadio;

		private RadioButton compareLayoutRadio;

		private Panel listPanel;

		private Label listHeaderLabel;

		private Panel filterPanel;

		private FastDataListView dicomList;

		private FastDataListView backgroundLogList;

		private FastDataListView hl7List;

		private Label seriesLabel;

		private System.Windows.Forms.Timer licenseTimer;

		private System.Windows.Forms.Timer animationTimer;

		/// <summary>
		/// idleTimer2 is declared as a ProgressBar, not a timer, so it has no Tick event.
		/// </summary>
		private ProgressBar idleTimer2;

		private Button actionButton;

		private FastDataListView databaseLogList;

		private System.Windows.Forms.Timer heartbeatTimer;

		private Label statusLabel;

		private ToolStripSeparator viewSeparator;

		private ToolStripMenuItem viewFullScreenMenuItem;

		private ToolStripMenuItem rightPaneMenuItem;

		private ToolStripMenuItem viewZoomOutMenuItem;

		private ToolStripMenuItem viewFitMenuItem;

		private ToolStripMenuItem viewActualSizeMenuItem;

		private Label messageLabel;

		private ThumbnailFlowLayoutPanel thumbnailPanel;

		private Panel primaryPanel;

		private Button boldButton;

		private Button actionButton3;

		private Button nextButton;

		private Button lastButton;

		/// <summary>
		/// actionButton2 is a CheckBox, unlike the other action buttons, so it keeps a Checked
		/// state between clicks.
		/// </summary>
		private CheckBox actionButton2;

		private CheckBox dragModeCheckBox;

		private Button mainButton;

		private Label speedLabel;

		private ComboBox ExportTypeBox;

		private TrackBar zoomTrackBar;

		private Button resetButton;

		/// <summary>
		/// The Windows Media Player control declared above is an ActiveX control, so the form
		/// hosting it must be created on an STA thread.
		/// </summary>
		private Panel footerPanel;

		private LinkLabel websiteLinkLabel;

		private LinkLabel logLinkLabel;

		private ToolStripMenuItem contextCopyMenuItem;

		private ToolStripMenuItem contextSaveMenuItem;

		private ToolStripMenuItem contextPrintMenuItem;

		private ToolStripMenuItem contextDeleteMenuItem;

		private ToolStripMenuItem contextPropertiesMenuItem;

		private ToolStripMenuItem cineMenuItem;

		private ToolStripSeparator contextMenuSeparator;

		private ToolStripMenuItem contextSendMenuItem;

		private Label contextLabel;

		private ToolStripSeparator contextFooterSeparator;

		private ToolStripMenuItem contextFooterMenuItem;

		private Button actionButton4;

		/// <summary>
		/// The Win32 GetLastInputInfo writes the tick count of the session's last keyboard or mouse
		/// input into the struct passed by ref, and returns false on failure. The struct's size
		/// member must be set before the call. The count is a 32-bit millisecond value, so it wraps
		/// after 2^32 ms, about 49.7 days. An idle time found by subtraction should therefore use
		/// unsigned arithmetic to stay correct across the wrap.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool GetLastInputInfo(ref MainForm.LastInputInfo plii);
	}
}
