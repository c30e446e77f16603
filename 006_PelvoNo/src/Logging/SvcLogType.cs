namespace PelvoNo.Logging;

/// <summary>
/// Values are explicit, so keep each number fixed when adding types.
/// </summary>
public enum SvcLogType
{
    DICOMServer = 0,
    BackgroundService = 1,
    HL7Service = 2,
    DatabaseServer = 3
}
