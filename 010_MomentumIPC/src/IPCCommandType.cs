namespace MomentumIPC
{
    /// <summary>
    /// Numbers travel between processes, so existing values must not be reordered or renumbered.
    /// </summary>
    public enum IPCCommandType
    {
        ConvertCines,   // 0
        AddImages, // 1
        /// <summary>
        /// The DICOM service cleans its database storage down to its size limit.
        /// </summary>
        cleanUpDatabase,
        /// <summary>
        /// 99 and 100 sit apart from the sequential commands, leaving room for new commands to be
        /// added after 1.
        /// </summary>
        Connected = 99,
        None = 100,
        Unknown,
        Undefined,
        DBGetPatientRecord,
        SendAlert,
        IPC_SERVICE_COMMAND_PROCESS_HOSPITAL_DATA,
        IPCEvtCloseViewer,
        IPCEvtRefreshCustomData,
        IPCQryModeFullImageSets
    }
}
