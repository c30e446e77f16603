/*
 * Starts the service: OnStart hands InitializeComponents to the thread pool, and that method works
 * out the startup folder, restarts logging, builds working paths and pushes them into
 * momentumTools and dbUtils. It then opens the database, falling back across three connection
 * options held in BackupFolder, and reads state from it. Next it loads the license, stopping the
 * service if there is none, and starts the poll timer. Log levels, event types and boolean flags
 * are read from EmbeddedBlob by index, and message text from EmbeddedStrings. LogLicenseFeatures
 * builds one log line from the service's status flags.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;
using MomentumIPC;

using PelvoNo;
using PelvoNo.Database;
using PelvoNo.Logging;

using PelvoNo.Licensing;

using Holders;

using log4net;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Runs on a thread-pool thread queued by OnStart; the startup path must be resolved first
        /// because every later path is built from it.
        /// </summary>
        private void InitializeComponents(string[] args)
        {
            // Capture startup folder
            StartupPath = PathUtils.Invoke(SingletonHolder035.Invoke(this));
            momentumTools.m_StartupPath = StartupPath;
            // The log is configured again from the startup folder, so that its file's path
            // (LogFilePath) is known to the database log buffer.
            StopLog4Net();
            InitLog4Net();

            // Both directories are resolved before LocalPath is handed to momentumTools.m_TempDir
            // below.
            LocalPath = EnsureBackupDirectory();
            RemotePath = EnsureImageDirectory();
            StartupStepOne.Invoke();
            StartupStepTwo.Invoke();

            // Each path is StartupPath with a stored suffix appended directly; no separator is
            // inserted here.
            LocalUser = StartupPath + EmbeddedStrings.ReadInternedString(818);
            ConnectionString = StartupPath + EmbeddedStrings.ReadInternedString(833);
            PathToArchive = StartupPath + EmbeddedStrings.ReadInternedString(848);
            BasePath = StartupPath + EmbeddedStrings.ReadInternedString(865);
            ApplyExportConfiguration();

            // The same LocalUser value goes to three holders (dbUtils, momentumTools.m_DBUtils and
            // momentumTools.m_PathToImages), so a change to one should be made to all.
            momentumTools.m_TempDir = LocalPath;
            dbUtils.PathToImages = LocalUser;
            momentumTools.m_DBUtils.PathToImages = LocalUser;
            momentumTools.m_PathToImages = LocalUser;
            momentumTools.m_PathToArchive = PathToArchive;

            string sLogMsg;
            // Connect passes the current BackupFolder, so that field's value selects the
            // connection option used.
            bool bConnected = Connect();
            if (bConnected == true)
            {
                // Index 204 is the base of three flags at 204, 208 and 212 that UpgradeIfUnlocked
                // reads.
                UpgradeIfUnlocked(204);
            }
            else
            {
                // failed to open, possibly locked: try the other connection options
                string sOptionsA = EmbeddedStrings.ReadInternedString(888);
                string sOptionsB = EmbeddedStrings.ReadInternedString(897);
                string sOptionsC = EmbeddedStrings.ReadInternedString(906);

                // Retries happen only when BackupFolder matches one of the three options;
                // otherwise bConnected stays false. For example, if it equals option A, B is tried
                // with flag base 216, then C with 232, and if both fail A is restored and
                // reconnected.
                if (string.Equals(BackupFolder, sOptionsA) == true)
                {
                    // The || short-circuits, so option C is tried only when option B fails.
                    bConnected = TryConnectWith(sOptionsB, 216) || TryConnectWith(sOptionsC, 232);
                    if (bConnected == false)
                    {
                        BackupFolder = sOptionsA;
                        // The result of this reconnect is discarded, so bConnected remains false
                        // and the state reads below are skipped.
                        Connect();
                    }
                }
                else if (string.Equals(BackupFolder, sOptionsB) == true)
                {
                    bConnected = TryConnectWith(sOptionsA, 248) || TryConnectWith(sOptionsC, 264);
                    if (bConnected == false)
                    {
                        BackupFolder = sOptionsB;
                        Connect();
                    }
                }
                else if (string.Equals(BackupFolder, sOptionsC) == true)
                {
                    bConnected = TryConnectWith(sOptionsA, 280) || TryConnectWith(sOptionsB, 296);
                    if (bConnected == false)
                    {
                        BackupFolder = sOptionsC;
                        Connect();
                    }
                }
            }

            if (bConnected == true)
            {
                // LastErrorMessage is given the database provider's name here.
                LastErrorMessage = DBUtils.GetDBProviderName(dbUtils);
                IsTimerBusy = InstanceHolder80.Get(dbUtils);
                IsUploadRunning = SingletonHolder131.Get(dbUtils);
                IsDownloadRunning = SingletonHolder144.Get(dbUtils);

                if (IsDownloadRunning == true)
                {
                    bool bResult = false;
                    // A message is logged only when the call returns true; bResult then picks
                    // which of the two messages is written.
                    if (SingletonHolder049.Invoke(ref bResult) == true)
                    {
                        if (bResult == true)
                        {
                            sLogMsg = EmbeddedStrings.ReadInternedString(915);
                            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(312), sLogMsg, sLogMsg, EmbeddedStrings.ReadInternedString(974), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(316), EmbeddedBlob.ReadInt32(320) != 0, ErrorHolder.LastError);
                        }
                        else
                        {
                            sLogMsg = EmbeddedStrings.ReadInternedString(1009);
                            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(324), sLogMsg, sLogMsg, EmbeddedStrings.ReadInternedString(974), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(328), EmbeddedBlob.ReadInt32(332) != 0, ErrorHolder.LastError);
                        }
                    }
                }
            }

            //-- tools can still load some things
            try
            {
                // Any exception is swallowed; whether startup goes on is decided by the license
                // check that follows.
                CryptoLicenseTools.InitTools();
            }
            catch { }

            if (CryptoLicenseTools.license == null)  // no license, unable to work
            {
                // write to the log if we failed.
                sLogMsg = EmbeddedStrings.ReadInternedString(1076);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(336), sLogMsg, sLogMsg, EmbeddedStrings.ReadInternedString(559), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(340), bConnected, ErrorHolder.LastError);

                Stop();
            }
            else
            {
                // The heartbeat and progress handlers are registered only when a license was
                // loaded.
                CryptoLicenseTools.SetStandardFloatingHeartBeatHandler(MyStandardFloatingHeartBeatHandler);
                InstanceHolder51.Invoke(new LicenseProgressEvent(OnLicenseProgress));
            }

            // IsCheckPending is set from a stored flag before the poll timer starts.
            IsCheckPending = EmbeddedBlob.ReadInt32(344) != 0;

            // ExecuteMainLoop is wrapped as a TimerCallback and stored before StartPollTimer is
            // called.
            TimerCallbackHandler = new TimerCallback(ExecuteMainLoop);
            StartPollTimer();

            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            // If the assembly name is null, the null concatenates as empty and the message is just
            // the stored suffix.
            string sAssemblyName = assemblyName == null ? null : assemblyName.Name;
            sLogMsg = sAssemblyName + EmbeddedStrings.ReadInternedString(1103);
            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(348), sLogMsg, sLogMsg, EmbeddedStrings.ReadInternedString(1128), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(352), bConnected, ErrorHolder.LastError);

            bool Connect()
            {
                return dbUtils.SetConnectInfo(DataSourceSetting, ApiKey, dbUser, dbPassword, BackupFolder);
            }

            // BackupFolder is set before connecting, so a failed attempt leaves it at the tried
            // option. On success, IsConfigLoaded comes from iFlagIndex and the upgrade flags from
            // iFlagIndex + 4 onward, e.g. 216 gives 220, 224 and 228.
            bool TryConnectWith(string sOptions, int iFlagIndex)
            {
                BackupFolder = sOptions;
                if (Connect() == false)
                {
                    return false;
                }

                IsConfigLoaded = EmbeddedBlob.ReadInt32(iFlagIndex) != 0;
                UpgradeIfUnlocked(iFlagIndex + 4);
                return true;
            }

            // Does nothing while the job database is locked; otherwise missing columns are added
            // first, then the three ints at iFlagIndex, +4 and +8 are passed as booleans (nonzero
            // is true) to DumpErrorLog.
            void UpgradeIfUnlocked(int iFlagIndex)
            {
                if (dbUtils.IsJobDatabaseLocked() == false)
                {
                    //-- execute pre-upgrade
                    dbUtils.AddMissingColumns();
                    DumpErrorLog(EmbeddedBlob.ReadInt32(iFlagIndex) != 0, EmbeddedBlob.ReadInt32(iFlagIndex + 4) != 0, EmbeddedBlob.ReadInt32(iFlagIndex + 8) != 0, LogHolder.Log);
                }
            }
        }

        /// <summary>
        /// Only LicenseProgressEventArgs are logged; any other EventArgs type is silently ignored.
        /// </summary>
        private void OnLicenseProgress(System.EventArgs e)
        {
            LicenseProgressEventArgs en = e as LicenseProgressEventArgs;
            if (en != null)
            {
                WriteLog(en.Lvl, en.Message, en.Message, en.Title, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(356), EmbeddedBlob.ReadInt32(360) != 0, ErrorHolder.LastError);
            }
        }

        /// <summary>
        /// OnStart returns at once while initialization runs in the pool; if the work item cannot
        /// be queued, the service stops.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (ThreadPool.QueueUserWorkItem(c =>
            {
                this.InitializeComponents(args);
            }) == false)
            {
                Stop();
            }
        }

        private void LogLicenseFeatures()
        {
            string sLogMsg = string.Empty;

            // When a stop has been requested, only that text is added and the status flags are not
            // reported.
            if (stopRequested == true)
            {
                sLogMsg += EmbeddedStrings.ReadInternedString(1159);
            }
            else
            {
                if (IsUploadCompleted == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1184); }
                else { sLogMsg += EmbeddedStrings.ReadInternedString(1211); }
                if (IsUploadQueued == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1246); }
                if (IsArchiveRunning == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1271); }
                if (IsArchiveQueued == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1316); }
                if (IsUploadPaused == true)
                {
                    // This sets momentumTools.m_CineLicensed only to true; nothing here resets it
                    // to false.
                    momentumTools.m_CineLicensed = IsUploadPaused;
                    sLogMsg += EmbeddedStrings.ReadInternedString(1327);
                }
                if (IsDownloadPaused == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1340); }
                if (IsFileReadable == true) { sLogMsg += EmbeddedStrings.ReadInternedString(1361); }
            }

            // The queued-download text is checked outside the if/else, so it is appended whether
            // or not a stop was requested.
            if (IsDownloadQueued == true)
            {
                sLogMsg += EmbeddedStrings.ReadInternedString(1386);
            }

            // A fixed prefix goes before the collected fragments; if no flag is set, the prefix is
            // logged on its own.
            string sLogTotal = EmbeddedStrings.ReadInternedString(1401) + sLogMsg;
            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(364), sLogTotal, sLogTotal, EmbeddedStrings.ReadInternedString(1430), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(368), EmbeddedBlob.ReadInt32(372) != 0, ErrorHolder.LastError);
        }
    }
}
