// Stand-in for LogicNP.CryptoLicensing, the licence service: written from PelvoNo's calls, it never
// validates a licence. No stored licence loads, saving a licence code fails, no feature is licensed,
// no purchase completes, and the status is always GenericFailure with an exception that says so.
// The machine code is real: it is made from GetLocalMachineCode, which PelvoNo overrides.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LogicNP.CryptoLicensing
{
	[Flags]
	public enum LicenseStatus
	{
		Valid = 0,
		GenericFailure = 1,
		Expired = 2,
		EvaluationExpired = 4,
		ActivationFailed = 8
	}

	public enum LicenseStorageMode
	{
		None = 0,
		ToFile = 1
	}

	/// <summary>
	/// Failed is zero.
	/// </summary>
	public enum FloatingHeartBeatResult
	{
		Failed = 0,
		Succeeded = 1,
		ILLEGAL_DUPLICATION = 2
	}

	/// <summary>
	/// A floating licence's heartbeat; the stand-in never beats, so none is ever raised.
	/// </summary>
	public class FloatingHeartBeatEventArgs : EventArgs
	{
		public FloatingHeartBeatResult Result { get; }
		public Exception Exception { get; }
	}

	public delegate void FloatingHeartBeatHandler(object sender, FloatingHeartBeatEventArgs e);

	public class ActivationFileInformation
	{
		public byte[] MachineCodeBytes => null;
	}

	public class CryptoLicense
	{
		const string Refusal = "No licence can be validated: this build has no licence service.";

		public LicenseStorageMode LicenseStorageMode { get; set; }
		public string KeyStore { get; set; }
		public string LicenseCode { get; set; }
		public string LicenseServiceURL { get; set; }
		public string LicenseServiceSettingsFilePath { get; set; }
		public FloatingHeartBeatHandler FloatingHeartBeat { get; set; }
		public ActivationFileInformation ActivationFileInformation { get; } = new ActivationFileInformation();

		public LicenseStatus Status => LicenseStatus.GenericFailure;
		public string StatusException => Refusal;
		public bool SubscriptionExpired => false;
		public DateTime SubscriptionExpirationDate => DateTime.MinValue;
		public bool HasUserData => false;
		public string UserData => string.Empty;

		public string MachineCode => MachineCodeString;
		public string MachineCodeString => Convert.ToBase64String(GetLocalMachineCode());

		public void SetValidationKey(string validationKey)
		{
		}

		public virtual void InitWebRequest(HttpWebRequest request)
		{
		}

		/// <summary>
		/// A code for this machine: a hash of its name.
		/// </summary>
		public virtual byte[] GetLocalMachineCode()
		{
			using (var sha = SHA1.Create())
				return sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
		}

		public string GetMachineCode(bool regenerate)
		{
			return MachineCodeString;
		}

		public bool HaveActivationInformation() => false;

		public bool Load() => false;

		public bool Save() => false;

		public bool Clear() => true;

		public void CheckIn()
		{
		}

		public bool IsEvaluationLicense() => false;

		public bool IsFeatureLicensed(int feature, bool checkValidity) => false;

		public bool MessageBox(string message, string purchaseUrl) => false;

		public Exception GetException(LicenseStatus status) => new InvalidOperationException(Refusal);
	}
}
