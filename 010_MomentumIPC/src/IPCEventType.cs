namespace MomentumIPC
{
    /// <summary>
    /// Sent between processes by number; LogInitialized is set apart at 100 so new kinds can be
    /// appended after 5.
    /// </summary>
    public enum IPCEventType
    {
        Connected, // 0
        Info, // 1
        Warning, // 2
        Error, // 3
        CommandResponse, // 4
        /// <summary>
        /// Marks a message whose detail is a ProgressBarEventType command.
        /// </summary>
        ProgressBar, // 5
        /// <summary>
        /// A verbose line of a service's log.
        /// </summary>
        VERBOSE,
        LogInitialized = 100,
        Unknown,
        EventStartApplication,
        EventEndApplication,
        EventStopGuardianCommand,
        EventSkippedEvents,
        MPPS_N_CREATE,
        MPPS_N_SET,
        /// <summary>
        /// A line of the database server's error log: a note, its start and its stop.
        /// </summary>
        DBEvent,
        StartEvent,
        StopEvent,
        /// <summary>
        /// A line of a service's log, and an exception it logged.
        /// </summary>
        ServiceLogEvent,
        ExceptionEvent,
        /// <summary>
        /// A debug-level line of a service's log.
        /// </summary>
        Trace,
        Debug,
        EV_IPC_SERVICE,
        ConnectionException,
        Disconnected
    }
}
