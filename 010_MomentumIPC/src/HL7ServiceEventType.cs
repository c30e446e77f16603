namespace MomentumIPC
{
    /// <summary>
    /// Each action has a starting and a finished member, in that order; append new pairs after 9.
    /// </summary>
    public enum HL7ServiceEventType
    {
        Scheduling, // 0
        Scheduled, // 1
        Updating, // 2
        Updated, // 3
        CheckingOut, // 4
        CheckedOut, // 5
        Cancelling, // 6
        Cancelled, // 7
        PurgingExpired, // 8
        PurgedExpired, // 9
        /// <summary>
        /// Same reserved 98, 99 and 100 as the other service event enums.
        /// </summary>
        Inert = 98,
        Resumed = 99,
        None = 100,
        HL7_Service_Recv_Patient_Delete_Request,
        HL7_Service_Process_Patient_Delete_Request,
        HL7_Service_Recv_Patient_Update_Request,
        HL7_Service_Process_Patient_Update_Request,
        HL7_Service_Recv_Query_Request,
        HL7_Service_Process_Query_Request,
        HL7_Service_Launch_Idle_Timeout_Shutdown,
        HL7_Service_Skip_Query_Request_ExecSys_Not_Idle,
        HL7_Service_Process_Query_Request_ExecSys_Not_Idle,
        DICOM_Query_Triggered,
        DB_Trigger_Start,
        RecMsg_Ack_HL7_Service_Started,
        Unknown,
        /// <summary>
        /// The HL7 service's own kinds: a service failure, a generic event, a user event (looked up
        /// in HL7ServiceDescToEventMap), and log lines at error and warning level.
        /// </summary>
        ServiceError,
        GENERIC,
        USER,
        LOG_ERROR,
        LOG_WARN,
        MessageReceived,
        Connected,
        Disconnected,
        RequestReceived,
        ResponseSent
    }
}
