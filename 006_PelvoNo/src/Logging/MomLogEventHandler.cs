/*
 * Declares a handler delegate that receives a single MomLogLine argument.
 */
namespace PelvoNo.Logging;

#region Public Delegates
public delegate void MomLogEventHandler(MomLogLine e);
#endregion
