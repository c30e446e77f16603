namespace PelvoNo.Logging;

/// <summary>
/// Debug is 1, above Info, so numeric comparisons rank Debug higher.
/// </summary>
public enum LogLevel
{
    Info = 0,
    Debug = 1,
    Warning = 2,
    Error = 3,
    /// <summary>
    /// Not written to any log.
    /// </summary>
    NoLog = 4,
    Trace = 5,
    Exception = 6,
    Moderate = 7,
    /// <summary>
    /// The services' own levels: verbose detail, security-related entries, and critical and fatal
    /// errors.
    /// </summary>
    VERBOSE = 8,
    Secure = 9,
    CRITICAL = 10,
    FATAL = 11,
    CUSTOM = 12
}
