/*
 * Holds the result of a license check as public fields: trial and edition state, licensed
 * features, subscription and payment status, location codes and load or status errors.
 */
using System;

namespace PelvoNo.Licensing
{
	public class CryptoLicenseRet
	{
		public bool TrialMode;
		public bool FreeEdition;
		public string UserData;
		public bool StructuredReporting;
		public bool WebExport;
		public bool EmailImages;
		public bool HL7Licensed;
		public bool CineLicensed;
		public bool WorklistLicensed;
		public bool ObmelorMDPLicensed;
		public bool RequestSent;
		public bool WebException;
		public bool TrialExpired;
		public bool ClickedExitOnTrialDialog;
		public bool SubscriptionExpired;
		public bool PaymentFailure;
		public bool PaymentMethodInvalid;
		public DateTime SubExpirationDate;
		public string PostalCode;
		public string CountryCode;
		public bool LoadFailed;
		public string StatusException;
		public bool FatalException;

		/// <summary>
		/// Strings start empty and the expiration date at DateTime.MinValue, so a fresh result
		/// needs no null checks; every flag starts false.
		/// </summary>
		public CryptoLicenseRet()
		{
			this.TrialMode = false;
			this.FreeEdition = false;
            this.UserData = String.Empty;
            this.SubExpirationDate = DateTime.MinValue;
			this.PostalCode = String.Empty;
			this.CountryCode = String.Empty;
			this.StatusException = String.Empty;
		}
	}
}
