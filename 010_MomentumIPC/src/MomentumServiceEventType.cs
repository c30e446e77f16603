/*
 * Declares one enum of the background service's event kinds: paired start and finish states of
 * media, export, encryption, archive, backup and upload work at 0 to 24, the fixed Inert, Resumed
 * and None at 98 to 100, then service control, process and log-level events from 101 to 152.
 */
namespace MomentumIPC
{
    public enum MomentumServiceEventType
    {
        CreatingThumbnails, // 0
        CreatedThumbnails, // 1
        Exporting, // 2
        Exported, // 3
        ForwardingPDF, // 4
        ForwardedPDF, // 5
        CreatingHL7, // 6
        CreatedHL7, // 7
        EMRUploading, // 8
        EMRUploaded, // 9
        CinesConverting, // 10
        CinesConverted, // 11
        Archiving, // 12
        Archived, // 13
        Encrypting, // 14
        Encrypted, // 15
        Decrypting, // 16
        Decrypted, // 17
        MariaDbBackupCreation, // 18
        MariaDbBackupRestore, // 19
        MariaDbUncleanShutdown, // 20
        DownloadingHL7, // 21
        DownloadedHL7, // 22
        CloudUploading, // 23
        CloudUploaded, // 24
        Inert = 98,
        Resumed = 99,
        None = 100,
        /// <summary>
        /// RecMsg_Ack_HL7_Service_Started here is 101, while the member of the same name in
        /// HL7ServiceEventType is 112, so converting between the two enums by integer value lands
        /// on a different member.
        /// </summary>
        RecMsg_Ack_HL7_Service_Started,
        RecMsg_Ack_HL7_Service_Stopped,
        RecMsg_Ack_DICOM_Service_Started,
        RecMsg_Ack_DICOM_Service_Stopped,
        PID_Check_Passed,
        PID_Check_Failed,
        Rec_DICOM_Control_Started,
        Rec_DICOM_Control_Ended,
        Rec_HL7_Control_Started,
        Rec_HL7_Control_Ended,
        Stop_DICOM_Control_Started,
        Stop_DICOM_Control_Ended,
        Stop_HL7_Control_Started,
        Stop_HL7_Control_Ended,
        Changed_Service_Port,
        Changed_Pipe_Port,
        Changed_Debug_File,
        Service_Displayed,
        Service_Hidden,
        SYS_Started,
        SYS_Stopping,
        SYS_PID_Change,
        /// <summary>
        /// Unknown is 123 and not last; the alphabetical run from Critical (126) to Warning (152)
        /// follows, so inserting a name in alphabetical order shifts the value of every member
        /// after it.
        /// </summary>
        Unknown,
        MomentumNotRunning,
        /// <summary>
        /// The background service's own kinds of event: its log levels, database, licence,
        /// worklist, IPC command and thread events.
        /// </summary>
        CheckForUploadHL7HttpsFiles,
        Critical,
        DB,
        DatabaseError,
        DatabaseInfo,
        Error,
        EvtCompletedPreviewDataProcessing,
        EvtGeneralError,
        FunctionCalled,
        GeneralError,
        Information,
        LicenseInvalid,
        LicenseRestored,
        MatchingWorkList,
        MemoryWarning,
        MomentumIPCCommand,
        MoveLogDefsError,
        MultiAccessCollision,
        NonCritical,
        PacsBadLocalPath,
        RawResult,
        ServiceError,
        ServiceWarning,
        SqlConnectionFail,
        System,
        ThreadUpdate,
        WarnMismatch,
        Warning
    }
}
