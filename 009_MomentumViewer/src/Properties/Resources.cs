using System.Drawing;

namespace MomentumViewer.Properties
{
    /// <summary>
    /// The viewer's resources: the splash screen's images and the logo are blank placeholders (the original
    /// artwork is not part of this source).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap imgSplashScreenBackground => new Bitmap(1, 1);
        internal static Bitmap imgSplashScreenInitial => new Bitmap(1, 1);
        internal static Bitmap m_logo => new Bitmap(1, 1);

        // The texts, as their names give them: the HL7 queue and message folders, the HL7 fields
        // and application names the viewer hands to 006, the licence heartbeat's messages and the
        // log viewer.
        internal const string ResourceViewer_SetFormSize_hl7queue = "hl7queue", ResourceViewer_SetFormSize_PV1_8 = "PV1-8",
            ResourceViewer_SetFormSize_PV1_7 = "PV1-7", ResourceViewer_SetFormSize_user10 = "user10", ResourceViewer_SetFormSize_OBR_2 = "OBR-2",
            ResourceMomentum_MessagesResendMsgs = "Messages/ResendMsgs", ResourceData_UpdateStudyProperty_MomDataMgr = "MomDataMgr",
            ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7Sama = "Sama", ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7OTRO = "OTRO",
            ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7X = "X", ResourceViewer____FloatingLicense_Error15 = "Floating licence error (15). ",
            ResourceMomentumViewerViewerlicensinginfo____Error = "Error: ", ResourceViewer__InnerError__ = " Inner error: (",
            LogFileName = ".log", WINDOWS_EXPLORER = "xdg-open", UNABLE_TO_FIND_LOGFILE = "Unable to find the log file ";
    }
}
