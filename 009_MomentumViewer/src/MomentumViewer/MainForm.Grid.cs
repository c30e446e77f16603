/*
 * Grid and viewer plumbing for the main form: cell formatting colours each row by its export
 * failure code and sets the tooltip, and formats DATE and TIME columns. LoadRecords queries the
 * image queue joined to a contacts table chosen by AppendResults, and builds a series query only
 * when some row is not UNQUEUED. The reset helpers clear thumbnails, dispose the viewer pane and
 * blank the media player. PlayMedia creates the embedded player on first use and reuses it.
 * OnSettingsClosed reloads connection settings after the settings dialog and refreshes the page
 * list when a relevant setting changed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
namespace MomentumViewer
{
  public partial class MainForm : Form
  {
    private void OnGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      // Append mode skips all colouring, tooltips and date/time formatting, so cells show their
      // raw values.
      if (AppendResults)
      {
        return;
      }
      DataGridViewRow dataGridViewRow = dataGrid.Rows[e.RowIndex];
      DataGridViewCell dataGridViewCell = dataGridViewRow.Cells[e.ColumnIndex];
      Color color = Color.Transparent;
      Color lightBlue = Color.LightBlue;
      Color lightCoral = Color.LightCoral;
      PelvoNo.ExportFailCode exportFailCode = default(PelvoNo.ExportFailCode);
      bool mediaAnon = false;
      bool fullDicomAnon = false;
      bool mergeAnon = false;
      // A row with a DBNull FAILCODE keeps the default code, which then goes to
      // GetExportFailureMessage like any other.
      DataGridViewCell cell = dataGridViewRow.Cells["FAILCODE"];
      if (cell != null)
      {
        object value = cell.Value;
        if (!Convert.IsDBNull(value))
        {
          exportFailCode = (PelvoNo.ExportFailCode)Convert.ToInt32(value);
          if (exportFailCode != 0)
          {
            e.CellStyle.BackColor = color;
          }
        }
      }
      // The three anonymisation flags are read only while the back colour equals Transparent;
      // otherwise they stay false.
      if (e.CellStyle.BackColor == color)
      {
        mediaAnon = Convert.ToBoolean(Convert.ToInt32(dataGridViewRow.Cells["MEDIAANON"].Value));
        fullDicomAnon = Convert.ToBoolean(Convert.ToInt32(dataGridViewRow.Cells["FULLDICOMANON"].Value));
        mergeAnon = Convert.ToBoolean(Convert.ToInt32(dataGridViewRow.Cells["MERGEANON"].Value));
      }
      bool highlightRed;
      bool highlightBlue;
      // GetExportFailureMessage returns the tooltip text and reports the highlight through two out
      // flags; blue is tested first, so it wins when both are set.
      dataGridViewCell.ToolTipText = GetExportFailureMessage(exportFailCode, mediaAnon, fullDicomAnon, mergeAnon, out highlightRed, out highlightBlue);
      if (highlightBlue)
      {
        e.CellStyle.BackColor = lightBlue;
      }
      else if (highlightRed)
      {
        e.CellStyle.BackColor = lightCoral;
      }
      // A value that cannot be parsed as a date leaves FormattingApplied false, so the grid shows
      // the unformatted value.
      if (string.Compare(dataGrid.Columns[e.ColumnIndex].Name, "DATE", ignoreCase: true) == 0 && e != null && e.Value != null)
      {
        try
        {
          e.Value = Convert.ToDateTime(e.Value).ToShortDateString();
          e.FormattingApplied = true;
        }
        catch (FormatException)
        {
          e.FormattingApplied = false;
        }
      }
      else if (string.Compare(dataGrid.Columns[e.ColumnIndex].Name, "TIME", ignoreCase: true) == 0 && e != null && e.Value != null)
      {
        try
        {
          e.Value = Convert.ToDateTime(e.Value).ToShortTimeString();
          e.FormattingApplied = true;
        }
        catch (FormatException)
        {
          e.FormattingApplied = false;
        }
      }
    }

    private void LoadRecords(string filter)
    {
      bool hasQueuedItems = false;
      MySql.Data.MySqlClient.MySqlConnection mySqlConnection = database.GetMySqlConnection();
      try
      {
        if (mySqlConnection == null)
        {
          SystemSounds.Beep.Play();
          return;
        }
        DataSet dataSet = new DataSet();
        // The suffix picks which contacts table is joined: the insert queue in append mode,
        // otherwise the display queue.
        string tableSuffix = (AppendResults ? "bInsertImagesDataSetQueue" : "bDisplayImagesDataSetQueue");
        string query;
        // This branch runs only when filter is exactly "NULL". It splits on ';', uses the first
        // piece as the ON clause and appends the pieces at odd indexes (1, 3, 5...) with AND.
        if (string.Compare(filter, "NULL") == 0)
        {
          char[] separator = new char[1] { ';' };
          string[] conditions = filter.Split(separator);
          int count = conditions.Count();
          string condition = conditions[0];
          query = "SELECT * FROM image_queue INNER JOIN contacts_" + tableSuffix + " ON " + condition;
          for (int i = 1; i < count; i += 2)
          {
            condition = conditions[i];
            query += " AND" + condition;
          }
          query += " ORDER BY DATE_LIST DESC";
        }
        else
        {
          // Here the filter is sent as the @filter parameter, not pasted into the SQL text.
          query = "SELECT * FROM image_queue INNER JOIN contacts_" + tableSuffix + " ON statuscode=@filter";
        }
        if (mySqlConnection != null)
        {
          try
          {
            MySql.Data.MySqlClient.MySqlDataAdapter mySqlDataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(query, mySqlConnection);
            try
            {
              mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("@filter", filter);
              dataSet = new DataSet();
              mySqlDataAdapter.Fill(dataSet);
            }
            finally
            {
              // The adapter is disposed even if Fill throws; the exception is then caught by the
              // outer handler.
              if (mySqlDataAdapter != null)
              {
                mySqlDataAdapter.Dispose();
              }
            }
            if (dataSet.Tables[0].Rows.Count > 0)
            {
              int rowIndex = 0;
              // The scan stops at the first row whose SENDSTATUS is not "UNQUEUED". Example:
              // statuses UNQUEUED, SENT, UNQUEUED give true after two rows.
              while (rowIndex < dataSet.Tables[0].Rows.Count && !hasQueuedItems)
              {
                if (dataSet.Tables[0].Rows[rowIndex]["SENDSTATUS"].ToString() != "UNQUEUED")
                {
                  hasQueuedItems = true;
                }
                rowIndex++;
              }
            }
          }
          catch (Exception)
          {
          }
        }
      }
      finally
      {
        // The connection is disposed on every path, including the early return when it is
        // null-checked.
        if (mySqlConnection != null)
        {
          mySqlConnection.Dispose();
        }
      }
      // Any exception while querying leaves hasQueuedItems false, which takes the else branch.
      if (hasQueuedItems)
      {
        // IsSeriesMode is true only while BuildSeriesQuery runs and is false again afterwards.
        IsSeriesMode = true;
        BuildSeriesQuery(filter, PelvoNo.ImageProcessMode.modeAll);
        IsSeriesMode = false;
      }
      else
      {
        IsSeriesMode = false;
      }
    }

    private void ResetViews()
    {
      // Thumbnails are cleared first, then the viewer pane is disposed, then playback stops.
      ClearThumbnails();
      DisposeViewerPane();
      StopMediaPlayer();
    }

    private void DisposeViewerPane()
    {
      if (viewerPane != null)
      {
        viewerPane.Dispose();
      }
    }

    private void StopMediaPlayer()
    {
      // Clearing the URL stops playback, but the player control stays in place for the next
      // PlayMedia call.
      if (mediaPlayer != null)
      {
        mediaPlayer.URL = string.Empty;
        mediaPlayer.stretchToFit = false;
      }
    }

    private void ClearThumbnails()
    {
      currentFolder = string.Empty;
      RestoreLayout();
      thumbnailPanel.Controls.Clear();
    }

    private void PlayMedia(string path)
    {
      // Missing or zero-length files are ignored and the current player state is left unchanged.
      if (File.Exists(path) && new FileInfo(path).Length > 0)
      {
        if (mediaPlayer == null)
        {
          // The player is created only once, hosted inside BeginInit/EndInit as ISupportInitialize
          // requires, and docked to fill the right-hand panel.
          mediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
          ((ISupportInitialize)mediaPlayer).BeginInit();
          mediaPlayer.Name = "AxWindowsMediaPlayer";
          mediaPlayer.Enabled = true;
          mediaPlayer.Dock = DockStyle.Fill;
          splitContainer.Panel2.Controls.Add(mediaPlayer);
          ((ISupportInitialize)mediaPlayer).EndInit();
        }
        // Loop and mute are read from the application settings on every call, so changes made
        // between plays take effect.
        mediaPlayer.settings.setMode("loop", Properties.Settings.Default.LoopMedia);
        mediaPlayer.settings.mute = Properties.Settings.Default.MuteMedia;
        mediaPlayer.stretchToFit = true;
        // The URL is set last, after loop, mute and stretch have been applied.
        mediaPlayer.URL = path;
      }
    }

    private void OnSettingsClosed(object sender, EventArgs e)
    {
      ServerSettingsForm serverSettingsForm = new ServerSettingsForm();
      serverSettingsForm.bEnforcePasswordPolicy = isEmailSending;
      // ShowDialog blocks, so the connection settings are reloaded only after the dialog closes.
      serverSettingsForm.ShowDialog();
      LoadConnectionSettings();
      if (serverSettingsForm.bModifiedDatabase)
      {
        // A database change refreshes the list only outside append mode; in append mode the
        // archive check below decides instead.
        if (!AppendResults)
        {
          RefreshPageList("");
          return;
        }
      }
      if (serverSettingsForm.bModifiedArchive && AppendResults)
      {
        RefreshPageList("");
      }
    }
  }
}
