/*
 * Loads and displays the series chosen by a row index: it reads that row and the others from one
 * table of TertiaryDataSet, builds joined text values from them, and, when the resolved export
 * folder differs from the one already shown, reloads records and regenerates images through
 * ProcessDICOMSeries. Every threshold, table index, loop start and step, and on/off flag comes
 * from EmbeddedData.ReadInt, and every column name and message fragment comes from
 * StringTable.ReadString. The form-level fields set here (ExportPath, printerName, RecipientCode,
 * exportFormatName, exportTemplateName, printCopies, currentFolder) are shared with the rest of
 * MainForm and feed the tooltip on ExportTypeBox. ExportTypeBox is disabled while the work runs
 * and re-enabled through a flag at the end, whatever happens in between.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelvoNo;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Step is the row index into the table; it may be moved back by a configured amount before
        /// use. Nothing runs when autoRefreshEnabled is false, so ExportTypeBox and the grid are
        /// left as they were. Two awaits can yield to the UI thread, so form state may change
        /// between the cine pass and the main pass.
        /// </summary>
        private async Task ProcessSelectedSeriesAsync(int Step)
        {
            int cineCount = 0;
            // isLoaded decides whether ResetViews runs at the very end, and hasCached decides
            // whether every row is merged into the joined values or a single-row path is taken;
            // both start from embedded flags and can be overridden below.
            bool isLoaded = EmbeddedData.ReadInt(30800) != 0;
            bool hasCached = EmbeddedData.ReadInt(30804) != 0;

            if (!autoRefreshEnabled)
            {
                return;
            }

            // When RetryCount is above the configured threshold, Step 0 re-reads hasCached instead
            // of being shifted, and any other Step is reduced by a configured offset.
            if (RetryCount > EmbeddedData.ReadInt(30808))
            {
                if (Step == 0)
                {
                    hasCached = EmbeddedData.ReadInt(30812) != 0;
                }
                else
                {
                    Step -= EmbeddedData.ReadInt(30816);
                }
            }

            ExportTypeBox.Enabled = EmbeddedData.ReadInt(30820) != 0;

            try
            {
                // Clear the per-selection state first so that values from the previous selection
                // cannot leak into this one if the guard below fails or an exception is thrown.
                ExportPath = string.Empty;
                printerName = string.Empty;
                imagePaths.Clear();
                SelectedItems.Clear();
                momentumTools.m_CineFilenames.Clear();

                // The table index, the row-count threshold and the Step < RetryCount check all
                // have to hold before Rows[Step] is read; otherwise only isLoaded is reset from a
                // flag.
                if (TertiaryDataSet != null && TertiaryDataSet.IsInitialized && TertiaryDataSet.Tables.Count > EmbeddedData.ReadInt(30828) &&
                    RetryCount > EmbeddedData.ReadInt(30832) && Step < RetryCount)
                {
                    // RecipientName, RecipientCode and RecipientId are taken from the selected
                    // row. RecipientCode is trimmed so that it compares cleanly with the trimmed
                    // codes joined below.
                    DataRow row = TertiaryDataSet.Tables[EmbeddedData.ReadInt(30836)].Rows[Step];
                    ExportPath = Convert.ToString(row[StringTable.ReadString(96676)]);
                    if (string.IsNullOrEmpty(printerName))
                    {
                        printerName = Convert.ToString(row[StringTable.ReadString(96693)]);
                    }
                    RecipientName = Convert.ToString(row[StringTable.ReadString(50713)]);
                    RecipientCode = Convert.ToString(row[StringTable.ReadString(96712)]).Trim();
                    RecipientId = Convert.ToString(row[StringTable.ReadString(50747)]);

                    string code = string.Empty;
                    string path = string.Empty;
                    string name = string.Empty;
                    string pageKey = string.Empty;
                    // retryCount adds up the numeric column that supplies RecipientId across every
                    // visited row, and the sum appears in the tooltip when hasCached is set.
                    int retryCount = EmbeddedData.ReadInt(30840);

                    if (hasCached)
                    {
                        exportFormatName = string.Empty;
                        List<string> names = new List<string>();
                        // This loop visits the rows from a configured start index up to
                        // RetryCount. It builds exportFormatName from the rows whose name matches
                        // the configured value, appends distinct codes to RecipientCode and
                        // collects the distinct names.
                        for (int p = EmbeddedData.ReadInt(30844); p < RetryCount; p += EmbeddedData.ReadInt(30856))
                        {
                            DataRow current = TertiaryDataSet.Tables[EmbeddedData.ReadInt(30848)].Rows[p];
                            name = Convert.ToString(current[StringTable.ReadString(50713)]);
                            if (name == StringTable.ReadString(66393))
                            {
                                path = Convert.ToString(current[StringTable.ReadString(96676)]);
                                if (!string.IsNullOrEmpty(exportFormatName))
                                {
                                    exportFormatName = exportFormatName + StringTable.ReadString(16812) + path;
                                }
                                else
                                {
                                    exportFormatName = path;
                                }
                            }
                            if (p > EmbeddedData.ReadInt(30852))
                            {
                                code = Convert.ToString(current[StringTable.ReadString(96712)]).Trim();
                                if (!string.IsNullOrEmpty(code))
                                {
                                    // Each code is compared with the whole joined string, not with
                                    // its separate parts. For example, starting from "X", codes X,
                                    // Y, X give X skipped, then "X<sep>Y", then "X<sep>Y<sep>X".
                                    if (RecipientCode != code)
                                    {
                                        RecipientCode = RecipientCode + StringTable.ReadString(16812) + code;
                                    }
                                }
                            }
                            retryCount += Convert.ToInt32(current[StringTable.ReadString(50747)]);
                            // names keeps each distinct name once, in the order it was first seen;
                            // for example, rows A, B, A add A and then B.
                            if (!names.Contains(name))
                            {
                                names.Add(name);
                            }
                        }

                        // pageKey joins the collected names with the shared separator. If names is
                        // empty, the index throws and the catch below reports the error.
                        pageKey = names[EmbeddedData.ReadInt(30860)];
                        for (int r = EmbeddedData.ReadInt(30864); r < names.Count; r += EmbeddedData.ReadInt(30868))
                        {
                            pageKey = pageKey + StringTable.ReadString(16812) + names[r];
                        }

                        // exportTemplateName starts from one configured row's path column, and the
                        // loop appends each later row's path to both it and ExportPath, so
                        // ExportPath becomes a separator-joined list in this branch.
                        path = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30872)].Rows[EmbeddedData.ReadInt(30876)][StringTable.ReadString(96676)]);
                        exportTemplateName = path;
                        for (int s = EmbeddedData.ReadInt(30880); s < RetryCount; s += EmbeddedData.ReadInt(30888))
                        {
                            path = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30884)].Rows[s][StringTable.ReadString(96676)]);
                            ExportPath = ExportPath + StringTable.ReadString(16812) + path;
                            exportTemplateName = exportTemplateName + StringTable.ReadString(16812) + path;
                        }
                    }
                    else
                    {
                        // In the single-row path, ExportPath keeps only the selected row's value,
                        // while exportTemplateName and exportFormatName are still joined across
                        // the rows visited by the loop.
                        name = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30892)].Rows[EmbeddedData.ReadInt(30896)][StringTable.ReadString(50713)]);
                        path = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30900)].Rows[EmbeddedData.ReadInt(30904)][StringTable.ReadString(96676)]);
                        if (name == StringTable.ReadString(66393))
                        {
                            exportFormatName = path;
                        }
                        else
                        {
                            exportFormatName = string.Empty;
                        }
                        exportTemplateName = path;
                        for (int t = EmbeddedData.ReadInt(30908); t < RetryCount; t += EmbeddedData.ReadInt(30920))
                        {
                            path = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30912)].Rows[t][StringTable.ReadString(96676)]);
                            exportTemplateName = exportTemplateName + StringTable.ReadString(16812) + path;
                            name = Convert.ToString(TertiaryDataSet.Tables[EmbeddedData.ReadInt(30916)].Rows[t][StringTable.ReadString(50713)]);
                            if (name == StringTable.ReadString(66393))
                            {
                                if (!string.IsNullOrEmpty(exportFormatName))
                                {
                                    exportFormatName = exportFormatName + StringTable.ReadString(16812) + path;
                                }
                                else
                                {
                                    exportFormatName = path;
                                }
                            }
                        }
                    }

                    // The reload and image regeneration run only when the resolved folder changes.
                    // Otherwise printCopies keeps its earlier value and only the tooltip is
                    // rebuilt.
                    if (ExportPath != currentFolder)
                    {
                        currentFolder = ExportPath;
                        LoadRecords(ExportPath);
                        if (viewerPane != null)
                        {
                            // The old viewer pane is disposed before ResetViews so that its
                            // resources are released before the views are rebuilt for the new
                            // folder.
                            viewerPane.Dispose();
                        }
                        ResetViews();

                        bool isComplete = EmbeddedData.ReadInt(30924) != 0;
                        bool skipProcessing = EmbeddedData.ReadInt(30928) != 0;

                        // The cine pass needs all three to succeed: the licence flag, GetCineFiles
                        // returning true (it also fills cineCount by ref), and a queued command.
                        if (m_CineLicensed && momentumTools.GetCineFiles(StudyIdSource, ref cineCount, AppendResults) && isCommandQueued)
                        {
                            ProcessDICOMSeriesRet cineResult = await ProcessDICOMSeries(ExportPath, (ImageProcessMode)EmbeddedData.ReadInt(30932), string.Empty, ImageFormat.Jpeg);
                            printCopies = cineResult.StudyPath;
                            if (!isComplete)
                            {
                                // When the flag leaves isComplete false, file sizes are written to
                                // the database only if this pass produced at least one file.
                                isComplete = cineResult.FileList.Any();
                            }
                            if (isComplete)
                            {
                                database.UpdateDBFileSizes(ExportPath, AppendResults);
                            }

                            // Both flags are reset after the cine pass, so the main pass below
                            // decides for itself whether to run and whether to update the
                            // database.
                            isComplete = EmbeddedData.ReadInt(30944) != 0;
                            skipProcessing = EmbeddedData.ReadInt(30948) != 0;
                            // If the query command fails, the user sees a message box and
                            // skipProcessing is taken from another flag. If it succeeds, the
                            // progress bar style is set and the progress panel is shown.
                            if (!SendQueryCommand(EmbeddedData.ReadInt(30952) != 0))
                            {
                                skipProcessing = EmbeddedData.ReadInt(30956) != 0;
                                MessageBox.Show(StringTable.ReadString(66645));
                            }
                            else
                            {
                                progressBar.Style = (ProgressBarStyle)EmbeddedData.ReadInt(30960);
                                UpdateControlStates();
                                ShowProgressPanel();
                            }
                        }

                        if (!skipProcessing)
                        {
                            ProcessDICOMSeriesRet result = await ProcessDICOMSeries(ExportPath, (ImageProcessMode)EmbeddedData.ReadInt(30964), string.Empty, ImageFormat.Jpeg);
                            // A failure is only logged, not shown. The message joins a fixed
                            // prefix, the global last-error text when it is present, and the
                            // exception message when Ex is set. Processing still goes on to read
                            // StudyPath and FileList.
                            if (!result.Success)
                            {
                                string errorMessage = StringTable.ReadString(96727);
                                if (!string.IsNullOrEmpty(PelvoNo.Constants.Globals.strLastErrorMessage))
                                {
                                    errorMessage = errorMessage + PelvoNo.Constants.Globals.strLastErrorMessage;
                                }
                                if (result.Ex != null)
                                {
                                    errorMessage = errorMessage + StringTable.ReadString(13295) + result.Ex.Message;
                                }
                                log.Error(errorMessage);
                            }
                            printCopies = result.StudyPath;
                            if (!isComplete)
                            {
                                isComplete = result.FileList.Any();
                            }
                            if (isComplete)
                            {
                                database.UpdateDBFileSizes(ExportPath, AppendResults);
                            }
                        }
                    }

                    // An empty printCopies counts as nothing found: isLoaded is set from a flag
                    // and the tooltip names ExportPath. The ToolTip is created lazily, and the
                    // same check is repeated in the other branch.
                    if (string.IsNullOrEmpty(printCopies))
                    {
                        isLoaded = EmbeddedData.ReadInt(30976) != 0;
                        string notFoundText = StringTable.ReadString(96796) + ExportPath + StringTable.ReadString(96819);
                        if (mainToolTip == null)
                        {
                            mainToolTip = new ToolTip();
                        }
                        mainToolTip.SetToolTip(ExportTypeBox, notFoundText);
                    }
                    else
                    {
                        string toolTipText;
                        if (hasCached)
                        {
                            // The tooltip text includes pageKey and the summed retryCount only
                            // when hasCached is set. The recipient code is appended to either
                            // version when it is present.
                            toolTipText = StringTable.ReadString(96882) + pageKey + StringTable.ReadString(96907) + retryCount.ToString() +
                                          StringTable.ReadString(96938) + ExportPath;
                        }
                        else
                        {
                            toolTipText = StringTable.ReadString(96967) + ExportPath;
                        }
                        if (!string.IsNullOrEmpty(RecipientCode))
                        {
                            toolTipText = toolTipText + StringTable.ReadString(96992) + RecipientCode;
                        }

                        // SelectedItems was cleared at the start, so this layout change happens
                        // only if a call above added items. The label text depends on whether any
                        // cine filenames were gathered.
                        if (SelectedItems.Any())
                        {
                            string contextText = momentumTools.m_CineFilenames.Any() ? StringTable.ReadString(97074) : StringTable.ReadString(97021);
                            // The heights grow by configured amounts on every pass that reaches
                            // here, so repeated selections keep adding to them.
                            primaryPanel.Height = primaryPanel.Height + EmbeddedData.ReadInt(31008);
                            footerPanel.Height = footerPanel.Height + EmbeddedData.ReadInt(31012);
                            if (!footerPanel.Visible)
                            {
                                footerPanel.Visible = EmbeddedData.ReadInt(31016) != 0;
                            }
                            contextLabel.Text = contextText;
                            contextLabel.Left = EmbeddedData.ReadInt(31020);
                            contextLabel.Top = EmbeddedData.ReadInt(31024);
                            contextLabel.Visible = EmbeddedData.ReadInt(31028) != 0;
                        }

                        if (mainToolTip == null)
                        {
                            mainToolTip = new ToolTip();
                        }
                        mainToolTip.SetToolTip(ExportTypeBox, toolTipText);
                    }

                    pageKey = StringHolder.Text;
                }
                else
                {
                    isLoaded = EmbeddedData.ReadInt(31032) != 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the block, such as a missing column, a bad row index or an
                // empty names list, is shown to the user with its message, and isLoaded is taken
                // from a flag.
                MessageBox.Show(StringTable.ReadString(97111) + ex.Message);
                isLoaded = EmbeddedData.ReadInt(31036) != 0;
            }

            if (isLoaded)
            {
                ResetViews();
            }
            // DoEvents lets pending window messages run so that the layout and tooltip changes are
            // painted before the grid refreshes.
            Application.DoEvents();
            ExportTypeBox.Enabled = EmbeddedData.ReadInt(31040) != 0;
            dataGrid.Refresh();
        }
    }
}
