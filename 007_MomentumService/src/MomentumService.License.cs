/*
 * Handles license checks and logging setup for the service. The two heartbeat handlers respond to
 * a floating-license ILLEGAL_DUPLICATION result. Each builds a warning from the event's exception
 * and its inner exception, logs it and resets the shared IsSftpConnected and IsCheckPending flags
 * from EmbeddedBlob values. ValidateLicense runs CryptoLicenseValidator, copies the returned
 * feature flags into service fields when it succeeds, and logs a restored or invalid license, with
 * IsCheckPending carrying the previous outcome between calls. InitLog4Net and StopLog4Net create
 * and tear down the static log; the null check on log decides whether either does any work.
 */
using Holders;
using log4net;
using log4net.Appender;
using log4net.Config;
using LogicNP.CryptoLicensing;
using MomentumIPC;
using PelvoNo.Licensing;
using PelvoNo.Logging;
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace MomentumService
{
	public partial class MomentumService : ServiceBase
	{
		public void MyCustomFloatingHeartBeatHandler(object sender, EventArgs ea)
		{
			// The cast throws InvalidCastException when ea is any other EventArgs type.
			CryptoLicenseFloatingHeartBeatEventArgs cryptoLicenseFloatingHeartBeatEventArgs = (CryptoLicenseFloatingHeartBeatEventArgs)ea;
			if (cryptoLicenseFloatingHeartBeatEventArgs.Result == CryptoLicenseFloatingHeartBeatResult.ILLEGAL_DUPLICATION)
			{
				string text = "Excessive concurrent licenses in use";
				if (cryptoLicenseFloatingHeartBeatEventArgs.Exception != null)
				{
					// The exception's Message is reported as the license ID and the inner
					// exception's Message as custom data, so with both present the text spans
					// three lines.
					text = string.Format("{0}\nLicense ID: {1}", text, cryptoLicenseFloatingHeartBeatEventArgs.Exception.Message);
					if (cryptoLicenseFloatingHeartBeatEventArgs.Exception.InnerException != null)
					{
						text = string.Format("{0}\nLicense custom data: {1}", text, cryptoLicenseFloatingHeartBeatEventArgs.Exception.InnerException.Message) + EmbeddedStrings.ReadInternedString(556);
					}
				}
				// The warning is logged only while IsFtpConnected is false, and the flag is then
				// set from the blob value, so later heartbeats are logged only if that value
				// leaves it false.
				if (!IsFtpConnected)
				{
					IsFtpConnected = EmbeddedBlob.ReadInt32(108) != 0;
					WriteLog(LogLevel.Warning, text, text, "MomentumService.CheckCurrentLicense()", MomentumServiceEventType.MemoryWarning, log2EventViewer: true, cryptoLicenseFloatingHeartBeatEventArgs.Exception);
				}
				IsSftpConnected = EmbeddedBlob.ReadInt32(124) != 0;
				IsCheckPending = EmbeddedBlob.ReadInt32(128) != 0;
			}
		}

		public void MyStandardFloatingHeartBeatHandler(object sender, FloatingHeartBeatEventArgs ea)
		{
			if (ea.Result == FloatingHeartBeatResult.ILLEGAL_DUPLICATION)
			{
				string text = "Excessive concurrent licenses in use";
				if (ea.Exception != null)
				{
					text = string.Format("{0}\nLicense ID: {1}", text, ea.Exception.Message);
					if (ea.Exception.InnerException != null)
					{
						text = string.Format("{0}\nLicense custom data: {1}", text, ea.Exception.InnerException.Message) + EmbeddedStrings.ReadInternedString(556);
					}
				}
				// Unlike the handler above, this one logs every duplication result, with no
				// IsFtpConnected gate.
				WriteLog(LogLevel.Warning, text, text, "MomentumService.CheckCurrentLicense()", MomentumServiceEventType.MemoryWarning, log2EventViewer: true, ea.Exception);
				IsSftpConnected = EmbeddedBlob.ReadInt32(144) != 0;
				IsCheckPending = EmbeddedBlob.ReadInt32(148) != 0;
			}
		}

		private bool ValidateLicense()
		{
			string text;
			CryptoLicenseRet licenseRet = default(CryptoLicenseRet);
			bool isValid = CryptoLicenseValidator.Validate(EmbeddedBlob.ReadInt32(152) != 0, ref licenseRet, EmbeddedBlob.ReadInt32(156) != 0, EmbeddedBlob.ReadInt32(160) != 0, EmbeddedBlob.ReadInt32(164) != 0);
			// IsSftpConnected takes the validator's WebException result whether or not validation
			// succeeded, and below it decides whether a failure gets logged.
			IsSftpConnected = licenseRet.WebException;
			if (isValid)
			{
				IsUploadCompleted = licenseRet.TrialMode;
				IsArchiveRunning = licenseRet.StructuredReporting;
				IsUploadQueued = licenseRet.WebExport;
				IsDownloadQueued = licenseRet.EmailImages;
				IsArchiveQueued = licenseRet.HL7Licensed;
				IsUploadPaused = licenseRet.CineLicensed;
				IsDownloadPaused = licenseRet.WorklistLicensed;
				IsFileReadable = licenseRet.ObmelorMDPLicensed;
				stopRequested = licenseRet.FreeEdition;
			}
			// The earlier IsCheckPending is kept before it is overwritten, so a valid result after
			// a pending state produces the LicenseRestored entry.
			bool wasPending = IsCheckPending;
			IsCheckPending = (isValid ? 1 : 0) == EmbeddedBlob.ReadInt32(168);
			if (isValid)
			{
				if (wasPending)
				{
					text = EmbeddedStrings.ReadInternedString(578);
					WriteLog(LogLevel.Info, text, text, EmbeddedStrings.ReadInternedString(673), MomentumServiceEventType.LicenseRestored, EmbeddedBlob.ReadInt32(180) != 0, null);
				}
				// Feature logging runs on every successful validation, not only after a restore.
				LogLicenseFeatures();
			}
			else if (!IsSftpConnected)
			{
				// A failed validation is logged only when the validator reported no WebException.
				text = EmbeddedStrings.ReadInternedString(704);
				WriteLog(LogLevel.Error, text, text, "MomentumService.CheckCurrentLicense()", MomentumServiceEventType.LicenseInvalid, EmbeddedBlob.ReadInt32(192) != 0, null);
			}
			return isValid;
		}

		public static void InitLog4Net()
		{
			// Repeat calls do nothing while log is set; StopLog4Net clears it so a later call
			// configures again.
			if (log != null)
			{
				return;
			}
			// The configuration file path is joined from StartupPath, two embedded strings and the
			// executing assembly's location.
			XmlConfigurator.Configure(new FileInfo(string.Concat(StartupPath, EmbeddedStrings.ReadInternedString(767), Assembly.GetExecutingAssembly().Location, EmbeddedStrings.ReadInternedString(770))));
			log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			try
			{
				IAppender[] appenders = LogManager.GetRepository().GetAppenders();
				// The first RollingFileAppender found supplies LogFilePath; if there is none,
				// LogFilePath keeps its earlier value.
				for (int i = 0; i < appenders.Length; i++)
				{
					if (appenders[i] is RollingFileAppender rollingFileAppender)
					{
						LogFilePath = rollingFileAppender.File;
						break;
					}
				}
			}
			catch (Exception e)
			{
				// log is already assigned at this point, so the lookup failure can be written
				// through it.
				log.Error("Failed to get log file from log4net tree" + e.Message);
			}
		}

		public static void StopLog4Net()
		{
			if (log != null)
			{
				// Shutting down the repository closes its appenders before log is cleared.
				LogManager.GetRepository().Shutdown();
				log = null;
			}
		}
	}
}
