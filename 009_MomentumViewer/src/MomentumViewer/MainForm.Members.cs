using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using MomentumIPC;
using PelvoNo.Constants;
using MomentumViewer.Properties;

namespace MomentumViewer
{
    /// <summary>
    /// The members MainForm's pieces call and none of them holds, written from their callers.
    /// </summary>
    public partial class MainForm
    {
        // The studies of the selected patient (LoadRecords), live or archived: one table of both,
        // marked, narrowed to the patient (patNum, a parameter).
        private const string query_ConsultantList = "SELECT * FROM (SELECT *, 0 AS archived FROM studies UNION ALL SELECT *, 1 AS archived FROM rev_studies) s WHERE 1 = 1",
            and = " AND ", patientFamilyTree = "s.archived = 0 AND s.patNum = ", consFamilyTree = "s.archived = 1 AND s.patNum = ";

        /// <summary>
        /// The program that plays cines (appSettings CinePlayerPath); none, no cine is played.
        /// </summary>
        private string CinePlayerPath => Program.getStringConfig("CinePlayerPath");

        /// <summary>
        /// The timer that draws the thumbnails again.
        /// </summary>
        private System.Windows.Forms.Timer m_timerRenderImage => refreshTimer;

        /// <summary>
        /// The DICOM service's events: every one in the DICOM list's buffer, its warnings and
        /// errors also in the back buffer; a live connect or disconnect sets the service's light.
        /// </summary>
        private void ProcessDicomEvent(DICOMServiceIPCEvent<IPCCommandResponse> message, bool replay = false)
        {
            dicomEventBuffer.Add(message);
            if (message.EventType == IPCEventType.Warning || message.EventType == IPCEventType.Error)
                dicomEventBackBuffer.Add(message);
            if (!replay && !isDisposing && (message.EventType == IPCEventType.Connected || message.EventType == IPCEventType.Disconnected))
                SetBlinkState(message.EventType == IPCEventType.Connected);
        }

        /// <summary>
        /// Connects the services' event channels and command senders off the window's thread;
        /// with reconnect, the open channels are closed first.
        /// </summary>
        private async Task InitializeAsync(bool reconnect)
        {
            if (reconnect)
                DisconnectServiceEvents();
            await Task.Run(() =>
            {
                ConnectServiceEvents();
                ConnectSecondaryServices();
            });
        }

        /// <summary>
        /// Opens the folder of the export the log link shows.
        /// </summary>
        private void OpenPatientStudy()
        {
            string folder = logLinkLabel.Text.TrimEnd(momentumTools.m_ExportedFilesFieldDelimiter.ToCharArray());
            Process.Start(Resources.WINDOWS_EXPLORER, "\"" + folder + "\"");
        }

        private void RefreshCurrentImage()
        {
            viewerPane?.Invalidate();
        }

        /// <summary>
        /// Shows the image pane with the overlay and image information the settings ask.
        /// </summary>
        private void LoadCalibrationSettingsToViewerPane()
        {
            if (viewerPane == null)
                return;
            viewerPane.showOverlay = Program.getBoolConfig("ShowOverlay");
            viewerPane.showImageInfo = Program.getBoolConfig("ShowImageInfo");
            viewerPane.Invalidate();
        }

        private void ShowLiteDbWarning()
        {
            ShowPopup("Database", Globals.strLastErrorMessage, PopupNotificationType.WarningOrInfo);
        }

        private void RenderTimerAndSetCloseTimerFunctionality()
        {
            m_timerRenderImage.Enabled = true;
        }

        /// <summary>
        /// Starts the status bar's timer.
        /// </summary>
        private void DoGatherPerformanceTimerForm()
        {
            statusTimer.Start();
        }

        /// <summary>
        /// Shows the pop-up message waiting last.
        /// </summary>
        private static void MessagePending(MainForm form)
        {
            form.popupNotifiers.ShowNotifierPopup();
        }

        /// <summary>
        /// Keeps a patient's cloud access (the cloudaccesscode table) with the e-mail address and
        /// phone number it was sent to.
        /// </summary>
        private void SaveCloudAccess(string patientId, string patientName, DateTime birthDate, string emailAddr, string phoneNum, int accessCode, int pinCode, DateTime studyDate)
        {
            using (PelvoNo.Model.dicomimagesEntities context = Globals.GetMomentumContext(LoadConnectionString()))
            {
                context.cloudaccesscodes.Add(new PelvoNo.Model.cloudaccesscode { PatID = patientId, PatName = patientName, PatBirthDate = birthDate, AccessCode = accessCode, PinCode = pinCode, EmailAddr = emailAddr, PhoneNum = phoneNum, InsertDate = DateTime.Now, StudyDate = studyDate });
                context.SaveChanges();
            }
        }
    }
}
