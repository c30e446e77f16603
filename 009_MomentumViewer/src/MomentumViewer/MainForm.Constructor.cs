/*
 * Constructs the viewer's main form and wires it to the rest of the program before the form is
 * shown. Field defaults come first, with strings set empty and times set to DateTime.MinValue, and
 * many flags and counts read from the EmbeddedData table. Logging, the DICOM tag dictionary, a
 * separate splash thread and the designer controls are then set up in that order. Next it connects
 * the MomentumTools worker, the thumbnail controller, the background worker and the licensing
 * heartbeat to form handlers, upgrading saved settings along the way. Last, it loads embedded
 * image resources into static Utils fields shared with other code.
 */
#region Directives
using log4net;
using log4net.Util;
using MomentumIPC;
using MomentumViewer.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Singletons;
using Timer = System.Timers.Timer;
#endregion

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region Constructor
        public MainForm()
        {
            // Fields get their values before any other constructor work, so every handler attached
            // later sees them set. Flags and counts come from fixed offsets in EmbeddedData, and
            // strings start as empty rather than null.
            StepFactor = EmbeddedData.ReadFloat(25272);
            currentDisplayMode = (DisplayMode)EmbeddedData.ReadInt(25276);
            lastCommandTime = DateTime.MinValue;
            FirstReverse = EmbeddedData.ReadInt(25280) != 0;
            dicomState = (LicenseLevel)EmbeddedData.ReadInt(25284);
            lastSearchTime = DateTime.MinValue;
            SecondReverse = EmbeddedData.ReadInt(25288) != 0;
            momentumState = (LicenseLevel)EmbeddedData.ReadInt(25292);
            lastServiceTime = DateTime.MinValue;
            ThirdReverse = EmbeddedData.ReadInt(25296) != 0;
            hl7State = (LicenseLevel)EmbeddedData.ReadInt(25300);
            lastLogTime = DateTime.MinValue;
            isAnimating = EmbeddedData.ReadInt(25304) != 0;
            lastDbLogTime = DateTime.MinValue;
            retryCount = EmbeddedData.ReadInt(25308);
            reconnectAttempts = EmbeddedData.ReadInt(25312);
            timeoutSeconds = EmbeddedData.ReadInt(25316);
            pollIntervalMs = EmbeddedData.ReadInt(25320);
            // Each receiver and sender gets its own lock object, so code holding one of them never
            // blocks code that locks another.
            dicomReceiverLock = new object();
            momentumReceiverLock = new object();
            hl7ReceiverLock = new object();
            thumbnailImages = new ImageList();
            dicomSenderLock = new object();
            momentumSenderLock = new object();
            configKey = string.Empty;
            selectedPatientName = string.Empty;
            m_StructuredReportingEnabled = EmbeddedData.ReadInt(25324) != 0;
            m_FreeEdition = EmbeddedData.ReadInt(25328) != 0;
            m_SubExpirationDate = DateTime.MinValue;
            m_LicensePostalCode = string.Empty;
            m_LicenseCountryCode = string.Empty;
            exportFolderPath = string.Empty;
            exportFileName = string.Empty;
            // Only created here; its handlers are attached further down, after
            // InitializeComponent.
            backgroundWorker = new BackgroundWorker();
            // The initial state comes from embedded data. If it starts signaled, the first wait
            // passes at once; an AutoResetEvent then resets itself after releasing a single
            // waiter.
            workerSignal = new AutoResetEvent(EmbeddedData.ReadInt(25332) != 0);
            popupNotifiers = new PopupNotifierCollection();
            // The suffix is appended directly to Application.UserAppDataPath, so it must carry its
            // own path separator for the result to be a subfolder.
            appDataFolder = Application.UserAppDataPath + StringTable.ReadString(78369);
            defaultCustomerName = string.Empty;
            cropClinicalCine = EmbeddedData.ReadInt(25336) != 0;
            useFoDicom = EmbeddedData.ReadInt(25340) != 0;
            isSessionActive = EmbeddedData.ReadInt(25344) != 0;
            customerName = string.Empty;
            serverPort = string.Empty;
            databaseName = string.Empty;
            databaseUser = string.Empty;
            databasePassword = string.Empty;
            archivePath = StringTable.ReadString(9724);
            fileExtension = StringTable.ReadString(44489);
            autoSaveIntervalMinutes = EmbeddedData.ReadInt(25348);
            isPrintPreviewOpen = EmbeddedData.ReadInt(25352) != 0;
            ShowHeaders = EmbeddedData.ReadInt(25356) != 0;
            obmelorBaseUrl = string.Empty;
            obmelorAgentToken = string.Empty;
            obmelorAgentTokenExpiration = DateTime.MinValue;
            obmelorPracticeId = string.Empty;
            obmelorDepartmentId = string.Empty;
            emailRetryCount = EmbeddedData.ReadInt(25360);
            AssumeFemale = EmbeddedData.ReadInt(25364) != 0;
            exportStartTime = DateTime.MinValue;
            exportEndTime = DateTime.MinValue;
            imagePaths = new List<string>();
            SelectedItems = new List<string>();
            cancelLock = new object();
            configFilePath = StringTable.ReadString(44549);
            lastActivityTime = DateTime.MinValue;
            activeStudyKey = string.Empty;

            // Application.Idle fires each time the UI message queue empties, not once.
            // OnRefreshClick therefore runs repeatedly on the UI thread for the whole life of the
            // application.
            Application.Idle += new EventHandler(OnRefreshClick);
            // This overwrites the empty value set above with the temp folder that GetTempFolder
            // returns.
            databaseName = GetTempFolder();

            // Create the dictionary at application startup
            DICOMTagDictionary.CreateDictionary();

            // The viewer's log, and the services' log file paths, before anything writes to it.
            InitLog4Net();

            //Connect with the DICOMSharp logger, so that it can send its textual reports
            logListener = new DICOMSharp.Logging.SubscribableListener();
            // The listener must exist before MomentumTools is built below, because it is handed
            // over as that object's DICOMSharp logger; its messages reach DicomLog.
            logListener.LoggedMessage += new DICOMSharp.Logging.SubscribableListener.LoggedMessageHandler(DicomLog);

            // The form is published globally before InitializeComponent runs. Anything that
            // reaches its controls through AppServices during the lines up to that call finds them
            // not yet created.
            AppServices.MainForm = this;

            // show the splash screen on its own thread
            Thread splashThread = new Thread(new ThreadStart(SplashScreenThreaded.SplashScreen.ShowSplashScreenThreaded));
            // The splash runs on its own thread with its own message loop, so it can paint while
            // this thread is busy. Whether it is a background thread is read from embedded data; a
            // foreground thread keeps the process alive until it ends.
            splashThread.IsBackground = EmbeddedData.ReadInt(25368) != 0;
            splashThread.Start();
            // This log line is written after InitLog4Net, matching the order the earlier comment
            // requires.
            Utils.WriteLogFile("Launching Application");

            // Creates the designer controls. The lines that follow touch zoomTrackBar,
            // modalityComboBox and thumbnailPanel, so they must come after this call.
            InitializeComponent();
            LoadIcon();
            // Pumps pending window messages once, so the form handle and icon are processed before
            // the long setup below.
            Application.DoEvents();

            //start a backgroundWorker
            backgroundWorker.WorkerSupportsCancellation = EmbeddedData.ReadInt(25372) != 0;
            backgroundWorker.DoWork += new DoWorkEventHandler(PollDatabaseInBackground);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkCompleted);

            // Wheel events on the zoom track bar and the modality combo box both go to
            // OnLinkClicked, one shared handler.
            zoomTrackBar.MouseWheel += new MouseEventHandler(OnLinkClicked);
            modalityComboBox.MouseWheel += new MouseEventHandler(OnLinkClicked);
            thumbnailPanel.Visible = EmbeddedData.ReadInt(25376) != 0;

            // A second batch of defaults for the patient, export, recipient and print fields.
            // Strings again start empty, so later code can compare or concatenate without null
            // checks.
            currentFolder = string.Empty;
            ExportPath = string.Empty;
            RecipientName = string.Empty;
            RecipientCode = string.Empty;
            RecipientId = string.Empty;
            IsSeriesMode = EmbeddedData.ReadInt(25380) != 0;
            PatientIdSource = string.Empty;
            PatientId = string.Empty;
            PatientName = string.Empty;
            PatientBirthDate = string.Empty;
            lastAcquisitionDate = DateTime.MinValue;
            PatientSex = string.Empty;
            currentStatus = string.Empty;
            category = string.Empty;
            ExportFailCode = (PelvoNo.ExportFailCode)EmbeddedData.ReadInt(25384);
            exportRetryCount = EmbeddedData.ReadInt(25388);
            StudyIdSource = string.Empty;
            SecondaryCode = string.Empty;
            exportTemplateName = string.Empty;
            exportFormatName = string.Empty;
            exportStartTime = DateTime.MinValue;
            exportEndTime = DateTime.MinValue;
            DestinationPath = string.Empty;
            emailSubject = string.Empty;
            FileSuffix = string.Empty;
            ReferringPhysician = string.Empty;
            PerformingPhysician = string.Empty;
            AccessionNumber = string.Empty;
            SourcePath = string.Empty;
            printerName = string.Empty;
            printFilmSize = string.Empty;
            printLayoutName = string.Empty;
            printCopies = string.Empty;
            RetryCount = EmbeddedData.ReadInt(25392);
            isRecentListChanged = EmbeddedData.ReadInt(25396) != 0;
            autoRefreshEnabled = EmbeddedData.ReadInt(25400) != 0;
            isKeyboardShortcutsOn = EmbeddedData.ReadInt(25404) != 0;
            AppendSuffix = EmbeddedData.ReadInt(25408) != 0;
            AppendResults = EmbeddedData.ReadInt(25412) != 0;
            // Holder037.Names is assigned by reference; the constructor does not copy it.
            fileList = Holder037.Names;

            // The database helper is built first because the object initializer below hands it to
            // MomentumTools together with the log listener. Both objects are therefore shared, not
            // duplicated.
            database = new PelvoNo.Database.DBUtils();
            momentumTools = new PelvoNo.MomentumTools()
            {
                m_DICOMSharpLogger = logListener,
                m_DBUtils = database
            };
            configManager = new CommonConfigManager();

            // Every progress, error and thumbnail event of MomentumTools is routed to a form
            // handler right after the object is created. Any call made on it from here on
            // therefore reports through the form.
            momentumTools.ProgressStep +=
                new PelvoNo.MomentumTools.ProgressStepHandler(RefreshViews);
            momentumTools.ProgressSet +=
                new PelvoNo.MomentumTools.ProgressSetHandler(OnProgressSet);
            momentumTools.ProgressReset +=
                new PelvoNo.MomentumTools.ProgressResetHandler(OnProgressReset);
            momentumTools.ProgressShow +=
                new PelvoNo.MomentumTools.ProgressShowHandler(OnProgressShow);
            momentumTools.ProgressHide +=
                new PelvoNo.MomentumTools.ProgressHideHandler(OnProgressHide);
            momentumTools.ProgressSetMax +=
                new PelvoNo.MomentumTools.ProgressSetMaxHandler(OnProgressSetMax);
            momentumTools.ProgressFinished +=
                new PelvoNo.MomentumTools.ProgressFinishedHandler(OnProgressFinished);
            momentumTools.ProgressSetMsg +=
                new PelvoNo.MomentumTools.ProgressSetMsgHandler(OnProgressSetMsg);
            momentumTools.ErrorMsg +=
                new PelvoNo.MomentumTools.ErrorMsgHandler(OnErrorMessage);
            momentumTools.ThumbListReady +=
                new PelvoNo.MomentumTools.ThumbListReadyHandler(OnThumbListReady);

            // carry the user settings over from a previous version
            try
            {
                // The standard settings-upgrade step: Upgrade copies the values saved by a
                // previous version of the application. The two flags are then written from
                // embedded data and saved at once, so the result persists to the next start.
                if (Settings.Default.UpgradeRequired)
                {
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = EmbeddedData.ReadInt(25416) != 0;
                    Settings.Default.FirstRun = EmbeddedData.ReadInt(25420) != 0;
                    Utils.SaveSettings();
                }
            }
            catch (Exception ex)
            {
                // If the upgrade throws, the exception text is shown first, and then CheckSettings
                // diagnoses the settings store. A zero result shows nothing more. Three specific
                // non-zero codes each get their own message, and any other code is silently passed
                // over. Construction continues after the catch in every case.
                MessageBox.Show(StringTable.ReadString(78447) + ex.Message, StringTable.ReadString(78514));
                Utils.CheckSettingsResult result = Utils.CheckSettings();
                if (result != 0)
                {
                    if ((int)result == EmbeddedData.ReadInt(25424))
                    {
                        MessageBox.Show(StringTable.ReadString(78563), StringTable.ReadString(78805),
                            (MessageBoxButtons)EmbeddedData.ReadInt(25428), (MessageBoxIcon)EmbeddedData.ReadInt(25432));
                    }
                    else if ((int)result == EmbeddedData.ReadInt(25436))
                    {
                        MessageBox.Show(StringTable.ReadString(78870), StringTable.ReadString(79120),
                            (MessageBoxButtons)EmbeddedData.ReadInt(25440), (MessageBoxIcon)EmbeddedData.ReadInt(25444));
                    }
                    else if ((int)result == EmbeddedData.ReadInt(25448))
                    {
                        MessageBox.Show(StringTable.ReadString(79163), StringTable.ReadString(79391),
                            (MessageBoxButtons)EmbeddedData.ReadInt(25452), (MessageBoxIcon)EmbeddedData.ReadInt(25456));
                    }
                }
            }

            // Runs after the upgrade block, so the form settings are read from the upgraded values
            // whenever the upgrade succeeded.
            LoadFormSettings();
            ConfigureHl7Tools();

            PrimaryDataSet = new DataSet();
            SecondaryDataSet = new DataSet();
            TertiaryDataSet = new DataSet();
            // PaneState and ImageFilter receive form methods as callbacks: RefreshPageList and
            // ShowImageViewer, respectively.
            paneState = new PaneState(RefreshPageList);
            eventSink = new ImageFilter(ShowImageViewer);

            thumbnailController = new ThumbnailController();
            // OnStart goes to a handler named as ignoring the event, OnAdd to OnThumbnailRequested
            // and OnEnd to OnThumbnailAdded.
            thumbnailController.OnStart += new ThumbnailControllerEventHandler(OnThumbnailEventIgnored);
            thumbnailController.OnAdd += new ThumbnailControllerEventHandler(OnThumbnailRequested);
            thumbnailController.OnEnd += new ThumbnailControllerEventHandler(OnThumbnailAdded);

            // This is a static event on Utils. Subscribing to it keeps this form reachable through
            // Utils for as long as the handler stays attached.
            Utils.FloatingHeartBeat += new LogicNP.CryptoLicensing.FloatingHeartBeatHandler(MyStandardFloatingHeartBeatHandler);

            // Debug.Listeners is process-wide, so Debug output from any code is also written to
            // Console.Out. Debug calls are compiled only into builds that define DEBUG.
            TextWriterTraceListener dbgSw = new TextWriterTraceListener(Console.Out);
            Debug.Listeners.Add(dbgSw);

            Assembly assemblyHandle = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has that name. In that case
            // Utils.videoIcon keeps whatever value it already had.
            Stream strm = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79448));
            if (null != strm)
            {
                Utils.videoIcon = new Icon(strm);
            }

            // The array length and every slot index are read from embedded data; an index outside
            // the array throws from the constructor. The nine resources are loaded from brightest
            // to darkest. A missing resource leaves its slot null, while the matching named Utils
            // field keeps its earlier value.
            Utils.greenCheckImages = new Bitmap[EmbeddedData.ReadInt(25460)];
            Stream stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79545));
            if (null != stmscr)
            {
                // The stream is left open on purpose: an Image created by Image.FromStream needs
                // its stream for as long as the image exists.
                Utils.greenCheckImageBrightest = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25464)] = Utils.greenCheckImageBrightest;
            }
            else
            {
                // A new Bitmap array already holds null, so this only restates the default for a
                // missing resource.
                Utils.greenCheckImages[EmbeddedData.ReadInt(25468)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79646));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter7 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25472)] = Utils.greenCheckImageBrighter7;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25476)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79753));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter6 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25480)] = Utils.greenCheckImageBrighter6;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25484)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79860));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter5 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25488)] = Utils.greenCheckImageBrighter5;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25492)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(79967));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter4 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25496)] = Utils.greenCheckImageBrighter4;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25500)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80074));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter3 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25504)] = Utils.greenCheckImageBrighter3;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25508)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80181));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter2 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25512)] = Utils.greenCheckImageBrighter2;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25516)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80288));
            if (null != stmscr)
            {
                Utils.greenCheckImageBrighter1 = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25520)] = Utils.greenCheckImageBrighter1;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25524)] = null;
            }
            stmscr = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80395));
            if (null != stmscr)
            {
                Utils.greenCheckImageDarkest = (Bitmap)Image.FromStream(stmscr);
                Utils.greenCheckImages[EmbeddedData.ReadInt(25528)] = Utils.greenCheckImageDarkest;
            }
            else
            {
                Utils.greenCheckImages[EmbeddedData.ReadInt(25532)] = null;
            }

            // The red cross images follow the same pattern as the green checks: an array sized
            // from embedded data, filled brightest to darkest, with a null slot for each missing
            // resource.
            Utils.redCrossImages = new Bitmap[EmbeddedData.ReadInt(25536)];
            Stream stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80482));
            if (null != stmredx)
            {
                // As with the green checks, the same Bitmap is stored both in the named field and
                // in the array slot, so both refer to one object.
                Utils.redCrossImageBrightest = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25540)] = Utils.redCrossImageBrightest;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25544)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80579));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter7 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25548)] = Utils.redCrossImageBrighter7;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25552)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80682));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter6 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25556)] = Utils.redCrossImageBrighter6;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25560)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80785));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter5 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25564)] = Utils.redCrossImageBrighter5;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25568)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80888));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter4 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25572)] = Utils.redCrossImageBrighter4;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25576)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(80991));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter3 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25580)] = Utils.redCrossImageBrighter3;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25584)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81094));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter2 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25588)] = Utils.redCrossImageBrighter2;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25592)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81197));
            if (null != stmredx)
            {
                Utils.redCrossImageBrighter1 = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25596)] = Utils.redCrossImageBrighter1;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25600)] = null;
            }
            stmredx = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81300));
            if (null != stmredx)
            {
                Utils.redCrossImageDarkest = (Bitmap)Image.FromStream(stmredx);
                Utils.redCrossImages[EmbeddedData.ReadInt(25604)] = Utils.redCrossImageDarkest;
            }
            else
            {
                Utils.redCrossImages[EmbeddedData.ReadInt(25608)] = null;
            }

            // Set before the Add calls below, so every image stored in the list uses this color
            // depth.
            thumbnailImages.ColorDepth = (ColorDepth)EmbeddedData.ReadInt(25612);
            Stream ICONstrm = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81383));
            if (null != ICONstrm)
            {
                // Images are keyed by the EventTypeIconFlags member name. Lookups must use the
                // same ToString text, and a missing resource leaves no entry under its key.
                thumbnailImages.Images.Add(EventTypeIconFlags.Warning.ToString(), Image.FromStream(ICONstrm));
            }
            ICONstrm = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81466));
            if (null != ICONstrm)
            {
                // Keyed by the Error member name; skipped when the resource stream is null.
                thumbnailImages.Images.Add(EventTypeIconFlags.Error.ToString(), Image.FromStream(ICONstrm));
            }
            ICONstrm = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81555));
            if (null != ICONstrm)
            {
                // Keyed by the Success member name; skipped when the resource stream is null.
                thumbnailImages.Images.Add(EventTypeIconFlags.Success.ToString(), Image.FromStream(ICONstrm));
            }
            ICONstrm = assemblyHandle.GetManifestResourceStream(StringTable.ReadString(81640));
            if (null != ICONstrm)
            {
                // Keyed by the Info member name. This is the last of the four status icons; each
                // one is added only when its resource exists.
                thumbnailImages.Images.Add(EventTypeIconFlags.Info.ToString(), Image.FromStream(ICONstrm));
            }

            // The splash screen stays until every resource has loaded: the form's Load, which
            // still shows its messages on it, closes it at its end.
        }
        #endregion
    }
}
