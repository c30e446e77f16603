namespace MomentumIPC
{
    /// <summary>
    /// Mostly start/finish pairs, but 18 to 20 are single events, so the pairing does not hold for
    /// every member.
    /// </summary>
    public enum MomentumServiceEventType
    {
        CreatingThumbnails, // 0
        CreatedThumbnails, // 1
        Exporting, // 2
        Exported, // 3
        ForwardingPDF, // 4
        ForwardedPDF, // 5
        CreatingHL7, // 6
        CreatedHL7, // 7
        EMRUploading, // 8
        EMRUploaded, // 9
        CinesConverting, // 10
        CinesConverted, // 11
        Archiving, // 12
        Archived, // 13
        Encrypting, // 14
        Encrypted, // 15
        Decrypting, // 16
        Decrypted, // 17
        MariaDbBackupCreation, // 18
        MariaDbBackupRestore, // 19
        MariaDbUncleanShutdown, // 20
        DownloadingHL7, // 21
        DownloadedHL7, // 22
        CloudUploading, // 23
        CloudUploaded, // 24
        /// <summary>
        /// Same reserved 98, 99 and 100 as the other service event enums.
        /// </summary>
        Inert = 98,
        Resumed = 99,
        None = 100
    }
}
