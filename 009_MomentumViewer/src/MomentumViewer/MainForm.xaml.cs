/*
 * Handles exporting, control layout, temporary folders and sending IPC commands for the main
 * viewer form. SaveDicomSeries sets up a save dialog from saved settings and patient study data,
 * then passes the chosen file to ProcessDicomSeriesSync. OnStartClick sends a refresh query
 * through SendQueryCommand and puts the form into its progress state. The Send*Command methods
 * build MomentumIPC commands with IPCCommandParams, push them to the DICOM or Momentum command
 * sender, and return true when PushEvent returns false. Displayed text and numeric values come
 * from StringTable and EmbeddedData by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void SaveDicomSeries(object sender, EventArgs e)
        {
            // Without an export format the dialog is never shown, so neither the settings nor any
            // files are touched.
            if (string.IsNullOrEmpty(exportFormatName))
            {
                MessageBox.Show(
                    StringTable.ReadString(55862),
                    StringTable.ReadString(55985));
                return;
            }

            saveDialog.Filter = StringTable.ReadString(66280);

            // A saved extension takes priority as the dialog's default extension. An empty setting
            // falls back to the table string that is also the first case of the filter-index match
            // below.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.ExportExtension))
            {
                saveDialog.DefaultExt = Properties.Settings.Default.ExportExtension;
            }
            else
            {
                saveDialog.DefaultExt = StringTable.ReadString(52171);
            }

            // The saved extension is compared exactly, with case mattering, against three table
            // strings, and each match picks its own filter index. Any other value, including an
            // empty setting, uses the fourth index.
            if (Properties.Settings.Default.ExportExtension == StringTable.ReadString(52171))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(21404);
            }
            else if (Properties.Settings.Default.ExportExtension == StringTable.ReadString(52178))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(21408);
            }
            else if (Properties.Settings.Default.ExportExtension == StringTable.ReadString(51898))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(21412);
            }
            else
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(21416);
            }

            var studyData = new PelvoNo.PatientStudyData(EmbeddedData.ReadInt(21420) != 0);
            bool isExp = false;
            // FillPatientStudyData fills studyData through ref. Only when it returns true is the
            // suggested file name built from that data. Otherwise BuildExportFileNames supplies
            // it.
            if (momentumTools.FillPatientStudyData(ref studyData, StudyIdSource, out isExp, AppendResults))
            {
                saveDialog.FileName = momentumTools.GetExportFileName(studyData);
            }
            else
            {
                saveDialog.FileName = BuildExportFileNames();
            }

            saveDialog.InitialDirectory = Properties.Settings.Default.ExportFolder;

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                var fileName = saveDialog.FileName;
                // The folder and extension are saved as soon as the user confirms, before the
                // export type is checked. A file type that leads to no export still changes what
                // the next dialog opens with.
                Properties.Settings.Default.ExportFolder = Path.GetDirectoryName(fileName);
                Properties.Settings.Default.ExportExtension = Path.GetExtension(fileName)
                    .Substring(EmbeddedData.ReadInt(21428), EmbeddedData.ReadInt(21432));

                // Path.GetExtension keeps the leading dot, and the extension is lower-cased before
                // each of the three comparisons.
                var firstMatch = Path.GetExtension(fileName).ToLower() == StringTable.ReadString(52200);
                var secondMatch = Path.GetExtension(fileName).ToLower() == StringTable.ReadString(52209);
                var thirdMatch = Path.GetExtension(fileName).ToLower() == StringTable.ReadString(48189);

                if (firstMatch || secondMatch || thirdMatch)
                {
                    // Of the two branches, this one passes exportFormatName as the source and the
                    // other passes ExportPath, each with its own process mode and JPEG output. If
                    // neither condition holds, nothing is exported.
                    if (ExportPath.LastIndexOf((char) EmbeddedData.ReadInt(21436)) > EmbeddedData.ReadInt(21440))
                    {
                        ProcessDicomSeriesSync(exportFormatName,
                            (PelvoNo.ImageProcessMode) EmbeddedData.ReadInt(21444), fileName,
                            System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    else if (RecipientName == StringTable.ReadString(66393))
                    {
                        ProcessDicomSeriesSync(ExportPath,
                            (PelvoNo.ImageProcessMode) EmbeddedData.ReadInt(21448), fileName,
                            System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }

        private void LayoutControls(object sender, EventArgs e)
        {
            // Order matters: the button position depends on the new panel width, and the label
            // position depends on the new button position. Together they right-align the button in
            // the panel and place the label to its left.
            mainPanel2.Width = layoutPanel.Width - EmbeddedData.ReadInt(21452);
            actionButton.Left = mainPanel2.Width - actionButton.Width - EmbeddedData.ReadInt(21456);
            statusLabel.Left = actionButton.Left - statusLabel.Width - EmbeddedData.ReadInt(21460);
        }

        private void HandleResize(object sender, EventArgs e)
        {
            LayoutControls(sender, e);
        }

        private static string GetTempFolder()
        {
            // The folder name is appended directly to the system temp path. CreateDirectory runs
            // only when the folder is missing, so repeated calls return the same existing folder.
            var folder = Path.GetTempPath() + StringTable.ReadString(66398);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        private string CleanTempFolder()
        {
            // Unlike GetTempFolder, this folder sits under the application's startup path, and
            // files already in it are deleted.
            var folder = Application.StartupPath + StringTable.ReadString(38901);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            else
            {
                var files = Directory.GetFiles(folder, StringTable.ReadString(66417),
                    (SearchOption) EmbeddedData.ReadInt(21464));
                foreach (var file in files)
                {
                    // A file that cannot be deleted is skipped and stays in the folder, so the
                    // returned folder may still contain files.
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            return folder;
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            // Without a queued command the user gets a message and no IPC command is sent.
            if (!isCommandQueued)
            {
                MessageBox.Show(StringTable.ReadString(66424));
                return;
            }

            // The flag passed here only chooses the custom parameter value. SendQueryCommand
            // always uses the Momentum sender.
            if (!SendQueryCommand(EmbeddedData.ReadInt(21476) != 0))
            {
                var message = StringTable.ReadString(66549);
                // When the sender recorded no exception message, a fixed table string is appended.
                // Otherwise the exception's type name and message are appended, separated by table
                // strings.
                if (string.IsNullOrEmpty(momentumCommandSender.LastExceptionMessage))
                {
                    message += StringTable.ReadString(66628);
                }
                else
                {
                    message = message
                        + StringTable.ReadString(24882)
                        + momentumCommandSender.LastException.GetType().Name
                        + StringTable.ReadString(13295)
                        + momentumCommandSender.LastExceptionMessage;
                }
                log.Error(message);
                // The two Environment.NewLine arguments fill the format string's first two
                // placeholders, and the built message fills the third.
                MessageBox.Show(string.Format(StringTable.ReadString(66645),
                    Environment.NewLine, Environment.NewLine, message));
                return;
            }

            // The progress UI is switched on only after the query push has been accepted.
            progressBar.Style = ProgressBarStyle.Marquee;
            UpdateControlStates();
            ShowProgressPanel();
        }

        private bool SendServiceCommand(bool isDICOM)
        {
            MomentumIPC.DICOMServiceIPCCommand dicomCmd;
            MomentumIPC.MomentumServiceIPCCommand momentumCmd;
            MomentumIPC.IPCCommandParams cmdParams;

            // Both branches build identical close-viewer parameters with empty patient, study and
            // series numbers. Only the command class and the sender differ.
            if (isDICOM)
            {
                dicomCmd = new MomentumIPC.DICOMServiceIPCCommand(
                    MomentumIPC.IPCCommandType.IPCEvtCloseViewer);

                cmdParams = new MomentumIPC.IPCCommandParams
                {
                    PatNum = String.Empty,
                    StuNum = String.Empty,
                    SerNum = String.Empty,
                    ViewingArchive = false,
                    Command = MomentumIPC.IPCCommandType.IPCEvtCloseViewer,
                };

                dicomCmd.Params = cmdParams;

                return !dicomCommandSender.PushEvent(dicomCmd);
            }

            momentumCmd = new MomentumIPC.MomentumServiceIPCCommand(
                MomentumIPC.IPCCommandType.IPCEvtCloseViewer);

            cmdParams = new MomentumIPC.IPCCommandParams
            {
                PatNum = String.Empty,
                StuNum = String.Empty,
                SerNum = String.Empty,
                ViewingArchive = false,
                Command = MomentumIPC.IPCCommandType.IPCEvtCloseViewer,
            };

            momentumCmd.Params = cmdParams;

            return !momentumCommandSender.PushEvent(momentumCmd);
        }
        private bool SendQueryCommand(bool isDICOM)
        {
            // The command always goes to momentumCommandSender. isDICOM affects only the value
            // stored under the single custom key.
            var momentumCmd = new MomentumIPC.MomentumServiceIPCCommand(
                MomentumIPC.IPCCommandType.IPCEvtRefreshCustomData);

           // SerNum carries exportTemplateName rather than a series number, and ViewingArchive
           // carries AppendResults.
           var cmdParams = new MomentumIPC.IPCCommandParams
           {
                PatNum = PatientIdSource,
                StuNum = StudyIdSource,
                SerNum = exportTemplateName,
                ViewingArchive = AppendResults,
                Command = MomentumIPC.IPCCommandType.IPCEvtRefreshCustomData,
                CustomParams = new Dictionary<string, string>()
           };

            cmdParams.CustomParams.Add(
                StringTable.ReadString(66768),
                (isDICOM)
                    ? StringTable.ReadString(40609)
                    : StringTable.ReadString(40598));

            momentumCmd.Params = cmdParams;

            return !momentumCommandSender.PushEvent(momentumCmd);
        }
        private bool SendDateCommand(DateTime date, bool isRequest = false, bool isFromPatientDatabase = false)
        {
            // The DICOM sender gets a full-image-set query that carries the date in CustomDate
            // along with the same identifiers used by SendQueryCommand.
            var dicomCmd = new MomentumIPC.DICOMServiceIPCCommand(
                MomentumIPC.IPCCommandType.IPCQryModeFullImageSets);

           var cmdParams = new MomentumIPC.IPCCommandParams
           {
                PatNum = PatientIdSource,
                StuNum = StudyIdSource,
                SerNum = exportTemplateName,
                ViewingArchive = AppendResults,
                Command = MomentumIPC.IPCCommandType.IPCQryModeFullImageSets,
                CustomDate = date,
                CustomParams = new Dictionary<string, string>()
           };

            // Example: isRequest=false and isFromPatientDatabase=true stores the 40609 string
            // under the first key and 40598 under the second. With both flags true the two values
            // swap.
            cmdParams.CustomParams.Add(
                StringTable.ReadString(66799),
                (isFromPatientDatabase && !isRequest)
                    ? StringTable.ReadString(40609)
                    : StringTable.ReadString(40598));

            cmdParams.CustomParams.Add(
                StringTable.ReadString(66830),
                (isRequest) 
                    ? StringTable.ReadString(40609) 
                    : StringTable.ReadString(40598));

            dicomCmd.Params = cmdParams;

            if (!dicomCommandSender.PushEvent(dicomCmd))
            {
                // This runs only after a successful push. isLicenseChecked becomes true only when
                // both isRequest and isFromPatientDatabase are true, and a failed push leaves it
                // unchanged.
                isLicenseChecked = (isRequest != false && isFromPatientDatabase == true) ? true : false;
                return true;
            }
            return false;
        }
    }
}
