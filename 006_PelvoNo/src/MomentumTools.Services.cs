/*
 * Manages Windows services: install, uninstall, start, stop and a running check. Each public
 * operation first calls CreateGuardianWrapper and then asks the shared guardianService wrapper to
 * do the work. Only when that call throws does it log the error and fall back to the matching
 * Local method, which acts on this machine directly through ServiceController or
 * ShellCommand.ExecCommand. The Local methods log their own failures instead of rethrowing, so
 * callers get an empty string or false rather than an exception.
 */
using System;
using System.ServiceProcess;
using System.IO;
using MomentumGuardianLib;
using EnterpriseServiceWrapper;

namespace PelvoNo
{
	public partial class MomentumTools
	{
		/// <summary>
		/// Characters with special meaning on a Windows command line. UninstallServiceLocal returns
		/// an empty result without running anything when the service name contains any of them.
		/// </summary>
		private static readonly char[] UnsafeCommandChars = new char[] { '&', '|', '<', '>', '^', '"', '%' };

		/// <summary>
		/// bExceptionThrown reports only the final path taken. If the guardian throws and the local
		/// check then succeeds, the caller gets the local result with bExceptionThrown false, even
		/// though an error was logged.
		/// </summary>
		public static bool IsServiceRunning(string serviceName, out bool bExceptionThrown)
		{
			bool bServiceOK = false;
			bExceptionThrown = false;
			bool bExecutionFailed = false;

			try
			{
				CreateGuardianWrapper();

				bServiceOK = guardianService.Call(gs => gs.IsServiceRunning(serviceName));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;
				bExceptionThrown = true;

				string strMessage = ErrorMessages.GuardianIsServiceRunning + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			// Falling back happens only on an exception. A guardian answer of false is returned as
			// is and is not rechecked locally.
			if (bExecutionFailed == false)
			{
				return bServiceOK;
			}

			// The out parameter is reset to false inside IsServiceRunningLocal, which overwrites
			// the true set in the catch above.
			return IsServiceRunningLocal(serviceName, out bExceptionThrown);
		}

		public static bool IsServiceRunningLocal(string serviceName, out bool bExceptionThrown)
		{
			bool bServiceOK = false;
			bExceptionThrown = false;

			try
			{
				using (ServiceController service = new ServiceController(serviceName))
				{
					// Only the status whose name equals Constants.Constants.SERVICE_RUNNING counts as
					// running. A service that does not exist makes Status throw, which returns
					// false with bExceptionThrown set.
					if (service.Status.ToString().Equals(Constants.Constants.SERVICE_RUNNING))
					{
						bServiceOK = true;
					}
				}
			}
			catch (Exception ex)
			{
				bExceptionThrown = true;

				string strMessage = ErrorMessages.IsServiceRunningForService + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			return bServiceOK;
		}

		public static string InstallOldDICOMService(string strServiceExe)
		{
			string strStartResult = string.Empty;
			bool bExecutionFailed = false;

			try
			{
				CreateGuardianWrapper();

				// An empty string from the guardian counts as success and is returned without
				// trying the local install.
				strStartResult = guardianService.Call(gs => gs.InstallOldDICOMService(strServiceExe));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;

				string strMessage = ErrorMessages.GuardianInstallDICOMService + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			if (bExecutionFailed == false)
			{
				return strStartResult;
			}

			return InstallOldDICOMServiceLocal(strServiceExe);
		}

		public static string InstallOldDICOMServiceLocal(string strServiceExe)
		{
			string strResult = string.Empty;

			try
			{
				// A missing executable returns an empty string and logs nothing, so an empty
				// result can mean either nothing to do or a failed command.
				if (File.Exists(strServiceExe))
				{
					// The command line is the path exactly as given, followed by a space and -i.
					strResult = ShellCommand.ExecCommand(strServiceExe + " -i");
				}
			}
			catch (Exception ex)
			{
				string strMessage = ErrorMessages.InstallOldDICOMServiceLocal + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			return strResult;
		}

		public static string UninstallService(string strServiceName)
		{
			string strUninstallResult = string.Empty;
			bool bExecutionFailed = false;

			try
			{
				CreateGuardianWrapper();

				strUninstallResult = guardianService.Call(gs => gs.UninstallService(strServiceName));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;

				string strMessage = ErrorMessages.GuardianUninstallService + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			if (bExecutionFailed == false)
			{
				return strUninstallResult;
			}

			// The name reaches the local path unchanged, so the character check below also applies
			// to guardian failures.
			return UninstallServiceLocal(strServiceName);
		}

		public static string UninstallServiceLocal(string strServiceName)
		{
			string strUninstallResult = string.Empty;

			try
			{
				// A null name skips the check; string concatenation then yields "SC DELETE " with
				// no argument. A name such as "svc&x" returns an empty string without executing.
				if (strServiceName != null && strServiceName.IndexOfAny(UnsafeCommandChars) >= 0)
				{
					return strUninstallResult;
				}

				strUninstallResult = ShellCommand.ExecCommand("SC DELETE " + strServiceName);
			}
			catch (Exception ex)
			{
				string strMessage = ErrorMessages.UninstallServiceLocal + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			return strUninstallResult;
		}

		/// <summary>
		/// bUninstall true sends Constants.Constants.SERVICE_UNINSTALL instead of Constants.Constants.SERVICE_INSTALL,
		/// both through the guardian and in the local fallback.
		/// </summary>
		public static string InstallDotNet40Service(string strServiceExe, bool bUninstall = false)
		{
			string strInstallResult = string.Empty;
			bool bExecutionFailed = false;

			try
			{
				CreateGuardianWrapper();

				strInstallResult = guardianService.Call(gs => gs.InstallDotNet40Service(strServiceExe, bUninstall));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;

				string strMessage = ErrorMessages.GuardianInstallDotNet40Service + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			if (bExecutionFailed == false)
			{
				return strInstallResult;
			}

			return InstallDotNet40ServiceLocal(strServiceExe, bUninstall);
		}

		public static string InstallDotNet40ServiceLocal(string strServiceExe, bool bUninstall = false)
		{
			string strResult = string.Empty;
			// Install unless bUninstall is true. The chosen constant goes on the InstallUtil
			// command line before /exe.
			string strParams = bUninstall == false ? Constants.Constants.SERVICE_INSTALL : Constants.Constants.SERVICE_UNINSTALL;

			try
			{
				// GetDirectoryName returns the folder without a trailing separator, and nothing is
				// inserted here, so INSTALL_UTIL_PATH has to supply it.
				string strInstallUtilExe = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Constants.Constants.INSTALL_UTIL_PATH;
				// Both the service executable and the InstallUtil executable must exist. Otherwise
				// an empty string is returned and nothing is logged.
				if (File.Exists(strServiceExe))
				{
					if (File.Exists(strInstallUtilExe))
					{
						// The parts join as <InstallUtil path> <params> /exe="<service exe>". Only
						// the service path is quoted, so it may contain spaces.
						string[] strArr = new string[6];
						strArr[0] = strInstallUtilExe;
						strArr[1] = " ";
						strArr[2] = strParams;
						strArr[3] = " /exe=\"";
						strArr[4] = strServiceExe;
						strArr[5] = "\"";
						strResult = ShellCommand.ExecCommand(string.Concat(strArr));
					}
				}
			}
			catch (Exception ex)
			{
				string strMessage = ErrorMessages.InstallDotNet40ServiceLocal + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			return strResult;
		}

		public static void StartService(string serviceName, int timeoutMilliseconds)
		{
			bool bExecutionFailed = false;
			try
			{
				CreateGuardianWrapper();

				// Whatever Call returns is discarded. Success here means only that the guardian
				// call did not throw.
				guardianService.Call(gs => gs.StartService(serviceName, timeoutMilliseconds));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;

				string strMessage = ErrorMessages.GuardianStartService + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			if (bExecutionFailed == false)
			{
				return;
			}

			StartServiceLocal(serviceName, timeoutMilliseconds);
		}

		public static void StartServiceLocal(string serviceName, int timeoutMilliseconds)
		{
			// The controller is created outside the try, so an exception from its constructor is
			// not caught here.
			using (ServiceController service = new ServiceController(serviceName))
			{
				try
				{
					// The wait is bounded by timeoutMilliseconds, so 30000 waits up to 30 seconds
					// for Running. If that status is not reached, WaitForStatus throws, and the
					// exception is logged and not rethrown.
					TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
					// Start on a service that is already running throws InvalidOperationException,
					// which skips the wait and ends in the log.
					service.Start();
					service.WaitForStatus(ServiceControllerStatus.Running, timeout);
				}
				catch (Exception ex)
				{
					string strMessage = ErrorMessages.StartService + ex.Message;
					if (ex.InnerException != null)
					{
						strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
					}

					Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
				}
			}
		}

		public static void StopService(string serviceName, int timeoutMilliseconds)
		{
			bool bExecutionFailed = false;
			try
			{
				CreateGuardianWrapper();

				// As with StartService, the guardian's return value is ignored and only an
				// exception triggers the local fallback.
				guardianService.Call(gs => gs.StopService(serviceName, timeoutMilliseconds));
			}
			catch (Exception ex)
			{
				bExecutionFailed = true;

				string strMessage = ErrorMessages.GuardianStopService + ex.Message;
				if (ex.InnerException != null)
				{
					strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
				}

				Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
			}

			if (bExecutionFailed == false)
			{
				return;
			}

			StopServiceLocal(serviceName, timeoutMilliseconds);
		}

		public static void StopServiceLocal(string serviceName, int timeoutMilliseconds)
		{
			// The constructor sits outside the try, as in StartServiceLocal, and the using
			// disposes the controller after the wait or the logged failure.
			using (ServiceController service = new ServiceController(serviceName))
			{
				try
				{
					TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
					// Stop returns before the service has stopped, so the wait for Stopped is what
					// makes the call block. A timeout or a service that cannot be stopped throws,
					// and the exception is logged.
					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
				}
				catch (Exception ex)
				{
					string strMessage = ErrorMessages.StopService + ex.Message;
					if (ex.InnerException != null)
					{
						strMessage += ErrorMessages.InnerException + ex.InnerException.Message;
					}

					Logging.Common.Log(Constants.Constants.ERROR_MESSAGE_IDENTIFIER, strMessage);
				}
			}
		}
	}
}
