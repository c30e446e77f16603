/*
 * Fixed English texts for the server settings dialog's prompts and status messages. Because they
 * are compile-time constants, each caller gets a copy of the text at build time. They sit in
 * Momentum_Viewer.Properties, not MomentumViewer.Properties.
 */
namespace Momentum_Viewer.Properties
{
    /// <summary>
    /// The texts of the server settings dialog.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// CouldNotConnectToAccreditationServer ends with a space, so any text joined after it
        /// stays separated.
        /// </summary>
        internal const string Confirm = "Confirm", ExitSaveChanges = "Do you want to leave without saving the changes?",
            ServerSettingsChanged = "The server settings have changed:", Login = "Login", Password = "Password",
            SaveTheseAdUploadSettings = "Save these settings?", ConnectingToAccreditationServer = "Connecting to the server...",
            ConnectedToAccreditationServer = "Connected to the server.", CouldNotConnectToAccreditationServer = "Could not connect to the server. ",
            ErrorConnectingToServer = "Connect", LoginPasswordIncorrect = "The login or password is incorrect.",
            NoUploadPermission = "This account may not change the server's settings.", UploadPermission = "Logged in with administrator rights.",
            LoginSuccessful = "Login successful.", Disconnect = "Disconnect";
    }
}
