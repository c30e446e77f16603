/*
 * Gathers the background service's log category texts as public string constants: startup,
 * settings and licensing, Obmelor MDP, database work, paired in-progress and finished texts for
 * each processing job, IPC commands, and the inert and resumed states. Most texts in the job block
 * match a MomentumServiceEventType member by meaning, but nothing here ties a text to a member.
 */
using System;

namespace MomentumIPC
{
    public static class ServiceLogEvents
    {
        public const string conMisc = "Misc";
        public const string conStartup = "Startup";
        public const string conLoadingSettings = "Loading Settings";
        public const string conSavingSettings = "Saving Settings";
        public const string conLicensing = "Licensing";
        public const string conLicensingError = "Licensing Error";

        public const string conObmelorMDP = "Obmelor MDP Activity";
        public const string conObmelorMDPError = "Obmelor MDP Error";
        public const string conObmelorMDPAuth = "Authorized for Obmelor MDP";

        public const string conServiceStarted = "Service Started";
        public const string conServiceStopped = "Service Stopped";
        public const string conStartupInfo = "Startup Info";
        public const string conLicenseInfo = "License Info";

        public const string conDatabase = "Database Activity";
        public const string conDatabaseError = "Database Error";

        /// <summary>
        /// The job pairs are not in MomentumServiceEventType's order: downloading HL7 sits before
        /// uploading to EMR here, but DownloadingHL7 is 21 and EMRUploading 8 in the enum, so
        /// lookups between the two cannot go by position.
        /// </summary>
        public const string conCreatingThumbnails = "Creating Thumbnails";
        public const string conCreatedThumbnails = "Created Thumbnails";
        public const string conExportingStudy = "Exporting Study";
        public const string conExportedStudy = "Exported Study";
        public const string conForwardingReportPDF = "Forwarding Report PDF";
        public const string conForwardedReportPDF = "Forwarded Report PDF";
        public const string conCreatingHL7Message = "Creating HL7 Message";
        public const string conCreatedHL7Message = "Created HL7 Message";
        public const string conDownloadingHL7Message = "Downloading HL7 Message";
        public const string conDownloadedHL7Message = "Downloaded HL7 Message";
        public const string conUploadingToEMR = "Uploading to EMR";
        public const string conUploadedToEMR = "Uploaded to EMR";
        public const string conConvertingCines = "Converting Cines";
        public const string conConvertedCines = "Converted Cines";
        /// <summary>
        /// conIPCCommandError has the same text as DICOMLogEvents.conIPCCommandError; the two cine
        /// texts after it carry an IPC Command prefix that sets them apart from the Converting
        /// Cines and Converted Cines texts just above.
        /// </summary>
        public const string conIPCCommandError = "IPC Command Error";
        public const string conIPCCommandConvertingCines = "IPC Command: Converting Cines";
        public const string conIPCCommandConvertedCines = "IPC Command: Converted Cines";
        public const string conEncryptingSeries = "Encrypting Series";
        public const string conEncryptedSeries = "Encrypted Series";
        public const string conDecryptingSeries = "Decrypting Series";
        public const string conDecryptedSeries = "Decrypted Series";
        public const string conArchivingSeries = "Archiving Series";
        public const string conArchivedSeries = "Archived Series";
        public const string conCloudUploadingSeries = "Cloud Uploading Series";
        public const string conCloudUploadedSeries = "Cloud Uploaded Series";
        /// <summary>
        /// Five MariaDb texts stand against three enum members: MariaDbBackupCreation 18 and
        /// MariaDbBackupRestore 19 each cover a starting and a finished text, and
        /// MariaDbUncleanShutdown 20 has one.
        /// </summary>
        public const string conCreatingMariaDbBackup = "Creating MariaDb Backup";
        public const string conCreatedMariaDbBackup = "Created MariaDb Backup";
        public const string conRestoringMariaDbBackup = "Restoring MariaDb Backup";
        public const string conRestoredMariaDbBackup = "Restored MariaDb Backup";
        public const string conMariaDbUncleanShutdown = "MariaDb Unclean Shutdown";

        public const string conGeneralException = "General Exception";
        public const string conObmelorMDPProxyNegotiation = "Obmelor MDP Connection";

        public const string conWentInert = "Service Went Inert";
        public const string conResumed = "Service Resumed";
    }
}
