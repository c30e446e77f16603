/*
 * Dialog logic that fills the form's controls from stored integer and string resources when the
 * form loads, saves through SaveSettings when OK is clicked, and closes without saving on Escape.
 * Two event handlers recompute which template-related controls are enabled from the use-template
 * and assume-female check boxes, compared against stored values. Any nonzero stored integer counts
 * as true throughout.
 */
using System;
using System.Windows.Forms;

using PelvoNo;

using Newtonsoft.Json;

using Helpers;
using ResourceStrings = Helpers.ResourceStrings;

namespace MomentumControlPanel
{
	public partial class HL7AdvancedForm : System.Windows.Forms.Form
    {
        void LoadSettings3()
        {
            // The numeric limit always starts at zero rather than at a stored value.
            maxLenInput.Value = decimal.Zero;
            checkBoxAlerts.Checked = (ResourceData.ReadInt32(7388) != 0);
            checkBoxSyncOnStart.Checked = (ResourceData.ReadInt32(7392) != 0);
            comboBoxTarget.SelectedItem = comboBoxTarget.SelectedItem + "";
            serviceIdValueTextBox.Text = ResourceStrings.ReadString(666);
            comboBoxDefaultUser.Text = "";
            patientLocationValueTextBox.Text = "";
            comboBoxPrinter.SelectedItem = comboBoxPrinter.SelectedItem + ResourceStrings.ReadString(715);
            orderingProviderValueTextBox.Text = "";
            comboBoxMode.Text = "";
            comboBoxLayout.Text = "";
            checkBoxAuditLog.Checked = (ResourceData.ReadInt32(7396) != 0);
            checkBoxSendNotices.Checked = (ResourceData.ReadInt32(7400) != 0);
            orcFixedSeqNoTextBox.Text = "";
            orcSeqNoPrefixTextBox.Text = "";
            imageLabelTextBox.Text = ResourceStrings.ReadString(740);
            reportLabelTextBox.Text = ResourceStrings.ReadString(775);
            alwaysCreateMessagesCheck.Checked = (ResourceData.ReadInt32(7404) != 0);
            checkBoxReminders.Checked = (ResourceData.ReadInt32(7408) != 0);
            checkBoxOptionD.Checked = (ResourceData.ReadInt32(7412) != 0);
            checkBoxEmReclinicalPrimary.Checked = (ResourceData.ReadInt32(7416) != 0);
            checkBoxEmReclinicalSecondary.Checked = (ResourceData.ReadInt32(7420) != 0);
            checkBoxOptionF.Checked = (ResourceData.ReadInt32(7424) != 0);
            checkBoxOptionG.Checked = (ResourceData.ReadInt32(7428) != 0);
            checkBoxOptionE.Checked = (ResourceData.ReadInt32(7432) != 0);
            checkBoxUseTemplate.Checked = (ResourceData.ReadInt32(7436) != 0);
            assumeFemaleCheck.Checked = (ResourceData.ReadInt32(7440) != 0);
            // Enabled states come straight from stored flags at load time, and the handlers below
            // recompute them later from the check boxes.
            checkBoxEmReclinical.Enabled = (ResourceData.ReadInt32(7444) != 0);
            checkBoxOptionC.Enabled = (ResourceData.ReadInt32(7448) != 0);
            checkBoxOptionB.Enabled = (ResourceData.ReadInt32(7452) != 0);
            checkBoxOptionA.Enabled = (ResourceData.ReadInt32(7456) != 0);
            groupBoxTemplateOptions.Enabled = (ResourceData.ReadInt32(7460) != 0);
            // Checked states are applied after the enabled states, so a control can start checked
            // but disabled.
            checkBoxEmReclinical.Checked = (ResourceData.ReadInt32(7464) != 0);
            checkBoxOptionC.Checked = (ResourceData.ReadInt32(7468) != 0);
            checkBoxOptionB.Checked = (ResourceData.ReadInt32(7472) != 0);
            checkBoxOptionA.Checked = (ResourceData.ReadInt32(7476) != 0);
        }

        void OnFormLoad(object o, EventArgs e)
        {
            LoadSettings3();
        }

        void OnOkClicked(object sender, System.EventArgs e)
        {
            // Settings are saved before the result is set, because assigning DialogResult on a
            // modal form closes it.
            SaveSettings();
            DialogResult = DialogResult.OK;
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Abort closes the dialog without calling SaveSettings, so edits are dropped.
                DialogResult = DialogResult.Abort;
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The designer container may not have been created, so it is disposed only when
				// present.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Checks or unchecks both ReClinical options.
        /// </summary>
        /// <param name="bFlag">Whether or not to apply.</param>
        public void setEMReClinical(Boolean bFlag)
        {
            // Both secondary ReClinical boxes always end up in the same state.
            checkBoxEmReclinicalPrimary.Checked = bFlag;
            checkBoxEmReclinicalSecondary.Checked = bFlag;
        }

        void UpdateTemplateControls(object sender, EventArgs e)
        {
            // With templates on, the box is enabled only when the assume-female state as 0 or 1
            // equals the stored integer: if the stored value is 1, checking assume-female enables
            // it. With templates off, a separate stored flag decides.
            checkBoxEmReclinical.Enabled = checkBoxUseTemplate.Checked
                ? (assumeFemaleCheck.Checked ? 1 : 0) == ResourceData.ReadInt32(7484)
                : ResourceData.ReadInt32(7488) != 0;
            // These three boxes and the group simply follow the use-template check box.
            checkBoxOptionC.Enabled = checkBoxUseTemplate.Checked;
            checkBoxOptionB.Enabled = checkBoxUseTemplate.Checked;
            checkBoxOptionA.Enabled = checkBoxUseTemplate.Checked;
            groupBoxTemplateOptions.Enabled = checkBoxUseTemplate.Checked;
        }

        void SyncTemplateCheckBox(object sender, EventArgs e)
        {
            // Uses the same comparison as the template branch above but ignores the use-template
            // state.
            checkBoxEmReclinical.Enabled = ((assumeFemaleCheck.Checked ? 1 : 0) == ResourceData.ReadInt32(7492));
        }
    }
}
