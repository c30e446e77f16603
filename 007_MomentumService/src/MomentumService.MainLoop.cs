/*
 * One pass of the service's periodic work. A lock-guarded flag keeps passes from overlapping. A
 * trigger file under RemotePath causes the export configuration to be reapplied and the license
 * revalidated, and a timed revalidation runs when a check is due. When the pending-check flag
 * matches a stored value, the pass starts the sender and receiver, prepares the service log
 * buffer, and runs the queue, sync, schedule, upload and pending-study steps. Most steps have
 * their own try/catch that logs through WriteLog, so one failure does not stop the rest. Flags
 * written here are fields of the partial class and carry over between passes.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using System.IO;
using System.IO.Pipes;
using PelvoNo;
using MomentumIPC;
using LogicNP.CryptoLicensing;
using System.Data.SqlClient;
using System.Net.Mail;
using MySql.Data.MySqlClient;
using System.Threading.Tasks;
using PelvoNo.Logging;
using System.Security.Cryptography;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Runs one pass of the loop. The object argument is never read. Every log message, stored
        /// flag value, level and event type comes from Holders.EmbeddedStrings or
        /// Holders.EmbeddedBlob at a fixed index, so changing an index changes behaviour, not just
        /// wording.
        /// </summary>
        private void ExecuteMainLoop(object state)
        {
            // Filled only by the out parameter of InitServiceLogBuffer and read straight after
            // that call, to decide whether the one-time IPC event is sent.
            bool isNewConnection = false;
            // Used as the leading text of most messages logged below, so entries from this pass
            // share one prefix.
            string title = Holders.EmbeddedStrings.ReadInternedString(2014);
            string message;
            bool skipRecheck;
            string triggerFile;

            // The test and the write share one lock, so two concurrent callers cannot both get
            // past the guard. A caller that finds the flag set returns at once and skips
            // everything, including the reset at the end.
            lock (SyncLock)
            {
                if (IsSyncPending) { return; }
                // The flag is set from a stored value, and the closing lock block sets it again
                // from a different stored value. Whether a pass blocks other passes therefore
                // depends on those two entries.
                IsSyncPending = Holders.EmbeddedBlob.ReadInt32(520) != 0;
            }

            // Together with IsFileWritable, this decides whether the license is revalidated
            // further down. The failure branch of the trigger-file check can overwrite it.
            skipRecheck = Holders.EmbeddedBlob.ReadInt32(524) != 0;
            // A plain concatenation, so RemotePath must already end with any separator the
            // appended name needs.
            triggerFile = string.Concat(RemotePath, Holders.EmbeddedStrings.ReadInternedString(2041));
            if (File.Exists(triggerFile))
            {
                // Runs on every pass that finds the trigger file, before the license is validated.
                ApplyExportConfiguration();
                if (ValidateLicense())
                {
                    // After a successful validation, four shared flags are reset from stored
                    // values. IsDeleteAfterUpload is true only when stopRequested equals the
                    // stored boolean, so its value depends on whether a stop has been requested.
                    IsCheckPending = Holders.EmbeddedBlob.ReadInt32(528) != 0;
                    IsFileWritable = Holders.EmbeddedBlob.ReadInt32(532) != 0;
                    IsFtpConnected = Holders.EmbeddedBlob.ReadInt32(536) != 0;
                    IsDeleteAfterUpload = stopRequested == (Holders.EmbeddedBlob.ReadInt32(540) != 0);
                }
                else
                {
                    // After a failed validation, skipRecheck is replaced and the failure is
                    // logged. BackupEnabled is passed in the same argument slot that other calls
                    // fill with a stored flag.
                    skipRecheck = Holders.EmbeddedBlob.ReadInt32(544) != 0;
                    message = Holders.EmbeddedStrings.ReadInternedString(2112);
                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(548), message, message, Holders.EmbeddedStrings.ReadInternedString(559), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(552), BackupEnabled, Holders.ErrorHolder.LastError);
                }
                // The trigger file is deleted whichever branch ran, so one file causes one
                // reconfiguration. If the delete fails, the error is swallowed and the file is
                // found again next pass, so configuration and validation repeat.
                try
                {
                    File.Delete(triggerFile);
                }
                catch
                {
                }
            }

            // Revalidation runs here only while the file is not marked writable and no skip is
            // set. ValidateLicense's result is ignored, and IsFileWritable is then set from a
            // stored value either way.
            if (!IsFileWritable && !skipRecheck)
            {
                ValidateLicense();
                IsFileWritable = Holders.EmbeddedBlob.ReadInt32(556) != 0;
            }

            // The timed check applies only while SFTP is connected or a check is pending.
            if (IsSftpConnected || IsCheckPending)
            {
                // TimeSpan(hours, minutes, seconds) is built from three stored values. For
                // example, 1, 30 and 0 would give a 90-minute interval.
                TimeSpan interval = new TimeSpan(Holders.EmbeddedBlob.ReadInt32(560), Holders.EmbeddedBlob.ReadInt32(564), Holders.EmbeddedBlob.ReadInt32(568));
                // The comparison is strict, so an elapsed time exactly equal to the interval waits
                // until a later pass.
                if (DateTime.Now - LastCheckTime > interval)
                {
                    // On success, the pending-check and FTP flags are reset from stored values and
                    // a log entry is written.
                    if (ValidateLicense())
                    {
                        IsCheckPending = Holders.EmbeddedBlob.ReadInt32(572) != 0;
                        IsFtpConnected = Holders.EmbeddedBlob.ReadInt32(576) != 0;
                        message = title + Holders.EmbeddedStrings.ReadInternedString(2227);
                        WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(580), message, message, Holders.EmbeddedStrings.ReadInternedString(2318), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(584), Holders.EmbeddedBlob.ReadInt32(588) != 0, Holders.ErrorHolder.LastError);
                    }
                    else
                    {
                        // Only the failure path stamps LastCheckTime. After a success, whether
                        // this check runs again depends on IsSftpConnected and the IsCheckPending
                        // value just set.
                        LastCheckTime = DateTime.Now;
                    }
                }
            }

            // The main work runs only when IsCheckPending equals a stored boolean. Everything
            // inside sits in one try, whose catch at the end logs anything the inner handlers do
            // not catch.
            if (IsCheckPending == (Holders.EmbeddedBlob.ReadInt32(592) != 0))
            {
                try
                {
                    // Startup checks run only while backup is off.
                    if (!BackupEnabled)
                    {
                        try
                        {
                            // RunStartupChecks is called only when the data source, API key,
                            // database user and password are all non-empty. A null or empty value
                            // in any of them skips it silently, with nothing logged.
                            if (!string.IsNullOrEmpty(DataSourceSetting))
                            {
                                if (!string.IsNullOrEmpty(ApiKey) && !string.IsNullOrEmpty(dbUser) && !string.IsNullOrEmpty(dbPassword))
                                {
                                    RunStartupChecks();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            message = title + Holders.EmbeddedStrings.ReadInternedString(2355) + ex.Message;
                            WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(596), message, message, Holders.EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(600), Holders.EmbeddedBlob.ReadInt32(604) != 0, ex);
                        }
                        // This block was entered with BackupEnabled false, so configuration is
                        // logged only if the flag is true by the time the startup checks have
                        // returned.
                        if (BackupEnabled)
                        {
                            LogConfiguration();
                        }
                    }

                    // Because of short-circuit evaluation, StartSender is attempted only while the
                    // command handler is unbound. A failure logs the sender's last exception
                    // message.
                    if (!IsCommandHandlerBound && !StartSender())
                    {
                        message = Holders.EmbeddedStrings.ReadInternedString(2394) + eventSender.LastExceptionMessage;
                        WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(608), message, message, Holders.EmbeddedStrings.ReadInternedString(2463), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(612), Holders.EmbeddedBlob.ReadInt32(616) != 0, Holders.ErrorHolder.LastError);
                    }

                    if (!IsShuttingDown)
                    {
                        // StartReceiver's result is stored in IsShuttingDown, so once it returns
                        // true the receiver is not started again on later passes.
                        IsShuttingDown = StartReceiver();
                    }

                    // All the remaining work requires BackupEnabled.
                    if (BackupEnabled)
                    {
                        if (!IsEventSenderReady)
                        {
                            // The service log buffer is set up between Thread.BeginCriticalRegion
                            // and Thread.EndCriticalRegion, which tell the host that an abort here
                            // could affect other work in the application domain.
                            Thread.BeginCriticalRegion();
                            // Initialization is retried on every pass until it reports success.
                            // The IPC event below is sent only when that call both succeeds and
                            // reports a new connection, with the same placeholder string in all
                            // three text fields.
                            IsEventSenderReady = dbUtils.InitServiceLogBuffer(LogFilePath, out isNewConnection);
                            if (isNewConnection && IsEventSenderReady)
                            {
                                string noValue = Holders.EmbeddedStrings.ReadInternedString(2478);
                                TrySendIpcEvent(DateTime.Now, (IPCEventType)Holders.EmbeddedBlob.ReadInt32(620), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(624), noValue, noValue, noValue, Holders.ErrorHolder.LastError);
                            }
                            Thread.EndCriticalRegion();
                            if (IsEventSenderReady)
                            {
                                // Success and failure are both logged. On failure, the dialog
                                // presenter is also shown with three stored flags and the log
                                // holder.
                                message = Holders.EmbeddedStrings.ReadInternedString(2523);
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(628), message, message, Holders.EmbeddedStrings.ReadInternedString(2463), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(632), Holders.EmbeddedBlob.ReadInt32(636) != 0, Holders.ErrorHolder.LastError);
                            }
                            else
                            {
                                message = Holders.EmbeddedStrings.ReadInternedString(2576);
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(640), message, message, Holders.EmbeddedStrings.ReadInternedString(2463), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(644), Holders.EmbeddedBlob.ReadInt32(648) != 0, Holders.ErrorHolder.LastError);
                                Holders.DialogPresenter.Show(this, Holders.EmbeddedBlob.ReadInt32(652) != 0, Holders.EmbeddedBlob.ReadInt32(656) != 0, Holders.EmbeddedBlob.ReadInt32(660) != 0, Holders.LogHolder.Log);
                            }
                        }

                        // When a stop has been requested, only the two study-queue steps run:
                        // ProcessStudyQueue2 unconditionally, and ProcessStudyQueue only if
                        // IsHealthy. Otherwise the full sequence below runs.
                        if (stopRequested)
                        {
                            try
                            {
                                ProcessStudyQueue2();
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(2629) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(664), message, message, Holders.EmbeddedStrings.ReadInternedString(2684), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(668), BackupEnabled, ex);
                            }
                            try
                            {
                                if (IsHealthy)
                                {
                                    ProcessStudyQueue();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(2719) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(672), message, message, Holders.EmbeddedStrings.ReadInternedString(2778), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(676), BackupEnabled, ex);
                            }
                        }
                        else
                        {
                            try
                            {
                                // In the normal path, ProcessStudyQueue2 runs only when
                                // IsDeleteAfterUpload is set, and that flag depends on
                                // stopRequested at validation time.
                                if (IsDeleteAfterUpload)
                                {
                                    ProcessStudyQueue2();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(2629) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(680), message, message, Holders.EmbeddedStrings.ReadInternedString(2684), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(684), BackupEnabled, ex);
                            }

                            // Task.Run only queues StartCloudSync on the thread pool and returns.
                            // The pass does not wait for it, so the sync can overlap later steps
                            // and later passes. The catch sees only failures to queue, not
                            // exceptions thrown inside StartCloudSync.
                            if (IsEmailAlertEnabled || IsCompressionEnabled || IsEncryptionEnabled || IsChecksumVerified)
                            {
                                try
                                {
                                    Task.Run(() => StartCloudSync());
                                }
                                catch (Exception ex)
                                {
                                    message = title + Holders.EmbeddedStrings.ReadInternedString(2817) + ex.Message;
                                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(688), message, message, Holders.EmbeddedStrings.ReadInternedString(2890), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(692), BackupEnabled, ex);
                                }
                            }

                            if (IsPolling)
                            {
                                try
                                {
                                    // Same pattern as the cloud sync: StartMaintenance runs in the
                                    // background, and its own exceptions do not reach this catch.
                                    Task.Run(() => StartMaintenance());
                                }
                                catch (Exception ex)
                                {
                                    message = title + Holders.EmbeddedStrings.ReadInternedString(2921) + ex.Message;
                                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(696), message, message, Holders.EmbeddedStrings.ReadInternedString(2982), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(700), BackupEnabled, ex);
                                }
                            }

                            // CheckSchedule and TryScheduledBackup are in separate try blocks, so
                            // a failure while checking the schedule still lets the backup attempt
                            // run.
                            if (IsSyncRequired)
                            {
                                try
                                {
                                    CheckSchedule();
                                }
                                catch (Exception ex)
                                {
                                    message = title + Holders.EmbeddedStrings.ReadInternedString(3025) + ex.Message;
                                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(704), message, message, Holders.EmbeddedStrings.ReadInternedString(3090), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(708), BackupEnabled, ex);
                                }
                                try
                                {
                                    TryScheduledBackup();
                                }
                                catch (Exception ex)
                                {
                                    message = title + Holders.EmbeddedStrings.ReadInternedString(3139) + ex.Message;
                                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(712), message, message, Holders.EmbeddedStrings.ReadInternedString(3224), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(716), BackupEnabled, ex);
                                }
                                // The IPC event is stamped with LastCleanupTime. SetEnabled is
                                // called only if TrySendIpcEvent reports success, so a failed send
                                // leaves state unchanged and the event is tried again on a later
                                // pass while IsDirty and IsSyncRequired stay set.
                                if (IsDirty)
                                {
                                    string eventText = Holders.EmbeddedStrings.ReadInternedString(3271);
                                    if (TrySendIpcEvent(LastCleanupTime, (IPCEventType)Holders.EmbeddedBlob.ReadInt32(720), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(724), Holders.EmbeddedStrings.ReadInternedString(3473), eventText, eventText, Holders.ErrorHolder.LastError))
                                    {
                                        SetEnabled(Holders.EmbeddedBlob.ReadInt32(728) != 0);
                                    }
                                }
                            }

                            // The worker is started only when an archive is queued and the
                            // certificate is valid.
                            if (IsArchiveQueued && IsCertificateValid)
                            {
                                try
                                {
                                    StartWorkerIfReady();
                                }
                                catch (Exception ex)
                                {
                                    string sError = ex.Message;
                                    // When present, the inner exception's message is appended
                                    // after a separator string, so both levels appear in one log
                                    // line.
                                    if (ex.InnerException != null)
                                    {
                                        sError = sError + Holders.EmbeddedStrings.ReadInternedString(270) + ex.InnerException.Message;
                                    }
                                    message = title + Holders.EmbeddedStrings.ReadInternedString(3522) + sError;
                                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(732), message, message, Holders.EmbeddedStrings.ReadInternedString(3605), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(736), BackupEnabled, ex);
                                }
                            }

                            // Uploading needs at least one of the background features above, or
                            // polling, plus a queued archive, a valid file and the mail flag.
                            if (IsEmailAlertEnabled || IsCompressionEnabled || IsEncryptionEnabled || IsChecksumVerified || IsPolling)
                            {
                                if (IsArchiveQueued && IsFileValid && IsMailSent)
                                {
                                    try
                                    {
                                        // CheckUploadLog and RunUpload share one try, so an
                                        // exception from the log check skips the upload for this
                                        // pass.
                                        CheckUploadLog();
                                        RunUpload();
                                    }
                                    catch (Exception ex)
                                    {
                                        string sError = ex.Message;
                                        if (ex.InnerException != null)
                                        {
                                            sError = sError + Holders.EmbeddedStrings.ReadInternedString(270) + ex.InnerException.Message;
                                        }
                                        message = title + Holders.EmbeddedStrings.ReadInternedString(3652) + sError;
                                        WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(740), message, message, Holders.EmbeddedStrings.ReadInternedString(3733), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(744), BackupEnabled, ex);
                                    }
                                }
                            }

                            try
                            {
                                // The normal path also runs ProcessStudyQueue, with the same
                                // message and event indexes as the stop path.
                                if (IsHealthy)
                                {
                                    ProcessStudyQueue();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(2719) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(748), message, message, Holders.EmbeddedStrings.ReadInternedString(2778), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(752), BackupEnabled, ex);
                            }

                            try
                            {
                                // Each remaining step is gated by its own flag and has its own
                                // try, so it runs independently of the steps before it.
                                if (IsUploadPaused)
                                {
                                    HandlePausedUploads();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(3766) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(756), message, message, Holders.EmbeddedStrings.ReadInternedString(3839), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(760), BackupEnabled, ex);
                            }

                            try
                            {
                                if (IsOverwriteAllowed)
                                {
                                    // Pending studies are handled by two separate routines, gated
                                    // by IsOverwriteAllowed and IsRecursiveScan respectively.
                                    ProcessPendingStudies();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(3872) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(764), message, message, Holders.EmbeddedStrings.ReadInternedString(3945), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(768), BackupEnabled, ex);
                            }

                            try
                            {
                                if (IsRecursiveScan)
                                {
                                    ProcessPendingStudies2();
                                }
                            }
                            catch (Exception ex)
                            {
                                message = title + Holders.EmbeddedStrings.ReadInternedString(3978) + ex.Message;
                                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(772), message, message, Holders.EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(776), BackupEnabled, ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything not handled by an inner try, such as a throw from
                    // StartSender, StartReceiver, InitServiceLogBuffer or the IPC sends. The rest
                    // of the pass is skipped, but the reset below still runs.
                    message = title + ex.Message;
                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(780), message, message, Holders.EmbeddedStrings.ReadInternedString(4104), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(784), BackupEnabled, ex);
                }
            }

            // Runs after the guarded block and its catch. An exception from the steps before the
            // guarded block leaves the method without reaching this write, and the early return at
            // the top never reaches it either.
            lock (SyncLock)
            {
                IsSyncPending = Holders.EmbeddedBlob.ReadInt32(792) != 0;
            }
        }
    }
}
