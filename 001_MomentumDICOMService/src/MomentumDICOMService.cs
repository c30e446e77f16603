/*
 * Windows service class that holds the configuration and runtime state of a DICOM listener and
 * sets up its logging when constructed. Many flags and counters start from ResourceData.ReadInt32
 * at fixed offsets, where any nonzero value means true. The constructor registers the instance in
 * DGlobals.service, prepares the Application event log, routes Debug output into it and hooks
 * unhandled exceptions. Two floating-license heartbeat handlers, one taking general EventArgs and
 * one typed, update isScheduled, isLicensed and Database.ValidLicenseLoaded and log through DLog.
 */
using CodeHelpers;
using DICOMSharp.Network.Connections;
using DICOMSharp.Network.Workers;
using LogicNP.CryptoLicensing;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Licensing;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace MomentumDICOMService {
	public partial class MomentumDICOMService : ServiceBase
	{
		/// <summary>
		/// One static Random is shared by every user of the class in the process, rather than one
		/// per call site.
		/// </summary>
		public static Random RNG = new Random();
		private static DICOMSharp.Logging.SubscribableListener logListener;
        public DICOMListener _DICOMListener;

        public DBHelper dbBack = null;

		public DICOMDB Database = null;
		private AdministrationService administrationService = null;
		/// <summary>
		/// The logger is keyed by the declaring type, which is found through reflection when the
		/// class is first initialised.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public static string logFileName;

		/// <summary>
		/// Static flags are read once, when the type is initialised, so later changes to the
		/// resource data do not affect a running process.
		/// </summary>
		private static bool isVerboseStartup = ResourceData.ReadInt32(6948) != 0;
		private static bool ipcDisabled = ResourceData.ReadInt32(6952) != 0;

		//
		// Database connection values
		//
		public DBHelper.DBType dbType;
		public string dbAddress;
		public string dbUserName;
		public string dbPassword;
		public string dbName;
		public string dbPort;
		public string dbConfiguredPort;

		// Port Constant
		public const string conMariaDBPort = "3311";
		public const string conNewDBPort = "3310";
		public const string conOldDBPort = "3306";

		//Store the AE we are using - just as a handy reference without cross-threading
		public ApplicationEntity myAE;

		public string m_ImageStoragePath = string.Empty;
		public string m_ArchivePath = string.Empty;

		// Configurable Variables
		public bool enableListening = false;
		public bool storeMetadata = false;
		
		public bool validateCalledAETitle = false;

		public bool acceptBlankPatientNameAndId = ResourceData.ReadInt32(6924) != 0;

		System.Threading.TimerCallback timerCallback;
		System.Threading.Timer pollTimer;
		/// <summary>
		/// 30000 ms is 30 seconds.
		/// </summary>
		private const int HeartbeatIntervalMs = 30000;
		private int configuredLimit = ResourceData.ReadInt32(6928);

		private readonly object stateLock = new object();

		private bool isBusy;
		private bool trialMode = ResourceData.ReadInt32(6932) != 0;
		private bool freeEdition;
		private bool isStarted;
		private bool isStopping;
		private bool emailImages;
		private bool hl7Licensed;
		private bool cineLicensed;
		private bool isQueryDisabled;
		private bool obmelorMdpLicensed;
		private bool isDatabaseReady;
		private bool isScheduled;
		private bool isExportEnabled;
        private DateTime lastCheckTime = DateTime.MinValue;
		private bool isLicensed;
		private static string executableDirectory = string.Empty;
		private string lastCommandId = string.Empty;
		private bool logVerbose;
		private static bool debugMode = ResourceData.ReadInt32(6956) != 0;
		private bool isDbConnected;
		private bool isImportEnabled;
		private bool isExportEnabled2;
		private bool obmelorEnabled;
		private string obmelorAgentBaseUrl = string.Empty;
		private string obmelorAgentKey = string.Empty;
		private string obmelorAgentSecret = string.Empty;
		private string obmelorAgentToken = string.Empty;
		private DateTime obmelorAgentTokenExpiration = DateTime.MinValue;
		private bool enableNotification;
		private string obmelorPracticeId = StringResources.ReadString(6728);
		private string obmelorDepartmentId = string.Empty;
		private bool obmelorOverrideIds;
		private int maxRetries = ResourceData.ReadInt32(6936);

		private string serviceDisplayText = "MomentumDICOMService";
		private string archiveDirectory = string.Empty;
		private string fallbackPath = string.Empty;
		private bool isIpcConnected;

		/// <summary>
		/// The sender is static and built during type initialisation on the pipe named by
		/// IPCGlobals, so every instance shares one pipe.
		/// </summary>
		private static MomentumIPC.IPCEventSender<MomentumIPC.DICOMServiceIPCEvent<MomentumIPC.IPCCommandResponse>> eventSender = new MomentumIPC.IPCEventSender<MomentumIPC.DICOMServiceIPCEvent<MomentumIPC.IPCCommandResponse>>(MomentumIPC.IPCGlobals.DICOMServiceIPCEventPipeName);
		
        private static readonly Object ipcLock = new object();
		private static bool eventSenderInitialized = ResourceData.ReadInt32(6960) != 0;
		private static bool eventSenderConnected = ResourceData.ReadInt32(6964) != 0;

		private MomentumIPC.IPCEventReceiver<MomentumIPC.DICOMServiceIPCCommand> commandReceiver;
		private static bool commandReceiverInitialized = ResourceData.ReadInt32(6968) != 0;
		private static bool commandReceiverConnected = ResourceData.ReadInt32(6972) != 0;

        private MomentumIPC.MomentumIPCCommand pendingCommand;
        /// <summary>
        /// This lock belongs to each instance, while ipcLock is static and shared by all instances.
        /// </summary>
        private readonly Object commandReceiverLock = new object();
        private bool isDatabaseInitialized;
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Both events start unsignalled, and each Set releases one waiting thread before the event
        /// resets itself.
        /// </summary>
        private readonly AutoResetEvent cancelEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent completedEvent = new AutoResetEvent(false);
		private System.ComponentModel.IContainer components;
		
		public MomentumDICOMService() {
			InitializeComponent();
			// DGlobals.service is set before the event log is configured, so any code that reaches
			// the service through it during this constructor sees an unconfigured EventLog.
			LogStartup();
			DGlobals.service = this;
			((ISupportInitialize)EventLog).BeginInit();
            // CreateEventSource throws if the source already exists, so the existence check runs
            // first; registering a source needs administrative rights.
            if (!EventLog.SourceExists(ServiceName)) {
				EventLog.CreateEventSource(ServiceName, "Application");
			}
			((ISupportInitialize)EventLog).EndInit();
			EventLog.Source = ServiceName;
			EventLog.Log = "Application";
			// Debug output goes to the event log through a custom listener labelled "Log_Source".
			Debug.Listeners.Add(new PelvoNo.Logging.CustomEventLogTraceListener(EventLog, "Log_Source"));
			// Exceptions thrown before this line are not seen by the handler.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			Debug.Flush();
		}

		/// <summary>
		/// The message joins the exception message with at most one level of inner exception
		/// message; deeper inner exceptions are dropped.
		/// </summary>
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Exception exception = ExceptionCast.AsException(e.ExceptionObject);
			string message = exception.Message;
			if (exception.InnerException != null) {
				message = message + StringResources.ReadString(1207) + exception.InnerException.Message;
			}
			// Environment.StackTrace is the stack of the thread running this handler, not the
			// exception's own StackTrace.
			string text = string.Concat(StringResources.ReadString(19561), message, Environment.NewLine, Environment.NewLine, StringResources.ReadString(19604), Environment.StackTrace);
			DLog((PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4376), text, text, StringResources.ReadString(19631), (DICOMEventType)ResourceData.ReadInt32(4380), ResourceData.ReadInt32(4384) != 0, exception);
		}

		/// <summary>
		/// The EventArgs are cast to the CryptoLicense heartbeat type first, so other argument
		/// types depend on what ExceptionCast-style helpers do with them. When Result is 0, the
		/// three license flags are overwritten on every call and the method returns early. Database
		/// must be non-null here, or the assignment throws.
		/// </summary>
		public void MyCustomFloatingHeartBeatHandler(object sender, EventArgs ea) {
			CryptoLicenseFloatingHeartBeatEventArgs args = CryptoLicenseHeartBeatArgsCast.ToCryptoLicenseHeartBeatArgs(ea);
			if (args.Result == 0) {
				string message = StringResources.ReadString(19670);
				if (args.Exception != null) {
					message = message + StringResources.ReadString(12209) + args.Exception.Message;
					if (args.Exception.InnerException != null) {
						message = message + StringResources.ReadString(19890) + args.Exception.InnerException.Message + StringResources.ReadString(1673);
					}
				}
				// The log call is guarded by isExportEnabled, which is set just before logging, so
				// whether later Result-0 heartbeats log again depends on the value read at offset
				// 4388.
				if (!isExportEnabled) {
					isExportEnabled = ResourceData.ReadInt32(4388) != 0;
					DLog((PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4392), message, message, StringResources.ReadString(19895), (DICOMEventType)ResourceData.ReadInt32(4396), ResourceData.ReadInt32(4400) != 0, args.Exception);
				}
				isScheduled = ResourceData.ReadInt32(4404) != 0;
				isLicensed = ResourceData.ReadInt32(4408) != 0;
				Database.ValidLicenseLoaded = ResourceData.ReadInt32(4412) != 0;
				return;
			}
			// This branch runs only when Result is nonzero and isLicensed was already true on
			// entry. When isLicensed is false, a nonzero Result changes nothing.
			if (isLicensed) {
				isScheduled = ResourceData.ReadInt32(4416) != 0;
				isLicensed = ResourceData.ReadInt32(4420) != 0;
				Database.ValidLicenseLoaded = ResourceData.ReadInt32(4424) != 0;
				string restored = StringResources.ReadString(19932);
				DLog((PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4428), restored, restored, StringResources.ReadString(20043), (DICOMEventType)ResourceData.ReadInt32(4432), ResourceData.ReadInt32(4436) != 0, ExceptionHolder107.Error);
			}
		}

		/// <summary>
		/// This handler mirrors the one above but receives the typed arguments directly. It logs on
		/// every Result-0 call because it has no isExportEnabled guard, and it reads its own
		/// resource offsets, so its flag values can differ.
		/// </summary>
		public void MyStandardFloatingHeartBeatHandler(object sender, FloatingHeartBeatEventArgs ea) {
			if (ea.Result == 0) {
				string message = StringResources.ReadString(19670);
				if (ea.Exception != null) {
					message = message + StringResources.ReadString(12209) + ea.Exception.Message;
					if (ea.Exception.InnerException != null) {
						message = message + StringResources.ReadString(19890) + ea.Exception.InnerException.Message + StringResources.ReadString(1673);
					}
				}
				DLog((PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4440), message, message, StringResources.ReadString(19895), (DICOMEventType)ResourceData.ReadInt32(4444), ResourceData.ReadInt32(4448) != 0, ea.Exception);
				isScheduled = ResourceData.ReadInt32(4452) != 0;
				isLicensed = ResourceData.ReadInt32(4456) != 0;
				Database.ValidLicenseLoaded = ResourceData.ReadInt32(4460) != 0;
				return;
			}
			// As in the other handler, a nonzero Result only has an effect while isLicensed is
			// already true.
			if (isLicensed) {
				isScheduled = ResourceData.ReadInt32(4464) != 0;
				isLicensed = ResourceData.ReadInt32(4468) != 0;
				Database.ValidLicenseLoaded = ResourceData.ReadInt32(4472) != 0;
				string restored = StringResources.ReadString(19932);
				DLog((PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4476), restored, restored, StringResources.ReadString(20043), (DICOMEventType)ResourceData.ReadInt32(4480), ResourceData.ReadInt32(4484) != 0, ExceptionHolder107.Error);
			}
		}
    }
}
