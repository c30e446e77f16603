/*
 * Holds handlers of the main window that start external processes, toggle a button's font, gate a
 * usage action and prompt for an email or phone target. CheckUsageLimit is the main path: it walks
 * through edition, retry, append and preview checks, may run a count query, and then calls
 * ValidateCredentials. ValidateCredentials runs four database statements in a fixed chain and
 * returns the outcome. Query text, message text and numeric thresholds all come from StringTable
 * and EmbeddedData, so the visible logic is only the order and branching.
 */
using PelvoNo.Database;
using Singletons;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void HandlePlaceholderClick(object sender, EventArgs e)
        {
        }
        private void OpenHelpLink(object sender, EventArgs e)
        {
            // Starts the same executable string (62453) that SubmitRequest later launches, with a
            // fixed table string as its argument.
            Process.Start(StringTable.ReadString(62453), StringTable.ReadString(1522));
        }
        private void CheckUpdateStatus(object sender, EventArgs e)
        {
            // The result is discarded, so only the call's side effects matter; updateMenuItem runs
            // this before OnCheckForUpdates, because handlers fire in subscription order.
            var bDont = Holder1212.Invoke();
        }
        private void CheckLicenseStatus(object sender, EventArgs e)
        {
            // Wired to licenseMenuItem.DropDownOpening, so it runs every time that submenu is
            // about to open.
            var bDont = SingletonHolder0452.Invoke();
        }
        private void SubmitRequest(object sender, EventArgs e)
        {
            // printCopies is rebuilt only when Holder0072 holds for it and holds for neither
            // SourcePath nor printerName; the new value joins a name, SourcePath and printerName
            // with the same separator string.
            if (Holder0072.Invoke(printCopies))
            {
                if (!Holder0072.Invoke(SourcePath))
                {
                    if (!Holder0072.Invoke(printerName))
                    {
                        // AppendResults chooses whether the entered customerName or
                        // defaultCustomerName leads the rebuilt value.
                        if (AppendResults)
                        {
                            printCopies = customerName + StringTable.ReadString(32973) + SourcePath + StringTable.ReadString(32973) + printerName;
                        }
                        else
                        {
                            printCopies = defaultCustomerName + StringTable.ReadString(32973) + SourcePath + StringTable.ReadString(32973) + printerName;
                        }
                    }
                }
            }
            // The same test is repeated after the rebuild, and if it still holds the handler shows
            // a message and stops.
            if (Holder0072.Invoke(printCopies))
            {
                var ds = MessageBox.Show(StringTable.ReadString(62545));
                return;
            }
            // Only when Holder0273 accepts printCopies is it passed as the argument of that
            // executable; otherwise the message shown on the last line includes printCopies.
            if (Holder0273.Invoke(printCopies))
            {
                var bDontCare = Process.Start(StringTable.ReadString(62453), printCopies);
                return;
            }
            var xr = MessageBox.Show(StringTable.ReadString(62626) + printCopies);
        }
        private void ToggleBoldFont(object sender, EventArgs e)
        {
            if (FontChecker.Call(boldButton.Font))
            {
                // new Font(Font, FontStyle) keeps the family and size, so FontChecker.Call only
                // decides which of two embedded style values replaces the current one.
                boldButton.Font = new Font(boldButton.Font, (FontStyle)EmbeddedData.ReadInt(21080));
                return;
            }
            boldButton.Font = new Font(boldButton.Font, (FontStyle)EmbeddedData.ReadInt(21084));
        }
        private void CheckUsageLimit(object sender, EventArgs eventArgs)
        {
            // The checks run in a fixed order and each one can end the handler quietly: free
            // edition, a zero RetryCount, then AppendResults.
            if (m_FreeEdition)
            {
                return;
            }
            if (RetryCount == 0)
            {
                return;
            }
            if (AppendResults)
            {
                return;
            }
            // If the print preview isn't open, the user gets a message instead of the query and
            // validation steps.
            if (!isPrintPreviewOpen)
            {
                var res = MessageBox.Show(StringTable.ReadString(62711));
                return;
            }
            string strEmailOrPhone = string.Empty;
            DataSet ds = null;
            // The count query runs only when EmptyValueChecker rejects the value from
            // SingletonHolder1342; otherwise validation runs without it.
            if (!EmptyValueChecker.Call(SingletonHolder1342.Invoke()))
            {
                strEmailOrPhone = StringTable.ReadString(62841);
                // In HL7 production mode the middle of the query is wrapped in two extra table
                // strings before StudyIdSource is spliced in.
                if (HL7ProductionMode)
                {
                    strEmailOrPhone = StringTable.ReadString(8857) + strEmailOrPhone + StringTable.ReadString(62866);
                }
                var strSQL = StringTable.ReadString(62911) + StudyIdSource + StringTable.ReadString(51094) + strEmailOrPhone + StringTable.ReadString(63004);
                var dbRet = InstanceHolder008.Call(database, strSQL, ref ds);
                // ds is filled by reference, and a return value at or below the embedded threshold
                // stops the handler after a message.
                if (dbRet <= EmbeddedData.ReadInt(21112))
                {
                    var res = MessageBox.Show(StringTable.ReadString(63119));
                    return;
                }
            }
            if (ValidateCredentials())
            {
                // The success message joins BuildPatientHeader and BuildFileName, with
                // InstanceHolder036's result used as the separator three times.
                var res = MessageBox.Show(StringTable.ReadString(63315) + InstanceHolder036.Invoke() + InstanceHolder036.Invoke() + BuildPatientHeader() + InstanceHolder036.Invoke() + BuildFileName());
            }
        }
        private bool ValidateCredentials()
        {
            if (m_FreeEdition)
            {
                // In the free edition the result comes straight from embedded data and no
                // statement runs.
                return EmbeddedData.ReadInt(21144) != 0;
            }
            // bRet keeps this embedded default unless all four statements are reached, so a
            // failure in any of the first three returns this value rather than a fresh result.
            bool bRet = EmbeddedData.ReadInt(21148) != 0;
            string strSQL = StringTable.ReadString(63416);
            if (SingletonHolder0163.Call(ExportPath, StringTable.ReadString(16812)))
            {
                int counter = EmbeddedData.ReadInt(21152);
                // When SingletonHolder0163 accepts ExportPath, it is split on an embedded
                // character, and every piece is appended, including empty ones from adjacent
                // separators.
                string[] vOrgIDs = ExportPath.Split(new char[] { (char)EmbeddedData.ReadInt(21164) });
                foreach (var f in vOrgIDs)
                {
                    // Pieces are appended with the same prefix the single-value branch uses while
                    // counter is zero, and with a different joiner otherwise; counter starts at
                    // and steps by embedded values.
                    if (counter == 0)
                    {
                        strSQL = strSQL + StringTable.ReadString(63491) + f;
                    }
                    else
                    {
                        strSQL = strSQL + StringTable.ReadString(50941) + f;
                    }

                    counter += EmbeddedData.ReadInt(21172);
                }
            }
            else
            {
                strSQL = strSQL + StringTable.ReadString(63491) + ExportPath;
            }
            string strShare = StringTable.ReadString(63514) + StudyIdSource;
            string strUnshare = StringTable.ReadString(63652) + StudyIdSource;
            string strViewPHI = StringTable.ReadString(63874) + PatientIdSource;
            // Each statement runs only if the one before it succeeded, and the first failure shows
            // its own message with Globals.strLastErrorMessage and skips the rest.
            if (SingletonHolder0414.Call(database, strSQL))
            {
                if (SingletonHolder0414.Call(database, strShare))
                {
                    if (SingletonHolder0414.Call(database, strUnshare))
                    {
                        bRet = SingletonHolder0414.Call(database, strViewPHI);
                        if (!bRet)
                        {
                            MessageBox.Show(StringTable.ReadString(64098) + PelvoNo.Constants.Globals.strLastErrorMessage);
                        }
                    }
                    else
                    {
                        MessageBox.Show(StringTable.ReadString(64177) + PelvoNo.Constants.Globals.strLastErrorMessage);
                    }
                }
                else
                {
                    MessageBox.Show(StringTable.ReadString(64252) + PelvoNo.Constants.Globals.strLastErrorMessage);
                }
            }
            else
            {
                MessageBox.Show(StringTable.ReadString(64329) + PelvoNo.Constants.Globals.strLastErrorMessage);
            }

            return bRet;
        }
        public static string InputEmailOrPhone(string strLastUsedEmail, string strLastUsedPhone, bool bEmailWasLastUsed, bool bEmailDisabled, out bool bIsEmail, out bool bCancelPressed)
        {
            string emailOrPhone;
            var frm = new SendImagesForm();
            // SharedInstanceHolder146 sets up the dialog from the last-used email, phone and mode
            // before ShowDialog runs.
            SharedInstanceHolder146.Call(frm, bEmailWasLastUsed, strLastUsedEmail, strLastUsedPhone, bEmailDisabled);
            var ret = frm.ShowDialog();
            // The typed value is returned only for one embedded dialog result; any other result
            // yields an empty string.
            if ((int)ret == EmbeddedData.ReadInt(21180))
            {
                emailOrPhone = frm.Value;
            }
            else
            {
                emailOrPhone = string.Empty;
            }

            // bIsEmail is read from the form whatever button closed it, and bCancelPressed is true
            // only for the second embedded result.
            bIsEmail = frm.IsEmailAddress;
            bCancelPressed = (int)ret == EmbeddedData.ReadInt(21184);
            return emailOrPhone;
        }
        private void HandleEmptyAction(object sender, EventArgs e)
        {
        }
    }
}
