/*
 * Reports export results through a link label, opens log files, shows message boxes from any
 * thread, checks the database date and builds the text that names an export package.
 * ApplyExportStatus stores a ProgressState in logLinkLabel.Tag and swaps the primary panel for the
 * footer. OnLogLinkClicked reads that tag back to choose what a click does, and ResetLinkLabel
 * clears the tag and restores both panels. VLog sends a line to the static log field by level.
 * BuildExportFileNames joins the cleaned patient name, patient ID and destination path, then
 * appends the export suffix.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Drawing;

using PelvoNo;
using PelvoNo.Licensing;
using PelvoNo.Database;
using PelvoNo.Logging;
using Rectangle = System.Drawing.Rectangle;
using System.Web;
using MomentumViewer.Properties;

namespace MomentumViewer
{
	public partial class MainForm : Form
	{
        /// <summary>
        /// The Tag set by ApplyExportStatus decides the action: Active switches to the momentum
        /// filter and Final opens the patient study. A null Tag (after ResetLinkLabel) and
        /// DONE_FAIL both do nothing.
        /// </summary>
        private void OnLogLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (logLinkLabel.Tag == null)
            {
                return;
            }
            else
            {
                // This is an unboxing cast, so the Tag must hold a ProgressState; any other object
                // throws InvalidCastException.
                MainForm.ProgressState ls = (MainForm.ProgressState)logLinkLabel.Tag;
                switch (ls)
                {
                    case ProgressState.Active:
                        if (!mainPanel2.Visible) UpdateMenuState();
                        momentumRadio.Checked = true;
                        ApplyFilterMode(momentumRadio);
                        break;
                    case ProgressState.Final:
                        OpenPatientStudy();
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// The listed failure codes become DONE_FAIL and every other code becomes Final. For
        /// example, E_IOERROR gives DONE_FAIL, so the link is enabled and shows dirName plus the
        /// delimiter, but clicking it does nothing.
        /// </summary>
        private void ApplyExportStatus(ExportFailCode ec, string dirName)
        {
            primaryPanel.Visible = false;
            footerPanel.Visible = true;
            ProgressState state;
            switch (ec)
            {
                case ExportFailCode.E_INTERNAL_ASSERT_FAILURE:
                case ExportFailCode.E_OUT_OF_DISK_SPACE:
                case ExportFailCode.E_IOERROR:
                case ExportFailCode.E_UPLOAD:
                case ExportFailCode.E_IMPORTER:
                case ExportFailCode.E_VERIFY_EXPORTED_DATA_FAILED_1: //fall-through
				case ExportFailCode.E_VERIFY_EXPORTED_DATA_FAILED_2:
				case ExportFailCode.E_VERIFY_EXPORTED_DATA_FAILED_3:
				case ExportFailCode.E_VERIFY_EXPORTED_DATA_FAILED_4: //fall-through
                    state = ProgressState.DONE_FAIL;
                    break;

                default:
                    state = ProgressState.Final;
                    break;
            }
            logLinkLabel.Tag = state;
            // State is always one of the two values, so the field delimiter is appended every
            // time.
            if (state == ProgressState.Final)
            {
                dirName = dirName + momentumTools.m_ExportedFilesFieldDelimiter;
            }
            else if (state == ProgressState.DONE_FAIL)
            {
                dirName = dirName + momentumTools.m_ExportedFilesFieldDelimiter;
            }
            logLinkLabel.Text = dirName;
            logLinkLabel.Enabled = true;
        }

        /// <summary>
        /// Undoes ApplyExportStatus: with the Tag null, OnLogLinkClicked returns at once even if
        /// the label is clicked.
        /// </summary>
        private void ResetLinkLabel()
        {
            logLinkLabel.Enabled = false;
            logLinkLabel.Tag = null;
            logLinkLabel.Text = string.Empty;
            primaryPanel.Visible = true;
            footerPanel.Visible = false;
        }

        /// <summary>
        /// The returned flag is discarded; the check acts only by disabling cine and possibly
        /// showing the message.
        /// </summary>
        private void OnTimestampCheckRequested(object sender, EventArgs e)
        {
            bool dateOk = CheckDatabaseTimestamp();
        }

        /// <summary>
        /// Cine is disabled before the database time is read and sent. This method never re-enables
        /// it; on success it only returns true, and on failure it shows the message and returns
        /// false.
        /// </summary>
        private bool CheckDatabaseTimestamp()
        {
            SetCineEnabled(false);

            DateTime Now = database.getDatabaseTime(true);

            if (!SendDateCommand(Now, true, false))
            {
                // The fourteen entries are concatenated with no separator, so the NewLine entries
                // alone produce the line breaks and blank lines.
                string[] lines = new string[14];
                lines[0] = "The system date could not be verified.";
                lines[1] = Environment.NewLine;
                lines[2] = "Cine playback has been disabled.";
                lines[3] = Environment.NewLine;
                lines[4] = Environment.NewLine;
                lines[5] = "Check the date and time settings of this computer.";
                lines[6] = Environment.NewLine;
                lines[7] = Environment.NewLine;
                lines[8] = "Check the connection to the database.";
                lines[9] = Environment.NewLine;
                lines[10] = "Restart the application once the problem is resolved.";
                lines[11] = Environment.NewLine;
                lines[12] = Environment.NewLine;
                lines[13] = "Contact support if the problem persists.";
                MessageBox.Show(this, string.Concat(lines), "Date Check");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Off the UI thread, Invoke calls this same overload again on the thread that owns the
        /// form and blocks until the box is closed. On the UI thread the box is shown directly.
        /// </summary>
        public void MessageBoxSafe(string text)
        {
            if (InvokeRequired)
                Invoke(new MessageBoxDelegate(MessageBoxSafe), new object[] { text });
            else
                MessageBox.Show(text);
        }

        /// <summary>
        /// Same marshalling as the single-argument overload, adding a caption.
        /// </summary>
        public void MessageBoxSafe(string text, string caption)
        {
            if (InvokeRequired)
                Invoke(new MessageBoxCaptionDelegate(MessageBoxSafe), new object[] { text, caption });
            else
                MessageBox.Show(text, caption);
        }

        /// <summary>
        /// Same marshalling, adding a caption and buttons; the result of the box is not returned.
        /// </summary>
        public void MessageBoxSafe(string text, string caption, MessageBoxButtons buttons)
        {
            if (InvokeRequired)
                Invoke(new MessageBoxButtonsDelegate(MessageBoxSafe), new object[] { text, caption, buttons });
            else
                MessageBox.Show(text, caption, buttons);
        }

        /// <summary>
        /// Same marshalling, adding an icon; all four values are passed through Invoke as an object
        /// array.
        /// </summary>
        public void MessageBoxSafe(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (InvokeRequired)
                Invoke(new MessageBoxIconDelegate(MessageBoxSafe), new object[] { text, caption, buttons, icon });
            else
                MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>
        /// Keeps the viewer's scroll area matched to the layout panel's client rectangle; it is
        /// skipped while either control is null.
        /// </summary>
        private void OnLayoutResized(object sender, EventArgs e)
        {
            if (viewerPane != null && layoutPanel != null)
            {
                viewerPane.SetScrollArea(layoutPanel.ClientRectangle);
            }
        }

        /// <summary>
        /// Writes the menu item's checked state to the in-memory settings (Save is not called
        /// here), copies it to the viewer and invalidates the viewer so it repaints.
        /// </summary>
        private void OnViewerSettingsChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.ShowOverlay = contextSendMenuItem.Checked;
            if (viewerPane != null)
            {
                // Enable or disable overlay based on the saved setting.
                viewerPane.showOverlay = Properties.Settings.Default.ShowOverlay;
                viewerPane.Invalidate();
            }
        }

        /// <summary>
        /// Uses m_LogFileName when it is set and the file exists. Otherwise the fallback path is
        /// databaseName followed directly by Resources.LogFileName, with no separator inserted. If
        /// that file is also missing, a message names it.
        /// </summary>
        private void OpenLogFile(object sender, EventArgs e)
        {
            string logFileToView;
            if (string.IsNullOrEmpty(m_LogFileName) || !File.Exists(m_LogFileName))
            {
                logFileToView = databaseName + Resources.LogFileName;
            }
            else
            {
                logFileToView = m_LogFileName;
            }
            if (File.Exists(logFileToView))
            {
                // The path is quoted so a path with spaces reaches the program as one argument.
                Process.Start(Resources.WINDOWS_EXPLORER, "\"" + logFileToView + "\"");
            }
            else
            {
                MessageBox.Show(Resources.UNABLE_TO_FIND_LOGFILE + logFileToView);
            }
        }

        /// <summary>
        /// Lists are tested in order (DICOM, background, HL7, database), so the first visible one
        /// wins. If none is visible, lf stays empty, File.Exists fails and the empty-name check
        /// suppresses the message.
        /// </summary>
        private void OpenServiceLog(object sender, EventArgs e)
        {
            string lf = string.Empty;
            if (dicomList.Visible)
            {
                lf = m_DicomSvcLogFile;
            }
            else if (backgroundLogList.Visible)
            {
                lf = m_BackgroundSvcLogFile;
            }
            else if (hl7List.Visible)
            {
                lf = m_HL7SvcLogFile;
            }
            else if (databaseLogList.Visible)
            {
                lf = m_DatabaseLogFile;
            }
            if (File.Exists(lf))
            {
                if (databaseLogList.Visible)
                {
                    // For the database log, its containing folder is opened rather than the file
                    // itself.
                    string p = Path.GetDirectoryName(m_DatabaseLogFile);
                    if (Directory.Exists(p))
                    {
                        System.Diagnostics.Process g = Process.Start(Resources.WINDOWS_EXPLORER, "\"" + p + "\"");
                    }

                }
                else
                {
                    System.Diagnostics.Process g = Process.Start(Resources.WINDOWS_EXPLORER, "\"" + lf + "\"");
                }
            }
            else if (!string.IsNullOrEmpty(lf))
            {
                MessageBox.Show(Resources.UNABLE_TO_FIND_LOGFILE + lf);
            }
        }

        /// <summary>
        /// Only warn, info, debug, error and fatal are written. Any other level is dropped without
        /// being logged.
        /// </summary>
        public static void VLog(LogLevel lvl, string line)
        {
            // Each level is compared in turn; log must be static because VLog is static and needs
            // no form instance.
            if (lvl == LogLevel.Warning)
            {
                log.Warn(line);
            }
            else if (lvl == LogLevel.Info)
            {
                log.Info(line);
            }
            else if (lvl == LogLevel.Debug)
            {
                log.Debug(line);
            }
            else if (lvl == LogLevel.Error)
            {
                log.Error(line);
            }
            else if (lvl == LogLevel.FATAL)
            {
                log.Fatal(line);
            }
        }

        /// <summary>
        /// Example: name "DOE^JOHN^^", ID "123" and an empty path give "DOE", the person-name
        /// delimiter, "JOHN", the field delimiter, "123", the field delimiter and "[DEFAULT]". A
        /// space and exportSuffix follow. Slashes are removed, so a path such as "C:\out" becomes
        /// "C:out".
        /// </summary>
        private string BuildExportFileNames()
        {
            string exportedFilesText = string.Empty;
            string[] packageFiles =
            {
                PatientName,
                PatientId,
                DestinationPath
            };
            int i = 0;

            foreach (string item in packageFiles)
            {
                string progressBuf = item;
                if (string.IsNullOrEmpty(progressBuf))
                {
                    progressBuf = "[DEFAULT]";
                }
                else
                {
                    progressBuf = progressBuf.Replace("|", string.Empty).Replace("\\", string.Empty).Replace("/", string.Empty);

                    // Every trailing caret is stripped. A value made only of carets ends up empty
                    // and is not replaced by "[DEFAULT]", because the empty check ran earlier.
                    while (progressBuf.Length > 0 &&
                        progressBuf.Substring(progressBuf.Length - 1).CompareTo("^") == 0)
                    {
                        progressBuf = progressBuf.Substring(0, progressBuf.Length - 1);
                    }

                    progressBuf = progressBuf.Replace("^", momentumTools.m_ExportedFilesPersonNameDelimiter);
                }

                exportedFilesText = exportedFilesText + progressBuf;

                // The array has three items, so the field delimiter goes after the first two and
                // never after the last.
                if (i < packageFiles.Count() - 1)
                {
                    exportedFilesText = exportedFilesText + momentumTools.m_ExportedFilesFieldDelimiter;
                }

                i++;
            }

            // The suffix is always added after a single space, even when every field fell back to
            // "[DEFAULT]".
            exportedFilesText = exportedFilesText + " " + exportSuffix;

            return exportedFilesText;
        }
    }//end partial class MainForm
}//end package MomentumViewer
