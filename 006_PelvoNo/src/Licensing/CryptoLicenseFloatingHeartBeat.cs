/*
 * Declares a sender-and-EventArgs handler delegate and a result enumeration whose three values run
 * 0 to 2.
 */
using System;

namespace PelvoNo.Licensing;

#region Public Delegates
public delegate void CryptoLicenseFloatingHeartBeatHandler(object sender, EventArgs e);
#endregion

#region Public Enumerations
public enum CryptoLicenseFloatingHeartBeatResult
{
    Failed = 0,
    Succeeded = 1,
    ILLEGAL_DUPLICATION = 2,
}
#endregion
