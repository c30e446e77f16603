namespace PelvoNo.Licensing
{
    /// <summary>
    /// The feature numbers of a licence, as CryptoLicense.IsFeatureLicensed takes them.
    /// </summary>
    public enum LicenseFeatures
    {
        FreeEdition = 1,
        StructuredReporting = 2,
        WebExport = 3,
        EmailImages = 4,
        HL7 = 5,
        Cine = 6,
        Worklist = 7,
        ObmelorMDP = 8
    }
}
