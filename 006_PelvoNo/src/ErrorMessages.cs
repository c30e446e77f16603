/*
 * Gives each service operation a pair of message prefixes, one beginning with "Guardian " and one
 * without, so failures of the two kinds read apart in a log.
 */
namespace PelvoNo
{
    /// <summary>
    /// The beginnings of the messages that the service tools of MomentumTools log; the
    /// exception's message follows.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// Begins with a space so it can follow a message directly.
        /// </summary>
        public const string InnerException = " Inner exception: ";
        public const string GuardianIsServiceRunning = "Guardian IsServiceRunning failed: ", IsServiceRunningForService = "IsServiceRunning failed: ";
        /// <summary>
        /// The Guardian prefix names InstallOldDICOMService although its constant is
        /// GuardianInstallDICOMService.
        /// </summary>
        public const string GuardianInstallDICOMService = "Guardian InstallOldDICOMService failed: ", InstallOldDICOMServiceLocal = "InstallOldDICOMService failed: ";
        public const string GuardianUninstallService = "Guardian UninstallService failed: ", UninstallServiceLocal = "UninstallService failed: ";
        public const string GuardianInstallDotNet40Service = "Guardian InstallDotNet40Service failed: ", InstallDotNet40ServiceLocal = "InstallDotNet40Service failed: ";
        public const string GuardianStartService = "Guardian StartService failed: ", StartService = "StartService failed: ";
        public const string GuardianStopService = "Guardian StopService failed: ", StopService = "StopService failed: ";
    }
}
