/*
 * Loads the patient record selected in the main grid into the form's fields, then queries MySQL
 * for that patient's related records and rebuilds the views from them. LoadRecords reads values
 * from fixed column positions, sets the export-status display from the fail-code column, logs the
 * viewing, and fills SecondaryDataSet. It only turns isKeyboardShortcutsOn back on when that query
 * returns rows. RefreshIfNeeded, which the refresh click handler calls, reads that flag, so it
 * only refreshes export links after a load that found related records.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using PelvoNo;
using PelvoNo.Database;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Reads dataGrid.SelectedRows[0], so a row must be selected whenever the primary table has
        /// rows. Cells are read by position (13 to 30), so reordering the grid columns changes what
        /// gets loaded.
        /// </summary>
        private void LoadRecords()
        {
            if (autoRefreshEnabled)
            {
                // If the primary table is empty, nothing is reset, logged or queried.
                if (PrimaryDataSet.Tables[0].Rows.Count > 0)
                {
                    ResetListViews();
                    DataGridViewCellCollection cells = dataGrid.SelectedRows[0].Cells;
                    PatientIdSource = cells[13].Value.ToString();
                    PatientId = cells[14].Value.ToString();
                    PatientName = cells[15].Value.ToString();
                    PatientBirthDate = cells[16].Value.ToString();
                    if (!DateTime.TryParse(PatientBirthDate, out lastAcquisitionDate))
                    {
                        lastAcquisitionDate = new DateTime(1900, 1, 1);
                    }
                    PatientSex = cells[18].Value.ToString();
                    currentStatus = cells[19].Value.ToString();
                    category = cells[20].Value.ToString();
                    object failCode = cells[30].Value;
                    // A value in column 30 is cast to the ExportFailCode enum. None clears the
                    // link label, and any other code shows the failure message.
                    if (!(failCode is DBNull))
                    {
                        ExportFailCode = (ExportFailCode)Convert.ToInt32(failCode);
                        if (ExportFailCode != ExportFailCode.None)
                        {
                            bool isCreatingSTDScheduledProcedureStep;
                            string str = GetExportFailureMessage(ExportFailCode, false, false, false, out isCreatingSTDScheduledProcedureStep, out isCreatingSTDScheduledProcedureStep);
                            ApplyExportStatus(ExportFailCode, str);
                        }
                        else
                        {
                            ResetLinkLabel();
                        }
                    }
                    else
                    {
                        // A null fail code is stored as FailCode_attemptsMax, but the link label
                        // is cleared rather than showing a failure.
                        ExportFailCode = ExportFailCode.FailCode_attemptsMax;
                        ResetLinkLabel();
                    }
                    printCopies = string.Empty;
                    database.LogActivity(DBUtils.ActivityAction.ViewStudy, string.Concat(PatientId, "", PatientName, "", PatientBirthDate));
                    bool success = true;
                    using (var conn = database.GetMySqlConnection(true))
                    {
                        // With no connection the method returns before the views are reset, so the
                        // previous patient's related rows and shortcut flag remain.
                        if (conn != null)
                        {
                            // AppendResults picks which SQL fragment is appended. The query ends
                            // with the @patientId placeholder, which is bound below to
                            // PatientIdSource, not PatientId.
                            string strExportSQL = (AppendResults ? consFamilyTree : patientFamilyTree);
                            string query = string.Concat(query_ConsultantList, and, strExportSQL, "@patientId");
                            
                            try
                            {
                                using (var dAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(query, conn))
                                {
                                    dAdapter.SelectCommand.Parameters.AddWithValue("@patientId", PatientIdSource);
                                    // Clearing first keeps rows from the previously viewed patient
                                    // from piling up with the new results.
                                    SecondaryDataSet.Clear();
                                    int i = dAdapter.Fill(SecondaryDataSet);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed query skips the view reset below, leaving the existing
                                // views unchanged.
                                success = false;
                                MessageBox.Show(this, "Related studies could not be loaded: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    if (success)
                    {
                        // Cleared first, so it stays off when the query returns zero rows.
                        isKeyboardShortcutsOn = false;
                        ExportTypeBox.Items.Clear();
                        ResetViews();
                        exportRetryCount = SecondaryDataSet.Tables[0].Rows.Count;
                        if (exportRetryCount > 0)
                        {
                            isKeyboardShortcutsOn = true;
                            RefreshExportLinks();
                        }
                        pageWidth = 0;
                    }
                }
            }
        }
        private void HandleRefreshClick(object sender, EventArgs e)
        {
            RefreshIfNeeded();
        }
        private void RefreshIfNeeded()
        {
            // True only after LoadRecords found at least one related row.
            if (isKeyboardShortcutsOn)
            {
                RefreshExportLinks();
            }
        }
    }
}
