/*
 * Decides whether an incoming DICOM association is accepted or rejected, and logs each rejection
 * and the whitelist acceptance through DLog. The checks run in a fixed order: license, then
 * optionally the called AE title, then, under a lock on Database, the IP whitelist. Every path
 * sends exactly one associate accept or reject on the connection and then returns.
 */
using System;
using System.ServiceProcess;
using DICOMSharp.Network.Connections;
using MomentumIPC;
using PelvoNo.Logging;

namespace MomentumDICOMService
{
	public partial class MomentumDICOMService : ServiceBase
	{
		/// <summary>
		/// Reached once per association request; the first failing check sends a permanent
		/// rejection and stops the rest.
		/// </summary>
		private void OnAssociateRequest(DICOMConnection connection)
		{
			DLog(LogLevel.Info, connection.CallingAE.AETitle.Trim() + " (" + connection.RemoteIPAddress + ")", "Connection Opened", "", DICOMEventType.AssociateRQ, true, null);
			// Without a loaded license, no request is accepted, whatever its AE titles or IP.
			if (!Database.ValidLicenseLoaded)
			{
				DLog(LogLevel.Error, "Not licensed", "Unfortunately the DICOM Service is in a state that it cannot handle your request. Please check with your system administrator", "", DICOMEventType.AssociateRJ, true, null);
				connection.SendAssociateRJ(AssociateRJResults.RejectedPermanent, AssociateRJSources.ULProviderPresentationQ, AssociateRJReasons.NoReasonGiven);
				return;
			}

			if (validateCalledAETitle)
			{
				// if we are checking the CalledAE, our AEtitle MUST match the called AE, or IN COMING connections will fail
				if (connection.CalledAETitle.Trim() != myAE.AETitle.Trim())
				{
					DLog(LogLevel.Info, "Mismatched AETItle " + connection.CalledAETitle.Trim() + "!=" + myAE.AETitle.Trim(), "Unfortunately the DICOM Service is in a state that it cannot handle your request. Please check with your system administrator", "", DICOMEventType.AssociateRJ, true, null);
					connection.SendAssociateRJ(AssociateRJResults.RejectedPermanent, AssociateRJSources.ULServicePresentation, AssociateRJReasons.CalledNotRecognized);
					return;
				}
			}

			// The incoming-verification flag and the whitelist lookup are read together under the
			// lock, so both come from the same Database state.
			lock (Database)
			{
				// With verification off, any caller passing the earlier checks is accepted, and
				// this accept is not logged.
				if (!Database.VerifyConnectionIncoming)
				{
					connection.SendAssociateAC();
					return;
				}

				Tuple<ApplicationEntity, string> whiteListEntry = Database.GetWhiteListEntry(connection.RemoteIPAddress);
				if (whiteListEntry != null)
				{
					// Both the IP and the calling AE title must match, e.g. a whitelisted IP
					// calling as a title other than the one stored for it is rejected.
					if (connection.CallingAE.AETitle.Trim() != whiteListEntry.Item1.AETitle)
					{
						DLog(LogLevel.Info, connection.CallingAE.AETitle.Trim() + " (" + connection.RemoteIPAddress + ") : IP White List Rejected : " + whiteListEntry.Item1.AETitle + ")", "Unfortunately the DICOM Service is in a state that it cannot handle your request. Please check with your system administrator", "", DICOMEventType.AssociateRJ, true, null);
						connection.SendAssociateRJ(AssociateRJResults.RejectedPermanent, AssociateRJSources.ULServicePresentation, AssociateRJReasons.NoReasonGiven);
						return;
					}

					connection.SendAssociateAC();
					DLog(LogLevel.Info, connection.CallingAE.AETitle.Trim() + " : Sent associate response", "Connection Accepted", "", DICOMEventType.AssociateAC, true, null);
					return;
				}

				// An IP with no whitelist entry is rejected.
				DLog(LogLevel.Info, connection.CallingAE.AETitle.Trim() + " : IP White List Rejected (" + connection.RemoteIPAddress + ")", "Unfortunately the DICOM Service is in a state that it cannot handle your request. Please check with your system administrator", "", DICOMEventType.AssociateRJ, true, null);
				connection.SendAssociateRJ(AssociateRJResults.RejectedPermanent, AssociateRJSources.ULServicePresentation, AssociateRJReasons.NoReasonGiven);
			}
		}
	}
}
