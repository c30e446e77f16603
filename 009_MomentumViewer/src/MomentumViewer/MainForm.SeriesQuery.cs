/*
 * Builds a study-list SQL query from the shown directories and menu settings, runs it once against
 * MySQL, then uses the rows according to the requested ImageProcessMode. With OPEN_ALL it
 * refreshes the existing thumbnail viewers in place, row by row. With CHANGE_ATTRIBUTE it writes
 * each row's position back with one update per row. With OPEN it disposes the viewer pane and
 * resets the views first. The progress panel is shown while the rows are handled.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using log4net;
using PelvoNo;
using PelvoNo.Database;
using MySql.Data.MySqlClient;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region Private Method

        private String BuildSeriesQuery(String DirectoryPath, ImageProcessMode mode)
        {
            string UUIDs = String.Empty;
            UpdateControlStates();

            // The same fragment is reused as the table part of the update statements below, so the
            // read and the writes address the same source.
            string qry = AppendResults ? Query.Qry.getMomentumStudies : Query.Qry.getAllMomentumStudies;
            string SqlQuery;

            #region  Get Query

            // Several directories joined by Constant.Delim become an IN-style list. For paths A
            // and B the result is getListStudies + qry + uriInListStart + A +
            // getListStudiesWithNextInOr + B + listEnd.
            if (DirectoryPath.Contains(Constant.Delim))
            {
                string[] paths = DirectoryPath.Split(Constant.Delim.ToCharArray());
                int count = paths.Count();
                string path = paths[0];
                SqlQuery = string.Concat(Query.Qry.getListStudies, qry, Query.Qry.uriInListStart, path);
                for (int i = 1; i < count; i += 1)
                {
                    path = paths[i];
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.getListStudiesWithNextInOr, path);
                }
                SqlQuery = string.Concat(SqlQuery, Query.Qry.listEnd);
            }
            else
            {
                // A single directory is matched with uriEquals instead of a list.
                SqlQuery = string.Concat(Query.Qry.getListStudies, qry, Query.Qry.uriEquals, DirectoryPath);
            }

            // Series mode adds the exclude, selection and include filters and orders by position.
            // Otherwise the rows are ordered by frame number.
            if (IsSeriesMode)
            {
                // The exclude filter is added when the menu item is unchecked.
                if (!ExcludeMenuItem.Checked)
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.excludeFilter);
                // The selection restriction is skipped for modes that match rows against the
                // thumbnails by index. For selected u1 and u2 it appends selectedInListStart +
                // listItemStart u1 valueEnd + listSeparator + listItemStart u2 valueEnd + listEnd.
                if (SelectedItems.Any() && mode != ImageProcessMode.OPEN_ALL && mode != ImageProcessMode.CHANGE_ATTRIBUTE && mode != ImageProcessMode.INSERT)
                {
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.selectedInListStart);
                    for (int i = 0; i < SelectedItems.Count; i += 1)
                    {
                        if (i > 0)
                            SqlQuery = string.Concat(SqlQuery, Query.Qry.listSeparator);
                        SqlQuery = string.Concat(SqlQuery, Query.Qry.listItemStart, SelectedItems[i], Query.Qry.valueEnd);
                    }
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.listEnd);
                }
                // ShowHeaders picks the ordering fragment, which is followed by position in series
                // mode.
                SqlQuery = string.Concat(SqlQuery, Query.Qry.orderBy);
                if (ShowHeaders)
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.orderWithHeaders);
                else
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.orderDefault);
                SqlQuery = string.Concat(SqlQuery, Query.Qry.position);
                if (IncludeMenuItem.Checked)
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.includeFilter);
            }
            else
            {
                SqlQuery = string.Concat(SqlQuery, Query.Qry.orderBy);
                if (ShowHeaders)
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.orderWithHeaders);
                else
                    SqlQuery = string.Concat(SqlQuery, Query.Qry.orderDefault);
                SqlQuery = string.Concat(SqlQuery, Query.Qry.framenumber);
            }

            #endregion
            bool bSuccess = true;
            System.Data.DataSet dataset = new System.Data.DataSet();
            // A null connection means it could not be opened, and the library's last error message
            // is logged instead.
            MySqlConnection conn = database.GetMySqlConnection(false);
            try
            {
                if (conn is null)
                {
                    log.Error(PelvoNo.Constants.Globals.strLastErrorMessage);
                    return UUIDs;
                }
                else
                {
                    using (MySqlDataAdapter dataadapter = new MySqlDataAdapter(SqlQuery, conn))
                    {
                        dataadapter.Fill(dataset);
                    }
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
            if (!bSuccess)
                return UUIDs;
            string cellValue = string.Empty;
            // Only the first result table is read.
            int nRows = dataset.Tables[0].Rows.Count;

            ShowProgress(nRows);
            ShowProgressPanel();

            // OPEN_ALL only updates thumbnails that already exist. If the row count differs from
            // the thumbnail count, nRows becomes 0 and the loop is skipped; for example, 12 rows
            // against 10 thumbnails updates nothing.
            if (mode == ImageProcessMode.OPEN_ALL)
            {
                if (thumbnailPanel.Controls.Count > 0)
                {
                    int thumbnailCount = thumbnailPanel.Controls.Count;
                    if (nRows != thumbnailCount)
                        nRows = 0;
                }
            }

            if (nRows > 0)
            {
                ImageViewer viewer = null;
                // For OPEN the rows are not used further; each one only advances the progress
                // display.
                if (mode == ImageProcessMode.OPEN)
                {
                    if (viewerPane != null)
                        viewerPane.Dispose();
                    ResetViews();
                }
                for (int index = 0; index < nRows; index += 1)
                {
                    bSuccess = true;
                    DataRow row = dataset.Tables[0].Rows[index];
                    if (mode == ImageProcessMode.OPEN_ALL)
                    {
                        // When the thumbnail panel is empty, this test fails on the first row and
                        // setting index to nRows ends the loop.
                        if (nRows == thumbnailPanel.Controls.Count)
                        {
                            viewer = (ImageViewer)thumbnailPanel.Controls[index];
                            // Row fields are copied onto the viewer at the same index. Frame
                            // number defaults to 0, position falls back to the row index, and the
                            // flag defaults to false. The registry is then updated under the
                            // viewer's InstanceUID.
                            cellValue = DBUtils.GetDbString(row[Query.Qry.uri], true);
                            viewer.ImageLocation = cellValue;
                            viewer.InstanceNumber = DBUtils.GetDbInt(row[Query.Qry.framenumber], 0);
                            viewer.ImageIndex = DBUtils.GetDbInt(row[Query.Qry.position], index);
                            viewer.IsCine = DBUtils.GetDbBool(row[Query.Qry.promptlyFlag], false);
                            AppServices.Viewers.Update(viewer, viewer.InstanceUID);
                        }
                        else
                            index = nRows;
                    }
                    else if (mode == ImageProcessMode.CHANGE_ATTRIBUTE)
                    {
                        string updateQuery;
                        // In series mode thumbnail i is taken as row i, and its ImageIndex and
                        // InstanceUID drive the update. Otherwise the row's uri value identifies
                        // the record and the row index becomes its position, so the third row gets
                        // position 2.
                        if (IsSeriesMode)
                        {
                            viewer = (ImageViewer)thumbnailPanel.Controls[index];
                            int position = viewer.ImageIndex;
                            updateQuery = string.Concat(Query.Qry.updateTable, qry, Query.Qry.setPosition, position.ToString());
                            if (AppendSuffix)
                            {
                                // Convert.ToInt32 turns IsActive into 1 or 0.
                                int selected = Convert.ToInt32(viewer.IsActive);
                                updateQuery = string.Concat(updateQuery, Query.Qry.setSelected, selected.ToString());
                            }
                            updateQuery = string.Concat(updateQuery, Query.Qry.whereUuid, viewer.InstanceUID, Query.Qry.valueEnd);
                        }
                        else
                        {
                            cellValue = DBUtils.GetDbString(row[Query.Qry.uri], true);
                            updateQuery = string.Concat(Query.Qry.updateTable, qry, Query.Qry.setPosition, index.ToString(), Query.Qry.whereUuid, cellValue, Query.Qry.valueEnd);
                        }

                        // Each update opens its own connection. A null connection is logged and
                        // that row is skipped. An exception from ExecuteNonQuery leaves the method
                        // after the connection is disposed.
                        MySqlConnection cono = database.GetMySqlConnection(false);
                        try
                        {
                            if (cono is null)
                            {
                                log.Error(PelvoNo.Constants.Globals.strLastErrorMessage);
                            }
                            else
                            {
                                using (MySqlCommand command = new MySqlCommand(updateQuery, cono))
                                {
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        finally
                        {
                            if (cono != null)
                                cono.Dispose();
                        }

                        // Active viewers' UIDs are added to SelectedItems once each, so later
                        // selection-restricted queries include them.
                        if (IsSeriesMode && viewer != null && AppendSuffix)
                        {
                            if (viewer.IsActive)
                            {
                                cellValue = viewer.InstanceUID;
                                if (!SelectedItems.Contains(cellValue))
                                    SelectedItems.Add(cellValue);
                            }
                        }
                    }
                    ResetProgress();
                }
            }
            HideProgressPanel();
            if (bSuccess)
                return UUIDs;
            return string.Empty;
        }


        #endregion
    }
}
