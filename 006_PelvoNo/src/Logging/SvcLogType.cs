namespace PelvoNo.Logging;

/// <summary>
/// Values are explicit, so keep each number fixed when adding types.
/// </summary>
public enum SvcLogType
{
    DICOMServer = 0,
    BackgroundService = 1,
    HL7Service = 2,
    DatabaseServer = 3,
    /// <summary>
    /// The service-monitor log buffer, the service log (not buffered) and the tele-plugins' buffer.
    /// </summary>
    SvcMon = 4,
    Svc = 5,
    Teleplugins = 6,
    /// <summary>
    /// The names under which the viewer flushes the log buffers and processes the events of the
    /// four sources above (one list each: DICOM, background service, HL7, database).
    /// </summary>
    Info = DICOMServer,
    Warning = BackgroundService,
    Error = HL7Service,
    Debug = DICOMServer,
    Trace = BackgroundService,
    Fatal = HL7Service,
    All = DatabaseServer,
    ACTIVE_REFRESH_TARGET = DICOMServer,
    ACTIVE_REFRESH_OPTIONAL = BackgroundService,
    ACTIVE_REFRESH_WORKLIST_TARGET = HL7Service,
    ACTIVE_REFRESH_WORKLIST_OPTIONAL = DatabaseServer
}
