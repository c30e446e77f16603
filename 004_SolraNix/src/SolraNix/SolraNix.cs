/*
 * Runs as a Windows service whose OnStart hands startup to a thread-pool work item, RunStartup.
 * RunStartup resolves paths, starts log4net, builds the MomentumTools database helper, reads
 * registry settings and connects to the database, falling back through alternative connection
 * states when a connect fails. It then shuts log4net down while the HL7 log buffer is set up at
 * the rolling log file path that InitLog4Net found, restarts log4net, logs the outcome and begins
 * polling. OnStop logs, disconnects the IPC sender and stops polling. The logger, logFilePath and
 * connectionState fields carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Helpers;
using log4net;
using log4net.Appender;
using log4net.Config;
using PelvoNo;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using MomentumIPC;
using System.Reflection;

namespace SolraNix
{
	public partial class SolraNix : ServiceBase
	{
		#region Private Class Members

        private log4net.ILog logger;
		/// <summary>
		/// Holds the file of the first RollingFileAppender that InitLog4Net finds. It keeps its
		/// previous value when there is no such appender, and RunStartup passes it to
		/// InitHL7LogBuffer.
		/// </summary>
		private string logFilePath;
		private int connectionMode;
		private string dbServer;
		/// <summary>
		/// RunStartup compares this against three embedded values and reassigns it to each
		/// alternative in turn before retrying InitDBUtils.
		/// </summary>
		private string connectionState;
		private const string ProcessingCodeA = "3311";
		private const string ProcessingCodeB = "3310";
		private const string ProcessingCodeC = "3306";
		private string configPath;
		private string dbName;
		private string archivePath;
		private string databaseName;
		private string basePath;
		private string installPath;
		private string ackPath;
		private string pendingPath;
		private string[] inboundFolders;
		private string[] deferredSettingNames;
		private string[] archiveFolders;
		private string[] errorFolders;
		private string[] ackFolders;
		private string[] pendingFolders;
		private Dictionary<string, string> extraSettings;
		private bool isRunning;
		private string lastError;
		private int logFileIndex;
		private int retryLimit;
		private int maxBatchSize;
		private bool isPaused;
		private string configValues;
		private bool debugMode;
		private bool verbose;
		private bool sendAcks;
		private bool logToEvents;
		private bool enableHeartbeat;
		private bool skipValidation;
		private bool archiveEnabled;
		private bool isHl7Stopped;
		private bool hasConfig;
		private bool isFeatureTwoEnabled;
		private bool ackRequired;
		private int minimumAge;
		private int heartbeatMs;
		private bool initialized;
		private const string SeparatorLine = "-------------------------------------------------------------------------------------------";
		private TimerCallback pollTick;
		private System.Threading.Timer pollTimer;
		private bool isProcessing;
		private bool dbLogOverride;
		private bool outputEnabled;
		private bool maskPhi;
		private bool sending;
		private bool connected;

        //Client-server
		public MomentumTools momentumTools;
		MomentumIPC.IPCEventSender<HL7ServiceIPCEvent<IPCCommandResponse>> ipcSender;
		private bool ipcReady;
		private bool dbReady;
		private IContainer components;
		/// <summary>
		/// The ports, failure count, timestamp format and delimiter are loaded from embedded data
		/// by field initializers, which run before the constructor body.
		/// </summary>
		private int ipcPort = EmbeddedData.ReadInt32(4696);
		private int ackPort = EmbeddedData.ReadInt32(4700);
		private int failureCount = EmbeddedData.ReadInt32(4704);
		private string timestampFormat = EmbeddedStrings.ReadString(1079);
		private char delimiter = (char)EmbeddedData.ReadInt32(4708);
		private readonly object readLock = new object();
		private readonly object syncLock = new object();
		public Random RNG = new Random();

        #endregion

		public SolraNix()
		{
			ConfigureLogging();
		}

		private void RunStartup(string[] args)
		{
			// basePath must be set before InitLog4Net runs, because InitLog4Net builds the log4net
			// configuration file path from it.
			basePath = AppSettings.GetBaseDirectory();
			installPath = ResolveOutputFolder();
			InitLog4Net();
			momentumTools = new MomentumTools();
			momentumTools.m_DBUtils = new PelvoNo.Database.DBUtils();

			string message;
			bool settingsChanged;
			// The settingsChanged value from this read is what LogStartupInfo receives, unless a
			// fully failed fallback below reads the settings again and overwrites it.
			ReadRegistrySettings(out settingsChanged);

			// The fallback order depends on the starting state: from the first value it tries the
			// second, then the third; from the second, the first then the third; from the third,
			// the first then the second. For example, starting on the second, a failed connect
			// switches to the first, and if that also fails, to the third; registry settings are
			// reread only when every retry fails. connectionState keeps the last value tried, and
			// a value that matches none of the three gets no retry.
			if (!InitDBUtils())
			{
				if (string.Equals(connectionState, EmbeddedStrings.ReadString(116)))
				{
					connectionState = EmbeddedStrings.ReadString(125);
					if (InitDBUtils())
					{
						message = EmbeddedStrings.ReadString(134);
						HLog((LogLevel)EmbeddedData.ReadInt32(20), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(24), EmbeddedData.ReadInt32(28) != 0, null);
					}
					else
					{
						connectionState = EmbeddedStrings.ReadString(236);
						if (InitDBUtils())
						{
							message = EmbeddedStrings.ReadString(245);
							HLog((LogLevel)EmbeddedData.ReadInt32(32), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(36), EmbeddedData.ReadInt32(40) != 0, null);
						}
						else
						{
							ReadRegistrySettings(out settingsChanged);
						}
					}
				}
				else if (string.Equals(connectionState, EmbeddedStrings.ReadString(125)))
				{
					connectionState = EmbeddedStrings.ReadString(116);
					if (InitDBUtils())
					{
						message = EmbeddedStrings.ReadString(342);
						HLog((LogLevel)EmbeddedData.ReadInt32(44), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(48), EmbeddedData.ReadInt32(52) != 0, null);
					}
					else
					{
						connectionState = EmbeddedStrings.ReadString(236);
						if (InitDBUtils())
						{
							message = EmbeddedStrings.ReadString(431);
							HLog((LogLevel)EmbeddedData.ReadInt32(56), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(60), EmbeddedData.ReadInt32(64) != 0, null);
						}
						else
						{
							ReadRegistrySettings(out settingsChanged);
						}
					}
				}
				else if (string.Equals(connectionState, EmbeddedStrings.ReadString(236)))
				{
					connectionState = EmbeddedStrings.ReadString(116);
					if (InitDBUtils())
					{
						message = EmbeddedStrings.ReadString(342);
						HLog((LogLevel)EmbeddedData.ReadInt32(68), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(72), EmbeddedData.ReadInt32(76) != 0, null);
					}
					else
					{
						connectionState = EmbeddedStrings.ReadString(125);
						if (InitDBUtils())
						{
							message = EmbeddedStrings.ReadString(518);
							HLog((LogLevel)EmbeddedData.ReadInt32(80), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(84), EmbeddedData.ReadInt32(88) != 0, null);
						}
						else
						{
							ReadRegistrySettings(out settingsChanged);
						}
					}
				}
			}

			// Shutting down sets logger to null. That is what lets the InitLog4Net call below
			// reconfigure from the file instead of skipping its work at the null check.
			StopLog4Net();
			bool dbLogReady = false;
			bool dbOk = momentumTools.m_DBUtils.InitHL7LogBuffer(logFilePath, out dbLogReady);
			// The non-short-circuit & evaluates both flags. The viewer entry is written only when
			// the buffer initialized and also reported itself ready.
			if (dbLogReady & dbOk)
			{
				LogToViewer(CreateEventId(), (IPCEventType)EmbeddedData.ReadInt32(92), (HL7ServiceEventType)EmbeddedData.ReadInt32(96), EmbeddedStrings.ReadString(603), EmbeddedStrings.ReadString(603), EmbeddedStrings.ReadString(603), null);
			}
			InitLog4Net();

			if (dbOk)
			{
				message = EmbeddedStrings.ReadString(648);
				HLog((LogLevel)EmbeddedData.ReadInt32(100), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(104), EmbeddedData.ReadInt32(108) != 0, null);
			}
			else
			{
				message = EmbeddedStrings.ReadString(701);
				HLog((LogLevel)EmbeddedData.ReadInt32(112), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(116), EmbeddedData.ReadInt32(120) != 0, null);
				DumpErrorLog(EmbeddedData.ReadInt32(124) != 0, EmbeddedData.ReadInt32(128) != 0, EmbeddedData.ReadInt32(132) != 0);
			}

			LogStartupInfo(settingsChanged);
			// The callback is created before StartPolling is called.
			pollTick = new TimerCallback(OnPollTick);
			StartPolling();

			AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
			// If the name is null, the concatenation below yields only the suffix text, since C#
			// treats a null string operand as empty.
			string assemblyTitle = assemblyName == null ? null : assemblyName.Name;
			message = assemblyTitle + EmbeddedStrings.ReadString(754);
			HLog((LogLevel)EmbeddedData.ReadInt32(136), message, message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(140), EmbeddedData.ReadInt32(144) != 0, null);
		}

		public void InitLog4Net()
		{
			// This guard makes repeated calls do nothing until StopLog4Net resets logger to null.
			if (logger == null)
			{
				XmlConfigurator.Configure(new FileInfo(basePath + EmbeddedStrings.ReadString(779)));
				logger = LogManager.GetLogger(typeof(SolraNix));
				try
				{
					IAppender[] appenders = LogManager.GetRepository().GetAppenders();
					// Scans the repository's appenders and stops at the first RollingFileAppender,
					// taking its file as logFilePath.
					for (int index = EmbeddedData.ReadInt32(148); index < appenders.Length; index += EmbeddedData.ReadInt32(152))
					{
						RollingFileAppender rollingAppender = appenders[index] as RollingFileAppender;
						if (rollingAppender != null)
						{
							logFilePath = rollingAppender.File;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					// logger is already assigned at this point, so the failure can be written
					// through it.
					logger.Error(EmbeddedStrings.ReadString(840) + ex.Message);
				}
			}
		}

		public void StopLog4Net()
		{
			if (logger != null)
			{
				LogManager.GetRepository().Shutdown();
				logger = null;
			}
		}

		protected override void OnStart(string[] args)
		{
			// Startup, including the database retries, runs on a pool thread so that OnStart
			// returns promptly to the service control manager. HandleStartFailure runs only when
			// the work item could not be queued.
			if (!ThreadPool.QueueUserWorkItem(state => RunStartup(args)))
			{
				HandleStartFailure();
			}
		}

		protected override void OnStop()
		{
			string message = EmbeddedStrings.ReadString(873);
			HLog((LogLevel)EmbeddedData.ReadInt32(156), message, message, EmbeddedStrings.ReadString(873), (HL7ServiceEventType)EmbeddedData.ReadInt32(160), EmbeddedData.ReadInt32(164) != 0, null);
			// dbLogOverride is set from an embedded flag before the IPC sender is disconnected and
			// polling stops.
			dbLogOverride = EmbeddedData.ReadInt32(168) != 0;
			DisconnectIpcSender();
			StopPolling();
		}
    }
}
