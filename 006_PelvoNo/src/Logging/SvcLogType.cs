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
    Info,
    Warning,
    Error,
    Debug,
    Trace,
    Fatal,
    All,
    ACTIVE_REFRESH_TARGET,
    ACTIVE_REFRESH_OPTIONAL,
    ACTIVE_REFRESH_WORKLIST_TARGET,
    ACTIVE_REFRESH_WORKLIST_OPTIONAL
}
