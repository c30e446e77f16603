/*
 * Handles the settings dialog's buttons and control events. On OK or Enter, LoadSettings2 rejects
 * equal field and person-name delimiters; otherwise it copies every control into the m_ fields,
 * and only then does the dialog close with OK. Apply runs SaveSettings, which writes fixed
 * defaults back into the controls rather than storing anything. The loadedFlag and reservedFlag
 * pair stops the two naming-preset handlers from undoing each other. OnNamingPresetChanged
 * rewrites the format text boxes from the chosen preset, and OnNamingPresetReset sets the preset
 * back to a stored index.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Helpers;

namespace MomentumControlPanel
{
	public partial class AdvancedForm:Form
	{
		private void OnOkClick(object sender, EventArgs e)
		{
			// DialogResult is set only when validation passes. On failure the message box has
			// already been shown, and the form stays open with the fields unchanged.
			if (this.LoadSettings2())
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private bool LoadSettings2()
		{
			// The texts are compared as exact strings, so delimiters that differ only in case or
			// whitespace pass. Returning here leaves every m_ field as it was, since no assignment
			// has run yet.
			if (this.fieldDelimiterTextBox.Text == this.personNameDelimiterTextBox.Text)
			{
				MessageBox.Show(string.Concat(ResourceStrings.ReadString(17393), Environment.NewLine, ResourceStrings.ReadString(17557)));
				return false;
			}
			// decimal.ToInt32 drops any fraction toward zero, so 10.7 becomes 10.
			m_GuardianInterval = decimal.ToInt32(this.guardianIntervalUpDown.Value);
			m_WatchdogEnabled = this.watchdogCheckBox.Checked;
			m_TimerInterval = decimal.ToInt32(this.timerIntervalUpDown.Value);
			m_ExportDelayInMinutes = decimal.ToInt32(this.exportDelayUpDown.Value);
			m_AutoLogoutThresholdInMinutes = decimal.ToInt32(this.autoLogoutUpDown.Value);
			m_ExportYearMonthFolders = this.yearMonthFoldersCheckBox.Checked;
			m_OverwriteExistingExports = this.overwriteExistingCheckBox.Checked;
			m_ThumbCreation = this.thumbCreationCheckBox.Checked;
			m_ThumbWidth = decimal.ToInt32(this.thumbWidthUpDown.Value);
			m_ThumbHeight = decimal.ToInt32(this.thumbHeightUpDown.Value);
			m_IgnoreArchivedFlag = this.ignoreArchivedCheckBox.Checked;
			m_IgnoreExportedFlag = this.ignoreExportedCheckBox.Checked;
			m_ExportDateFormat = this.exportDateFormatTextBox.Text;
			m_ExportTimeFormat = this.exportTimeFormatTextBox.Text;
			m_ExportedFilesFieldDelimiter = this.fieldDelimiterTextBox.Text;
			m_ExportedFilesPersonNameDelimiter = this.personNameDelimiterTextBox.Text;
			m_ExportDescFields = this.descFieldsTextBox.Text;
			// Stores the combo box's displayed text, not its index, and SaveSettings later finds
			// the entry again by that text.
			m_ExportNamingPreset = this.namingPresetComboBox.Text;
			m_UseClownPDF = this.clownPdfCheckBox.Checked;
			m_CropClinicalCine = this.cropCineCheckBox.Checked;
			m_ActivityLogPath = this.activityLogPathTextBox.Text;
			m_EnforcePasswordPolicy = this.enforcePasswordCheckBox.Checked;
			m_HidePatientInfo = this.hidePatientInfoCheckBox.Checked;
			m_DebugMode = this.debugModeCheckBox.Checked;
			m_PDFMaxFileSize = decimal.ToInt32(this.pdfMaxFileSizeUpDown.Value);
			m_WebProxyServer = this.webProxyTextBox.Text;
			m_BGRFlip = this.bgrFlipCheckBox.Checked;
			m_UseFoDicom = this.useFoDicomCheckBox.Checked;
			m_CineFrameBatchSize = decimal.ToInt32(this.cineFrameBatchUpDown.Value);
			m_ShowCineConversionProgress = this.showCineProgressCheckBox.Checked;
			return true;
		}

		private void SaveSettings()
		{
			// Each control gets a fixed default. The only m_ fields read here are the naming
			// preset and the default activity log path.
			this.guardianIntervalUpDown.Value = 60;
			this.watchdogCheckBox.Checked = true;
			// Enabled is set directly because CheckedChanged does not fire when the box was
			// already checked, so a handler on it would not run.
			this.watchdogLabel.Enabled = true;
			this.guardianIntervalUpDown.Enabled = true;
			this.timerIntervalUpDown.Value = 10;
			this.exportDelayUpDown.Value = decimal.One;
			this.autoLogoutUpDown.Value = 60;
			this.yearMonthFoldersCheckBox.Checked = true;
			this.overwriteExistingCheckBox.Checked = true;
			this.thumbCreationCheckBox.Checked = true;
			this.thumbWidthUpDown.Value = 155;
			this.thumbHeightUpDown.Value = 243;
			this.ignoreArchivedCheckBox.Checked = false;
			this.ignoreExportedCheckBox.Checked = false;

			// While loadedFlag is set, OnNamingPresetChanged and OnNamingPresetReset return at
			// once. This keeps the default texts written below and the preset selection from
			// overwriting one another.
			this.loadedFlag = true;
			this.exportDateFormatTextBox.Text = ResourceStrings.ReadString(399);
			this.exportTimeFormatTextBox.Text = ResourceStrings.ReadString(416);
			this.fieldDelimiterTextBox.Text = ResourceStrings.ReadString(429);
			this.personNameDelimiterTextBox.Text = ResourceStrings.ReadString(432);
			this.descFieldsTextBox.Text = ResourceStrings.ReadString(435);

			// Reselects the stored preset by its text. If the list lacks that text, IndexOf gives
			// -1 and the first entry is chosen instead.
			int index = this.namingPresetComboBox.Items.IndexOf(m_ExportNamingPreset);
			if (index != -1)
			{
				this.namingPresetComboBox.SelectedIndex = index;
			}
			else
			{
				this.namingPresetComboBox.SelectedIndex = 0;
			}
			this.loadedFlag = false;

			this.clownPdfCheckBox.Checked = true;
			this.cropCineCheckBox.Checked = false;
			this.activityLogPathTextBox.Text = m_DefaultActivityLogPath;
			this.enforcePasswordCheckBox.Checked = true;
			this.hidePatientInfoCheckBox.Checked = true;
			this.debugModeCheckBox.Checked = false;
			this.pdfMaxFileSizeUpDown.Value = decimal.Zero;
			this.webProxyTextBox.Text = "";
			this.bgrFlipCheckBox.Checked = false;
			this.useFoDicomCheckBox.Checked = false;
			this.cineFrameBatchUpDown.Value = decimal.Zero;
			this.showCineProgressCheckBox.Checked = true;
		}

		private void OnApplyClick(object sender, EventArgs e)
		{
			this.SaveSettings();
		}

		private void OnFormKeyDown(object sender, KeyEventArgs e)
		{
			// Enter closes with OK only after LoadSettings2 has run the delimiter check and
			// copied the controls to the fields.
			if (e.KeyCode == Keys.Enter && this.LoadSettings2())
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private void OnNamingPresetChanged(object sender, EventArgs e)
		{
			if (this.loadedFlag)
			{
				return;
			}
			// reservedFlag stays set while the text boxes are rewritten, so OnNamingPresetReset
			// returns if it is reached meanwhile.
			this.reservedFlag = true;
			// Indexes other than 0 and 1 leave the format boxes as they are, but the person-name
			// delimiter below is still reset.
			if (this.namingPresetComboBox.SelectedIndex == 0)
			{
				this.exportDateFormatTextBox.Text = ResourceStrings.ReadString(399);
				this.exportTimeFormatTextBox.Text = ResourceStrings.ReadString(416);
				this.fieldDelimiterTextBox.Text = ResourceStrings.ReadString(429);
				this.descFieldsTextBox.Text = ResourceStrings.ReadString(435);
			}
			else if (this.namingPresetComboBox.SelectedIndex == 1)
			{
				this.exportDateFormatTextBox.Text = ResourceStrings.ReadString(17715);
				this.exportTimeFormatTextBox.Text = ResourceStrings.ReadString(416);
				this.fieldDelimiterTextBox.Text = ResourceStrings.ReadString(17736);
				this.descFieldsTextBox.Text = ResourceStrings.ReadString(17739);
			}
			this.personNameDelimiterTextBox.Text = ResourceStrings.ReadString(17390);
			this.reservedFlag = false;
		}

		private void OnBrowseActivityLogClick(object sender, EventArgs e)
		{
			// A path that no longer exists is not passed to the dialog, which then opens with an
			// empty selection. Cancelling leaves the text box unchanged.
			if (Directory.Exists(this.activityLogPathTextBox.Text))
			{
				this.folderBrowserDialog.SelectedPath = this.activityLogPathTextBox.Text;
			}
			else
			{
				this.folderBrowserDialog.SelectedPath = string.Empty;
			}
			if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				this.activityLogPathTextBox.Text = this.folderBrowserDialog.SelectedPath;
			}
		}

		private void OnWatchdogEnabledChanged(object sender, EventArgs e)
		{
			this.watchdogLabel.Enabled = this.watchdogCheckBox.Checked;
			this.guardianIntervalUpDown.Enabled = this.watchdogCheckBox.Checked;
		}

		private void OnUseBgrFlipChanged(object sender, EventArgs e)
		{
			// Only checking this box does anything: it clears the other box. Unchecking changes
			// nothing, and this handler does not stop the other box from being checked afterwards.
			if (this.bgrFlipCheckBox.Checked)
			{
				if (this.useFoDicomCheckBox.Checked)
				{
					this.useFoDicomCheckBox.Checked = false;
				}
			}
		}

		private void OnDebugModeChanged(object sender, EventArgs e)
		{
			// Only visibility follows debug mode. A hidden box keeps its Checked state, and
			// LoadSettings2 still copies it.
			this.useFoDicomCheckBox.Visible = this.debugModeCheckBox.Checked;
		}

		private void OnNamingPresetReset(object sender, EventArgs e)
		{
			if (this.loadedFlag || this.reservedFlag)
			{
				return;
			}
			// Held while the index is set so that, if OnNamingPresetChanged runs from this change,
			// it returns without rewriting the text boxes.
			this.loadedFlag = true;
			this.namingPresetComboBox.SelectedIndex = ResourceData.ReadInt32(5764);
			this.loadedFlag = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components is disposed only on an explicit Dispose call, not from a finalizer.
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
