/*
 * Restores the form's saved layout when it is first shown, and prepares and runs one pass of the
 * momentumTools series processor. On show, preferences and splitter positions are applied, and a
 * connection is started only if AutoConnect is set. ProcessDICOMSeries copies UI flags and
 * settings into momentumTools fields, rebuilds the selected and hidden thumbnail index lists, then
 * awaits ProcessDICOMSeriesAsync. In Standard mode it copies the resulting file list and bad UIDs
 * back into imagePaths and SelectedItems. All fields are assigned before the call is awaited.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Security.Cryptography;
using log4net;
using MomentumIPC;
using Newtonsoft.Json;
using DICOMSharp;
using PelvoNo;
using System.ServiceModel;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Resources;

namespace MomentumViewer
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private async void MainForm_Shown(object sender, EventArgs e)
        {
            ApplyPreferences(true);
            // Both splitter distances are restored from saved settings before LayoutControls runs.
            splitContainer.SplitterDistance = Properties.Settings.Default.SplitterDistance;
            mainSplitter.SplitterDistance = Properties.Settings.Default.MainSplitterDistance;
            LayoutControls(sender, e);
            dataGrid.Focus();

            // Because this handler is async void, an exception from InitializeAsync is raised on
            // the UI synchronization context rather than returned to a caller.
            if (Properties.Settings.Default.AutoConnect)
            {
                await InitializeAsync(false);
            }
        }

        /// <summary>
        /// Returns whatever the processor returns; the only other effects are field writes on
        /// momentumTools and, in Standard mode, on imagePaths and SelectedItems.
        /// </summary>
        private async System.Threading.Tasks.Task<PelvoNo.ProcessDICOMSeriesRet> ProcessDICOMSeries(string selectedFolder_AllImagesMode, ImageProcessMode imageCompressionMode, string imageConversionPath = "", ImageFormat imageExportFormat = null)
        {
            momentumTools.m_SelectedSerAlreadySorted = IsSeriesMode;
            momentumTools.m_ShowHiddenImages = ExcludeMenuItem.Checked;
            momentumTools.m_ReverseOrder = IncludeMenuItem.Checked;
            momentumTools.m_ImagesPerPage = maxRetryCount;
            momentumTools.m_CineImageExports = Properties.Settings.Default.CineImageExports;
            momentumTools.m_ReportWorksheetsOnSinglePage = Properties.Settings.Default.ReportWorksheetsOnSinglePage;
            momentumTools.m_PaperSize = paperSize;
            momentumTools.m_CompressionLevel = compressionLevel;
            momentumTools.m_ThumbWidth = Properties.Settings.Default.ThumbWidth;
            momentumTools.m_ThumbHeight = Properties.Settings.Default.ThumbHeight;
            momentumTools.m_MultiSelect = dragModeCheckBox.Checked;
            momentumTools.m_TiffCompression = Properties.Settings.Default.TiffCompression;
            momentumTools.m_SecondaryCaptureFirst = Properties.Settings.Default.SecondaryCaptureFirst;
            momentumTools.m_AlwaysIncludeReportImages = Properties.Settings.Default.AlwaysIncludeReportImages;
            momentumTools.m_SamsungMedisonReports = samsungMedisonReports;
            momentumTools.m_SamsungMedisonAccuvixReports = samsungMedisonAccuvixReports;

            // When both Samsung flags are true, the plain one is cleared in the form field and in
            // the tool, so the Accuvix flag wins: true/true becomes false/true. The form field
            // stays cleared for later calls.
            if (momentumTools.m_SamsungMedisonReports && momentumTools.m_SamsungMedisonAccuvixReports)
            {
                samsungMedisonReports = false;
                momentumTools.m_SamsungMedisonReports = false;  // reset only if both are true, otherwise just use default.
            }
            momentumTools.m_PhilipsAffinitiReports = philipsAffinitiReports;
            momentumTools.m_SortByIntSerID = ShowHeaders;
            momentumTools.m_BGRFlip = bgrFlip;
            momentumTools.m_CineFrameBatchSize = cineFrameBatchSize;
            momentumTools.m_UseFoDicom = useFoDicom;
            momentumTools.m_CropClinicalCine = cropClinicalCine;
            momentumTools.m_CropAnonymousCine = Properties.Settings.Default.CropAnonymousCine;
            momentumTools.m_DebugMode = Properties.Settings.Default.DebugMode;

            // Only Standard mode starts from empty bad-UID and file lists. Other modes keep what
            // earlier runs left.
            if (imageCompressionMode == ImageProcessMode.Standard)
            {
                // SelectedItems seeds the bad-UID list, and after a Standard run SelectedItems is
                // replaced by that list, so the two round-trip through the processor.
                momentumTools.m_BadImageUIDs.Clear();
                momentumTools.m_BadImageUIDs.AddRange(SelectedItems);

                momentumTools.m_ImageFileList.Clear();
            }

            // Indexes are positions in thumbnailPanel.Controls, so both lists are rebuilt from the
            // current thumbnails in every mode. Every control there must be an ImageViewer, or the
            // cast throws. A thumbnail can be added to both the selected and the hidden list.
            momentumTools.m_SelectedIndexes.Clear();
            momentumTools.m_HiddenIndexes.Clear();
            for (int i = 0; i < thumbnailPanel.Controls.Count; i++)
            {
                // An index is added to the selected list when the thumbnail is active and to the
                // hidden list when it is hidden. It is checked against both.
                ImageViewer mbox = (ImageViewer)thumbnailPanel.Controls[i];

                if (mbox.IsActive)
                {
                    momentumTools.m_SelectedIndexes.Add(i);
                }

                if (mbox.IsHidden)
                {
                    momentumTools.m_HiddenIndexes.Add(i);
                }
            }

            // Only Regenerate reloads the structured report. Other modes leave m_SR as an earlier
            // call set it.
            if (imageCompressionMode == ImageProcessMode.Regenerate)
            {
                momentumTools.m_SR = LoadStructuredReport();
            }

            // Stays 0 unless the mode is ExportChart, which takes the saved DropOutImages setting.
            int dropOutImages = 0;

            if (imageCompressionMode == ImageProcessMode.ExportChart)
            {
                dropOutImages = Properties.Settings.Default.DropOutImages;
            }

            // AppendResults is passed through from the form, and the fixed false fills the
            // parameter that follows it.
            PelvoNo.ProcessDICOMSeriesRet result = await momentumTools.ProcessDICOMSeriesAsync(selectedFolder_AllImagesMode, imageCompressionMode, imageConversionPath, imageExportFormat, AppendResults, false, dropOutImages);

            if (imageCompressionMode == ImageProcessMode.Standard)
            {
                //this variable is used elsewhere in the program.
                imagePaths.Clear();
                // This runs only after the await completes. It clears imagePaths and refills it
                // from the processor's file list, so it holds this run's files only.
                imagePaths.AddRange(momentumTools.m_ImageFileList);
                SelectedItems.Clear();
                SelectedItems.AddRange(momentumTools.m_BadImageUIDs); // Copy the bad UIDs as well
            }

            return result;
        }

        private async void CineExportStage()
        {
            // Builds the series query in Standard mode, then awaits ProcessSeries. As an async
            // void method, its callers cannot await its completion.
            string imagePath = BuildSeriesQuery(ExportPath, ImageProcessMode.Standard);
            await ProcessSeries();
        }
    }
}
