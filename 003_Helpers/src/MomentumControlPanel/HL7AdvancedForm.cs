/*
 * Holds the advanced HL7 export settings and edits them in a Windows Forms dialog. Each setting
 * has a public field, and most also have one or more default constants. The constructor gives the
 * fields starting values, some from constants and some from integers read out of ResourceData. It
 * then builds the controls and calls LoadSettings to copy every field into its control.
 * SaveSettings copies the controls back into the same fields, so callers read the results from the
 * public fields after the dialog closes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Helpers;

namespace MomentumControlPanel
{
    public partial class HL7AdvancedForm : Form
    {

        #region HL7 Advanced Configuration Parameters

        /// <summary>
        /// The constructor assigns none of the max-length constants, so m_HL7MaxLen starts at the
        /// CLR default of 0 unless a caller sets it before calling LoadSettings again.
        /// </summary>
        public const int m_DefaultHL7MaxLen = 0;
        public const int m_DefaultHL7MaxLenAllscripts = 10000000;
        public const int m_OldDefaultHL7MaxLenObmelor = 5000000;
        public const int m_DefaultHL7MaxLenObmelor = 10000000;
        public int m_HL7MaxLen;

        /// <summary>
        /// The constructor sets m_GloballyUniqueMessageFileNames from a ResourceData integer, not
        /// from this constant; any nonzero value gives true.
        /// </summary>
        public const bool m_DefaultGloballyUniqueMessageFileNames = true;
        public bool m_GloballyUniqueMessageFileNames;

        public const bool m_DefaultPatientIDAsSSN = false;
        public bool m_PatientIDAsSSN;

        /// <summary>
        /// Several settings have extra variant constants beside the generic default. The
        /// constructor uses only the generic string defaults.
        /// </summary>
        public const string m_DefaultUniversalServiceIDField = "";
        public const string m_DefaultUniversalServiceIDFieldeClinicalWorks = "StuDesc";
        public const string m_DefaultUniversalServiceIDFieldEPIC = "StuDesc";
        public string m_UniversalServiceIDField;

        public const string m_DefaultUniversalServiceIDValue = "US9999^Ultrasound Images";
        public string m_UniversalServiceIDValue;

        public const string m_DefaultAssignedPatientLocationField = "";
        public string m_AssignedPatientLocationField;

        public const string m_DefaultAssignedPatientLocationValue = "";
        public string m_AssignedPatientLocationValue;

        public const string m_DefaultOrderingProviderField = "RefPhysician";
        public string m_OrderingProviderField;

        public const string m_DefaultOrderingProviderValue = "";
        public string m_OrderingProviderValue;

        public const string m_DefaultPlacerOrderField = "";
        public string m_PlacerOrderField;

        public const string m_DefaultFillerOrderField = "";
        public string m_FillerOrderField;

        public const bool m_DefaultGenerateFillerOrder = true;
        public bool m_GenerateFillerOrder;

        public const bool m_DefaultGenerateOrderNumbers = false;
        public bool m_GenerateOrderNumbers;

        public const string m_DefaultORCOBRFixedSeqNo = "";
        public string m_ORCOBRFixedSeqNo;

        public const string m_DefaultORCOBRSeqNoPrefix = "";
        public string m_ORCOBRSeqNoPrefix;

        public const string m_DefaultImageLabel = "Ultrasound Images";
        public string m_ImageLabel;

        public const string m_DefaultReportLabel = "Ultrasound Report";
        public string m_ReportLabel;

        public const bool m_DefaultAlwaysCreateMessages = false;
        public bool m_AlwaysCreateMessages;

        public const bool m_DefaultDebugHL7 = false;
        public bool m_DebugHL7;

        public const bool m_DefaultDebugSplitExports = false;
        public bool m_DebugSplitExports;

        public const bool m_DefaultEMReClinicalOBR = true;
        public bool m_EMReClinicalOBR;

        public const bool m_DefaultEMReClinicalOBX = true;
        public bool m_EMReClinicalOBX;

        /// <summary>
        /// m_ExportEmbedded has no default constant and no checkbox of its own. LoadSettings uses
        /// it only to enable checkBoxOptionF, and SaveSettings never writes it.
        /// </summary>
        public bool m_ExportEmbedded;

        public const bool m_DefaultExportEmbeddedZEF = false;
        public bool m_ExportEmbeddedZEF;

        public const bool m_DefaultResultMsgMDM = false;
        public const bool m_DefaultResultMsgMDMEPIC = true;
        public const bool m_DefaultResultMsgMDMLogician = true;
        public const bool m_DefaultResultMsgMDMNextGen = true;
        public bool m_ResultMsgMDM;

        public const bool m_DefaultIncludeTXA = false;
        public const bool m_DefaultIncludeTXAEPIC = true;
        public bool m_IncludeTXA;

        public const bool m_DefaultValidateDataFields = true;
        public bool m_ValidateDataFields;

        public const bool m_DefaultAssumeFemale = true;
        public bool m_AssumeFemale;

        public const bool m_DefaultRequirePatientSex = false;
        public const bool m_DefaultRequirePatientSexAllscripts = true;
        public const bool m_DefaultRequirePatientSexObmelor = true;
        public const bool m_DefaultRequirePatientSexeClinicalWorks = true;
        public const bool m_DefaultRequirePatientSexEPIC = true;
        public bool m_RequirePatientSex;

        public const bool m_DefaultRequireRefPhysician = false;
        public const bool m_DefaultRequireRefPhysicianAllscripts = true;
        public const bool m_DefaultRequireRefPhysicianObmelor = true;
        public const bool m_DefaultRequireRefPhysicianeClinicalWorks = true;
        public const bool m_DefaultRequireRefPhysicianEPIC = true;
        public bool m_RequireRefPhysician;

        public const bool m_DefaultRequireAccessionNum = false;
        public bool m_RequireAccessionNum;

        public const bool m_DefaultRequireStudyDesc = false;
        public bool m_RequireStudyDesc;

        #endregion        // HL7 Advanced Configuration Parameters

        /// <summary>
        /// InitializeComponent assigns these control fields. A control's name does not tell which
        /// setting it edits. LoadSettings and SaveSettings alone define the pairing, for example
        /// checkBoxAlerts with m_GloballyUniqueMessageFileNames and checkBoxOptionG with
        /// m_ResultMsgMDM.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label maxLenLabel;
        private NumericUpDown maxLenInput;
        private CheckBox checkBoxAuditLog;
        private CheckBox checkBoxAlerts;
        private CheckBox checkBoxReminders;
        private CheckBox checkBoxSyncOnStart;
        private Button cancelButton;
        private Button okButton;
        private CheckBox alwaysCreateMessagesCheck;
        private Button helpButton;
        private CheckBox checkBoxUseTemplate;
        private CheckBox assumeFemaleCheck;
        private GroupBox groupBoxTemplateOptions;
        private CheckBox checkBoxOptionA;
        private CheckBox checkBoxOptionB;
        private CheckBox checkBoxOptionC;
        private CheckBox checkBoxEmReclinical;
        private CheckBox checkBoxOptionD;
        private CheckBox checkBoxSendNotices;
        private GroupBox messageTypesGroup;
        private CheckBox checkBoxOptionE;
        private CheckBox checkBoxOptionF;
        private CheckBox checkBoxEmReclinicalSecondary;
        private CheckBox checkBoxEmReclinicalPrimary;
        private GroupBox fieldsGroup;
        private TextBox reportLabelTextBox;
        private TextBox imageLabelTextBox;
        private Label imageLabelCaption;
        private Label reportLabelCaption;
        private TextBox orcSeqNoPrefixTextBox;
        private Label orcSeqNoPrefixCaption;
        private TextBox orcFixedSeqNoTextBox;
        private Label orcFixedSeqNoCaption;
        private ComboBox comboBoxMode;
        private Label placerOrderFieldCaption;
        private ComboBox comboBoxLayout;
        private Label fillerOrderFieldCaption;
        private TextBox orderingProviderValueTextBox;
        private Label orderingProviderValueCaption;
        private ComboBox comboBoxPrinter;
        private Label orderingProviderFieldCaption;
        private TextBox patientLocationValueTextBox;
        private Label patientLocationValueCaption;
        private ComboBox comboBoxDefaultUser;
        private Label patientLocationFieldCaption;
        private TextBox serviceIdValueTextBox;
        private Label serviceIdValueCaption;
        private ComboBox comboBoxTarget;
        private Label serviceIdFieldCaption;
        private CheckBox checkBoxOptionG;

        /// <summary>
        /// Several fields are never assigned here and keep the CLR default (false, or 0 for
        /// m_HL7MaxLen). These include m_PatientIDAsSSN, m_GenerateOrderNumbers,
        /// m_AlwaysCreateMessages, the debug flags, m_ResultMsgMDM, m_IncludeTXA and the four
        /// Require flags.
        /// </summary>
        public HL7AdvancedForm()
        {
            m_GloballyUniqueMessageFileNames = (ResourceData.ReadInt32(8948) != 0);

            m_UniversalServiceIDField = m_DefaultUniversalServiceIDField;

            m_UniversalServiceIDValue = m_DefaultUniversalServiceIDValue;

            m_AssignedPatientLocationField = m_DefaultAssignedPatientLocationField;

            m_AssignedPatientLocationValue = m_DefaultAssignedPatientLocationValue;

            m_OrderingProviderField = m_DefaultOrderingProviderField;

            m_OrderingProviderValue = m_DefaultOrderingProviderValue;

            m_PlacerOrderField = m_DefaultPlacerOrderField;

            m_FillerOrderField = m_DefaultFillerOrderField;

            // As with the other ResourceData reads in this constructor, only zero versus nonzero
            // matters. The integer becomes a bool with a != 0 test.
            m_GenerateFillerOrder = (ResourceData.ReadInt32(8952) != 0);

            m_ORCOBRFixedSeqNo = m_DefaultORCOBRFixedSeqNo;

            m_ORCOBRSeqNoPrefix = m_DefaultORCOBRSeqNoPrefix;

            m_ImageLabel = m_DefaultImageLabel;

            m_ReportLabel = m_DefaultReportLabel;

            m_EMReClinicalOBR = (ResourceData.ReadInt32(8956) != 0);

            m_EMReClinicalOBX = (ResourceData.ReadInt32(8960) != 0);

            m_ValidateDataFields = (ResourceData.ReadInt32(8964) != 0);

            m_AssumeFemale = (ResourceData.ReadInt32(8968) != 0);

            // Call the InitializeComponent function to initialize all components added to the form designer
            InitializeComponent();

            // Load the application icon
            ApplyFormIcon();

            // LoadSettings must run after InitializeComponent, because it writes to control fields
            // that are null until the designer code creates them.
            LoadSettings();
        }

        /// <summary>
        /// If no manifest resource matches the name from ResourceStrings, the stream is null and
        /// the form keeps the icon it already has.
        /// </summary>
        private void ApplyFormIcon()
        {
            var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceStrings.ReadString(1));
            if (iconStream != null)
            {
                Icon newIcon = new Icon(iconStream);
                this.Icon = newIcon;
            }
        }

        /// <summary>
        /// This method is public, so a caller can change the public fields after construction and
        /// call it again to refresh the controls. It only writes to controls and never changes a
        /// field.
        /// </summary>
        public void LoadSettings()
        {
            // NumericUpDown.Value throws ArgumentOutOfRangeException for a number outside the
            // control's Minimum..Maximum, so m_HL7MaxLen must already fit those limits.
            maxLenInput.Value = Convert.ToDecimal(m_HL7MaxLen);
            checkBoxAlerts.Checked = m_GloballyUniqueMessageFileNames;
            checkBoxSyncOnStart.Checked = m_PatientIDAsSSN;
            // Items.IndexOf returns -1 when the stored field name is not a list item, and setting
            // SelectedIndex to -1 clears the selection.
            comboBoxTarget.SelectedIndex = comboBoxTarget.Items.IndexOf(m_UniversalServiceIDField);
            // When the index found matches the integer read from ResourceData, the selection falls
            // back to the list item that equals the empty string.
            if (comboBoxTarget.SelectedIndex == ResourceData.ReadInt32(7372))
            {
                comboBoxTarget.SelectedIndex = comboBoxTarget.Items.IndexOf("");
            }
            serviceIdValueTextBox.Text = m_UniversalServiceIDValue;
            // This combo box is set through Text rather than by an index lookup, so the stored
            // value is shown even when it is not in the item list.
            comboBoxDefaultUser.Text = m_AssignedPatientLocationField;
            patientLocationValueTextBox.Text = m_AssignedPatientLocationValue;
            // Same pattern as the service ID field. The fallback here is the item equal to
            // m_DefaultOrderingProviderField, not the empty string.
            comboBoxPrinter.SelectedIndex = comboBoxPrinter.Items.IndexOf(m_OrderingProviderField);
            if (comboBoxPrinter.SelectedIndex == ResourceData.ReadInt32(7376))
            {
                comboBoxPrinter.SelectedIndex = comboBoxPrinter.Items.IndexOf(m_DefaultOrderingProviderField);
            }
            orderingProviderValueTextBox.Text = m_OrderingProviderValue;
            comboBoxMode.Text = m_PlacerOrderField;
            comboBoxLayout.Text = m_FillerOrderField;
            checkBoxAuditLog.Checked = m_GenerateFillerOrder;
            checkBoxSendNotices.Checked = m_GenerateOrderNumbers;
            orcFixedSeqNoTextBox.Text = m_ORCOBRFixedSeqNo;
            orcSeqNoPrefixTextBox.Text = m_ORCOBRSeqNoPrefix;
            imageLabelTextBox.Text = m_ImageLabel;
            reportLabelTextBox.Text = m_ReportLabel;
            alwaysCreateMessagesCheck.Checked = m_AlwaysCreateMessages;
            checkBoxReminders.Checked = m_DebugHL7;
            checkBoxOptionD.Checked = m_DebugSplitExports;
            checkBoxEmReclinicalPrimary.Checked = m_EMReClinicalOBR;
            checkBoxEmReclinicalSecondary.Checked = m_EMReClinicalOBX;
            // checkBoxOptionF is enabled only when m_ExportEmbedded is true. Its Checked state is
            // loaded either way, so a disabled box can still show a stored true.
            checkBoxOptionF.Enabled = m_ExportEmbedded;
            checkBoxOptionF.Checked = m_ExportEmbeddedZEF;
            checkBoxOptionG.Checked = m_ResultMsgMDM;
            checkBoxOptionE.Checked = m_IncludeTXA;
            checkBoxUseTemplate.Checked = m_ValidateDataFields;
            assumeFemaleCheck.Checked = m_AssumeFemale;
            // Two cases decide whether this box is enabled. If validation is off, it is enabled
            // exactly when the ResourceData integer at 7384 is nonzero. If validation is on,
            // m_AssumeFemale becomes 1 or 0 and the box is enabled when that number equals the
            // integer at 7380. For example, with validation on, m_AssumeFemale true and 1 stored
            // at 7380, the box is enabled.
            checkBoxEmReclinical.Enabled = (!m_ValidateDataFields ? ResourceData.ReadInt32(7384) : ((m_AssumeFemale ? 1 : 0) == ResourceData.ReadInt32(7380) ? 1 : 0)) != 0;
            // The template group and the three option boxes follow m_ValidateDataFields directly.
            // Their checked values below are still loaded when they are disabled.
            checkBoxOptionC.Enabled = m_ValidateDataFields;
            checkBoxOptionB.Enabled = m_ValidateDataFields;
            checkBoxOptionA.Enabled = m_ValidateDataFields;
            groupBoxTemplateOptions.Enabled = m_ValidateDataFields;
            // Checked states are set after the Enabled states. The two steps do not depend on each
            // other, so the order only groups related lines.
            checkBoxEmReclinical.Checked = m_RequirePatientSex;
            checkBoxOptionC.Checked = m_RequireRefPhysician;
            checkBoxOptionB.Checked = m_RequireAccessionNum;
            checkBoxOptionA.Checked = m_RequireStudyDesc;
        }

        /// <summary>
        /// This reverses LoadSettings field by field. It reads controls whether or not they are
        /// enabled, so a disabled box's checked state is still saved. No caller appears here, so
        /// whatever closes the dialog must call it before callers read the public fields.
        /// </summary>
        private void SaveSettings()
        {
            // Convert.ToInt32 rounds a fractional decimal to the nearest integer, and a tie goes
            // to the even number: 2.5 gives 2 and 3.5 gives 4.
            m_HL7MaxLen = Convert.ToInt32(maxLenInput.Value);
            m_GloballyUniqueMessageFileNames = checkBoxAlerts.Checked;
            m_PatientIDAsSSN = checkBoxSyncOnStart.Checked;
            // Combo boxes are read through Text, so the stored value is the text the box shows. If
            // nothing is selected, that is usually the empty string.
            m_UniversalServiceIDField = comboBoxTarget.Text;
            m_UniversalServiceIDValue = serviceIdValueTextBox.Text;
            m_AssignedPatientLocationField = comboBoxDefaultUser.Text;
            m_AssignedPatientLocationValue = patientLocationValueTextBox.Text;
            m_OrderingProviderField = comboBoxPrinter.Text;
            m_OrderingProviderValue = orderingProviderValueTextBox.Text;
            m_PlacerOrderField = comboBoxMode.Text;
            m_FillerOrderField = comboBoxLayout.Text;
            m_GenerateFillerOrder = checkBoxAuditLog.Checked;
            m_GenerateOrderNumbers = checkBoxSendNotices.Checked;
            m_ORCOBRFixedSeqNo = orcFixedSeqNoTextBox.Text;
            m_ORCOBRSeqNoPrefix = orcSeqNoPrefixTextBox.Text;
            m_ImageLabel = imageLabelTextBox.Text;
            m_ReportLabel = reportLabelTextBox.Text;
            m_AlwaysCreateMessages = alwaysCreateMessagesCheck.Checked;
            m_DebugHL7 = checkBoxReminders.Checked;
            m_DebugSplitExports = checkBoxOptionD.Checked;
            m_EMReClinicalOBR = checkBoxEmReclinicalPrimary.Checked;
            m_EMReClinicalOBX = checkBoxEmReclinicalSecondary.Checked;
            // m_ExportEmbeddedZEF is saved from the box even when m_ExportEmbedded has disabled
            // it, so it keeps whatever LoadSettings put there.
            m_ExportEmbeddedZEF = checkBoxOptionF.Checked;
            m_ResultMsgMDM = checkBoxOptionG.Checked;
            m_IncludeTXA = checkBoxOptionE.Checked;
            m_ValidateDataFields = checkBoxUseTemplate.Checked;
            m_AssumeFemale = assumeFemaleCheck.Checked;
            // The four Require flags are saved from their boxes no matter what
            // m_ValidateDataFields is. Code that reads them must check m_ValidateDataFields itself
            // if it needs that link.
            m_RequirePatientSex = checkBoxEmReclinical.Checked;
            m_RequireRefPhysician = checkBoxOptionC.Checked;
            m_RequireAccessionNum = checkBoxOptionB.Checked;
            m_RequireStudyDesc = checkBoxOptionA.Checked;
        }
    }
}
