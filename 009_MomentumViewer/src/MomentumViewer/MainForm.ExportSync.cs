/*
 * Two confirm-then-delete handlers on the main form. The first removes every selected grid row's
 * patient; the second removes one study, and only once exportRetryCount reaches a threshold. Each
 * handler checks that the needed data set tables have rows before doing anything. Both fill the
 * patient fields (PatientId, PatientName and the rest) that BuildPatientHeader reads, so those
 * fields must be set before each header is built. Each successful deletion is logged through
 * database.LogActivity, and the views are reloaded afterwards.
 */
using System;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Database;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Deletes the patients behind the selected grid rows after the user confirms. It returns
        /// silently when there are no tables, the chosen table is empty or no row is selected.
        /// </summary>
        private void HandleExportClick(object sender, EventArgs e)
        {
            if (PrimaryDataSet.Tables.Count == 0)
            {
                return;
            }

            if (PrimaryDataSet.Tables[EmbeddedData.ReadInt(19352)].Rows.Count == 0)
            {
                return;
            }

            if (dataGrid.SelectedRows.Count == 0)
            {
                return;
            }

            var header  = string.Empty;
            var message = string.Empty;

            // When the selection count equals the stored value, the header comes from the patient
            // fields as they already stand. Otherwise each selected row is first copied into those
            // fields.
            if (dataGrid.SelectedRows.Count == EmbeddedData.ReadInt(19356))
            {
                header  = BuildPatientHeader();
                message = string.Concat(StringTable.ReadString(53064), Environment.NewLine,
                    Environment.NewLine, header);
            }
            else
            {
                foreach (DataGridViewRow row in dataGrid.SelectedRows)
                {
                    PatientIdSource  = Convert.ToString(row.Cells[StringTable.ReadString(49712)].Value);
                    PatientId        = Convert.ToString(row.Cells[StringTable.ReadString(5088)].Value);
                    PatientName      = Convert.ToString(row.Cells[StringTable.ReadString(5120)].Value);
                    PatientBirthDate = Convert.ToString(row.Cells[StringTable.ReadString(5160)].Value);
                    currentStatus    = Convert.ToString(row.Cells[StringTable.ReadString(49742)].Value);
                    category         = Convert.ToString(row.Cells[StringTable.ReadString(49761)].Value);

                    // Each new header is placed before the ones already gathered, so the list
                    // reads in reverse of the SelectedRows order.
                    header = string.Concat(BuildPatientHeader(), Environment.NewLine, header);
                }

                message = string.Concat(StringTable.ReadString(53155), Environment.NewLine,
                    Environment.NewLine, header);
            }

            // Nothing is deleted unless the dialog result equals the value read from EmbeddedData.
            if ((int)MessageBox.Show(null, message, StringTable.ReadString(19643),
                    (MessageBoxButtons)EmbeddedData.ReadInt(19360), (MessageBoxIcon)EmbeddedData.ReadInt(19364),
                    (MessageBoxDefaultButton)EmbeddedData.ReadInt(19368)) == EmbeddedData.ReadInt(19372))
            {
                ResetViews();

                // The fields are reloaded from each row because BuildPatientHeader and the log
                // entry read them rather than the row.
                foreach (DataGridViewRow row in dataGrid.SelectedRows)
                {
                    PatientIdSource  = Convert.ToString(row.Cells[StringTable.ReadString(49712)].Value);
                    PatientId        = Convert.ToString(row.Cells[StringTable.ReadString(5088)].Value);
                    PatientName      = Convert.ToString(row.Cells[StringTable.ReadString(5120)].Value);
                    PatientBirthDate = Convert.ToString(row.Cells[StringTable.ReadString(5160)].Value);
                    currentStatus    = Convert.ToString(row.Cells[StringTable.ReadString(49742)].Value);
                    category         = Convert.ToString(row.Cells[StringTable.ReadString(49761)].Value);

                    // Thumbnails and the viewer pane are cleared before every deletion attempt,
                    // not once before the loop.
                    thumbnailPanel.Controls.Clear();
                    DisposeViewerPane();

                    // A false return stops the loop at this row. Rows already deleted stay
                    // deleted, and the remaining ones are left untouched.
                    if (!momentumTools.DeletePatient(PatientIdSource, AppendResults))
                    {
                        header = BuildPatientHeader();
                        MessageBox.Show(null,
                            string.Concat(StringTable.ReadString(53250), Environment.NewLine,
                                StringTable.ReadString(53293), header),
                            StringTable.ReadString(26613), (MessageBoxButtons)EmbeddedData.ReadInt(19376),
                            (MessageBoxIcon)EmbeddedData.ReadInt(19380));
                        break;
                    }

                    header = BuildPatientHeader();
                    database.LogActivity(DBUtils.ActivityAction.DeletePatient, header);
                }

                // The page list is refreshed whether the loop finished or broke on a failure.
                RefreshPageList("");
            }
        }

        /// <summary>
        /// Deletes the study identified by StudyIdSource after confirmation. This method never sets
        /// StudyIdSource, so it must already hold the right study. Both the primary and secondary
        /// data sets need a non-empty table.
        /// </summary>
        private void HandleSyncClick(object sender, EventArgs e)
        {
            if (PrimaryDataSet.Tables.Count == 0)
            {
                return;
            }

            if (PrimaryDataSet.Tables[EmbeddedData.ReadInt(19388)].Rows.Count == 0)
            {
                return;
            }

            if (SecondaryDataSet.Tables.Count == 0)
            {
                return;
            }

            if (SecondaryDataSet.Tables[EmbeddedData.ReadInt(19392)].Rows.Count == 0)
            {
                return;
            }

            // The header and file name are built once and reused in the prompt, the failure text
            // and the log entry.
            var header   = BuildPatientHeader();
            var fileName = BuildFileName();

            // The message is assembled in the slots given by the EmbeddedData indices, not in the
            // order the assignments are written.
            var parts = new string[EmbeddedData.ReadInt(19396)];
            parts[EmbeddedData.ReadInt(19400)] = Environment.NewLine;
            parts[EmbeddedData.ReadInt(19404)] = Environment.NewLine;
            parts[EmbeddedData.ReadInt(19408)] = StringTable.ReadString(53293);
            parts[EmbeddedData.ReadInt(19412)] = header;
            parts[EmbeddedData.ReadInt(19416)] = Environment.NewLine;
            parts[EmbeddedData.ReadInt(19420)] = StringTable.ReadString(53312);
            parts[EmbeddedData.ReadInt(19424)] = fileName;
            var message = string.Concat(parts);

            // While exportRetryCount is below the stored threshold, only an informational box is
            // shown and the method returns without deleting.
            if (exportRetryCount < EmbeddedData.ReadInt(19428))
            {
                MessageBox.Show(string.Concat(StringTable.ReadString(53327), message), StringTable.ReadString(53511));
                return;
            }

            message = string.Concat(StringTable.ReadString(53536), message);

            if ((int)MessageBox.Show(null, message, StringTable.ReadString(19643),
                    (MessageBoxButtons)EmbeddedData.ReadInt(19432), (MessageBoxIcon)EmbeddedData.ReadInt(19436),
                    (MessageBoxDefaultButton)EmbeddedData.ReadInt(19440)) == EmbeddedData.ReadInt(19444))
            {
                ResetViews();

                // The deletion is attempted only after the confirmation dialog returns the
                // expected result.
                if (!momentumTools.DeleteStudy(StudyIdSource, AppendResults))
                {
                    // The failure text reuses the same pieces as the prompt, with its own lead
                    // string in place of the confirmation text.
                    var details = new string[EmbeddedData.ReadInt(19448)];
                    details[EmbeddedData.ReadInt(19452)] = StringTable.ReadString(53250);
                    details[EmbeddedData.ReadInt(19456)] = Environment.NewLine;
                    details[EmbeddedData.ReadInt(19460)] = StringTable.ReadString(53293);
                    details[EmbeddedData.ReadInt(19464)] = header;
                    details[EmbeddedData.ReadInt(19468)] = Environment.NewLine;
                    details[EmbeddedData.ReadInt(19472)] = StringTable.ReadString(53312);
                    details[EmbeddedData.ReadInt(19476)] = fileName;

                    MessageBox.Show(null, string.Concat(details), StringTable.ReadString(26613),
                        (MessageBoxButtons)EmbeddedData.ReadInt(19480), (MessageBoxIcon)EmbeddedData.ReadInt(19484));
                }
                else
                {
                    // Only a successful deletion is logged, with the header and file name joined
                    // by a separator string.
                    database.LogActivity(DBUtils.ActivityAction.DeleteStudy,
                        string.Concat(StringTable.ReadString(53293), header, StringTable.ReadString(53623), fileName));
                }

                // Records are reloaded after both success and failure, but not when the user
                // declines.
                LoadRecords();
            }
        }
    }
}
