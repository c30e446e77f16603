namespace MomentumIPC
{
    /// <summary>
    /// These numbers cross process boundaries; append new members before Inert so the trailing
    /// comments and existing values stay valid.
    /// </summary>
    public enum DICOMEventType
    {
        AssociateRQ, // 0
        AssociateAC, // 1
        AssociateRJ, // 2
        CEchoRQ, // 3
        CEchoRSP, // 4
        CEchoRSPError, // 5
        CStoreRQ, // 6
        CStoreRSP, // 7
        CStoreRSPError, // 8
        CFindMWLRQ, // 9
        CFindMWLRSP, // 10
        CFindMWLRSPError, // 11
        CFindQRRQ, // 12
        CFindQRRSP, // 13
        CFindQRRSPError, // 14
        CGetRQ, // 15
        CGetRSP, // 16
        CGetRSPError, // 17
        CMoveRQ, // 18
        CMoveRSP, // 19
        CMoveRSPError, // 20
        ReleaseRQ, // 21
        ReleaseRSP, // 22
        Abort, // 23
        Error, // 24
        PersistImage, // 25
        CEchoRQSent, // 26
        ImagesImporting, // 27
        ImagesImported, // 28
        ArchiveImagesImporting, // 29
        ArchiveImagesImported, // 30
        /// <summary>
        /// Inert, Resumed and None use 98, 99 and 100 here as in the other service event enums, so
        /// status handling can share those values.
        /// </summary>
        Inert = 98,
        Resumed = 99,
        None = 100
    }
}
