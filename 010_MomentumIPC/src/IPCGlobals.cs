/*
 * Holds the shared names and lookup tables that the Momentum services use to talk over named
 * pipes: fixed pipe and channel names, a few message strings and a buffer size. It also holds
 * three pairs of tables that translate between an event's text description and its enum value, one
 * pair each for the DICOM, Momentum and HL7 services. The static constructor calls InitEventMaps
 * before any member is first used, so the tables are filled before anyone reads them.
 * InitEventMaps fills each string-to-event table by hand and then derives the matching
 * event-to-string table from it. Once it returns, the two directions of each pair hold the same
 * entries.
 */
using System.Collections.Generic;

namespace MomentumIPC
{
    /// <summary>
    /// Everything here is static, so each process has a single copy of these tables, shared by
    /// every thread and caller in that process.
    /// </summary>
    public static class IPCGlobals
    {
        // WARNING WARNING WARNING - pipe names must not conflict with any other pipe created anywhere in the system

        public const string DICOMServiceIPCEventPipeName = "MomentumDICOMServiceIPCEvent";
        /// <summary>
        /// These names are const, so their values are copied into each assembly that uses them at
        /// compile time. A renamed pipe takes effect only after both ends are rebuilt; until then
        /// the two sides look for different pipe names and cannot connect.
        /// </summary>
        public const string MomentumServiceIPCEventPipeName = "MomentumServiceIPCEvent";
        public const string HL7ServiceIPCEventPipeName = "SolraNixIPCEvent";
        /// <summary>
        /// DICOM and Momentum each have a separate event name and command name, while the HL7
        /// service has only an event name here.
        /// </summary>
        public const string DICOMServiceIPCCommandPipeName = "MomentumDICOMServiceIPCCommand";
        public const string MomentumServiceIPCCommandPipeName = "MomentumServiceIPCCommand";

        /// <summary>
        /// The channel names and message strings are also const and follow the same rebuild rule as
        /// the pipe names.
        /// </summary>
        public const string EventChannelName = "EventMsgs";
        public const string CmdChannelName = "CmdMsgs";
        public const string conStrConnEstablished = "Connection Established";
        public const string conLogBufferInitialized = "Log Buffer Initialized";
        public const int conRingBufferSize = 1024;
        /// <summary>
        /// The tables are public and mutable, so any code can add to or clear them; InitEventMaps
        /// restores the contents listed below. Reading with the indexer throws KeyNotFoundException
        /// for a description that is not listed, while TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<string, DICOMEventType> DICOMDescToEventMap = new Dictionary<string, DICOMEventType>();
        public static Dictionary<DICOMEventType, string> DICOMEventToDescMap = new Dictionary<DICOMEventType, string>();
        /// <summary>
        /// The same text can sit in more than one table with a different meaning. "IPC_SYS_Started"
        /// gives DICOMEventType.DICOM_SYS_Started in the DICOM table but
        /// MomentumServiceEventType.SYS_Started in this one, so a caller must use the table for the
        /// service that sent the message.
        /// </summary>
        public static Dictionary<string, MomentumServiceEventType> MomentumServiceDescToEventMap = new Dictionary<string, MomentumServiceEventType>();
        public static Dictionary<MomentumServiceEventType, string> MomentumServiceEventToDescMap = new Dictionary<MomentumServiceEventType, string>();
        public static Dictionary<string, HL7ServiceEventType> HL7ServiceDescToEventMap = new Dictionary<string, HL7ServiceEventType>();
        public static Dictionary<HL7ServiceEventType, string> HL7ServiceEventToDescMap = new Dictionary<HL7ServiceEventType, string>();

        /// <summary>
        /// Fills the tables before any of them is first read.
        /// </summary>
        static IPCGlobals()
        {
            // The field initializers above run before this constructor, so the dictionaries
            // already exist when they are filled. If InitEventMaps throws here, the runtime
            // reports a TypeInitializationException and the class stays unusable for the rest of
            // the process.
            InitEventMaps();
        }

        /// <summary>
        /// This method is public so it can be run again. Each pass clears a table before refilling
        /// it, so a lookup made while it runs may find a table empty or partly filled.
        /// </summary>
        public static void InitEventMaps()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so each description may
            // appear only once per table. Clearing first stops a second call from failing on the
            // entries it finds already there.
            DICOMDescToEventMap.Clear();
            DICOMDescToEventMap.Add("IPC_DSS_Opened", DICOMEventType.DICOM_DSS_Opened);
            DICOMDescToEventMap.Add("IPC_DSS_Closed", DICOMEventType.DICOM_DSS_Closed);
            DICOMDescToEventMap.Add("IPC_SYS_Started", DICOMEventType.DICOM_SYS_Started);
            DICOMDescToEventMap.Add("IPC_SYS_Stopping", DICOMEventType.DICOM_SYS_Stopping);
            DICOMDescToEventMap.Add("IPC_DSS_UseCnt_Incremented", DICOMEventType.DICOM_DSS_UseCnt_Incremented);
            DICOMDescToEventMap.Add("IPC_DSS_UseCnt_Decremented", DICOMEventType.DICOM_DSS_UseCnt_Decremented);
            DICOMDescToEventMap.Add("IPC_SYS_NewUser", DICOMEventType.DICOM_SYS_NewUser);
            DICOMDescToEventMap.Add("IPC_SYS_UnknownUser", DICOMEventType.DICOM_SYS_UnknownUser);
            DICOMDescToEventMap.Add("IPC_SYS_DBMemberAdded", DICOMEventType.DICOM_SYS_DBMemberAdded);
            DICOMDescToEventMap.Add("IPC_SYS_DBMemberRemoved", DICOMEventType.DICOM_SYS_DBMemberRemoved);
            DICOMDescToEventMap.Add("IPC_SYS_DBMemberUpdated", DICOMEventType.DICOM_SYS_DBMemberUpdated);
            DICOMDescToEventMap.Add("IPC_SYS_DSS_Initialized", DICOMEventType.DICOM_SYS_DSS_Initialized);
            DICOMDescToEventMap.Add("IPC_Assoc_Requested", DICOMEventType.DICOM_Assoc_Requested);
            DICOMDescToEventMap.Add("IPC_Assoc_Denied", DICOMEventType.DICOM_Assoc_Denied);
            DICOMDescToEventMap.Add("IPC_Assoc_Accepted", DICOMEventType.DICOM_Assoc_Accepted);
            DICOMDescToEventMap.Add("IPC_Assoc_Terminated", DICOMEventType.DICOM_Assoc_Terminated);
            DICOMDescToEventMap.Add("IPC_Msg_In_Queue", DICOMEventType.DICOM_Msg_In_Queue);
            DICOMDescToEventMap.Add("IPC_Msg_Out_Queue", DICOMEventType.DICOM_Msg_Out_Queue);
            DICOMDescToEventMap.Add("IPC_MWL_Req_Rcvd", DICOMEventType.DICOM_MWL_Req_Rcvd);
            DICOMDescToEventMap.Add("IPC_MWL_Req_Poss_Match_Ident", DICOMEventType.DICOM_MWL_Req_Poss_Match_Ident);
            DICOMDescToEventMap.Add("IPC_MWL_Req_No_Match_Ident", DICOMEventType.DICOM_MWL_Req_No_Match_Ident);
            DICOMDescToEventMap.Add("IPC_MWL_Req_More_Than_One_Match", DICOMEventType.DICOM_MWL_Req_More_Than_One_Match);
            DICOMDescToEventMap.Add("IPC_File_Err_Occurred", DICOMEventType.DICOM_File_Err_Occurred);
            DICOMDescToEventMap.Add("IPC_Msg_Definition_Updated", DICOMEventType.DICOM_Msg_Definition_Updated);
            DICOMDescToEventMap.Add("IPC_GenPur_Apply_Ident_MatchEntry_And_Send_Response", DICOMEventType.DICOM_GenPur_Apply_Ident_MatchEntry_And_Send_Response);
            DICOMDescToEventMap.Add("IPC_GenPur_Apply_Ident_MatchEntry_And_Exec_Cmd", DICOMEventType.DICOM_GenPur_Apply_Ident_MatchEntry_And_Exec_Cmd);
            DICOMDescToEventMap.Add("IPC_GenPur_Apply_Demog_Exact_Match", DICOMEventType.DICOM_GenPur_Apply_Demog_Exact_Match);
            DICOMDescToEventMap.Add("IPC_GenPur_Apply_Demog_Like_Match", DICOMEventType.DICOM_GenPur_Apply_Demog_Like_Match);
            // The reverse table is built from the forward one rather than listed again, so adding
            // a forward entry also makes the reverse lookup work. Add throws here if two
            // descriptions share one enum value, so each event can have only one description.
            DICOMEventToDescMap.Clear();
            foreach (KeyValuePair<string, DICOMEventType> kvp in DICOMDescToEventMap)
            {
                DICOMEventToDescMap.Add(kvp.Value, kvp.Key);
            }

            // The Momentum service pair is built the same way as the DICOM pair: listed by hand,
            // then inverted.
            MomentumServiceDescToEventMap.Clear();
            MomentumServiceDescToEventMap.Add("IPC_RecMsg_Ack_HL7_Service_Started", MomentumServiceEventType.RecMsg_Ack_HL7_Service_Started);
            MomentumServiceDescToEventMap.Add("IPC_RecMsg_Ack_HL7_Service_Stopped", MomentumServiceEventType.RecMsg_Ack_HL7_Service_Stopped);
            MomentumServiceDescToEventMap.Add("IPC_RecMsg_Ack_DICOM_Service_Started", MomentumServiceEventType.RecMsg_Ack_DICOM_Service_Started);
            MomentumServiceDescToEventMap.Add("IPC_RecMsg_Ack_DICOM_Service_Stopped", MomentumServiceEventType.RecMsg_Ack_DICOM_Service_Stopped);
            MomentumServiceDescToEventMap.Add("IPC_PID_Check_Passed", MomentumServiceEventType.PID_Check_Passed);
            MomentumServiceDescToEventMap.Add("IPC_PID_Check_Failed", MomentumServiceEventType.PID_Check_Failed);
            MomentumServiceDescToEventMap.Add("IPC_Rec_DICOM_Control_Started", MomentumServiceEventType.Rec_DICOM_Control_Started);
            MomentumServiceDescToEventMap.Add("IPC_Rec_DICOM_Control_Ended", MomentumServiceEventType.Rec_DICOM_Control_Ended);
            MomentumServiceDescToEventMap.Add("IPC_Rec_HL7_Control_Started", MomentumServiceEventType.Rec_HL7_Control_Started);
            MomentumServiceDescToEventMap.Add("IPC_Rec_HL7_Control_Ended", MomentumServiceEventType.Rec_HL7_Control_Ended);
            MomentumServiceDescToEventMap.Add("IPC_Stop_DICOM_Control_Started", MomentumServiceEventType.Stop_DICOM_Control_Started);
            MomentumServiceDescToEventMap.Add("IPC_Stop_DICOM_Control_Ended", MomentumServiceEventType.Stop_DICOM_Control_Ended);
            MomentumServiceDescToEventMap.Add("IPC_Stop_HL7_Control_Started", MomentumServiceEventType.Stop_HL7_Control_Started);
            MomentumServiceDescToEventMap.Add("IPC_Stop_HL7_Control_Ended", MomentumServiceEventType.Stop_HL7_Control_Ended);
            MomentumServiceDescToEventMap.Add("IPC_Changed_Service_Port", MomentumServiceEventType.Changed_Service_Port);
            MomentumServiceDescToEventMap.Add("IPC_Changed_Pipe_Port", MomentumServiceEventType.Changed_Pipe_Port);
            MomentumServiceDescToEventMap.Add("IPC_Changed_Debug_File", MomentumServiceEventType.Changed_Debug_File);
            MomentumServiceDescToEventMap.Add("IPC_Service_Displayed", MomentumServiceEventType.Service_Displayed);
            MomentumServiceDescToEventMap.Add("IPC_Service_Hidden", MomentumServiceEventType.Service_Hidden);
            MomentumServiceDescToEventMap.Add("IPC_SYS_Started", MomentumServiceEventType.SYS_Started);
            MomentumServiceDescToEventMap.Add("IPC_SYS_Stopping", MomentumServiceEventType.SYS_Stopping);
            MomentumServiceDescToEventMap.Add("IPC_SYS_PID_Change", MomentumServiceEventType.SYS_PID_Change);
            // The same inversion as for DICOM, with the same rule that each event value may appear
            // only once.
            MomentumServiceEventToDescMap.Clear();
            foreach (KeyValuePair<string, MomentumServiceEventType> kvp in MomentumServiceDescToEventMap)
            {
                MomentumServiceEventToDescMap.Add(kvp.Value, kvp.Key);
            }

            // "IPC_RecMsg_Ack_HL7_Service_Started" is in this table and also in the Momentum
            // table. Each table maps it to its own service's enum, so the two lookups give
            // different types.
            HL7ServiceDescToEventMap.Clear();
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Recv_Patient_Delete_Request", HL7ServiceEventType.HL7_Service_Recv_Patient_Delete_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Process_Patient_Delete_Request", HL7ServiceEventType.HL7_Service_Process_Patient_Delete_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Recv_Patient_Update_Request", HL7ServiceEventType.HL7_Service_Recv_Patient_Update_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Process_Patient_Update_Request", HL7ServiceEventType.HL7_Service_Process_Patient_Update_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Recv_Query_Request", HL7ServiceEventType.HL7_Service_Recv_Query_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Process_Query_Request", HL7ServiceEventType.HL7_Service_Process_Query_Request);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Launch_Idle_Timeout_Shutdown", HL7ServiceEventType.HL7_Service_Launch_Idle_Timeout_Shutdown);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Skip_Query_Request_ExecSys_Not_Idle", HL7ServiceEventType.HL7_Service_Skip_Query_Request_ExecSys_Not_Idle);
            HL7ServiceDescToEventMap.Add("IPC_HL7_Service_Process_Query_Request_ExecSys_Idle", HL7ServiceEventType.HL7_Service_Process_Query_Request_ExecSys_Not_Idle);
            HL7ServiceDescToEventMap.Add("IPC_DICOM_Query_Triggered", HL7ServiceEventType.DICOM_Query_Triggered);
            HL7ServiceDescToEventMap.Add("IPC_DB_Trigger_Start", HL7ServiceEventType.DB_Trigger_Start);
            HL7ServiceDescToEventMap.Add("IPC_RecMsg_Ack_HL7_Service_Started", HL7ServiceEventType.RecMsg_Ack_HL7_Service_Started);
            // The HL7 reverse table comes last. A throw in any earlier Add leaves this pair and
            // any table not yet rebuilt empty.
            HL7ServiceEventToDescMap.Clear();
            foreach (KeyValuePair<string, HL7ServiceEventType> kvp in HL7ServiceDescToEventMap)
            {
                HL7ServiceEventToDescMap.Add(kvp.Value, kvp.Key);
            }
        }

    }

}
