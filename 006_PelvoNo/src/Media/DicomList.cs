namespace PelvoNo.Media;

///--------------------------------------------------------------------------------------------
///<summary>Blacklisted DICOM UIDs.</summary>
///--------------------------------------------------------------------------------------------
public enum BlacklistedDicom
{
    /// <summary>
    /// 1000, the value it shares with FallbackDicom.NoFallbackNeeded.
    /// </summary>
    NotBlacklisted = 1000,
    DicomFileIsNull,
    DICOMDataIsNull
}

///--------------------------------------------------------------------------------------------
///<summary>DICOM UIDs that there exists an alternative for using </summary>
///--------------------------------------------------------------------------------------------
public enum FallbackDicom
{
    /// <summary>
    /// A fallback: fo-dicom can't render the file.
    /// </summary>
    FellowOakNotSupported = 999,
    
    // fallback value used when none of the above are needed
    NoFallbackNeeded = 1000,
    FallBackNotDetermined,
    Native,
    PendingNative,
    PngFallback,
    PendingFallback,
    AgfaCR,
    ConvertedToMP4,
    DicomFileIsNull
}
