namespace PelvoNo
{
    /// <summary>
    /// Why a DICOM file is not rendered: None (also No) when it is not blacklisted.
    /// </summary>
    public enum BlacklistedDicom
    {
        None = 0,
        No = None,
        DicomFileIsNull,
        DICOMDataIsNull
    }

    /// <summary>
    /// How a DICOM file that can't be rendered natively is shown or converted instead.
    /// </summary>
    public enum FallbackDicom
    {
        None = 0,
        FallBackNotDetermined,
        NoFallbackNeeded,
        No = NoFallbackNeeded,
        Native,
        PendingNative,
        PngFallback,
        PendingFallback,
        AgfaCR,
        ConvertedToMP4,
        DicomFileIsNull
    }
}
