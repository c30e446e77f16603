/*
 * Handles the export button. The click first requires each of three data sets to have a first
 * table with rows, then builds three text parts (patient header, file name, footer) that it reuses
 * in every message and in the activity log. It compares RetryCount against two thresholds read
 * from EmbeddedData and, if those allow it, asks for Yes/No confirmation before calling
 * momentumTools.ExportRetries. GetExportFailureMessage separately works out a result message and
 * two out flags from a failure code, the integration settings and the send flags.
 */
using System;
using System.Windows.Forms;
using PelvoNo;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void ExportButtonClick(object sender, EventArgs e)
        {
            // If any data set has no table or an empty first table, the click returns without
            // showing any message.
            if (PrimaryDataSet.Tables.Count == 0)
            {
                return;
            }
            if (PrimaryDataSet.Tables[0].Rows.Count == 0)
            {
                return;
            }

            if (SecondaryDataSet.Tables.Count == 0)
            {
                return;
            }
            if (SecondaryDataSet.Tables[0].Rows.Count == 0)
            {
                return;
            }

            if (TertiaryDataSet.Tables.Count == 0)
            {
                return;
            }
            if (TertiaryDataSet.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // The three parts are built once so that the confirmation, the error box and the log
            // entry all show the same text.
            string exportMessage = BuildPatientHeader();
            string exportItems = BuildFileName();
            string afterExportMessage = BuildFooterLine();
            string[] args = { Environment.NewLine, Environment.NewLine, StringTable.ReadString(53293), exportMessage, Environment.NewLine, StringTable.ReadString(53312), exportItems, Environment.NewLine, StringTable.ReadString(53640), afterExportMessage };
            string sMessage = string.Concat(args);

            // Below the first threshold an information box is shown and nothing is exported; the
            // second check stops the export only when RetryCount is above the second threshold and
            // ExportTypeBox has its first item selected.
            if (RetryCount < EmbeddedData.ReadInt(19548))
            {
                var result = MessageBox.Show(StringTable.ReadString(53657) + sMessage, StringTable.ReadString(53839));
                return;
            }
            if ((RetryCount > EmbeddedData.ReadInt(19552)) && (ExportTypeBox.SelectedIndex == 0))
            {
                var result = MessageBox.Show(StringTable.ReadString(53866) + sMessage, StringTable.ReadString(53839));
                return;
            }

            // This prefix is added only on the path that goes on to confirmation, not to the two
            // information boxes above.
            sMessage = StringTable.ReadString(53951) + sMessage;

            // Button2 is No in a YesNo box, so pressing Enter declines the export.
            if ((int)PelvoNo.MsgBox.Show(null, sMessage, StringTable.ReadString(19643), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == (int)DialogResult.Yes)
            {
                // ResetViews runs before the export, so the views are reset whether or not the
                // export succeeds.
                ResetViews();

                // Failure shows the parts with line breaks in an error box; success logs the same
                // parts joined by different separators.
                if (!momentumTools.ExportRetries(ExportPath, AppendResults))
                {
                    var fullMessage = string.Concat(new string[] { StringTable.ReadString(53250), Environment.NewLine, Environment.NewLine, StringTable.ReadString(53293), exportMessage, Environment.NewLine, StringTable.ReadString(53312), exportItems, Environment.NewLine, StringTable.ReadString(53640), afterExportMessage });
                    PelvoNo.MsgBox.Show(null, fullMessage, StringTable.ReadString(26613), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    database.LogActivity(PelvoNo.Database.DBUtils.ActivityAction.ExportData, string.Concat(new string[]{StringTable.ReadString(53293), exportMessage, StringTable.ReadString(53623), exportItems,
                                                      StringTable.ReadString(54040), afterExportMessage}));
                }

                // Links are refreshed after both success and failure, but not when the user
                // answers No.
                RefreshExportLinks();
            }
        }

        private string BuildPatientHeader()
        {
            // Name and ID are trimmed; the birth date goes through Convert.ToString.
            string[] args = { PatientName.Trim(), StringTable.ReadString(19318), PatientId.Trim(), StringTable.ReadString(54059), Convert.ToString(PatientBirthDate) };
            return string.Concat(args);
        }

        private string BuildFileName()
        {
            string fileName = Convert.ToString(DestinationPath);
            // IsNullOrEmpty treats a whitespace-only value as present, and Trim then leaves an
            // empty part between its separators.
            if (!string.IsNullOrEmpty(AccessionNumber))
            {
                fileName = string.Concat(fileName, StringTable.ReadString(54074), AccessionNumber.Trim());
            }
            // Separators depend on which values are set; for example, with only SecondaryCode set
            // the result is DestinationPath, the 19318 separator, the 54103 separator, the code,
            // the 8860 string, then the 54122 separator and FileSuffix.
            if (!string.IsNullOrEmpty(SecondaryCode))
            {
                if (string.IsNullOrEmpty(AccessionNumber))
                {
                    fileName = fileName + StringTable.ReadString(19318);
                }
                else
                {
                    fileName = fileName + StringTable.ReadString(1194);
                }
                fileName = string.Concat(fileName, StringTable.ReadString(54103), SecondaryCode.Trim(), StringTable.ReadString(8860));
            }
            else if (!string.IsNullOrEmpty(AccessionNumber))
            {
                fileName = fileName + StringTable.ReadString(8860);
            }
            fileName = string.Concat(fileName, StringTable.ReadString(54122), FileSuffix);
            return fileName;
        }

        private string BuildFooterLine()
        {
            // Unlike the patient fields, the recipient fields are joined without trimming.
            string[] args = { StringTable.ReadString(54153), RecipientName, StringTable.ReadString(54174), RecipientId, StringTable.ReadString(54122), RecipientCode };
            return string.Concat(args);
        }

        private string GetExportFailureMessage(ExportFailCode exportFailCode, bool success, bool sentAgain, bool sentAny, out bool sendAgain, out bool sent)
        {
            string message = string.Empty;
            // Both out flags start from EmbeddedData values; when a failure code is given they
            // keep these values and the message is a prefix plus the enum name.
            sendAgain = EmbeddedData.ReadInt(19712) != 0;
            sent = EmbeddedData.ReadInt(19716) != 0;
            if (exportFailCode != ExportFailCode.None)
            {
                message = StringTable.ReadString(54199) + exportFailCode.ToString();
            }
            else
            {
                bool sending = EmbeddedData.ReadInt(19720) != 0;
                string labelingMessage = string.Empty;

                // The HL7 check comes first, so when both integrations are active, the HL7 values
                // are used.
                if (m_HL7Licensed == true && HL7Enabled == true && HL7ProductionMode == true)
                {
                    sending = EmbeddedData.ReadInt(19724) != 0;
                    labelingMessage = StringTable.ReadString(54230);
                }
                else if (m_ObmelorMDPLicensed == true && ObmelorMDPEnabled == true)
                {
                    sending = EmbeddedData.ReadInt(19728) != 0;
                    labelingMessage = StringTable.ReadString(54305);
                }

                bool completed = sentAgain | sentAny;

                // Completion is turned into 0 or 1 and compared with an EmbeddedData value;
                // message and sent change only when that matches and sending is true.
                if (((completed ? 1 : 0) == EmbeddedData.ReadInt(19732)) & sending)
                {
                    sent = EmbeddedData.ReadInt(19736) != 0;
                    message = labelingMessage;
                }

                // With an active HL7 or ObmelorMDP integration, a successful export must also have
                // been sent before sendAgain is set; without one, success alone sets it.
                if ((m_HL7Licensed && HL7Enabled && HL7ProductionMode) || (m_ObmelorMDPLicensed && ObmelorMDPEnabled))
                {
                    sendAgain = success & completed;
                }
                else
                {
                    sendAgain = success;
                }

                // When sendAgain holds, the labelling message set earlier is replaced by one
                // chosen by HL7ProductionMode alone, even if the active integration is ObmelorMDP.
                if (sendAgain == true)
                {
                    if (HL7ProductionMode)
                    {
                        message = StringTable.ReadString(54356);
                    }
                    else
                    {
                        message = StringTable.ReadString(54445);
                    }
                }

                // This check runs last, so when both flags are false its message replaces any
                // message set above.
                if ((sendAgain == false) && (sent == false))
                {
                    message = StringTable.ReadString(54488);
                }
            }
            // If no branch set a message, the result is an empty string.
            return message;
        }
    }
}
