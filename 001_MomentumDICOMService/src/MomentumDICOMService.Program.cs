using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using DICOMSharp.Network.Connections;
using MomentumIPC;
using PelvoNo.Licensing;
using PelvoNo.Logging;

namespace MomentumDICOMService
{
    public static class Program
    {
        public static void Main()
        {
            ServiceBase.Run(new MomentumDICOMService());
        }
    }

    public partial class MomentumDICOMService : ServiceBase
    {
        /// <summary>
        /// The running store file deletion, while there is one.
        /// </summary>
        private Task storeFileDeletion;

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = PelvoNo.Constants.Globals.conDICOMServiceName;
        }

        /// <summary>
        /// Starts the service's work: its log, the listener of its entity and the database, its
        /// settings and licence, the administration host, the IPC channels, the import worker and
        /// the poll timer.
        /// </summary>
        private void InitializeService(string[] args)
        {
            executableDirectory = AppDomain.CurrentDomain.BaseDirectory;
            StopLog4Net();
            InitLog4Net();

            logListener = new DICOMSharp.Logging.SubscribableListener();
            logListener.LoggedMessage += WriteLog;
            myAE = new ApplicationEntity(PelvoNo.Constants.Globals.conDefaultDICOMAETitle, PelvoNo.Constants.Globals.conLoopbackAddr, ushort.Parse(PelvoNo.Constants.Globals.conDefaultDICOMListenPort));
            _DICOMListener = new DICOMListener(logListener);
            dbBack = new DBHelper();
            Database = new DICOMDB(logListener, dbBack);
            Database.InitMomentumTools(false);
            LoadOptions();
            Database.DBImagesPath = m_ImageStoragePath;
            DGlobals.Settings.loaded = true;

            CryptoLicenseTools.InitTools();
            CryptoLicenseTools.SetStandardFloatingHeartBeatHandler(MyStandardFloatingHeartBeatHandler);
            CheckLicense();
            ReflectSettings();
            // The service's database is attached now: 006's tools connect to it.
            Database.InitMomentumTools();
            InitializeServices();

            administrationService = new AdministrationService(logListener, Database, this);
            ConnectEventSender();
            commandReceiverConnected = ConnectIpc();

            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork -= DoWork;
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerCompleted -= OnImportCompleted;
            backgroundWorker.RunWorkerCompleted += OnImportCompleted;

            // The trigger files of the poll loop are written where the licence tools keep their
            // files.
            lastCommandId = CryptoLicenseTools.CryptoKeyStoreDir;
            timerCallback = TimerElapsed;
            StartPollTimer();
        }

        /// <summary>
        /// Hooks the listener's requests to their handlers; run again on later ticks, it hooks
        /// each once.
        /// </summary>
        private void InitializeServices()
        {
            _DICOMListener.AssociationRequest -= OnAssociateRequest;
            _DICOMListener.AssociationRequest += OnAssociateRequest;
            _DICOMListener.StoreRequest -= HandleStoreRequest;
            _DICOMListener.StoreRequest += HandleStoreRequest;
            _DICOMListener.QueryRequest -= HandleQueryRequest;
            _DICOMListener.QueryRequest += HandleQueryRequest;
            _DICOMListener.MoveRequest -= HandleMoveRequest;
            _DICOMListener.MoveRequest += HandleMoveRequest;
            _DICOMListener.GetRequest -= HandleGetRequest;
            _DICOMListener.GetRequest += HandleGetRequest;
            _DICOMListener.ResolveApplicationEntity = FindApplicationEntity;
        }

        /// <summary>
        /// Carries out a command of the viewer and answers it: images added from the storage or
        /// archive folder (from the command's date on), or the database cleaned down to its size
        /// limit, answered when the cleaning ends.
        /// </summary>
        private void CarryOutIPCCommand(DICOMServiceIPCCommand command)
        {
            IPCCommandParams parameters = command.Params ?? new IPCCommandParams();
            switch (command.CommandType)
            {
                case IPCCommandType.AddImages:
                    string folder = parameters.ViewingArchive ? m_ArchivePath : m_ImageStoragePath;
                    bool started = AddImagesFromDirBW(folder, parameters.CustomDate, parameters.ViewingArchive, false);
                    SendCommandResponse(IPCCommandType.AddImages, started, parameters.ViewingArchive, errorMsg: started ? string.Empty : "An import is already running.");
                    break;
                case IPCCommandType.cleanUpDatabase:
                    pendingCommand = command;
                    var cleaner = new BackgroundWorker();
                    cleaner.DoWork += CleanUpDatabase;
                    cleaner.RunWorkerCompleted += OnWorkerCompleted;
                    cleaner.RunWorkerAsync();
                    break;
                default:
                    SendCommandResponse(command.CommandType, false, parameters.ViewingArchive, errorMsg: "The DICOM service does not carry out " + command.CommandType + ".");
                    break;
            }
        }

        /// <summary>
        /// The "import newer images" request: today's images of the storage folder, then the
        /// archive's.
        /// </summary>
        private void ProcessMaintenanceRequest()
        {
            AddImagesFromDirBW(m_ImageStoragePath, DateTime.Today, false, true);
        }

        /// <summary>
        /// The import worker: the folder of the arguments, then, when asked, the archive folder.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var args = (LogRecord)e.Argument;
            LogPathChange(args.Message, args.Timestamp, args.Notify, ref worker);
            if (args.Persist && !worker.CancellationPending && !string.IsNullOrEmpty(m_ArchivePath))
            {
                LogPathChange(m_ArchivePath, args.Timestamp, true, ref worker);
            }
            e.Cancel = worker.CancellationPending;
        }

        private void OnImportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                string message = "Image import failed: " + e.Error.Message;
                DLog(LogLevel.Error, message, message, "Image import", DICOMEventType.ImagesImporting, true, e.Error);
            }
            completedEvent.Set();
        }

        /// <summary>
        /// The cleaning worker: studies are shed down to the size limit, then the store files are
        /// cleaned up after them.
        /// </summary>
        private void CleanUpDatabase(object sender, DoWorkEventArgs e)
        {
            Database.EnforceSizeLimit();
            e.Result = new LogRecord(string.Empty, DateTime.Now, false, true) { Visible = false };
        }

        /// <summary>
        /// Deletes, in the background, the store files (*.dcm) of the folder written before the
        /// date; false when a deletion is still running.
        /// </summary>
        private bool scheduleStoreFileDeletion(string folder, DateTime olderThan, bool recursive, bool logResult)
        {
            if (storeFileDeletion != null && !storeFileDeletion.IsCompleted)
            {
                return false;
            }
            storeFileDeletion = Task.Run(() =>
            {
                int count = 0;
                foreach (FileInfo file in new DirectoryInfo(folder).EnumerateFiles("*.dcm", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (file.LastWriteTime < olderThan)
                    {
                        file.Delete();
                        count++;
                    }
                }
                if (logResult)
                {
                    string message = "Deleted " + count + " store files older than " + olderThan.ToShortDateString() + " from " + folder;
                    DLog(LogLevel.Info, message, message, message, DICOMEventType.databaseStorageCleaner, true);
                }
            });
            return true;
        }

        /// <summary>
        /// A log entry: sent on (to the database and the viewer) when notify is set, written to the
        /// database when persist is.
        /// </summary>
        private void AddLogRecord(string message, DateTime timestamp, bool notify, bool persist)
        {
            DLog(LogLevel.Info, message, message, notify ? message : string.Empty, DICOMEventType.LOG_ENTRY, persist);
        }

        /// <summary>
        /// The licensed features that the database's work depends on.
        /// </summary>
        private void UpdateConfigValues()
        {
            Database.HL7Enabled = hl7Licensed;
            Database.ObmelorMDPEnabled = obmelorMdpLicensed;
        }

        private bool SendPrescanFinished(string baseDir, DateTime startDT, DICOMSharp.Util.FileUtil.ImageAddedHandler dicomHandler)
        {
            string message = "Prescan of " + baseDir + " from " + startDT + " finished";
            DLog(LogLevel.Info, message, message, message, DICOMEventType.ImagesImported, true);
            return true;
        }

        /// <summary>
        /// Stops the service's work and starts it again with the settings just written, on a
        /// thread of its own: OnStop stops the administration client that asks for it.
        /// </summary>
        public void RestartService()
        {
            new Thread(() =>
            {
                OnStop();
                OnStart(new string[0]);
            }).Start();
        }

        public void WriteAllConfigFormats()
        {
            SaveOptions();
        }
    }
}
