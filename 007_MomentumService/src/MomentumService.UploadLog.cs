/*
 * Deletes upload-log rows already marked as uploaded, and schedules and runs an SFTP download on a
 * BackgroundWorker. StartWorkerIfReady checks the stop flag and the required settings, then calls
 * QueueDownloadRequest. That method enforces a minimum interval between runs, loads an optional
 * private key, fills the shared DownloadThreadData and starts the worker. DoDownloadWork runs on
 * the worker thread and collects successes and errors into text logs on that same object. It
 * signals DownloadSignal when it ends, and StopWorker waits on that signal after requesting
 * cancellation.
 */
using MomentumIPC;
using PelvoNo;
using PelvoNo.Model;
using PelvoNo.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace MomentumService
{
	public partial class MomentumService : ServiceBase
	{
		/// <summary>
		/// Deletes every upload-log row whose Uploaded flag is true (sent) and saves once. Returns false
		/// on a missing connection string or an unexpected failure; a validation failure is only
		/// logged and still returns true.
		/// </summary>
		private bool CheckUploadLog()
		{
			bool retVal = true;
			string strSummary = Helper.ASSEMBLY_NAME;
			// intentStr is updated before each step, so the catch blocks can prefix the logged
			// message with the step that failed.
			string intentStr = string.Empty;
			try
			{
				intentStr = "Retrieving configuration information for this device from the configuration file.";
				string connectionString = BuildConnectionString();
				if (string.IsNullOrWhiteSpace(connectionString))
					return false;
				using (dicomimagesEntities ctx = PelvoNo.Constants.Globals.GetMomentumContext(connectionString))
				{
					intentStr = "Checking the upload status of the log.";
					DbSet<sftpuploadlog> x = ctx.sftpuploadlogs;
					IQueryable<sftpuploadlog> notuploaded = x.Where(u => u.Uploaded == true);
					if (notuploaded != null)
					{
						intentStr = "Deleting rows with true upload status in the upload log";
						// Each Remove only marks the row as deleted in the context; nothing
						// reaches the database until the single SaveChanges below.
						foreach (sftpuploadlog element in notuploaded)
						{
							sftpuploadlog otherElement = ctx.sftpuploadlogs.Remove(element);
						}
						intentStr = "Saving the log to the database";
						int result = ctx.SaveChanges();
					}
				}
			}
			catch (DbEntityValidationException e)
			{
				foreach (DbEntityValidationResult eve in e.EntityValidationErrors)
				{
					// One error entry is written per invalid entity, then one per property error;
					// only the property entries carry the exception.
					string ss = string.Concat(strSummary, intentStr, " ", string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:", eve.Entry.Entity.GetType().Name, eve.Entry.State.ToString()));
					WriteLog(LogLevel.Error, ss, ss, "DB", MomentumServiceEventType.DB, true, null);
					foreach (DbValidationError ve in eve.ValidationErrors)
					{
						ss = string.Format("- Property: \"{0}\", Error: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
						WriteLog(LogLevel.Error, ss, ss, "DB", MomentumServiceEventType.DB, true, e);
					}
				}
			}
			catch (Exception ex)
			{
				retVal = false;
				string msg2 = string.Concat(strSummary, intentStr, " ", StringHelpers.GetExceptionDetailsString(ex));
				WriteLog(LogLevel.Error, msg2, msg2, "DB", MomentumServiceEventType.DB, true, ex);
			}
			return retVal;
		}

		private void StartWorkerIfReady()
		{
			string intentStr = nameof(StartWorkerIfReady) + " => ";
			if (stopRequested)
				return;
			// && binds tighter than ||, so this returns when LastStatus or CurrentJobId is blank,
			// or when CurrentFileName and TargetPath are both blank.
			if (string.IsNullOrWhiteSpace(LastStatus) || string.IsNullOrWhiteSpace(CurrentJobId) || string.IsNullOrWhiteSpace(CurrentFileName) && string.IsNullOrWhiteSpace(TargetPath))
				return;
			if (DownloadWorker.IsBusy)
			{
				// The trace message is written only while the scheduler runs; either way, a busy
				// worker means this call does nothing.
				if (IsSchedulerRunning)
				{
					string ss2 = string.Concat(intentStr, "The SFTP background worker is busy. Not downloading any logs at this time.");
					WriteLog(LogLevel.Trace, ss2, ss2, Settings.Default.EventLogSource, MomentumServiceEventType.Information, false, null);
				}
				return;
			}
			QueueDownloadRequest();
		}

		private void QueueDownloadRequest(bool deleteFiles = true)
		{
			string intentStr = nameof(QueueDownloadRequest) + " => ";
			if (DownloadWorker.IsBusy)
			{
				if (IsStopRequested)
				{
					string msg2 = string.Concat(intentStr, "The SFTP background worker is busy so could not download the folders.");
					WriteLog(LogLevel.Trace, msg2, msg2, Settings.Default.EventLogSource, MomentumServiceEventType.Information, false, null);
				}
				return;
			}
			// PendingCount is used as a minimum gap in seconds since LastRunTime: with 60 and a
			// last run 45 seconds ago, the request is dropped.
			TimeSpan diffInSec = TimeSpan.FromSeconds(PendingCount);
			if (DateTime.Now - LastRunTime < diffInSec)
				return;
			// When a file exists at SourcePath, its bytes are copied into a new MemoryStream used
			// as the private key; otherwise key use is switched off and any earlier key stream is
			// disposed.
			if (File.Exists(SourcePath))
			{
				DownloadThreadData.Params.UsingPrivateKey = true;
				DownloadThreadData.Params.PrivateKey = new MemoryStream();
				try
				{
					new FileStream(SourcePath, FileMode.Open, FileAccess.Read).CopyTo(DownloadThreadData.Params.PrivateKey);
				}
				catch
				{
					DownloadThreadData.Params.PrivateKey.Dispose();
					DownloadThreadData.Params.PrivateKey = null;
				}
			}
			else
			{
				DownloadThreadData.Params.UsingPrivateKey = false;
				if (DownloadThreadData.Params.PrivateKey != null)
				{
					DownloadThreadData.Params.PrivateKey.Dispose();
					DownloadThreadData.Params.PrivateKey = null;
				}
			}
			// DownloadThreadData is one shared object whose fields are overwritten for each run
			// and handed to the worker, which is why the busy check comes first.
			DownloadThreadData.Params.Host = LastStatus;
			DownloadThreadData.Params.Port = ErrorCount;
			DownloadThreadData.Params.User = CurrentJobId;
			DownloadThreadData.Params.Pass = TargetPath;
			DownloadThreadData.ExtensionToGet = BackupPath;
			DownloadThreadData.ServerSourcePath = ReportPath;
			DownloadThreadData.LocalDestPath = ConfigPath;
			DownloadThreadData.LocalIntermediaryPath = StatePath;
			DownloadThreadData.bDeleteFiles = deleteFiles;
			DownloadWorker.RunWorkerAsync(DownloadThreadData);
		}

		private void StopWorker()
		{
			if (DownloadWorker.IsBusy)
			{
				// CancelAsync only requests cancellation; WaitOne then blocks the caller until
				// DoDownloadWork sets DownloadSignal at its end.
				DownloadWorker.CancelAsync();
				bool ok = DownloadSignal.WaitOne();
			}
		}

		private void DoDownloadWork(object sender, DoWorkEventArgs e)
		{
			SFTPDownload_ThreadData inputParam = (SFTPDownload_ThreadData)e.Argument;
			string errmsg = string.Empty;
			List<string> allSuccesses = new List<string>();
			List<string> allErrors = new List<string>();
			e.Result = null;
			// Resetting here makes a StopWorker call during this run wait for the Set at the end
			// of this method.
			bool workerResetEvent = DownloadSignal.Reset();
			try
			{
				// Exceptions are caught so the result handling and the Set below still run; an
				// escaping exception would leave StopWorker blocked.
				MomentumTools.DownloadFilesViaSFTP(inputParam.Params, out allSuccesses, out errmsg, inputParam.LocalDestPath, inputParam.LocalIntermediaryPath, inputParam.ExtensionToGet, inputParam.ServerSourcePath, inputParam.bDeleteFiles, e);
			}
			catch (Exception ex)
			{
				string msg2 = string.Concat(" Unknown Error: ", StringHelpers.GetExceptionDetailsString(ex));
				allErrors.Add(msg2);
			}
			if (!string.IsNullOrWhiteSpace(errmsg))
			{
				// A multi-line errmsg becomes one error entry per line and drops empty lines, so
				// two messages separated by a blank line give two entries.
				if (errmsg.Contains(Environment.NewLine))
					allErrors.AddRange(errmsg.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
				else
					allErrors.Add(errmsg);
			}
			if (allSuccesses.Count > 0)
				inputParam.strSuccessLog = string.Join(Environment.NewLine, allSuccesses.ToArray());
			else
				inputParam.strSuccessLog = string.Empty;
			if (allErrors.Count > 0)
				inputParam.strErrorLog = string.Join(Environment.NewLine, allErrors.ToArray());
			else
				inputParam.strErrorLog = string.Empty;
			// The filled object reaches the worker's completion handler through e.Result, with
			// both logs set to empty strings rather than null when nothing was recorded.
			e.Result = inputParam;
			DownloadSignal.Set();
		}
	}
}
