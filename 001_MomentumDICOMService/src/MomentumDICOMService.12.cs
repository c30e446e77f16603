using DICOMSharp.Network.Connections;
using DICOMSharp.Network.QueryRetrieve;
using Microsoft.Threading;
using MomentumDICOMService.IPC;
using MomentumIPC;
using PelvoNo.CMC;
using PelvoNo.CMC.API;
using PelvoNo.Logging;
using System;
using System.IO;
using System.ServiceProcess;

namespace MomentumDICOMService
{
	public partial class MomentumDICOMService : ServiceBase
	{
		/// <summary>
		/// Chooses among three paths: a level-2 request returns an empty response when
		/// isQueryDisabled is false, goes to the licensed external worklist when notification and
		/// the license are both on, and otherwise goes to the local query handler.
		/// </summary>
		private QRResponseData HandleQueryRequest(DICOMConnection connection, QRRequestData request)
		{
			string errMsg = string.Empty;
			string logMsg;
			DICOMEventType momentumDICOMEventType;
			if (request.level == 2)
			{
				momentumDICOMEventType = DICOMEventType.MWL_QUERY;
			}
			else
			{
				momentumDICOMEventType = DICOMEventType.DC_QUERY;
			}
			if (request.level == 2)
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested");
				TransactionLog.AddACMOMEntry(this, LogLevel.INFO, logMsg, logMsg, "DICOMQR", DICOMEventType.MWL_QUERY, true, null);
			}
			else
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested");
				TransactionLog.AddACMOMEntry(this, LogLevel.DEBUG, logMsg, logMsg, "DICOMQR", DICOMEventType.DC_QUERY, true, null);
			}
			if (request.level == 2 && !isQueryDisabled)
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested, discussion test mode");
				TransactionLog.AddACMOMEntry(this, LogLevel.DEBUG, logMsg, logMsg, "DICOMQR", DICOMEventType.MWL_QUERY, true, null);
				return request.GenerateResponse();
			}
			if (enableNotification && obmelorMdpLicensed)
			{
				if (obmelorEnabled)
				{
					// This flag is set to true before every call and only read after it, so the
					// external result is returned only if the extension call clears it; if it
					// stays set, the request falls through to the error log and an empty response.
					db.momentumTools.m_ObmelorMDPLicenseMissingIDs = bool.Parse("true");
					db.momentumTools.m_ObmelorMDPAgentBaseUrl = obmelorAgentBaseUrl;
					db.momentumTools.m_ObmelorMDPAgentKey = obmelorAgentKey;
					db.momentumTools.m_ObmelorMDPAgentSecret = obmelorAgentSecret;
					db.momentumTools.m_bObmelorMDPOverrideIDs = obmelorOverrideIds;
					// Once the expiry has passed, the cached token is cleared both here and on the
					// shared tools, so the next call has to get a new one. While the token is
					// still valid, it is copied across only when the tools have lost theirs.
					if (DateTime.Now > obmelorAgentTokenExpiration)
					{
						obmelorAgentToken = string.Empty;
						db.momentumTools.m_ObmelorMDPAgentToken = string.Empty;
						obmelorAgentTokenExpiration = DateTime.MinValue;
						db.momentumTools.m_ObmelorMDPAgentTokenExpiration = DateTime.MinValue;
					}
					else if (string.IsNullOrEmpty(db.momentumTools.m_ObmelorMDPAgentToken) && !(string.IsNullOrEmpty(obmelorAgentToken)))
					{
						db.momentumTools.m_ObmelorMDPAgentToken = obmelorAgentToken;
						db.momentumTools.m_ObmelorMDPAgentTokenExpiration = obmelorAgentTokenExpiration;
					}
					// Practice and department IDs are filled in only when both are empty, so IDs
					// the tools already hold are never replaced by the configured ones.
					if (string.IsNullOrEmpty(db.momentumTools.m_ObmelorMDPPracticeId) && string.IsNullOrEmpty(db.momentumTools.m_ObmelorMDPDepartmentId))
					{
						db.momentumTools.m_ObmelorMDPPracticeId = obmelorPracticeId;
						db.momentumTools.m_ObmelorMDPDepartmentId = obmelorDepartmentId;
					}
					// AsyncPump.Run blocks this DICOM handler thread until the asynchronous query
					// finishes.
					QRResponseRet res = AsyncPump.Run(() => db.CFindQueryForObmelorMDPExtension(request, db.momentumTools.m_ObmelorMDPPracticeId, db.momentumTools.m_ObmelorMDPDepartmentId));
					if (res.Success && !db.momentumTools.m_ObmelorMDPLicenseMissingIDs)
					{
						return res.ResponseData;
					}
					errMsg = res.ErrMsg;
				}
				// This path is reached when obmelorEnabled is false or when the external query did
				// not produce a usable result. Either way the error is logged and an empty
				// response is returned, with no fallback to the local handler.
				if (!obmelorEnabled)
				{
					logMsg = "RECIEVED INCOMING C-FIND BUT BASE URL NOT SET";
				}
				else if (db.momentumTools.m_ObmelorMDPLicenseMissingIDs)
				{
					logMsg = "RECIEVED INCOMING C-FIND BUT CANNOT MATCH UP BASE URL TO DP KEY";
				}
				else
				{
					logMsg = errMsg;
				}
				logMsg = string.Concat(logMsg, ", USING WORKSPACE CONFIGURATION");
				TransactionLog.AddACMOMEntry(this, LogLevel.ERROR, logMsg, logMsg, "DICOMTools", DICOMEventType.FHIR_ERROR, true, null);
				return request.GenerateResponse();
			}
			return db.QueryRetrieveHandler(request, true, momentumDICOMEventType);
		}
		private QRResponseData HandleMoveRequest(DICOMConnection connection, QRRequestData request)
		{
			string logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CMove requested");
			TransactionLog.AddACMOMEntry(this, LogLevel.DEBUG, logMsg, logMsg, "DICOMQR", DICOMEventType.DC_QUERY, true, null);
			return db.QueryRetrieveHandler(request, true, DICOMEventType.DC_QUERY);
		}
		private QRResponseData HandleGetRequest(DICOMConnection connection, QRRequestData request)
		{
			string logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CGet requested");
			TransactionLog.AddACMOMEntry(this, LogLevel.DEBUG, logMsg, logMsg, "DICOMQR", DICOMEventType.DC_QUERY, true, null);
			return db.QueryRetrieveHandler(request, true, DICOMEventType.DC_QUERY);
		}

		private ApplicationEntity FindApplicationEntity(string defaultAETitle)
		{
			return (ApplicationEntity)db.ExtractActualDicomService(defaultAETitle);
		}

		/// <summary>
		/// Returns the folder path, or an empty string if the folder could not be created, so
		/// callers must check for empty before writing to it.
		/// </summary>
		private string EnsureStoragePath()
		{
			string exeFolder = string.Concat(MomVersion.ExecutingAssembly, "\\DICOM");
			if (!Directory.Exists(exeFolder))
			{
				try
				{
					var dinfo = Directory.CreateDirectory(exeFolder);
				}
				catch (Exception ex)
				{
					string infoMsg = "のの FATAL ERROR: Failed to create the executing directory " + exeFolder + " -- error was " + ex.ToString();
					TransactionLog.AddACMOMEntry(this, LogLevel.ERROR, infoMsg, infoMsg, "MomentumDICOMService", DICOMEventType.GENERAL, true, null);
					exeFolder = string.Empty;
				}
			}
			return exeFolder;
		}

		/// <summary>
		/// Handlers are attached only once, guarded by eventSenderInitialized, so calling this
		/// again does not attach duplicates. If GetInstance returns null, the next call tries
		/// again.
		/// </summary>
		private bool ConnectEventSender()
		{
			lock (ipcLock)
			{
				if (!eventSenderInitialized)
				{
					eventSender = IPCEventSender<DICOMServiceIPCEvent<IPCCommandResponse>>.GetInstance(NativeDICOMQueryRetrieveManager.DICOMServiceIPCSenderHandleName);
					if ((!(eventSender == null)))
					{
						eventSender.OnMonitorUpdate += OnAgentStatusChanged;
						eventSender.OnEventReceived += OnEventReceived;
						eventSender.OnMonitorException += OnEventException;
						eventSenderInitialized = true;
					}
				}
				// Reports whether the sender is currently monitoring. Being initialized is not
				// enough for this to return true.
				if (eventSenderInitialized && eventSender != null)
				{
					eventSenderConnected = eventSender.IsMonitoring;
				}
				else
				{
					eventSenderConnected = false;
					eventSender = null;
				}
				return eventSenderConnected;
			}
		}

		private void OnEventReceived(object src, IPCEventReceivedArgs<DICOMServiceIPCEvent<IPCCommandResponse>> e)
		{
			string debugMsg = "Momentum DICOM Service Extension received command ";
			string e233BMsg = string.Concat(debugMsg, e.Message.Response.ToString(), " with detail ", e.Message.Details);
			if (e.Message.Response == IPCCommandResponse.IPC_COMMAND_SUCCESS)
			{
				log.Debug(e233BMsg);
			}
			else if (e.Message.Response == IPCCommandResponse.IPC_COMMAND_FAILED)
			{
				log.Warn(e233BMsg);
			}
			else
			{
				log.Info(e233BMsg);
			}
			// Details are logged a second time at the same level as the response; any response
			// that is neither success nor failure is logged as Info.
			if (!string.IsNullOrEmpty(e.Message.Details))
			{
				string informMsg = string.Concat(debugMsg, " QR service received other information ", e.Message.Details);
				if (e.Message.Response == IPCCommandResponse.IPC_COMMAND_SUCCESS)
				{
					log.Debug(informMsg);
					return;
				}
				if (e.Message.Response == IPCCommandResponse.IPC_COMMAND_FAILED)
				{
					log.Warn(informMsg);
					return;
				}
				log.Info(informMsg);
			}
		}

		private void OnEventException(object src, IPCEventExceptionArgs e)
		{
			log.Debug("Detailed failure message was " + e.ex.ToString());
		}

		private void OnAgentStatusChanged(object src, Tuple<bool, string> e)
		{
			string monitorMsg = "Momentum DICOM Service is monitoring QR service events: ";
			bool isMonitoring = e.Item1;
			string debugMsg = string.Concat(monitorMsg, isMonitoring.ToString(), " and last PID ", e.Item2);
			log.Info(debugMsg);
		}

		/// <summary>
		/// Monitoring is stopped but the handlers and the initialized flag stay in place, so
		/// ConnectEventSender reuses the same sender without attaching its handlers again.
		/// </summary>
		private void DisconnectEventSender()
		{
			lock (ipcLock)
			{
				if (eventSenderInitialized && eventSender != null)
				{
					eventSender.StopMonitoring();
				}
				eventSenderConnected = false;
			}
		}

		/// <summary>
		/// Receiving is stopped but commandReceiverInitialized is left set.
		/// </summary>
		private void DisconnectCommandReceiver()
		{
			lock (commandReceiverLock)
			{
				if (commandReceiverInitialized && commandReceiver != null)
				{
					commandReceiver.StopReceiving();
				}
				commandReceiverConnected = false;
			}
		}

	}
}
