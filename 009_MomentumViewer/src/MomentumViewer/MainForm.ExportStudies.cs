/*
 * Exports the studies in the thumbnail panel to a file the user chooses. The handler first records
 * which viewers are active or hidden in momentumTools' index lists. It then sets up a save dialog
 * whose filter index and suggested name follow exportSuffix, and passes the chosen path to
 * ProcessDicomSeriesSync. On success it shows the written files in popups, logs each file as an
 * activity, and may process the export template for disc burning. When structured reporting is on,
 * up to three more ProcessDicomSeriesSync calls write report outputs, and the chosen directory and
 * extension are saved for the next export.
 */
using MomentumIPC;
using PelvoNo;
using PelvoNo.Database;
using MomentumViewer.Properties;
using Singletons;
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.ServiceModel;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region EXPORT
        /// <summary>
        /// Click handler for export; it can stop early at three guards before any dialog appears,
        /// and only a confirmed save dialog leads to processing, logging, burning or report output.
        /// </summary>
        private void ExportSelectedStudies(object sender, EventArgs e)
        {
            PatientStudyData matchCriteria;
            bool matchAllPatients = false;
            // Nothing happens, not even a message, while RetryCount is zero.
            if (RetryCount == 0)
            {
                return;
            }
            // Export is refused while actionButton2 is checked: a message is shown and no
            // selection is gathered.
            if (actionButton2.Checked)
            {
                MessageBox.Show(StringTable.ReadString(51386));
                return;
            }
            // Both lists are cleared before each scan so indexes from an earlier run cannot
            // remain. Every thumbnail control is cast to ImageViewer, so a control of another type
            // would throw here. The loop's start and step are read from EmbeddedData, and a viewer
            // can land in both lists.
            momentumTools.m_SelectedIndexes.Clear();
            momentumTools.m_HiddenIndexes.Clear();
            for (int index = EmbeddedData.ReadInt(19020); index < thumbnailPanel.Controls.Count; index += EmbeddedData.ReadInt(19024))
            {
                ImageViewer imageViewer = (ImageViewer)thumbnailPanel.Controls[index];
                if (imageViewer.IsActive)
                {
                    momentumTools.m_SelectedIndexes.Add(index);
                }
                if (imageViewer.IsHidden)
                {
                    momentumTools.m_HiddenIndexes.Add(index);
                }
            }
            // In drag mode, an export with no active viewer is refused unless
            // ExportWithoutSelection allows it; outside drag mode an empty selection goes through.
            if (dragModeCheckBox.Checked && momentumTools.m_SelectedIndexes.Count == 0 && !Settings.Default.ExportWithoutSelection)
            {
                MessageBox.Show(StringTable.ReadString(51481), StringTable.ReadString(51645));
                return;
            }
            // The preselected filter follows exportSuffix, the last extension used; a suffix
            // matching none of these branches leaves FilterIndex as the dialog last had it.
            saveDialog.Filter     = StringTable.ReadString(51678);
            saveDialog.DefaultExt = exportSuffix;
            if (string.Equals(exportSuffix, StringTable.ReadString(51852)) || string.Equals(exportSuffix, StringTable.ReadString(51859)))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(19028);
            }
            else if (string.Equals(exportSuffix, StringTable.ReadString(51868)))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(19032);
            }
            else if (string.Equals(exportSuffix, StringTable.ReadString(51875)) || string.Equals(exportSuffix, StringTable.ReadString(51882)))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(19036);
            }
            else if (string.Equals(exportSuffix, StringTable.ReadString(51891)))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(19040);
            }
            else if (string.Equals(exportSuffix, StringTable.ReadString(51898)))
            {
                saveDialog.FilterIndex = EmbeddedData.ReadInt(19044);
            }
            // FillPatientStudyData fills matchCriteria through ref; on true a name is built from
            // those criteria, on false BuildExportFileNames supplies the name instead.
            matchCriteria = new PatientStudyData(EmbeddedData.ReadInt(19048) != 0);
            if (momentumTools.FillPatientStudyData(ref matchCriteria, StudyIdSource, out matchAllPatients, AppendResults))
            {
                // The plain name (export file name, the string from entry 3022, then the suffix)
                // is used only for these six suffixes and only while QuickExport is off; any other
                // suffix, or any suffix with QuickExport on, gets the five-part name below.
                if ((string.Equals(exportSuffix, StringTable.ReadString(51852)) || string.Equals(exportSuffix, StringTable.ReadString(51859)) || string.Equals(exportSuffix, StringTable.ReadString(51875)) || string.Equals(exportSuffix, StringTable.ReadString(51882)) || string.Equals(exportSuffix, StringTable.ReadString(51891)) || string.Equals(exportSuffix, StringTable.ReadString(51898))) && !Settings.Default.QuickExport)
                {
                    saveDialog.FileName = string.Concat(momentumTools.GetExportFileName(matchCriteria), StringTable.ReadString(3022), exportSuffix);
                }
                else
                {
                    // The separator starts as one table string and switches to another when
                    // ExportNamingMode equals a set mode string; it is placed after momentumTools'
                    // field delimiter, at array positions read from EmbeddedData.
                    string separator = StringTable.ReadString(51905);
                    if (string.Equals(Settings.Default.ExportNamingMode, StringTable.ReadString(51918)))
                    {
                        separator = StringTable.ReadString(51957);
                    }
                    string[] nameParts = new string[EmbeddedData.ReadInt(19052)];
                    nameParts[EmbeddedData.ReadInt(19056)] = momentumTools.GetExportFileName(matchCriteria);
                    nameParts[EmbeddedData.ReadInt(19060)] = momentumTools.m_ExportedFilesFieldDelimiter;
                    nameParts[EmbeddedData.ReadInt(19064)] = separator;
                    nameParts[EmbeddedData.ReadInt(19068)] = StringTable.ReadString(3022);
                    nameParts[EmbeddedData.ReadInt(19072)] = exportSuffix;
                    saveDialog.FileName = string.Concat(nameParts);
                }
            }
            else
            {
                saveDialog.FileName = BuildExportFileNames();
            }
            // The dialog opens in the last export directory; only a result equal to the
            // EmbeddedData value continues, so any other close leaves settings, files and popups
            // untouched.
            saveDialog.InitialDirectory = Settings.Default.LastExportDirectory;
            if ((int)saveDialog.ShowDialog() == EmbeddedData.ReadInt(19076))
            {
                Settings.Default.LastExportDirectory = Path.GetDirectoryName(saveDialog.FileName);
                if (actionButton2.Checked)
                {
                    LoadRecords();
                }
                // The suffix is taken from the chosen name and lower-cased, so an extension picked
                // in the dialog steers both the branch below and the default offered next time; a
                // name ending in .PNG gives .png here.
                exportSuffix = Path.GetExtension(saveDialog.FileName).ToLower();
                Settings.Default.LastExportExtension = exportSuffix;
                ProcessDICOMSeriesRet processDICOMSeriesRet;
                // ExportPath is the first argument for the image export, whereas the report calls
                // below pass exportFormatName.
                string message = ExportPath;
                // QuickExport chooses between two process modes, but only the first branch uses
                // this value; the other branches pass fixed modes of their own, and each branch
                // derives the image format from the same suffix.
                ImageProcessMode imageProcessMode = (ImageProcessMode)(Settings.Default.QuickExport ? EmbeddedData.ReadInt(19084) : EmbeddedData.ReadInt(19080));
                if (string.Equals(exportSuffix, StringTable.ReadString(51852)) || string.Equals(exportSuffix, StringTable.ReadString(51859)) || string.Equals(exportSuffix, StringTable.ReadString(51875)) || string.Equals(exportSuffix, StringTable.ReadString(51882)) || string.Equals(exportSuffix, StringTable.ReadString(51891)))
                {
                    processDICOMSeriesRet = ProcessDicomSeriesSync(message, imageProcessMode, saveDialog.FileName, PelvoNo.Media.MediaUtils.GetImageFormatForFileExt(exportSuffix));
                }
                else if (string.Equals(exportSuffix, StringTable.ReadString(51898)))
                {
                    processDICOMSeriesRet = ProcessDicomSeriesSync(message, (ImageProcessMode)EmbeddedData.ReadInt(19088), saveDialog.FileName, PelvoNo.Media.MediaUtils.GetImageFormatForFileExt(exportSuffix));
                }
                else
                {
                    processDICOMSeriesRet = ProcessDicomSeriesSync(message, (ImageProcessMode)EmbeddedData.ReadInt(19092), saveDialog.FileName, PelvoNo.Media.MediaUtils.GetImageFormatForFileExt(exportSuffix));
                }
                // Listing, logging and burning happen only when processing succeeded and the
                // returned StudyPath exists as a directory.
                if (processDICOMSeriesRet.Success)
                {
                    if (Directory.Exists(processDICOMSeriesRet.StudyPath))
                    {
                        // Two counters start from EmbeddedData values: num is compared with
                        // FileList.Count and num2 with a batch limit. Whenever either threshold is
                        // reached, the accumulated file names are shown in one popup, and the
                        // batch text and num2 reset while num keeps counting.
                        int num  = EmbeddedData.ReadInt(19096);
                        int num2 = EmbeddedData.ReadInt(19100);
                        string text = string.Empty;
                        foreach (string item in processDICOMSeriesRet.FileList)
                        {
                            text = string.Concat(text, item, Environment.NewLine);
                            num2 += EmbeddedData.ReadInt(19104);
                            num  += EmbeddedData.ReadInt(19108);
                            if (num2 >= EmbeddedData.ReadInt(19112) || num >= processDICOMSeriesRet.FileList.Count)
                            {
                                ShowPopup(StringTable.ReadString(51964), text, (PopupNotificationType)EmbeddedData.ReadInt(19116), EmbeddedData.ReadInt(19120));
                                num2 = EmbeddedData.ReadInt(19124);
                                text = string.Empty;
                            }
                            // Each exported file gets its own activity record: patient id, name
                            // and birth date joined by the string from entry 7794, with the file
                            // path last.
                            string[] activityParts = new string[EmbeddedData.ReadInt(19132)];
                            activityParts[EmbeddedData.ReadInt(19136)] = PatientId;
                            activityParts[EmbeddedData.ReadInt(19140)] = StringTable.ReadString(7794);
                            activityParts[EmbeddedData.ReadInt(19144)] = PatientName;
                            activityParts[EmbeddedData.ReadInt(19148)] = StringTable.ReadString(7794);
                            activityParts[EmbeddedData.ReadInt(19152)] = Convert.ToString(PatientBirthDate);
                            activityParts[EmbeddedData.ReadInt(19156)] = StringTable.ReadString(7794);
                            activityParts[EmbeddedData.ReadInt(19160)] = item;
                            database.LogActivity((DBUtils.ActivityAction)EmbeddedData.ReadInt(19128), string.Concat(activityParts));
                        }
                        // Burning needs the setting on, a non-empty DiscBurnPath and that
                        // directory present; if any of these fails the step is skipped with no
                        // message.
                        if (Settings.Default.BurnExportToDisc)
                        {
                            if (!string.IsNullOrEmpty(Settings.Default.DiscBurnPath))
                            {
                                if (Directory.Exists(Settings.Default.DiscBurnPath))
                                {
                                    // ProcessStudyFile with exportTemplateName decides the
                                    // outcome: false shows an error box, true shows a popup naming
                                    // the patient.
                                    if (!ProcessStudyFile(exportTemplateName))
                                    {
                                        MessageBox.Show(StringTable.ReadString(51993));
                                    }
                                    else
                                    {
                                        string[] burnParts = new string[EmbeddedData.ReadInt(19164)];
                                        burnParts[EmbeddedData.ReadInt(19168)] = PatientId;
                                        burnParts[EmbeddedData.ReadInt(19172)] = StringTable.ReadString(40618);
                                        burnParts[EmbeddedData.ReadInt(19176)] = PatientName;
                                        burnParts[EmbeddedData.ReadInt(19180)] = StringTable.ReadString(40618);
                                        burnParts[EmbeddedData.ReadInt(19184)] = Convert.ToString(PatientBirthDate);
                                        string message2 = string.Concat(burnParts);
                                        ShowPopup(StringTable.ReadString(52114), message2, (PopupNotificationType)EmbeddedData.ReadInt(19188), EmbeddedData.ReadInt(19192));
                                    }
                                }
                            }
                        }
                    }
                }
                // Report outputs do not depend on the image export succeeding; they need
                // structured reporting enabled, the ExportStructuredReport setting, and a
                // non-empty exportFormatName.
                if (m_StructuredReportingEnabled && Settings.Default.ExportStructuredReport)
                {
                    if (!string.IsNullOrEmpty(exportFormatName))
                    {
                        string fileName   = saveDialog.FileName;
                        // Each default target keeps the chosen path up to the last occurrence of a
                        // character read from EmbeddedData, shifted by an offset, and appends a
                        // fixed name from the string table.
                        string text2      = Path.Combine(fileName.Substring(EmbeddedData.ReadInt(19196), fileName.LastIndexOf((char)EmbeddedData.ReadInt(19200)) + EmbeddedData.ReadInt(19204)), StringTable.ReadString(52171));
                        string str        = Path.Combine(fileName.Substring(EmbeddedData.ReadInt(19208), fileName.LastIndexOf((char)EmbeddedData.ReadInt(19212)) + EmbeddedData.ReadInt(19216)), StringTable.ReadString(52178));
                        string directoryA = Path.Combine(fileName.Substring(EmbeddedData.ReadInt(19220), fileName.LastIndexOf((char)EmbeddedData.ReadInt(19224))), StringTable.ReadString(52185));
                        // When ReportPath is set and exists, all three targets move there and take
                        // the chosen file's name without extension, so separate exports get
                        // separate report names.
                        if (!string.IsNullOrEmpty(Settings.Default.ReportPath) && Directory.Exists(Settings.Default.ReportPath))
                        {
                            text2      = string.Concat(Settings.Default.ReportPath, StringTable.ReadString(32973), Path.GetFileNameWithoutExtension(fileName), StringTable.ReadString(52200));
                            str        = string.Concat(Settings.Default.ReportPath, StringTable.ReadString(32973), Path.GetFileNameWithoutExtension(fileName), StringTable.ReadString(52209));
                            directoryA = string.Concat(Settings.Default.ReportPath, StringTable.ReadString(32973), Path.GetFileNameWithoutExtension(fileName), StringTable.ReadString(52185));
                        }
                        if (Settings.Default.ExportReportText)
                        {
                            // Each enabled report setting reuses processDICOMSeriesRet with its
                            // own mode and target and applies the same test: a popup with the
                            // first listed path appears only when FileList is longer than the
                            // threshold and every listed file exists.
                            processDICOMSeriesRet = ProcessDicomSeriesSync(exportFormatName, (ImageProcessMode)EmbeddedData.ReadInt(19228), text2, ImageFormat.Png);
                            bool allExist = processDICOMSeriesRet.FileList.Count > EmbeddedData.ReadInt(19232);
                            if (allExist)
                            {
                                foreach (string item2 in processDICOMSeriesRet.FileList)
                                {
                                    if (!File.Exists(item2))
                                    {
                                        // The first missing file clears allExist and ends the
                                        // scan, so that report's popup is skipped.
                                        allExist = EmbeddedData.ReadInt(19236) != 0;
                                        break;
                                    }
                                }
                            }
                            if (allExist)
                            {
                                ShowPopup(StringTable.ReadString(52218), processDICOMSeriesRet.FileList[EmbeddedData.ReadInt(19240)], (PopupNotificationType)EmbeddedData.ReadInt(19244), EmbeddedData.ReadInt(19248));
                            }
                        }
                        if (Settings.Default.ExportReportCsv)
                        {
                            // Same flow as the text report, with the CSV mode and target;
                            // processDICOMSeriesRet is overwritten again.
                            processDICOMSeriesRet = ProcessDicomSeriesSync(exportFormatName, (ImageProcessMode)EmbeddedData.ReadInt(19252), str, ImageFormat.Png);
                            bool allExist = processDICOMSeriesRet.FileList.Count > EmbeddedData.ReadInt(19256);
                            if (allExist)
                            {
                                foreach (string item3 in processDICOMSeriesRet.FileList)
                                {
                                    if (!File.Exists(item3))
                                    {
                                        allExist = EmbeddedData.ReadInt(19260) != 0;
                                        break;
                                    }
                                }
                            }
                            if (allExist)
                            {
                                ShowPopup(StringTable.ReadString(52299), processDICOMSeriesRet.FileList[EmbeddedData.ReadInt(19264)], (PopupNotificationType)EmbeddedData.ReadInt(19268), EmbeddedData.ReadInt(19272));
                            }
                        }
                        if (Settings.Default.ExportReportSr)
                        {
                            // Same flow for the third target, whose path has no added extension in
                            // either branch above.
                            processDICOMSeriesRet = ProcessDicomSeriesSync(exportFormatName, (ImageProcessMode)EmbeddedData.ReadInt(19276), directoryA, ImageFormat.Png);
                            bool allExist = processDICOMSeriesRet.FileList.Count > EmbeddedData.ReadInt(19280);
                            if (allExist)
                            {
                                foreach (string item4 in processDICOMSeriesRet.FileList)
                                {
                                    if (!File.Exists(item4))
                                    {
                                        allExist = EmbeddedData.ReadInt(19284) != 0;
                                        break;
                                    }
                                }
                            }
                            if (allExist)
                            {
                                ShowPopup(StringTable.ReadString(52378), processDICOMSeriesRet.FileList[EmbeddedData.ReadInt(19288)], (PopupNotificationType)EmbeddedData.ReadInt(19292), EmbeddedData.ReadInt(19296));
                            }
                        }
                    }
                }
                // popupNotifiers is cleared after every confirmed dialog, whatever the export
                // outcome; a cancelled dialog leaves it as it was.
                popupNotifiers.Clear();
            }
        }
        #endregion EXPORT
    }
}
