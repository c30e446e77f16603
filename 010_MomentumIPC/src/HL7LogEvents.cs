/*
 * Gathers the HL7 service's log category texts as public string constants, covering startup,
 * settings, licensing, database work, order and appointment steps, purging, HL7 processing and the
 * inert and resumed states.
 */
namespace MomentumIPC
{
    public static class HL7LogEvents
    {
        public const string conMisc = "Misc";
        public const string conStartup = "Startup";
        public const string conLoadingSettings = "Loading Settings";
        public const string conSavingSettings = "Saving Settings";
        public const string conLicensing = "Licensing";
        public const string conLicensingError = "Licensing Error";

        /// <summary>
        /// The service started, stopped and info texts also appear, unchanged, in ServiceLogEvents
        /// but not in DICOMLogEvents.
        /// </summary>
        public const string conServiceStarted = "Service Started";
        public const string conServiceStopped = "Service Stopped";
        public const string conStartupInfo = "Startup Info";
        public const string conLicenseInfo = "License Info";

        public const string conDatabase = "Database Activity";
        public const string conDatabaseError = "Database Error";

        /// <summary>
        /// Each step has an in-progress and a finished text, in the same order as
        /// HL7ServiceEventType's Scheduling through Cancelled, values 0 to 7; the purge pair below
        /// goes with PurgingExpired 8 and PurgedExpired 9.
        /// </summary>
        public const string conSchedulingOrder = "Scheduling Order";
        public const string conScheduledOrder = "Scheduled Order";
        public const string conUpdatingOrder = "Updating Order";
        public const string conUpdatedOrder = "Updated Order";
        public const string conCheckingOutAppointment = "Checking Out Appointment";
        public const string conCheckedOutAppointment = "Checked Out Appointment";
        public const string conCancellingAppointment = "Cancelling Appointment";
        public const string conCancelledAppointment = "Cancelled Appointment";

        public const string conPurgingExpired = "Purging Expired Orders/Appointments";
        public const string conPurgedExpired = "Purged Expired Orders/Appointments";

        public const string conProcessingHL7 = "Processing HL7";

        public const string conWentInert = "Service Went Inert";
        public const string conResumed = "Service Resumed";
    }
}
