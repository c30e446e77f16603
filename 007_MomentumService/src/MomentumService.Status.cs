/*
 * Keeps backup and restore timestamps in a config table, decides when a scheduled backup is due,
 * and runs backups and restores on the ArchiveWorker background worker. TryScheduledBackup checks
 * the worker, the time window and the database connection before StartOperation records
 * CurrentOperation, resets ArchiveSignal and queues the request. OnWorkerDoWork runs the job as a
 * task and polls it each second so a cancel request reaches the job through a CancellationToken.
 * OnWorkerCompleted2 logs the outcome and, for restores, runs TryAutoRestore and sends an alert,
 * then clears CurrentOperation and sets ArchiveSignal, which CancelWorker waits on.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

using PelvoNo;
using PelvoNo.Database;
using PelvoNo.Logging;
using MomentumIPC;
using MySql.Data.MySqlClient;

namespace MomentumService
{
	public partial class MomentumService : ServiceBase
	{
		private void ReportStatus(DateTime lastBackup)
		{
			// MinValue skips the staleness check, so it is always written, stored as 0.
			if (lastBackup != DateTime.MinValue)
			{
				// A time equal to or older than the cached one is ignored: with 10:00 cached, a
				// call with 09:59 writes nothing.
				if (DateTime.Compare(LastDownloadTime, lastBackup) >= 0)
				{
					return;
				}
			}
			
			// The cache is updated before the database write, so it keeps the new value even if
			// the write throws.
			LastDownloadTime = lastBackup;

			try
			{
				long lastBackupLong = (lastBackup != DateTime.MinValue) ? MomentumTools.DateTimeToUnixSec(lastBackup) : 0;
				dbUtils.ExecuteSql(Defines.UpdateData(
					Defines.STR_MOMENTUM_CONFIG,
					Defines.STR_LAST_BACKUP,
					lastBackupLong));
			}
			catch (Exception ex)
			{
				// A failed write is only logged as non-critical; the caller never sees the
				// exception.
				string logMsg = Defines.CommonLogMessage(LoggingLookupStrings.UpdateLastBackupTimeFail, ex);

				WriteLog(LogLevel.Info, logMsg, logMsg,
					LoggingLookupStrings.SvcLogName,
					MomentumServiceEventType.NonCritical, true, ex);
			}
		}

		/// <summary>
		/// Same stale-check-then-write pattern as ReportStatus, but for LastCleanupTime and the
		/// last-restore column.
		/// </summary>
		private void ReportSecondaryStatus(DateTime lastRestore)
		{
			if (lastRestore != DateTime.MinValue)
			{
				if (DateTime.Compare(LastCleanupTime, lastRestore) >= 0)
				{
					return;
				}
			}
			
			LastCleanupTime = lastRestore;

			try
			{
				long lastRestoreLong = (lastRestore != DateTime.MinValue) ? MomentumTools.DateTimeToUnixSec(lastRestore) : 0;
				dbUtils.ExecuteSql(Defines.UpdateData(
					Defines.STR_MOMENTUM_CONFIG,
					Defines.STR_LAST_RESTORE,
					lastRestoreLong));
			}
			catch (Exception ex)
			{
				string logMsg = Defines.CommonLogMessage(LoggingLookupStrings.UpdateLastRestoreTimeFail, ex);

				WriteLog(LogLevel.Info, logMsg, logMsg,
					LoggingLookupStrings.SvcLogName,
					MomentumServiceEventType.NonCritical, true, ex);
			}
		}

		private void SetEnabled(bool doComputeStartDate)
		{
			// The flag is set in memory first and persisted as 1 or 0.
			IsDirty = doComputeStartDate;

			try
			{
				dbUtils.ExecuteSql(Defines.UpdateData(
					Defines.STR_MOMENTUM_CONFIG,
					Defines.STR_DO_UPDATE_LIC_TIMESTAMP,
					(uint)(doComputeStartDate ? 1 : 0)));
			}
			catch (Exception ex)
			{
				string logMsg = Defines.CommonLogMessage(LoggingLookupStrings.DoUpdateLicTimestampFail, ex);

				WriteLog(LogLevel.Info, logMsg, logMsg,
					LoggingLookupStrings.SvcLogName,
					MomentumServiceEventType.NonCritical, true, ex);
			}
		}

		private bool IsBackupDue()
		{
			DateTime curTime = DateTime.Now;
			TimeSpan timeOfDay = curTime.TimeOfDay;
			// Minutes since midnight, truncated: 02:30:45 gives 150.
			int totalMinutes = (int)timeOfDay.TotalMinutes;

			// Both bounds are exclusive: with QueuedItems 120 and SkippedItems 240, 150 passes but
			// exactly 120 or 240 does not.
			if(totalMinutes > QueuedItems)
			{
				if(totalMinutes < SkippedItems)
				{
					// A run time of MinValue means no run is recorded, so the first check inside
					// the window is due at once.
					if (LastRunTime2.Equals(DateTime.MinValue))
					{
						return true;
					}

					TimeSpan elapsedSinceLastVacuum = curTime.Subtract(LastRunTime2);

					// Elapsed minutes are truncated, so 59.9 minutes counts as 59 against
					// ActiveWorkers.
					if ((int)elapsedSinceLastVacuum.TotalMinutes >= ActiveWorkers)
					{
						return true;
					}
				}
			}

			return false;
		}

		private void TryScheduledBackup()
		{
			// The cheap busy and time checks come before TestDBConn, so the database is only
			// contacted when a backup would start.
			if (!ArchiveWorker.IsBusy)
			{
				if (IsBackupDue())
				{
					if (dbUtils.TestDBConn())
					{
						StartOperation(BackupOperation.DoBackup);
					}
				}
			}
		}

		private MariaDbBackupRet RunMariaDbBackup(CancellationToken cancelToken)
		{
			if (!BackupEnabled)
			{
				// Returns without creating a backup, with a result built from true.
				return new MariaDbBackupRet(true);
			}

			return momentumTools.CreateMariaDbBackup(
				DbServer,
				dbUser,
				dbPassword,
				BackupFolder, 
				BackupRetainCount, 
				BackupRetainDays, 
				cancelToken);
		}

		private void StartOperation(BackupOperation request)
		{
			if (request == BackupOperation.Unknown )
			{
				return;
			}

			// Restores are not blocked by BackupEnabled; only backups are.
			if ((request == BackupOperation.DoBackup) && !BackupEnabled)
			{
				return;
			}

			if(ArchiveWorker.IsBusy)
			{
				return;
			}

			// Stored before the run so the completion handler can tell which job failed when no
			// result is available.
			CurrentOperation = request;

			// Reset before the worker starts, so a CancelWorker call blocks until the completion
			// handler sets the signal.
			bool status = ArchiveSignal.Reset();

			ArchiveWorker.RunWorkerAsync(request);
		}

		private void CancelWorker()
		{
			if (!ArchiveWorker.IsBusy)
			{
				return;
			}

			ArchiveWorker.CancelAsync();
			
			// Blocks the calling thread until OnWorkerCompleted2 sets ArchiveSignal; returns at
			// once when the worker is idle.
			bool status = ArchiveSignal.WaitOne();
		}

		private void OnWorkerDoWork(
			object sender, 
			DoWorkEventArgs args)
		{
			// A null argument ends the run with no result.
			if ((args.Argument == null))
			{
				return;
			}

			BackupOperation requestType = (BackupOperation)args.Argument;

			// A new token source per run, so an earlier cancellation cannot affect this job.
			CancellationTokenSource cancelSource = new CancellationTokenSource();
			CancellationToken cancelToken = cancelSource.Token;

			if(requestType == BackupOperation.DoBackup)
			{
				Task<MariaDbBackupRet> backupTask = Task.Run(() => RunMariaDbBackup(cancelToken));

				// Wait(1000) returns true once the task ends, so the loop wakes about once a
				// second to check for a cancel request.
				while ((!backupTask.Wait(1000))
					&&
					(!backupTask.IsCompleted))
				{
					// The worker's cancel request is forwarded to the token only once.
					if (ArchiveWorker.CancellationPending && !cancelSource.IsCancellationRequested)
					{
						cancelSource.Cancel();
					}
				}

				// If the task faulted, Result throws, and the worker passes that exception to the
				// completion handler as Error.
				args.Result = backupTask.Result;
			}
			else if(requestType == BackupOperation.DoRestore)
			{
				Task<MariaDbRestoreRet> restoreTask = Task.Run(() => RunMariaDbRestore(cancelToken));

				while ((!restoreTask.Wait(1000))
					&&
					(!restoreTask.IsCompleted))
				{
					if (ArchiveWorker.CancellationPending && !cancelSource.IsCancellationRequested)
					{
						cancelSource.Cancel();
					}
				}

				args.Result = restoreTask.Result;
			}
		}

		private void OnWorkerCompleted2(
			object sender,
			RunWorkerCompletedEventArgs args)
		{
			// When Error is set, reading Result would throw, so the stored CurrentOperation
			// decides the branch; otherwise the result type does.
			BackupOperation request = (args.Error != null)
				? CurrentOperation
				: ((args.Result is MariaDbRestoreRet) ? BackupOperation.DoRestore : BackupOperation.DoBackup);
			string logVerbose = Defines.SpContextInfo;
			string logMsg = logVerbose;

			LogLevel logLevel = LogLevel.Info;

			if (request == BackupOperation.DoBackup)
			{
				if (args.Error != null)
				{
					logLevel = LogLevel.Error;
					logMsg = Defines.CommonLogMessage(logVerbose, args.Error);
				}
				else
				{
					MariaDbBackupRet retVal = (MariaDbBackupRet)args.Result;
					if (retVal.Success)
					{
						// The scheduled time is only advanced after a successful backup, so a
						// failed one stays due.
						SetScheduledTime(DateTime.Now);

						logMsg = Defines.SvcLogMessage(logVerbose, retVal.CreatedBackupPath);
					}
					else
					{
						logLevel = LogLevel.Error;
						logMsg = Defines.VerboseLogMessage(logMsg, LoggingLookupStrings.BackupFailedStr);
					}

					// The job's own log is written before the summary line below.
					WriteLog(retVal.Log, MomentumServiceEventType.Critical, false);
				}

				WriteLog(logLevel, logMsg, logMsg, LoggingLookupStrings.BackupResultLogger, MomentumServiceEventType.Critical, true, args.Error);
			}
			else if (request == BackupOperation.DoRestore)
			{
				bool autoRestoreDone;
				bool autoRestoreError;
				string alertTitle;
				string alertBody;

				if (args.Error != null)
				{
					logLevel = LogLevel.Error;
					logMsg = Defines.CommonLogMessage(logVerbose, args.Error);
				}
				else
				{
					MariaDbRestoreRet retVal = (MariaDbRestoreRet)args.Result;
					// After a thrown restore this is left unchanged and still steers the message
					// choice further down.
					IsStartPending = retVal.Success;

					if (IsStartPending)
					{
						logMsg = Defines.VerboseLogMessage(logMsg, LoggingLookupStrings.RestoreSuccess);
					}
					else
					{
						logMsg = Defines.VerboseLogMessage(logMsg, LoggingLookupStrings.RestoreFailure);
					}

					WriteLog(retVal.Log, MomentumServiceEventType.Critical, false);
				}

				WriteLog(logLevel, logMsg, logMsg, LoggingLookupStrings.RestoreResultLogger, MomentumServiceEventType.Critical, true, args.Error);

				// Whether an automatic restore ran, and whether it failed, picks one of three
				// message and alert sets.
				TryAutoRestore(out autoRestoreDone, out autoRestoreError);

				if (autoRestoreDone)
				{
					if (autoRestoreError)
					{
						logLevel = LogLevel.Error;
						logMsg = logVerbose + LoggingLookupStrings.AutoRestoreErrorMsg;
						alertTitle = LoggingLookupStrings.AutoRestoreErrorTitle;
						alertBody = LoggingLookupStrings.AutoRestoreErrorBody;
					}
					else
					{
						logLevel = LogLevel.Info;
						if (IsStartPending)
						{
							logMsg = logVerbose + LoggingLookupStrings.AutoRestoreSuccessMsg;
							alertTitle = LoggingLookupStrings.RestoreSuccessTitle;
							alertBody = LoggingLookupStrings.AutoRestoreSuccessBody;
						}
						else
						{
							logMsg = logVerbose + LoggingLookupStrings.AutoRestoreFailureMsg;
							alertTitle = LoggingLookupStrings.RestoreFailureTitle;
							alertBody = LoggingLookupStrings.AutoRestoreFailureBody;
						}
					}
				}
				else
				{
					logLevel = LogLevel.Info;
					if (IsStartPending)
					{
						logMsg = logVerbose + LoggingLookupStrings.ManualRestoreSuccessMsg;
						alertTitle = LoggingLookupStrings.RestoreSuccessTitle;
						alertBody = LoggingLookupStrings.ManualRestoreSuccessBody;
					}
					else
					{
						logMsg = logVerbose + LoggingLookupStrings.ManualRestoreFailureMsg;
						alertTitle = LoggingLookupStrings.RestoreFailureTitle;
						alertBody = LoggingLookupStrings.ManualRestoreFailureBody;
					}
				}

				WriteLog(logLevel, logMsg, logMsg, LoggingLookupStrings.RestoreResultLogger, MomentumServiceEventType.Critical, true, args.Error);

				// The most recent database-server log entry is attached to the alert.
				MomLog restoreLog = dbUtils.GetRecentServiceLog(SvcLogType.DatabaseServer, 1, false, false, true);
				momentumTools.SendEmailedErrorLog(
					ServiceName + LoggingLookupStrings.NotificationTitleSeparator + alertTitle,
					alertBody,
					restoreLog,
					false);
			}

			// Runs for every branch, so ArchiveSignal is always set and a waiting CancelWorker is
			// released.
			CurrentOperation = BackupOperation.Unknown;

			bool status = ArchiveSignal.Set();
		}
	}
}
