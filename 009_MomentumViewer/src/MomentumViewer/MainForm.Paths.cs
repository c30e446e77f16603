/*
 * Handles the main form's path box, options panel, saved capture regions and a few menu commands.
 * The path box's Leave, DropDownClosed, Enter-key and timer handlers all end in ApplyPathFilter or
 * RefreshPageList. They share isLoading, isLoading2 and isAutoHideEnabled as suppression flags, so
 * one user action filters once instead of several times. ApplyPathFilter keeps fileList as a
 * most-recent-first history of at most ten paths. RecordCapture rewrites the RecordedCaptures
 * setting so that each path:title:description key holds one region string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Merges one capture into the stored "key:value" lines; the first stored line per key
        /// wins, and the key's value is then set to the current rectangles.
        /// </summary>
        private void RecordCapture(string path, string title, string description, System.Drawing.Rectangle[] rectangles)
        {
            Dictionary<string, string> foldersToAdd = new Dictionary<string, string>();
            List<string> foldersFailedToScan = new List<string>();
            string key = path + ":" + title + ":" + description;

            if (Properties.Settings.Default.RecordedCaptures != null)
            {
                if (Properties.Settings.Default.RecordedCaptures.Count > 0)
                {
                    foldersFailedToScan.AddRange(Properties.Settings.Default.RecordedCaptures.Cast<string>().ToList());
                }
            }

            if (foldersFailedToScan.Any())
            {
                for (int i = 0; i < foldersFailedToScan.Count; i++)
                {
                    var line = foldersFailedToScan[i];
                    // Lines of ten characters or fewer, lines without a colon and lines with fewer
                    // than three parts are left out of the dictionary, so the rewrite below drops
                    // them.
                    if (line.Length > 10 && line.IndexOf(':') >= 0)
                    {
                        string folderPath = line;
                        string[] pathArray = folderPath.Split(new[] { ':' });
                        if (pathArray.Count() >= 3)
                        {
                            string path1 = pathArray[0] + ":" + pathArray[1] + ":" + pathArray[2];
                            string path2 = string.Empty;
                            for (int j = 3; j < pathArray.Count(); j++)
                            {
                                path2 = path2 + pathArray[j];
                                if (j < pathArray.Count() - 1)
                                {
                                    path2 = path2 + ":";
                                }
                            }
                            // Splitting on every colon misaligns keys whose path contains one.
                            // Path "C:\img", title "T", description "D" give key "C:\img:T:D", and
                            // the stored line "C:\img:T:D:R" splits into path1 "C:\img:T" and
                            // path2 "D:R". This prefix check restores path1 to the key and path2
                            // to "R".
                            if (line.StartsWith(key + ":", StringComparison.Ordinal))
                            {
                                path1 = key;
                                path2 = line.Substring(key.Length + 1);
                            }

                            if (!foldersToAdd.ContainsKey(path1))
                            {
                                foldersToAdd.Add(path1, path2);
                            }
                        }
                    }
                }
            }

            string val = ExportHelper.RecToString(rectangles);

            // All three branches leave foldersToAdd[key] equal to val.
            if (foldersToAdd.Count == 0)
            {
                foldersToAdd.Add(key, val);
            }
            else if (!foldersToAdd.ContainsKey(key))
            {
                foldersToAdd.Add(key, val);
            }
            else
            {
                foldersToAdd[key] = val;
            }

            foldersFailedToScan.Clear();

            foreach (string fileToAdd in foldersToAdd.Keys)
            {
                foldersFailedToScan.Add(fileToAdd + ":" + foldersToAdd[fileToAdd]);
            }

            if (Properties.Settings.Default.RecordedCaptures == null)
            {
                Properties.Settings.Default.RecordedCaptures = new StringCollection();
            }

            // Clearing and refilling the existing collection replaces every stored line with the
            // merged set.
            Properties.Settings.Default.RecordedCaptures.Clear();
            Properties.Settings.Default.RecordedCaptures.AddRange(foldersFailedToScan.ToArray());
        }

        /// <summary>
        /// A true value shows the options panel and focuses the path box. A false value hides it,
        /// resets the path and folder selections, and refilters once with an empty path, but only
        /// if either selection actually changed.
        /// </summary>
        private void SetBusyState(bool value)
        {
            toggleMenuItem.Checked = value;
            optionsPanel.Visible = value;
            Properties.Settings.Default.ShowOptions = value;
            if (!value)
            {
                bool refresh = false;
                // Keeps the path handlers that check isLoading from reacting to the selection
                // changes below.
                isLoading = true;
                if (!string.IsNullOrEmpty(modalityComboBox.Text))
                {
                    if (modalityComboBox.Items.Count > 0)
                    {
                        modalityComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        modalityComboBox.SelectedIndex = -1;
                    }
                    refresh = true;
                }
                if (folderComboBox.SelectedIndex != 0)
                {
                    folderComboBox.SelectedIndex = 0;
                    // Persists the reset folder choice along with ShowOptions.
                    Properties.Settings.Default.FolderIndex = folderComboBox.SelectedIndex;
                    refresh = true;
                }
                isLoading = false;
                if (refresh)
                {
                    ApplyPathFilter(string.Empty);
                }
                dataGrid.Focus();
                return;
            }
            modalityComboBox.Focus();
        }

        private void OnToggleMenuClick(object sender, EventArgs e)
        {
            if (toggleMenuItem.Checked)
            {
                toggleMenuItem.Checked = false;
            }
            else
            {
                toggleMenuItem.Checked = true;
            }
            SetBusyState(toggleMenuItem.Checked);
        }

        /// <summary>
        /// When text is typed and focus leaves, restarting the timer delays the filter until the
        /// tick. An empty box refreshes at once, and setting isLoading2 makes a following
        /// DropDownClosed skip its own filter.
        /// </summary>
        private void OnPathLeave(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                if (!isAutoHideEnabled)
                {
                    if (modalityComboBox.Text.Length == 0)
                    {
                        isAutoHideEnabled = true;
                        isLoading2 = true;
                        autoPlayTimer.Stop();
                        RefreshPageList("");
                    }
                    else
                    {
                        autoPlayTimer.Stop();
                        autoPlayTimer.Start();
                    }
                }
            }
            // Cleared on every leave, so a flag set by DropDownClosed or Enter suppresses only one
            // leave.
            isAutoHideEnabled = false;
        }

        /// <summary>
        /// Picking from the list filters by the chosen history entry. The bounds check guards
        /// against an index outside fileList.
        /// </summary>
        private void OnPathDropDownClosed(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                if (!isLoading2)
                {
                    isLoading2 = true;
                    // Makes the Leave that may follow skip its timer restart.
                    isAutoHideEnabled = true;
                    autoPlayTimer.Stop();
                    if (modalityComboBox.SelectedIndex >= 0 && modalityComboBox.SelectedIndex < fileList.Count)
                    {
                        ApplyPathFilter(fileList[modalityComboBox.SelectedIndex]);
                    }
                }
            }
            isLoading2 = false;
        }

        /// <summary>
        /// Enter filters on the typed text right away. Both flags are raised only for the duration
        /// of the call.
        /// </summary>
        private void OnPathKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                isLoading2 = true;
                isAutoHideEnabled = true;
                autoPlayTimer.Stop();
                ApplyPathFilter(modalityComboBox.Text);
                isLoading2 = false;
                isAutoHideEnabled = false;
            }
        }

        private void OnAutoPlayTimerTick(object sender, EventArgs e)
        {
            // Disabling first makes each timer start yield a single filter.
            autoPlayTimer.Enabled = false;
            ApplyPathFilter(modalityComboBox.Text);
        }

        /// <summary>
        /// RefreshPageList runs outside the try, so its exceptions are not caught here.
        /// </summary>
        private void ApplyPathFilter(string path)
        {
            RefreshPageList(path);
            isLoading = true;
            try
            {
                if (path.Length > 0 && PrimaryDataSet.Tables.Count > 0)
                {
                    if (PrimaryDataSet.Tables[0].Rows.Count > 0)
                    {
                        // A new path is added to the history only when it is non-empty and the
                        // first table has rows. Repeated paths keep their current position.
                        if (fileList.IndexOf(path) == -1)
                        {
                            fileList.Insert(0, path);
                            // Trims the oldest entries so at most ten remain; an eleventh path
                            // pushes out the last one.
                            while (fileList.Count > 10)
                            {
                                fileList.RemoveAt(fileList.Count - 1);
                            }
                            modalityComboBox.SelectedIndex = 0;
                            // Places the selection start at the end of the text.
                            modalityComboBox.Select(path.Length, path.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(PelvoNo.Constants.Labels.WriteComment + ex.Message);
            }
            // Reached after both success and a logged exception, so the flag is always reset.
            isLoading = false;
        }

        private void OnSettingsClick(object sender, EventArgs e)
        {
            UltrasoundSettingsForm settingsForm = new UltrasoundSettingsForm();
            string storageRoot = AppServices.StorageRoot;
            string exportRoot = AppServices.ExportRoot;
            // The dialog receives the current storage and export roots plus archivePath and
            // fileExtension. Its result is not read here.
            settingsForm.initValues(storageRoot, exportRoot, archivePath, fileExtension);
            settingsForm.ShowDialog();
        }

        private void OnSortDirectionChanged(object sender, EventArgs e)
        {
            // Always sorts by StudyDate descending, whatever the control's current state.
            dataGrid.Sort(dataGrid.Columns["StudyDate"], ListSortDirection.Descending);
        }

        private void OnAboutClick(object sender, EventArgs e)
        {
            MessageBox.Show("Momentum Viewer", "About");
        }
    }
}
