/*
 * Holds the state of the Momentum service, which derives from ServiceBase: configuration strings
 * and switches, counters, timestamps, the scheduler timer, the background workers with their
 * signals, and the IPC sender and receiver. Static fields are shared by every MomentumService
 * object in the process, while the rest belong to a single service instance. The readonly workers,
 * signals, thread data and EventLock have no initializer. A readonly field can only be assigned in
 * a field initializer or a constructor of this class, so these stay null unless a constructor sets
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using log4net;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Database;

namespace MomentumService
{
    /// <summary>
    /// This is the root class for the core implementation of the Momentum service
    /// </summary>
    public partial class MomentumService : ServiceBase
    {
			#region Private Variables

			/// <summary>
			/// In a static field initializer, GetCurrentMethod returns the type initializer, whose
			/// DeclaringType is MomentumService, so the logger is named after this class without
			/// spelling the type out.
			/// </summary>
			static private log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static string LogFilePath;

        private static string StartupPath;

        private string LocalPath;

        private string RemotePath;

        private string LocalUser;

        /// <summary>
        /// Static, like the other static fields here, so one value is seen by all instances and by
        /// static code that has no instance to read from.
        /// </summary>
        private static bool IsDebugMode;

        private static DBUtils dbUtils;

        private static MomentumTools momentumTools;

        private static bool IsSchedulerRunning;

        private static bool IsStopRequested;

        private string ConnectionString;

        private string SessionToken;

        private const string FieldSeparator = "_";

        private const string ListSeparator = ",";

        private const string RecordSeparator = "^";

        private string ExportedFilesFieldDelimiter;

        private string ExportedFilesPersonNameDelimiter;

        private string FtpPassword;

        private string SftpHost;

        private string SftpUser;

        private string PathToArchive;

        private string DbServer;

        private string BasePath;

        private bool IsUploadEnabled;

        private bool IsDownloadEnabled;

        private bool IsFtpEnabled;

        private bool IsSftpEnabled;

        private string ArchiveFolder;

        private int RetryCount;

        private string ErrorFolder;

        private string LogFolder;

        private string ProcessedFolder;

        private string ImportFolder;

        private string ExportFolder;

        private string TempFolder;

        private int PollIntervalSeconds;

        private int BatchSize;

        private int TimeoutSeconds;

        private int MaxFileSize;

        private int MaxConcurrentJobs;

        private bool IsHeartbeatEnabled;

        private bool IsNotificationSent;

        private bool IsFileLocked;

        private bool IsRetryPending;

        private bool IsConnected;

        private bool IsAuthenticated;

        private bool IsTransferActive;

        private bool IsCleanupRequired;

        private bool IsEmailAlertEnabled;

        private bool IsCompressionEnabled;

        private bool IsEncryptionEnabled;

        private bool IsChecksumVerified;

        private bool IsOverwriteAllowed;

        private bool IsRecursiveScan;

        private bool IsDryRun;

        private bool IsMaintenanceMode;

        private bool IsBackupEnabled;

        private bool IsReportingEnabled;

        private bool IsAuditEnabled;

        private bool IsTraceEnabled;

        private bool IsServiceInitialized;

        private bool IsPaused;

        private bool IsPendingRestart;

        private bool IsLoggingVerbose;

        private bool IsSchedulerDisabled;

        private bool IsDatabaseReady;

        private bool IsFtpSecure;

        private bool IsSftpKeyAuth;

        private bool IsFileHashing;

        private bool IsDeleteAfterUpload;

        private bool IsDeleteAfterDownload;

        private bool IsRetryOnFailure;

        private bool IsStartupComplete;

        private bool IsShutdownRequested;

        private bool IsConfigLoaded;

        private string LastErrorMessage;

        private bool IsTimerBusy;

        private bool IsUploadRunning;

        private bool IsDownloadRunning;

        private bool IsWorkerBusy;

        private bool IsQueueEmpty;

        private bool IsFileValid;

        private bool IsMailSent;

        private bool IsCertificateValid;

        private bool IsProxyEnabled;

        private bool IsLicenseValid;

        private string CurrentUserName;

        private int FailureCount;

        private string ServerVersion;

        private string ClientVersion;

        private string ProductCode;

        private string ServiceVersion;

        private string MachineName;

        private string DomainName;

        private bool IsInitialized;

        private string LastStatus;

        private int ErrorCount;

        private string CurrentJobId;

        private string CurrentFileName;

        private string TargetPath;

        private string SourcePath;

        private string BackupPath;

        private string ReportPath;

        private string ConfigPath;

        private string StatePath;

        private int PendingCount;

        /// <summary>
        /// Like every DateTime field here, this holds DateTime.MinValue until it is assigned, so an
        /// unset time compares earlier than any real one.
        /// </summary>
        private DateTime LastRunTime;

        private bool IsCompleted;

        private bool IsCancelled;

        private bool IsPolling;

        private bool IsHealthy;

        private static bool IsGlobalLockHeld;

        private int ThreadCount;

        private int MaxRetries;

        private bool IsSyncRequired;

        private string LastMessage;

        private DateTime LastRunTime2;

        private DateTime LastUploadTime;

        private DateTime LastDownloadTime;

        private DateTime LastCleanupTime;

        /// <summary>
        /// Being unsigned, this cannot hold a negative count; decrementing it at zero in an
        /// unchecked context wraps to 4294967295 instead of going to -1.
        /// </summary>
        private uint FileCount;

        private bool IsDirty;

        private BackupOperation CurrentOperation;

        private bool IsStartPending;

        private int ActiveWorkers;

        private int QueuedItems;

        private int SkippedItems;

        /// <summary>
        /// Both retention settings are unsigned, so zero is the smallest value they can take.
        /// </summary>
        private uint BackupRetainCount;

        private uint BackupRetainDays;

        private int RemainingFiles;

        private int FailedItems;

        private string StatusFilePath;

        private string LockFilePath;

        private DateTime LastHeartbeatTime;

        private bool IsHeartbeatRunning;

        private bool IsReconnecting;

        private string ConnectionStatus;

        private string LastCommand;

        private bool IsCommandPending;

        private int CommandTimeoutSeconds;

        private string ProxyHost;

        private string ProxyUser;

        private string DataSourceSetting;

        private string ApiKey;

        private string dbUser;

        private string dbPassword;

        /// <summary>
        /// These codes are strings rather than numbers, so any comparison against them is textual:
        /// "3311" does not equal "03311" or " 3311".
        /// </summary>
        private const string UploadCompletedCode = "3311";
        private const string UploadStartedCode = "3310";
        private const string ErrorCode = "3306";

        private string BackupFolder;

        /// <summary>
        /// Delegate type expected by System.Threading.Timer. The timer invokes it on a thread-pool
        /// thread rather than the service's main thread.
        /// </summary>
        private TimerCallback TimerCallbackHandler;

        /// <summary>
        /// With System.Threading.Timer, a new callback can start before the previous one has
        /// finished if a run outlasts the period, which is one reason for flags such as IsTimerBusy
        /// and the lock objects.
        /// </summary>
        private Timer SchedulerTimer;
        /// <summary>
        /// Initialized inline, so this lock exists before any constructor body runs and cannot be
        /// replaced, being readonly.
        /// </summary>
        private readonly Object SyncLock = new Object();
        private bool IsSyncPending;
        /// <summary>
        /// Each BackgroundWorker is declared next to an AutoResetEvent. An AutoResetEvent releases
        /// one waiting thread per Set and then resets itself, so a second Set with no waiter in
        /// between is not counted twice.
        /// </summary>
        private readonly BackgroundWorker UploadWorker;
        private readonly AutoResetEvent workerSignal;
        private readonly BackgroundWorker DownloadWorker;
        private readonly AutoResetEvent DownloadSignal;
        private readonly BackgroundWorker ArchiveWorker;
        private readonly AutoResetEvent ArchiveSignal;
        private readonly SFTPUpload_ThreadData UploadThreadData;
        private readonly SFTPDownload_ThreadData DownloadThreadData;
        private bool IsUploadCompleted;
        private bool stopRequested;
        private bool IsArchiveRunning;
        private bool IsUploadQueued;
        private bool IsDownloadQueued;
        private bool IsArchiveQueued;
        private bool IsUploadPaused;
        private bool IsDownloadPaused;
        private bool IsFileReadable;
        private bool IsFileWritable;
        private bool IsSftpConnected;
        private bool IsFtpConnected;
        private DateTime LastCheckTime;
        private bool IsCheckPending;
        private bool BackupEnabled;
        /// <summary>
        /// Both constants currently hold the same text. Being separate constants, changing one
        /// leaves the other unchanged.
        /// </summary>
        private const string UploadPath = "/Upload";
        private const string UploadRootPath = "/Upload";
        /// <summary>
        /// Decimal limits in bytes: 5,000,000 is about 4.77 MiB, not 5 MiB (5,242,880 bytes), and
        /// the download limit is exactly twice the upload limit. Both fit well within int.
        /// </summary>
        private const int MaxUploadBytes = 5000000;
        private const int MaxDownloadBytes = 10000000;
        private const int InitialOffset = 0;
        /// <summary>
        /// Constant count of reconnect attempts; its value is fixed at compile time.
        /// </summary>
        private const int ReconnectAttempts = 2;
        #endregion

        /// <summary>
        /// Maps event type codes to the service's IPC event types
        /// </summary>
        public static Dictionary<string, MomentumServiceEventType> MomentumServiceEventMap
            = new Dictionary<string, MomentumServiceEventType>();

        #region Data Model Declarations

        private bool IsEventSenderReady;
        /// <summary>
        /// The sender's event type wraps IPCCommandResponse, while the receiver below takes
        /// MomentumServiceIPCCommand. The two type arguments decide what travels in each direction.
        /// </summary>
        private IPCEventSender<MomentumIPC.MomentumServiceIPCEvent<MomentumIPC.IPCCommandResponse>> eventSender;

        private bool IsEventReceiverReady;

        private bool IsCommandHandlerBound;

        /// <summary>
        /// Unlike SyncLock and CommandLock, this lock object has no initializer, so it is null
        /// until a constructor assigns it.
        /// </summary>
        private readonly object EventLock;

        private IPCEventReceiver<MomentumIPC.MomentumServiceIPCCommand> EventReceiver;

        /// <summary>
        /// One declaration creates two separate static flags, both false until set and shared
        /// across all instances.
        /// </summary>
        static private bool IsStaticInitialized, IsShuttingDown;

        private MomentumIPCCommand CurrentIpcCommand;

        private readonly Object CommandLock = new Object();

        /// <summary>
        /// This lock is not readonly, so it can be reassigned. Threads locking it only exclude each
        /// other while they hold the same object.
        /// </summary>
        private object StateLock = new object();
        private IContainer Components;

        #endregion


    }
}
