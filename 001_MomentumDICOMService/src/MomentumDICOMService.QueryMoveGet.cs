/*
 * Answers incoming DICOM C-FIND, C-MOVE and C-GET requests, and starts and stops the IPC event
 * sender and command receiver. A level-2 C-FIND is logged at Info and any other level at Debug.
 * When notification and the Obmelor license are both on, the handler copies the Obmelor settings
 * into Database.momentumTools and runs a cloud query synchronously through AsyncPump; otherwise it
 * answers from Database.GetQRResponse. The sender's connect and disconnect run under ipcLock and
 * share the initialized and connected flags, and its event handlers only log what arrives.
 */
using DICOMSharp.Network.Connections;
using DICOMSharp.Network.QueryRetrieve;
using Microsoft.Threading;
using MomentumIPC;
using PelvoNo.Logging;
using System;
using System.IO;
using System.ServiceProcess;

namespace MomentumDICOMService
{
	public partial class MomentumDICOMService : ServiceBase
	{
		/// <summary>
		/// The event type picked first is used only by the final local lookup. Level 2 with
		/// isQueryDisabled false returns request.GenerateResponse() before any lookup.
		/// </summary>
		private QRResponseData HandleQueryRequest(DICOMConnection connection, QRRequestData request)
		{
			string errMsg = string.Empty;
			string logMsg;
			DICOMEventType momentumDICOMEventType;
			// Level 2 maps to the worklist event type and every other level to the query/retrieve
			// one; for example, level 1 gives CFindQRRQ.
			if (request.level == 2)
			{
				momentumDICOMEventType = DICOMEventType.CFindMWLRQ;
			}
			else
			{
				momentumDICOMEventType = DICOMEventType.CFindQRRQ;
			}
			if (request.level == 2)
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested");
				DLog(LogLevel.Info, logMsg, logMsg, "DICOMQR", DICOMEventType.CFindMWLRQ, true, null);
			}
			else
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested");
				DLog(LogLevel.Debug, logMsg, logMsg, "DICOMQR", DICOMEventType.CFindQRRQ, true, null);
			}
			// The two logging branches above never return, so a level-2 request with
			// isQueryDisabled false is logged twice before it ends here.
			if (request.level == 2 && !isQueryDisabled)
			{
				logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CFind requested, discussion test mode");
				DLog(LogLevel.Debug, logMsg, logMsg, "DICOMQR", DICOMEventType.CFindMWLRQ, true, null);
				return request.GenerateResponse();
			}
			// Both flags must be true to reach the cloud path. If either is false, the request
			// falls through to the local database at the end.
			if (enableNotification && obmelorMdpLicensed)
			{
				if (obmelorEnabled)
				{
					// The missing-IDs flag is set true before the cloud call, so the check after
					// the call returns the cloud result only if the flag reads false by then.
					Database.momentumTools.m_ObmelorMDPLicenseMissingIDs = bool.Parse("true");
					Database.momentumTools.m_ObmelorMDPAgentBaseUrl = obmelorAgentBaseUrl;
					Database.momentumTools.m_ObmelorMDPAgentKey = obmelorAgentKey;
					Database.momentumTools.m_ObmelorMDPAgentSecret = obmelorAgentSecret;
					Database.momentumTools.m_bObmelorMDPOverrideIDs = obmelorOverrideIds;
					// An expired token is cleared both here and in momentumTools, and its
					// expiration is reset to DateTime.MinValue. Otherwise the cached token is
					// copied into momentumTools only when momentumTools holds none, so a token
					// already there is kept.
					if (DateTime.Now > obmelorAgentTokenExpiration)
					{
						obmelorAgentToken = string.Empty;
						Database.momentumTools.m_ObmelorMDPAgentToken = string.Empty;
						obmelorAgentTokenExpiration = DateTime.MinValue;
						Database.momentumTools.m_ObmelorMDPAgentTokenExpiration = DateTime.MinValue;
					}
					else if (string.IsNullOrEmpty(Database.momentumTools.m_ObmelorMDPAgentToken) && !(string.IsNullOrEmpty(obmelorAgentToken)))
					{
						Database.momentumTools.m_ObmelorMDPAgentToken = obmelorAgentToken;
						Database.momentumTools.m_ObmelorMDPAgentTokenExpiration = obmelorAgentTokenExpiration;
					}
					// Practice and department IDs are filled in only when both are empty in
					// momentumTools. If either already has a value, neither is overwritten.
					if (string.IsNullOrEmpty(Database.momentumTools.m_ObmelorMDPPracticeId) && string.IsNullOrEmpty(Database.momentumTools.m_ObmelorMDPDepartmentId))
					{
						Database.momentumTools.m_ObmelorMDPPracticeId = obmelorPracticeId;
						Database.momentumTools.m_ObmelorMDPDepartmentId = obmelorDepartmentId;
					}
					// AsyncPump.Run blocks this handler thread until the asynchronous cloud query
					// finishes, so its result can be returned synchronously.
					QRResponseRet res = AsyncPump.Run(() => Database.QueryRetrieveCloud(request, "", Database.momentumTools.m_InstitutionName, 0));
					if (res.Success && !Database.momentumTools.m_ObmelorMDPLicenseMissingIDs)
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
				else if (Database.momentumTools.m_ObmelorMDPLicenseMissingIDs)
				{
					logMsg = "RECIEVED INCOMING C-FIND BUT CANNOT MATCH UP BASE URL TO DP KEY";
				}
				else
				{
					logMsg = errMsg;
				}
				// Every message on this path gets the same suffix and is logged at Error with
				// FHIR_ERROR.
				logMsg = string.Concat(logMsg, ", USING WORKSPACE CONFIGURATION");
				DLog(LogLevel.Error, logMsg, logMsg, "DICOMTools", DICOMEventType.FHIR_ERROR, true, null);
				return request.GenerateResponse();
			}
			return Database.GetQRResponse(request, true, momentumDICOMEventType);
		}
		/// <summary>
		/// C-MOVE is only logged and resolved through the same local lookup a query uses, tagged
		/// CFindQRRQ.
		/// </summary>
		private QRResponseData HandleMoveRequest(DICOMConnection connection, QRRequestData request)
		{
			string logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CMove requested");
			DLog(LogLevel.Debug, logMsg, logMsg, "DICOMQR", DICOMEventType.CFindQRRQ, true, null);
			return Database.GetQRResponse(request, true, DICOMEventType.CFindQRRQ);
		}
		/// <summary>
		/// C-GET is handled exactly like C-MOVE: a Debug log, then the local lookup under
		/// CFindQRRQ.
		/// </summary>
		private QRResponseData HandleGetRequest(DICOMConnection connection, QRRequestData request)
		{
			string logMsg = string.Concat(connection.NetConnection.ip.ToString(), " - CGet requested");
			DLog(LogLevel.Debug, logMsg, logMsg, "DICOMQR", DICOMEventType.CFindQRRQ, true, null);
			return Database.GetQRResponse(request, true, DICOMEventType.CFindQRRQ);
		}

		/// <summary>
		/// Returns null when GetEntity returns null; otherwise it returns the first tuple item.
		/// </summary>
		private ApplicationEntity FindApplicationEntity(string defaultAETitle)
		{
			return Database.GetEntity(defaultAETitle)?.Item1;
		}

		/// <summary>
		/// Builds the DICOM subfolder path under MomVersion.ExecutingAssembly and creates it if
		/// absent. If creation throws, the error is logged and an empty string is returned, so
		/// callers must check for empty.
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
					DLog(LogLevel.Error, infoMsg, infoMsg, "MomentumDICOMService", DICOMEventType.General, true, null);
					exeFolder = string.Empty;
				}
			}
			return exeFolder;
		}

		/// <summary>
		/// Under ipcLock, a sender is created and its handlers attached only while
		/// eventSenderInitialized is false, so repeated calls do not attach handlers twice. Start
		/// runs on every call, and its result becomes both eventSenderConnected and the return
		/// value.
		/// </summary>
		private bool ConnectEventSender()
		{
			lock (ipcLock)
			{
				if (!eventSenderInitialized)
				{
					eventSender = new IPCEventSender<DICOMServiceIPCEvent<IPCCommandResponse>>(IPCGlobals.DICOMServiceIPCEventPipeName);
					if ((!(eventSender == null)))
					{
						eventSender.OnClientConnectedChanged += OnAgentStatusChanged;
						eventSender.OnReceived += OnEventReceived;
						eventSender.OnException += OnEventException;
						eventSenderInitialized = true;
					}
				}
				if (eventSenderInitialized && eventSender != null)
				{
					eventSenderConnected = eventSender.Start();
				}
				else
				{
					// Reached only when no sender could be set up. The field is cleared so that a
					// later call tries again.
					eventSenderConnected = false;
					eventSender = null;
				}
				return eventSenderConnected;
			}
		}

		/// <summary>
		/// Logs the command response at Debug on success and Warn on failure. If ErrorMsg is
		/// non-empty, it then logs it again at the same level with an extra phrase.
		/// </summary>
		private void OnEventReceived(object src, IPCEventReceivedArgs<DICOMServiceIPCEvent<IPCCommandResponse>> e)
		{
			string debugMsg = "Momentum DICOM Service Extension received command ";
			string e233BMsg = string.Concat(debugMsg, e.Message.CommandResponse.Success.ToString(), " with detail ", e.Message.CommandResponse.ErrorMsg);
			if (e.Message.CommandResponse.Success)
			{
				log.Debug(e233BMsg);
			}
			else if (!e.Message.CommandResponse.Success)
			{
				log.Warn(e233BMsg);
			}
			else
			{
				log.Info(e233BMsg);
			}
			if (!string.IsNullOrEmpty(e.Message.CommandResponse.ErrorMsg))
			{
				string informMsg = string.Concat(debugMsg, " QR service received other information ", e.Message.CommandResponse.ErrorMsg);
				if (e.Message.CommandResponse.Success)
				{
					log.Debug(informMsg);
					return;
				}
				if (!e.Message.CommandResponse.Success)
				{
					log.Warn(informMsg);
					return;
				}
				log.Info(informMsg);
			}
		}

		/// <summary>
		/// Only the exception text is logged, at Debug; the sender state is left unchanged.
		/// </summary>
		private void OnEventException(object src, IPCEventExceptionArgs e)
		{
			log.Debug("Detailed failure message was " + e.ex.ToString());
		}

		/// <summary>
		/// Item1 is the client-connected state and Item2 a PID string, and both are logged at Info.
		/// </summary>
		private void OnAgentStatusChanged(object src, Tuple<bool, string> e)
		{
			string monitorMsg = "Momentum DICOM Service is monitoring QR service events: ";
			bool isMonitoring = e.Item1;
			string debugMsg = string.Concat(monitorMsg, isMonitoring.ToString(), " and last PID ", e.Item2);
			log.Info(debugMsg);
		}

		/// <summary>
		/// Monitoring is stopped and the initialized flag cleared: a stopped sender does not
		/// start again, so ConnectEventSender makes a new one.
		/// </summary>
		private void DisconnectEventSender()
		{
			lock (ipcLock)
			{
				if (eventSenderInitialized && eventSender != null)
				{
					eventSender.Stop();
				}
				eventSenderInitialized = false;
				eventSenderConnected = false;
			}
		}

		/// <summary>
		/// Receiving is stopped and commandReceiverInitialized cleared, so that ConnectIpc makes
		/// a new receiver.
		/// </summary>
		private void DisconnectCommandReceiver()
		{
			lock (commandReceiverLock)
			{
				if (commandReceiverInitialized && commandReceiver != null)
				{
					commandReceiver.Stop();
				}
				commandReceiverInitialized = false;
				commandReceiverConnected = false;
			}
		}

	}
}
