/*
 * Declares a delegate taking only EventArgs, with no sender argument.
 */
using System;

namespace PelvoNo.Licensing;

#region Public Delegates
public delegate void LicenseProgressEvent(EventArgs e);
#endregion
