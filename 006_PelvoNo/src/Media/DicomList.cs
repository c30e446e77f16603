namespace PelvoNo.Media;

///--------------------------------------------------------------------------------------------
///<summary>Blacklisted DICOM UIDs.</summary>
///--------------------------------------------------------------------------------------------
public enum BlacklistedDicom
{
    /// <summary>
    /// The only member, 1000, shares its value with FallbackDicom.NoFallbackNeeded.
    /// </summary>
    NotBlacklisted = 1000
}

///--------------------------------------------------------------------------------------------
///<summary>DICOM UIDs that there exists an alternative for using </summary>
///--------------------------------------------------------------------------------------------
public enum FallbackDicom
{
    /// <summary>
    /// This is the only member that marks a fallback.
    /// </summary>
    FellowOakNotSupported = 999,
    
    // fallback value used when none of the above are needed
    NoFallbackNeeded = 1000
}
