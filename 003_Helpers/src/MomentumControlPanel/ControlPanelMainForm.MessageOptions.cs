/*
 * Fills the message-export settings with a preset chosen by the entry selected in
 * exportExtensionComboBox. ApplyMessageOptions compares the selected index with the positions of
 * several resource strings in that combo box's items. For the first match, it writes text boxes
 * and check boxes on this form and fields on the shared hl7AdvancedForm, taking every value from
 * ResourceStrings or ResourceData. The HL7 values are written straight to hl7AdvancedForm's
 * fields, so they change whether or not that form is shown. EnsureHl7Directory then runs whether
 * or not any branch matched; only the first check returns before it.
 */
using System;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Database;
using System.Net.Sockets;
using System.Management;
using LogicNP.CryptoLicensing;
using System.Runtime.InteropServices.ComTypes;

using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.Win32;

using System.Resources;
using Helpers;
using ResourceStrings = Helpers.ResourceStrings;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        /// <summary>
        /// Event handler that overwrites the current values with the preset rather than merging, so
        /// edits made before the selection changed are lost for every field a branch assigns.
        /// Fields a branch does not assign keep their previous values, such as
        /// sftpUseUploadSettingsCheckBox outside the second branch.
        /// </summary>
        private void ApplyMessageOptions(object sender, EventArgs e)
        {
            // A selection equal to the index read from ResourceData leaves every field untouched
            // and also skips EnsureHl7Directory.
            if (exportExtensionComboBox.SelectedIndex == ResourceData.ReadInt32(1432))
            {
                return;
            }
            // Each branch finds its entry with IndexOf on the item list, so matching depends on
            // the exact strings loaded from ResourceStrings. IndexOf returns -1 for a string not
            // in Items, and SelectedIndex is also -1 when nothing is selected, so with no
            // selection the first branch whose string is missing would be taken. Branches are
            // tested top to bottom and the first match wins.
            if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3426)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = ResourceStrings.ReadString(6343);
                archivePathTextBox.Text = ResourceStrings.ReadString(6362);
                // exportPathTextBox2 is cleared in every branch, so a preset never carries over an
                // export path.
                exportPathTextBox2.Text = "";
                // Flags are stored as integers and become booleans by comparing with zero, so any
                // nonzero value means checked. Setting Checked raises CheckedChanged only when the
                // value actually changes. Each branch reads its own run of ResourceData keys,
                // advancing by 4 per value; this branch uses 1436 through 1464.
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1436) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1440) != 0;
                // The integer is assigned as is, with no range check here.
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1444);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1448) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1452) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1456) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1460) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1464) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3466)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(6383);
                // Compared with the first branch, string 509 moves from the activity-log box to
                // the PDF-report box, and the activity log gets its own string.
                pdfReportPathTextBox.Text = ResourceStrings.ReadString(509);
                archivePathTextBox.Text = ResourceStrings.ReadString(6390);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1468) != 0;
                // Only this branch assigns sftpUseUploadSettingsCheckBox. After choosing any other
                // entry, the box keeps whatever state it had.
                sftpUseUploadSettingsCheckBox.Checked = ResourceData.ReadInt32(1472) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1476) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1480);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1484) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1488) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1492) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1496) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1500) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3502)))
            {
                // This branch alone gives emrSystemComboBox a different text; all the others use
                // string 3392.
                emrSystemComboBox.Text = ResourceStrings.ReadString(6403);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                // The PDF-report path is blanked here and in every later branch, while the first
                // two branches fill it.
                pdfReportPathTextBox.Text = "";
                archivePathTextBox.Text = ResourceStrings.ReadString(6408);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1504) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1508) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1512);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1516) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1520) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1524) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1528) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1532) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3560)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = "";
                archivePathTextBox.Text = ResourceStrings.ReadString(6425);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1536) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1540) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1544);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1548) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1552) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1556) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1560) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1564) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3598)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = "";
                archivePathTextBox.Text = ResourceStrings.ReadString(6438);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1568) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1572) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1576);
                // Only this branch and the next set a universal service ID, both from string 6445.
                // Every other branch clears it.
                hl7AdvancedForm.m_UniversalServiceIDField = ResourceStrings.ReadString(6445);
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1580) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1584) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1588) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1592) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1596) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3642)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = "";
                // The archive path reuses the same string key that identified this entry, 3642,
                // while the other branches use separate keys.
                archivePathTextBox.Text = ResourceStrings.ReadString(3642);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1600) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1604) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1608);
                hl7AdvancedForm.m_UniversalServiceIDField = ResourceStrings.ReadString(6445);
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1612) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1616) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1620) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1624) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1628) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3668)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = "";
                archivePathTextBox.Text = ResourceStrings.ReadString(6460);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1632) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1636) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1640);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1644) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1648) != 0;
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1652) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1656) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1660) != 0;
            }
            else if (exportExtensionComboBox.SelectedIndex == exportExtensionComboBox.Items.IndexOf(ResourceStrings.ReadString(3700)))
            {
                emrSystemComboBox.Text = ResourceStrings.ReadString(3392);
                activityLogPathTextBox.Text = ResourceStrings.ReadString(509);
                pdfReportPathTextBox.Text = "";
                archivePathTextBox.Text = ResourceStrings.ReadString(6471);
                exportPathTextBox2.Text = "";
                exportEmbeddedCheckBox2.Checked = ResourceData.ReadInt32(1664) != 0;
                enableRecordCheckBox.Checked = ResourceData.ReadInt32(1668) != 0;
                hl7AdvancedForm.m_HL7MaxLen = ResourceData.ReadInt32(1672);
                hl7AdvancedForm.m_UniversalServiceIDField = "";
                hl7AdvancedForm.m_ExportEmbeddedZEF = ResourceData.ReadInt32(1676) != 0;
                // Keys are assigned in a different order here: 1680 goes to m_IncludeTXA and 1684
                // to m_ResultMsgMDM, the reverse of the field order in the branches above. Adding
                // or renumbering keys must therefore follow each branch's own mapping.
                hl7AdvancedForm.m_IncludeTXA = ResourceData.ReadInt32(1680) != 0;
                hl7AdvancedForm.m_ResultMsgMDM = ResourceData.ReadInt32(1684) != 0;
                hl7AdvancedForm.m_RequirePatientSex = ResourceData.ReadInt32(1688) != 0;
                hl7AdvancedForm.m_RequireRefPhysician = ResourceData.ReadInt32(1692) != 0;
            }
            // Reached after any branch. It is also reached when the selection matches none of the
            // listed entries, in which case no field changes before the call.
            EnsureHl7Directory();
        }
    }
}
