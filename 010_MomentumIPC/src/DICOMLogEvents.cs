/*
 * Gathers the DICOM service's log category texts as public string constants: general and startup
 * notes, licensing, Obmelor MDP, database work, one text per DICOM message exchange, image import
 * and archiving, the administration client and server, and the inert and resumed states. Being
 * const, each value is copied into every assembly that reads it when that assembly is compiled, so
 * a changed text only shows up in callers once they are rebuilt.
 */
using System;

namespace MomentumIPC
{
    public static class DICOMLogEvents
    {
        /// <summary>
        /// conMisc, conStartup, conLicensing, conLicensingError, conDatabase and conDatabaseError
        /// have the same texts as the like-named constants in HL7LogEvents and ServiceLogEvents.
        /// </summary>
        public const string conMisc = "Misc";
        public const string conStartup = "Startup";

        public const string conLicensing = "Licensing";
        public const string conLicensingError = "Licensing Error";

        public const string conObmelorMDP = "Obmelor MDP Activity";
        public const string conObmelorMDPError = "Obmelor MDP Error";
        public const string conObmelorMDPAuth = "Authorized for Obmelor MDP";

        public const string conIPChanged = "IP Address Changed!";
        public const string conReloadedConfig = "Reloaded Config";

        public const string conPermissionsError = "Permissions Error";

        public const string conDatabase = "Database Activity";
        public const string conDatabaseError = "Database Error";

        // DICOM IN EVENTS
        public const string conDICOMAssociateRQ = "Associate Request (DICOM connection received)";
        /// <summary>
        /// From conDICOMAssociateRQ through conDICOMError, each name ends in a DICOMEventType
        /// member name, for example conDICOMCStoreRSPError and CStoreRSPError; the query/retrieve
        /// texts come before the worklist ones here while the enum lists MWL first, so these texts
        /// do not line up with the enum by position.
        /// </summary>
        public const string conDICOMAssociateAC = "Associate Accept (DICOM connection accepted)";
        public const string conDICOMAssociateRJ = "Associate Reject (DICOM connection rejected)";
        public const string conDICOMCEchoRQ = "C-Echo Request (DICOM Verify/Ping)";
        public const string conDICOMCEchoRSP = "C-Echo Response (DICOM Verify/Ping)";
        public const string conDICOMCEchoRSPError = "C-Echo Error (DICOM Verify/Ping)";
        public const string conDICOMCStoreRQ = "C-Store Request (Image Storage)";
        public const string conDICOMCStoreRSP = "C-Store Response (Image Storage)";
        public const string conDICOMCStoreRSPError = "C-Store Error (Image Storage)";
        public const string conDICOMCFindQRRQ = "C-Find Request (Query/Retrieve)";
        public const string conDICOMCFindQRRSP = "C-Find Response (Query/Retrieve)";
        public const string conDICOMCFindQRRSPError = "C-Find Error (Query/Retrieve)";
        public const string conDICOMCFindMWLRQ = "C-Find Request (Modality Worklist)";
        public const string conDICOMCFindMWLRSP = "C-Find Result (MWL Response)";
        public const string conDICOMCFindMWLRSPError = "C-Find Error (MWL Error Response)";
        public const string conDICOMCGetRQ = "C-Get Request (Query/Retrieve)";
        public const string conDICOMCGetRSP = "C-Get Response (Query/Retrieve)";
        public const string conDICOMCGetRSPError = "C-Get Error (Query/Retrieve)";
        public const string conDICOMCMoveRQ = "C-Move Request (Query/Retrieve)";
        public const string conDICOMCMoveRSP = "C-Move Response (Query/Retrieve)";
        public const string conDICOMCMoveRSPError = "C-Move Error (Query/Retrieve)";
        public const string conDICOMReleaseRQ = "Release Request (DICOM exchange ending normally)";
        public const string conDICOMReleaseRSP = "Release Response (DICOM exchange ended normally)";
        public const string conDICOMAbort = "Abort Received (DICOM exchange ended abnormally)";
        public const string conDICOMError = "DICOM Error";
        /// <summary>
        /// Seven import texts sit against the four import members of DICOMEventType,
        /// ImagesImporting through ArchiveImagesImported, because the single-image Adding and Added
        /// texts have no member of their own, so there is no one-to-one mapping.
        /// </summary>
        public const string conDICOMImportingImages = "Adding Images (DICOM)";
        public const string conDICOMImportedImages = "Finished Adding Images (DICOM)";
        public const string conDICOMAddingImage = "Adding Image (DICOM)";
        public const string conDICOMAddedImage = "Added Image (DICOM)";
        public const string conDICOMAddingArchiveImages = "Adding Images To Archive (DICOM)";
        public const string conDICOMAddedArchiveImage = "Added Image To Archive (DICOM)";
        public const string conDICOMAddedArchiveImages = "Finished Adding Images To Archive (DICOM)";

        // Admin Client
        public const string conAdministrationClient = "Administration Client Activity";
        public const string conAdministrationClientError = "Administration Client Error";

        // DICOM Client Events
        public const string conDICOMCEchoRQSent = "C-Echo Request Sent (DICOM Verify/Ping)";

        // Admin Server
        public const string conAdministrationServer = "Administration Server Activity";
        public const string conAdministrationServerError = "Administration Server Error";

        public const string conGeneralException = "General Exception";
        /// <summary>
        /// Same text as conObmelorMDPProxyNegotiation in ServiceLogEvents.
        /// </summary>
        public const string conObmelorMDPProxyNegotiation = "Obmelor MDP Connection";

        /// <summary>
        /// These two texts and conIPCCommandError below match those in ServiceLogEvents, and the
        /// first two also those in HL7LogEvents; they go in meaning with the Inert = 98 and Resumed
        /// = 99 enum members.
        /// </summary>
        public const string conWentInert = "Service Went Inert";
        public const string conResumed = "Service Resumed";

        public const string conIPCCommandError = "IPC Command Error";
    }
}
