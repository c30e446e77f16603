using System;
using LogicNP.CryptoLicensing;

namespace PelvoNo.Licensing {
	/// <summary>
	/// Provides data for the CryptoLicenseFloatingHeartBeatResult event.
	/// </summary>
	public abstract class CryptoLicenseFloatingHeartBeatEventArgs : EventArgs {
		/// <summary>
		/// Returns the exception if one occurred.
		/// </summary>
		public abstract Exception Exception {get;}

		/// <summary>
		/// Returns the status of the heartbeat request.
		/// </summary>
		public abstract CryptoLicenseFloatingHeartBeatResult Result {get;}

	} // CryptoLicenseFloatingHeartBeatEventArgs
} // PelvoNo.Licensing
