/*
 * Reloads the study grid from MySQL and turns thumbnail controller events into image viewers on
 * the thumbnail panel. RefreshPageList builds its query from string-table fragments plus either an
 * escaped text filter or a date window taken from settings, fills PrimaryDataSet, and binds the
 * grid. A requested thumbnail becomes a new ImageViewer appended to thumbnailPanel, and an added
 * thumbnail rebuilds the series query and picks the current viewer. Handlers first move themselves
 * onto the UI thread with Invoke. autoRefreshEnabled is set while the list loads and cleared only
 * after a successful bind.
 */
using PelvoNo;
using PelvoNo.Constants;
using MySql.Data.MySqlClient;
using Singletons;
using System;
using System.IO;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void RefreshPageList(string filter = "")
        {
            if (InvokeRequired)
            {
                // Runs the same method synchronously on the UI thread with the same filter, then
                // returns so the body executes only once, on that thread.
                Invoke(new PaneState(RefreshPageList), filter);
                return;
            }

            // Cleared at the end only after a successful bind, so it stays true when there is no
            // connection or the fill throws.
            autoRefreshEnabled = true;

            currentFolder = string.Empty;

            InitializeControls();

            bool success = true;

            // The finally block below disposes this connection on every exit, including the early
            // return when it is null-checked.
            var connection = database.GetMySqlConnection();

            try
            {
                if (connection == null)
                {
                    // Without a connection the method shows a warning and leaves the grid as
                    // InitializeControls reset it.
                    ShowLiteDbWarning();
                    return;
                }

                string patientNameCol;
                string patientIdCol;
                // AppendResults selects which pair of patient name and id column names is spliced
                // between the query fragments.
                if (AppendResults)
                {
                    patientNameCol = Constants.ColumnNames.StudyGetQuery.PatientName;
                    patientIdCol = Constants.ColumnNames.StudyGetQuery.PatientId;
                }
                else
                {
                    patientNameCol = Constants.ColumnNames.STUDY_PATIENT_NAME;
                    patientIdCol = Constants.ColumnNames.STUDY_PATIENT_MRN;
                }

                string query = string.Concat(new string[]
                {
                    StringTable.ReadString(48526),
                    patientIdCol,
                    StringTable.ReadString(49254),
                    patientNameCol,
                    StringTable.ReadString(49313)
                });

                // A whitespace-only filter counts as no filter and falls through to the date-range
                // branch.
                if (!string.IsNullOrEmpty(filter) && !string.IsNullOrWhiteSpace(filter))
                {
                    // The filter is escaped once and inserted twice, between separate fragments.
                    string escapedFilter = MySqlHelper.EscapeString(filter);
                    query = string.Concat(new string[]
                    {
                        query,
                        StringTable.ReadString(49410),
                        escapedFilter,
                        StringTable.ReadString(49457),
                        escapedFilter,
                        StringTable.ReadString(49504)
                    });
                }
                else
                {
                    // With no filter, the modality selection is reset to the first item, or to -1
                    // when the combo box is empty.
                    if (modalityComboBox.Items.Count > 0)
                    {
                        if (modalityComboBox.SelectedIndex != 0)
                            modalityComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        modalityComboBox.SelectedIndex = -1;
                    }

                    // DateRange picks the cutoff: 0 is today, 1 is today minus 1 day, and 2, 3 and
                    // 4 are today minus 7, 30 and 365 days, with 0 and 1 using a different leading
                    // fragment than 2 to 4. Any other value adds no date condition, and
                    // ToShortDateString formats the date in the current culture.
                    int dateRange = Properties.Settings.Default.DateRange;
                    if (dateRange == 0)
                    {
                        query = string.Concat(query, StringTable.ReadString(49511), DateTime.Today.ToShortDateString(), StringTable.ReadString(8860));
                    }
                    else if (dateRange == 1)
                    {
                        query = string.Concat(query, StringTable.ReadString(49511), (DateTime.Today - new TimeSpan(1, 0, 0, 0)).ToShortDateString(), StringTable.ReadString(8860));
                    }
                    else if (dateRange == 2)
                    {
                        query = string.Concat(query, StringTable.ReadString(49548), (DateTime.Today - new TimeSpan(7, 0, 0, 0)).ToShortDateString(), StringTable.ReadString(8860));
                    }
                    else if (dateRange == 3)
                    {
                        query = string.Concat(query, StringTable.ReadString(49548), (DateTime.Today - new TimeSpan(30, 0, 0, 0)).ToShortDateString(), StringTable.ReadString(8860));
                    }
                    else if (dateRange == 4)
                    {
                        query = string.Concat(query, StringTable.ReadString(49548), (DateTime.Today - new TimeSpan(365, 0, 0, 0)).ToShortDateString(), StringTable.ReadString(8860));
                    }
                }

                // The closing fragment is appended on both the filter and the date paths.
                query = string.Concat(query, StringTable.ReadString(49585));

                try
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter(query, connection);

                    try
                    {
                        // Clearing first makes the fill replace the rows already present instead
                        // of adding to them.
                        PrimaryDataSet.Clear();
                        adapter.Fill(PrimaryDataSet);
                    }
                    finally
                    {
                        if (adapter != null)
                            adapter.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Any exception from creating the adapter or filling the data set is
                    // swallowed, and the binding block below is skipped.
                    success = false;
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            if (success)
            {
                // Binds the first table produced by the fill.
                dataGrid.DataSource = PrimaryDataSet.Tables[0];

                AdjustColumnWidths();

                autoRefreshEnabled = false;

                ResetViews();

                // When there are rows, records are loaded; when there are none, the export types
                // are cleared and speedLabel shows a string-table message.
                if (PrimaryDataSet.Tables[0].Rows.Count > 0)
                {
                    LoadRecords();
                }
                else
                {
                    ExportTypeBox.Items.Clear();
                    speedLabel.Text = StringTable.ReadString(49658);
                }

                // Runs after either branch, but only when the query succeeded.
                SaveReportIfNeeded();
            }
        }

        private void OnThumbnailEventIgnored(object sender, ThumbnailControllerEventArgs e)
        {

        }

        private void OnThumbnailRequested(object sender, ThumbnailControllerEventArgs e)
        {
            // Passes the event's file, index and cine data on unchanged.
            ShowImageViewer(e.ImageFilename, e.Index, e.IsCine, e.CineDuration);
        }

        private void OnThumbnailAdded(object sender, ThumbnailControllerEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ThumbnailControllerEventHandler(OnThumbnailAdded), sender, e);
                return;
            }

            // Added-thumbnail events that arrive while the controller is scanning are dropped.
            if (thumbnailController.IsScanning)
                return;

            BuildSeriesQuery(ExportPath, ImageProcessMode.Default);

            // With more than one control on the panel and drag mode off, the control at index 1
            // becomes the current viewer with its focus border off.
            if (thumbnailPanel.Controls.Count > 1 && !dragModeCheckBox.Checked)
            {
                var form = thumbnailPanel.Controls[1] as ImageViewer;
                form.FocusBorderEnabled = false;
                currentViewer = form;
            }

            Refresh();
            actionButton2.Enabled = false;
            AppendSuffix = false;

            // The refresh timer is stopped only when viewerPane exists.
            if (viewerPane != null)
                refreshTimer.Stop();
        }

        private void ShowImageViewer(string imageFilename, int index, bool isCine, int cineDuration)
        {
            if (IsDisposed)
                return;

            if (thumbnailController.IsScanning)
                return;

            if (InvokeRequired)
            {
                // Off the UI thread the call is marshalled through eventSink; if that delegate is
                // unset, the request is dropped.
                if (eventSink == null)
                    return;
                Invoke(eventSink, imageFilename, index, isCine, cineDuration);
                return;
            }

            // Each viewer is a square ScrollStep pixels wide and high.
            int size = ScrollStep;

            ImageViewer newImageViewer = new ImageViewer();
            newImageViewer.Dock = DockStyle.None;
            newImageViewer.Width = size;
            newImageViewer.Height = size;
            newImageViewer.HasBorder = false;
            newImageViewer.IsCine = isCine;
            newImageViewer.CineDuration = cineDuration;
            newImageViewer.ShowOverlay = Properties.Settings.Default.ShowOverlay;
            newImageViewer.Interpolation = Properties.Settings.Default.Interpolation;

            // The viewer's mouse and drag events go to the form's shared panel handlers, which
            // receive the viewer as sender.
            newImageViewer.MouseDown += new MouseEventHandler(OnThumbnailMouseDown);
            newImageViewer.MouseUp += new MouseEventHandler(OnThumbnailMouseUp);
            newImageViewer.MouseClick += new MouseEventHandler(OnPanelDragOver);
            newImageViewer.MouseMove += new MouseEventHandler(OnPanelMouseMove);
            newImageViewer.DragDrop += new DragEventHandler(OnPanelDragDrop);

            // A missing file still yields a viewer on the panel, only without an image.
            if (File.Exists(imageFilename))
                newImageViewer.LoadImage(imageFilename, 0, 0);

            // Subscribing to the form's size event lets later thumbnail size changes reach this
            // viewer.
            OnImageSizeChanged += new ThumbnailImageEventHandler(newImageViewer.ImageSizeChanged);

            newImageViewer.Visible = true;

            // Controls.Add appends the viewer after the panel's existing controls.
            thumbnailPanel.Controls.Add(newImageViewer);
        }
    }
}
