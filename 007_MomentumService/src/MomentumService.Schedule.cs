/*
 * Runs the service's schedule checks for archive downloads, upload syncs and cleanup, and handles
 * completion of the background archive worker. CheckSchedule calls EvaluateSchedule, which asks
 * momentumTools for the last download, upload and cleanup dates, stores the changed ones and
 * updates status. It then may launch an upload-sync command and start the worker through
 * StartWorker. TryAutoRestore runs the same evaluation and, when a start is pending without a
 * valid backup date, checks the backup file and records a scheduled time. SetScheduledTime and
 * SetLastStartDate update a field first and then write the value to the registry.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using Holders;
using PelvoNo.Logging;
using PelvoNo.Database;
using PelvoNo;
using PelvoNo.Constants;
using MomentumIPC;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Runs when ArchiveWorker finishes. It logs when SingletonHolder147 accepts the event
        /// args, then logs the worker's result text, and finally records LastRunTime and refreshes
        /// the dialog through DialogPresenter.
        /// </summary>
        private void OnWorkerCompleted(object omsg_objSender, RunWorkerCompletedEventArgs omsg_objArgs)
        {
            string strLog;

            if (SingletonHolder147.Call(omsg_objArgs))
            {
                strLog = EmbeddedStrings.ReadInternedString(23821);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8372), strLog, strLog, EmbeddedStrings.ReadInternedString(3605), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8376), EmbeddedBlob.ReadInt32(8380) != 0, ErrorHolder.LastError);
            }

            // Any exception while reading the result or writing those logs is caught here and
            // logged, so LastRunTime and the dialog refresh below still run.
            try
            {
                // A result that SftpDownloadThreadDataAs cannot convert yields null and skips both
                // result logs.
                SFTPDownload_ThreadData objData = SftpDownloadThreadDataAs.As(SingletonHolder034.Call(omsg_objArgs));
                if (objData != null)
                {
                    // Success and error texts are normalized and checked separately, so a run can
                    // write a success entry, an error entry, both, or neither.
                    string strSuccessLog = StringNormalizer.Call(objData.strSuccessLog);
                    if (!SingletonHolder107.Invoke(strSuccessLog))
                    {
                        strLog = Concat.Invoke(EmbeddedStrings.ReadInternedString(23876), strSuccessLog);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8384), strLog, strLog, EmbeddedStrings.ReadInternedString(23931), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8388), EmbeddedBlob.ReadInt32(8392) != 0, ErrorHolder.LastError);
                    }
                    string strErrorLog = StringNormalizer.Call(objData.strErrorLog);
                    if (!SingletonHolder107.Invoke(strErrorLog))
                    {
                        strLog = Concat.Invoke(EmbeddedStrings.ReadInternedString(23976), strErrorLog);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8396), strLog, strLog, EmbeddedStrings.ReadInternedString(3605), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8400), EmbeddedBlob.ReadInt32(8404) != 0, ErrorHolder.LastError);
                    }
                }
            }
            catch (Exception objException)
            {
                strLog = Concat.Invoke(EmbeddedStrings.ReadInternedString(24027), SingletonHolder109.Call(objException));
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8408), strLog, strLog, EmbeddedStrings.ReadInternedString(3605), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8412), EmbeddedBlob.ReadInt32(8416) != 0, objException);
            }

            LastRunTime = InstanceHolder19.Invoke();
            DialogPresenter.Invoke(this, EmbeddedBlob.ReadInt32(8420) != 0, EmbeddedBlob.ReadInt32(8424) != 0, EmbeddedBlob.ReadInt32(8428) != 0, LogHolder.Log);
        }

        private void CheckSchedule()
        {
            // Does nothing unless a download is marked running and ArchiveWorker is idle, so no
            // second operation starts while one is in progress.
            if (!IsDownloadRunning || WorkerBusyCheck.Call(ArchiveWorker)) { return; }

            string strLog;
            bool bLastBackupDateValid, bUploadSyncSuggested;
            // EvaluateSchedule also updates stored dates and status as a side effect, so it runs
            // even when neither flag ends up set.
            EvaluateSchedule(out bLastBackupDateValid, out bUploadSyncSuggested);
            // Both branches can run in one call; the upload-sync command is handed off before the
            // worker starts.
            if (bUploadSyncSuggested)
            {
                string strMySQLDBProgramDataPath = EmbeddedStrings.ReadInternedString(24116);
                // The command is built by appending a fixed string to the data path, and the full
                // command is logged before it is run.
                string strCommand = Concat.Invoke(strMySQLDBProgramDataPath, EmbeddedStrings.ReadInternedString(24189));
                strLog = Concat.Invoke(EmbeddedStrings.ReadInternedString(24397), strCommand);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8432), strLog, strLog, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8436), EmbeddedBlob.ReadInt32(8440) != 0, ErrorHolder.LastError);

                MomLog objMomLog = MomLogFactory.Call(dbUtils, (SvcLogType)EmbeddedBlob.ReadInt32(8444), EmbeddedBlob.ReadInt32(8448), EmbeddedBlob.ReadInt32(8452) != 0, EmbeddedBlob.ReadInt32(8456) != 0, EmbeddedBlob.ReadInt32(8460) != 0);
                // The first argument joins the path from SingletonHolder035 for this service and
                // the data path with a separator string, and objMomLog is passed along for the
                // command's logging.
                InstanceHolder94.Call(momentumTools, SingletonHolder093.Invoke(SingletonHolder035.Invoke(this), EmbeddedStrings.ReadInternedString(270), strMySQLDBProgramDataPath), strCommand, objMomLog, EmbeddedBlob.ReadInt32(8464) != 0);
            }
            if (bLastBackupDateValid)
            {
                strLog = EmbeddedStrings.ReadInternedString(24440);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8468), strLog, strLog, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8472), EmbeddedBlob.ReadInt32(8476) != 0, ErrorHolder.LastError);
                StartWorker();
            }
        }

        private void StartWorker()
        {
            // Repeats the busy check so the worker is never started twice, whatever the caller has
            // checked.
            if (WorkerBusyCheck.Call(ArchiveWorker)) { return; }

            // IsStartPending is set before StartOperation is called, so code run by that operation
            // sees the updated flag.
            IsStartPending = EmbeddedBlob.ReadInt32(8480) != 0;
            StartOperation((BackupOperation)EmbeddedBlob.ReadInt32(8484));
        }

        /// <summary>
        /// Both out flags come straight from momentumTools. The dates are only stored when
        /// InstanceHolder97 accepts them against the current field, and a cleared flag resets the
        /// matching value to DateTime.MinValue.
        /// </summary>
        private void EvaluateSchedule(out bool bLastBackupDateValid, out bool bUploadSyncSuggested)
        {
            DateTime dtLastDownload, dtLastUpload;
            InstanceHolder56.Call(momentumTools, out bLastBackupDateValid, out bUploadSyncSuggested, out dtLastDownload, out dtLastUpload);
            if (bUploadSyncSuggested)
            {
                if (InstanceHolder97.Invoke(dtLastUpload, LastUploadTime))
                {
                    SetLastStartDate(dtLastUpload);
                }
            }
            else
            {
                SetLastStartDate(DateTime.MinValue);
            }
            if (bLastBackupDateValid)
            {
                if (InstanceHolder97.Invoke(dtLastDownload, LastDownloadTime))
                {
                    ReportStatus(dtLastDownload);
                }
            }
            else
            {
                ReportStatus(DateTime.MinValue);
            }

            string strLog;
            // Starts from a flag read from EmbeddedBlob and keeps that value unless the branch
            // below replaces it.
            bool bCleanupDateValid = EmbeddedBlob.ReadInt32(8488) != 0;
            DateTime dtLastCleanup = default(DateTime);
            // The cleanup date is read only when neither an upload sync nor a valid backup date
            // was reported.
            if (!bUploadSyncSuggested && !bLastBackupDateValid)
            {
                bCleanupDateValid = CleanupTimeReader.Call(momentumTools, ref dtLastCleanup);
                if (bCleanupDateValid)
                {
                    if (InstanceHolder97.Invoke(dtLastCleanup, LastCleanupTime))
                    {
                        ReportSecondaryStatus(dtLastCleanup);
                        // Enabled state is changed only while there are no unsaved changes, so
                        // pending edits are not overridden.
                        if (!IsDirty)
                        {
                            SetEnabled(EmbeddedBlob.ReadInt32(8492) != 0);
                        }
                    }
                    else
                    {
                        // A valid cleanup date that InstanceHolder97 rejects against
                        // LastCleanupTime replaces the flag with another EmbeddedBlob value, which
                        // decides whether the summary below is logged.
                        bCleanupDateValid = EmbeddedBlob.ReadInt32(8496) != 0;
                    }
                }
                else
                {
                    ReportSecondaryStatus(DateTime.MinValue);
                }
            }
            if (bCleanupDateValid)
            {
                string[] strParts = StringArrayFactory.Create(EmbeddedBlob.ReadInt32(8500));
                strParts[EmbeddedBlob.ReadInt32(8504)] = EmbeddedStrings.ReadInternedString(24604);
                // Formats the LastCleanupTime field rather than the local dtLastCleanup, so the
                // log shows whatever the field holds here.
                strParts[EmbeddedBlob.ReadInt32(8508)] = DateFormatter.Invoke(ref LastCleanupTime);
                strParts[EmbeddedBlob.ReadInt32(8512)] = EmbeddedStrings.ReadInternedString(24770);
                strParts[EmbeddedBlob.ReadInt32(8516)] = SingletonHolder084.Invoke();
                strParts[EmbeddedBlob.ReadInt32(8520)] = EmbeddedStrings.ReadInternedString(24775);
                // Five parts are placed at slots read from EmbeddedBlob and joined into one log
                // message.
                strLog = ArrayJoiner.Invoke(strParts);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8524), strLog, strLog, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8528), EmbeddedBlob.ReadInt32(8532) != 0, ErrorHolder.LastError);
            }
        }

        /// <summary>
        /// Returns at once with bEnabled false when InstanceHolder63 reports the feature is off;
        /// bRestoreStarted keeps its initial value unless every check below passes.
        /// </summary>
        private void TryAutoRestore(out bool bEnabled, out bool bRestoreStarted)
        {
            bEnabled = InstanceHolder63.Invoke();
            bRestoreStarted = EmbeddedBlob.ReadInt32(8536) != 0;
            if (!bEnabled) { return; }

            bool bLastBackupDateValid, bUploadSyncSuggested;
            EvaluateSchedule(out bLastBackupDateValid, out bUploadSyncSuggested);
            // Only a pending start with no valid backup date continues, and only when the database
            // is reachable through dbUtils.
            if (IsStartPending && !bLastBackupDateValid)
            {
                if (DatabaseAvailable.Call(dbUtils))
                {
                    // Only logs when the backup file is missing; the scheduled time is still
                    // recorded and bRestoreStarted still set either way.
                    EnsureBackupFile();
                    SetScheduledTime(InstanceHolder19.Invoke());
                    bRestoreStarted = EmbeddedBlob.ReadInt32(8540) != 0;
                }
            }
        }

        private MariaDbRestoreRet RunMariaDbRestore(CancellationToken omsg_objCancelToken)
        {
            // Passes the current message, database credentials, backup folder and retention
            // settings unchanged, along with the token so the call can be cancelled.
            return SingletonHolder116.Call(momentumTools, LastMessage, dbUser, dbPassword, BackupFolder, BackupRetainCount, BackupRetainDays, omsg_objCancelToken);
        }

        private void EnsureBackupFile()
        {
            // Logs only when BackupFileExists returns false. That method already writes its own
            // detailed entry, so this adds a second, summary entry.
            if (!BackupFileExists(EmbeddedStrings.ReadInternedString(24921)))
            {
                string strLog = EmbeddedStrings.ReadInternedString(24994);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8544), strLog, strLog, EmbeddedStrings.ReadInternedString(25154), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8548), EmbeddedBlob.ReadInt32(8552) != 0, ErrorHolder.LastError);
            }
        }

        private bool BackupFileExists(string strFileName)
        {
            string strLog = EmbeddedStrings.ReadInternedString(25193);
            // The file is only looked up when RemotePath passes the SingletonHolder107 check and
            // the directory exists; otherwise the missing-location entry below is written.
            if (!SingletonHolder107.Invoke(RemotePath) && DirectoryExists.Invoke(RemotePath))
            {
                // Builds the path from RemotePath, a separator string and the file name.
                string strFilePath = SingletonHolder093.Invoke(RemotePath, EmbeddedStrings.ReadInternedString(767), strFileName);
                if (SingletonHolder094.Invoke(strFilePath))
                {
                    return EmbeddedBlob.ReadInt32(8636) != 0;
                }
                string[] strData = StringArrayFactory.Create(EmbeddedBlob.ReadInt32(8556));
                strData[EmbeddedBlob.ReadInt32(8560)] = strLog;
                strData[EmbeddedBlob.ReadInt32(8564)] = EmbeddedStrings.ReadInternedString(25232);
                strData[EmbeddedBlob.ReadInt32(8568)] = strFilePath;
                strData[EmbeddedBlob.ReadInt32(8572)] = EmbeddedStrings.ReadInternedString(270);
                // Adds the global last error message, so the log shows why the file check failed.
                strData[EmbeddedBlob.ReadInt32(8576)] = Globals.strLastErrorMessage;
                string strLog2 = ArrayJoiner.Invoke(strData);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8580), strLog2, strLog2, strLog, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8584), EmbeddedBlob.ReadInt32(8588) != 0, ErrorHolder.LastError);
                return EmbeddedBlob.ReadInt32(8592) != 0;
            }
            string[] strMissing = StringArrayFactory.Create(EmbeddedBlob.ReadInt32(8596));
            strMissing[EmbeddedBlob.ReadInt32(8600)] = strLog;
            strMissing[EmbeddedBlob.ReadInt32(8604)] = EmbeddedStrings.ReadInternedString(25279);
            // Names the image directory and the requested file, so the log shows what could not be
            // found.
            strMissing[EmbeddedBlob.ReadInt32(8608)] = ImageDirectory.Invoke();
            strMissing[EmbeddedBlob.ReadInt32(8612)] = EmbeddedStrings.ReadInternedString(25342);
            strMissing[EmbeddedBlob.ReadInt32(8616)] = strFileName;
            string strMol8 = ArrayJoiner.Invoke(strMissing);
            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8620), strMol8, strMol8, strLog, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8624), EmbeddedBlob.ReadInt32(8628) != 0, ErrorHolder.LastError);
            return EmbeddedBlob.ReadInt32(8632) != 0;
        }

        private void SetScheduledTime(DateTime dtScheduledTime)
        {
            // The field is updated before the registry write, so a failed write leaves memory and
            // registry out of step until the next call.
            LastRunTime2 = dtScheduledTime;
            try
            {
                // Stores the time under fixed registry key and value names, converted to a number
                // by InstanceHolder52.
                RegistryWriter.Invoke(EmbeddedStrings.ReadInternedString(10928), EmbeddedStrings.ReadInternedString(14712), EmbeddedStrings.ReadInternedString(15022), InstanceHolder52.Invoke(ref LastRunTime2));
            }
            catch (Exception ex)
            {
                // Registry failures are logged and not rethrown, so scheduling continues.
                string strMol = Concat.Invoke(EmbeddedStrings.ReadInternedString(25391), SingletonHolder109.Call(ex));
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8640), strMol, strMol, EmbeddedStrings.ReadInternedString(25557), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8644), EmbeddedBlob.ReadInt32(8648) != 0, ex);
            }
        }

        private void SetLastStartDate(DateTime dtLastStartDate)
        {
            // Skips the field update and the registry write when SingletonHolder143 accepts the
            // date against DateTime.MinValue and it equals LastUploadTime.
            if (SingletonHolder143.Invoke(dtLastStartDate, DateTime.MinValue))
            {
                if (DateEquals.Invoke(dtLastStartDate, LastUploadTime))
                {
                    return;
                }
            }
            LastUploadTime = dtLastStartDate;
            try
            {
                // Writes the converted date when InstanceHolder97 accepts it against
                // DateTime.MinValue, and otherwise writes a fixed number read from EmbeddedBlob.
                long msg = InstanceHolder97.Invoke(dtLastStartDate, DateTime.MinValue) ? InstanceHolder52.Invoke(ref dtLastStartDate) : EmbeddedBlob.ReadInt32(8652);

                RegistryWriter.Invoke(EmbeddedStrings.ReadInternedString(10928), EmbeddedStrings.ReadInternedString(14712), EmbeddedStrings.ReadInternedString(15063), msg);
            }
            catch (Exception ex)
            {
                string strMol2 = Concat.Invoke(EmbeddedStrings.ReadInternedString(25602), SingletonHolder109.Call(ex));
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(8656), strMol2, strMol2, EmbeddedStrings.ReadInternedString(25557), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(8660), EmbeddedBlob.ReadInt32(8664) != 0, ex);
            }
        }
    }
}
