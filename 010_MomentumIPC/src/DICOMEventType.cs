/*
 * Declares one enum naming DICOM association and message events, most as request, response and
 * error triples, followed by service, database and connection events. Its implicit values fall in
 * blocks: 0 to 50, the fixed 98, 99 and 100, then 101 to 129, with 51 to 97 unused.
 */
namespace MomentumIPC
{
    public enum DICOMEventType
    {
        /// <summary>
        /// The trailing numbers are comments the compiler ignores; inserting or moving a member
        /// above shifts every later implicit value in that block, so code that stores or casts
        /// these as integers would then read another member.
        /// </summary>
        AssociateRQ, // 0
        AssociateAC, // 1
        AssociateRJ, // 2
        CEchoRQ, // 3
        CEchoRSP, // 4
        CEchoRSPError, // 5
        CStoreRQ, // 6
        CStoreRSP, // 7
        CStoreRSPError, // 8
        CFindMWLRQ, // 9
        CFindMWLRSP, // 10
        CFindMWLRSPError, // 11
        CFindQRRQ, // 12
        CFindQRRSP, // 13
        CFindQRRSPError, // 14
        CGetRQ, // 15
        CGetRSP, // 16
        CGetRSPError, // 17
        CMoveRQ, // 18
        CMoveRSP, // 19
        CMoveRSPError, // 20
        ReleaseRQ, // 21
        ReleaseRSP, // 22
        Abort, // 23
        Error, // 24
        PersistImage, // 25
        CEchoRQSent, // 26
        ImagesImporting, // 27
        ImagesImported, // 28
        ArchiveImagesImporting, // 29
        ArchiveImagesImported, // 30
        /// <summary>
        /// The DICOM service's own kinds of event: the Obmelor agent, the administration client,
        /// database errors, log entries, command results, licensing, configuration, the storage
        /// cleaners, the admin connection and its threads, and the cloud worklist.
        /// </summary>
        SYSTEMEVENT_AGENT,
        MANAGER_INTERACTION,
        DATABASE_ERROR,
        DIET_DB_ERROR,
        LOG_ENTRY,
        SUCCESS,
        General,
        DICOM_DBBug,
        LICENSING,
        DICOM_DBError,
        DatabaseConnection,
        Configuration,
        databaseStorageCleaner,
        internalDatabaseCleaner,
        dbConnectionFailed,
        DBCONFIG,
        TCP_COMMUNICATION,
        LOAD_ASSEMBLIES,
        ABORT_EXCEPTION,
        FHIR_ERROR,
        /// <summary>
        /// FHIR_ERROR is 50, so 47 more members fit before this fixed value; a 48th would silently
        /// share 98 with Inert, since C# allows duplicate enum values.
        /// </summary>
        Inert = 98,
        Resumed = 99,
        None = 100,
        /// <summary>
        /// Counting on from None, DICOM_DSS_Opened is 101 and Unknown, the last member, is 129.
        /// </summary>
        DICOM_DSS_Opened,
        DICOM_DSS_Closed,
        DICOM_SYS_Started,
        DICOM_SYS_Stopping,
        DICOM_DSS_UseCnt_Incremented,
        DICOM_DSS_UseCnt_Decremented,
        DICOM_SYS_NewUser,
        DICOM_SYS_UnknownUser,
        DICOM_SYS_DBMemberAdded,
        DICOM_SYS_DBMemberRemoved,
        DICOM_SYS_DBMemberUpdated,
        DICOM_SYS_DSS_Initialized,
        DICOM_Assoc_Requested,
        DICOM_Assoc_Denied,
        DICOM_Assoc_Accepted,
        DICOM_Assoc_Terminated,
        DICOM_Msg_In_Queue,
        DICOM_Msg_Out_Queue,
        DICOM_MWL_Req_Rcvd,
        DICOM_MWL_Req_Poss_Match_Ident,
        DICOM_MWL_Req_No_Match_Ident,
        DICOM_MWL_Req_More_Than_One_Match,
        DICOM_File_Err_Occurred,
        DICOM_Msg_Definition_Updated,
        DICOM_GenPur_Apply_Ident_MatchEntry_And_Send_Response,
        DICOM_GenPur_Apply_Ident_MatchEntry_And_Exec_Cmd,
        DICOM_GenPur_Apply_Demog_Exact_Match,
        DICOM_GenPur_Apply_Demog_Like_Match,
        Unknown
    }
}
