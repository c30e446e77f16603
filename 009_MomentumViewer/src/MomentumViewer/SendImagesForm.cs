/*
 * Dialog that collects either an e-mail address or a mobile phone number, chosen by two radio
 * buttons. A caller constructs it, may call SetValues to seed the last-used entries and the
 * starting choice, then shows it; each radio switch swaps the help label and restores that kind's
 * seeded text. On closing, IsEmailAddress follows the checked radio and, for one dialog result
 * read from EmbeddedData, the entry is validated, with the close cancelled and a message shown on
 * failure. Value holds the text box contents once the form has closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
	public class SendImagesForm : Form
	{
		private IContainer components;
		private Button buttonSend;
		private Button buttonCancel;
		private TextBox textboxValue;
		private Label labelHelpText;
		private RadioButton radioEmail;
		private RadioButton radioMobilePhone;
		/// <summary>
		/// Reassigned in the constructor, SetValues and OnClosing, so read it after the dialog
		/// closes.
		/// </summary>
		public bool IsEmailAddress;

		/// <summary>
		/// Filled only by OnFormClosed, so it stays empty until the form has closed.
		/// </summary>
		public string Value;

		/// <summary>
		/// Kept so each radio switch restores its own last-used entry rather than the other kind's
		/// text.
		/// </summary>
		private string sInitialEmailValue;

		private string sInitialMobilePhoneValue;

		private const string sEMAIL_PROMPT = "Enter an E-Mail address:";

		private const string sMOBILE_PHONE_PROMPT = "Enter a mobile phone number in this format: 123-456-7890 (dashes are optional):";

		public SendImagesForm()
		{
			IsEmailAddress = EmbeddedData.ReadInt(5408) != 0;
			Value = string.Empty;
			sInitialEmailValue = string.Empty;
			sInitialMobilePhoneValue = string.Empty;
			InitializeComponent();
			LoadIcon();
		}

		private void LoadIcon()
		{
			// If the named resource is absent the stream is null and the form keeps its default
			// icon.
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable.ReadString(850));
			if (stream != null)
			{
				Icon value = new Icon(stream);
				Icon = value;
			}
		}

		/// <summary>
		/// Writes to controls made by InitializeComponent, so call it after construction; setting
		/// Checked here also raises the CheckedChanged handlers.
		/// </summary>
		public void SetValues(bool bEmail, string strLastUsedEmail, string strLastUsedPhone, bool bEmailDisabled)
		{
			sInitialEmailValue = strLastUsedEmail;
			sInitialMobilePhoneValue = strLastUsedPhone;
			radioEmail.Enabled = (bEmailDisabled ? 1 : 0) == EmbeddedData.ReadInt(4972);
			if (bEmail && !bEmailDisabled)
			{
				radioEmail.Checked = EmbeddedData.ReadInt(4976) != 0;
				IsEmailAddress = EmbeddedData.ReadInt(4980) != 0;
				labelHelpText.Text = StringTable.ReadString(8648);
				textboxValue.Text = sInitialEmailValue;
			}
			else
			{
				radioMobilePhone.Checked = EmbeddedData.ReadInt(4984) != 0;
				IsEmailAddress = EmbeddedData.ReadInt(4988) != 0;
				labelHelpText.Text = StringTable.ReadString(8697);
				textboxValue.Text = sInitialMobilePhoneValue;
			}
		}

		/// <summary>
		/// CheckedChanged fires on any change of checked state, so text typed before a switch is
		/// replaced by the stored value.
		/// </summary>
		private void OnEnterValue(object sender, EventArgs e)
		{
			labelHelpText.Text = StringTable.ReadString(8648);
			textboxValue.Text = sInitialEmailValue;
			textboxValue.Focus();
		}

		private void OnEnterMobilePhone(object sender, EventArgs e)
		{
			labelHelpText.Text = StringTable.ReadString(8697);
			textboxValue.Text = sInitialMobilePhoneValue;
			textboxValue.Focus();
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Setting DialogResult closes a modally shown form, which runs OnClosing and its
			// validation.
			if ((int)e.KeyCode == EmbeddedData.ReadInt(4992))
			{
				DialogResult = (DialogResult)EmbeddedData.ReadInt(4996);
			}
		}

		private void OnFormClosed(object sender, FormClosedEventArgs e)
		{
			// FormClosed follows only a FormClosing that was not cancelled, so a rejected entry
			// never reaches Value.
			Value = textboxValue.Text;
		}

		private bool ValidEmailAddress(string strEmailAddress)
		{
			// Trimmed, non-empty input passes only if two characters from EmbeddedData occur past
			// positions also taken from there.
			string text = strEmailAddress.Trim();
			if (!string.IsNullOrEmpty(text) && text.IndexOf((char)EmbeddedData.ReadInt(5000)) > EmbeddedData.ReadInt(5004) && text.IndexOf((char)EmbeddedData.ReadInt(5008)) > EmbeddedData.ReadInt(5012))
			{
				return EmbeddedData.ReadInt(5016) != 0;
			}
			return EmbeddedData.ReadInt(5020) != 0;
		}

		private bool ValidMobileNumber(string strMobileNumber)
		{
			// The trimmed length must lie in a range from EmbeddedData; one exact length takes the
			// stricter branch of index checks.
			string text = strMobileNumber.Trim();
			if (!string.IsNullOrEmpty(text) && text.Length >= EmbeddedData.ReadInt(5024) && text.Length <= EmbeddedData.ReadInt(5028))
			{
				if (text.Length == EmbeddedData.ReadInt(5032))
				{
					if (text.IndexOf((char)EmbeddedData.ReadInt(5036)) < EmbeddedData.ReadInt(5040) && text.IndexOf((char)EmbeddedData.ReadInt(5044)) < EmbeddedData.ReadInt(5048) && text.IndexOf(StringTable.ReadString(8857)) < EmbeddedData.ReadInt(5052) && text.IndexOf(StringTable.ReadString(8860)) < EmbeddedData.ReadInt(5056))
					{
						return EmbeddedData.ReadInt(5060) != 0;
					}
				}
				else if (text.IndexOf((char)EmbeddedData.ReadInt(5064)) > EmbeddedData.ReadInt(5068) && text.IndexOf(StringTable.ReadString(8857)) < EmbeddedData.ReadInt(5072) && text.IndexOf(StringTable.ReadString(8860)) < EmbeddedData.ReadInt(5076))
				{
					return EmbeddedData.ReadInt(5080) != 0;
				}
			}
			return EmbeddedData.ReadInt(5084) != 0;
		}

		/// <summary>
		/// Validation runs only when DialogResult equals the stored value; other results close
		/// unchecked but still update IsEmailAddress.
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			if (radioEmail.Checked)
			{
				IsEmailAddress = EmbeddedData.ReadInt(5088) != 0;
				if ((int)DialogResult == EmbeddedData.ReadInt(5092) && !ValidEmailAddress(textboxValue.Text))
				{
					e.Cancel = EmbeddedData.ReadInt(5096) != 0;
					MessageBox.Show(StringTable.ReadString(8863));
				}
			}
			else
			{
				IsEmailAddress = EmbeddedData.ReadInt(5100) != 0;
				if ((int)DialogResult == EmbeddedData.ReadInt(5104) && !ValidMobileNumber(textboxValue.Text))
				{
					e.Cancel = EmbeddedData.ReadInt(5108) != 0;
					MessageBox.Show(StringTable.ReadString(8936));
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fonts, positions, sizes, texts and enum values all come from EmbeddedData and
		/// StringTable; the handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			buttonSend = new Button();
			buttonCancel = new Button();
			textboxValue = new TextBox();
			labelHelpText = new Label();
			radioEmail = new RadioButton();
			radioMobilePhone = new RadioButton();
			SuspendLayout();
			buttonSend.DialogResult = (DialogResult)EmbeddedData.ReadInt(5112);
			buttonSend.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5116), (FontStyle)EmbeddedData.ReadInt(5120), (GraphicsUnit)EmbeddedData.ReadInt(5124), (byte)EmbeddedData.ReadInt(5128));
			buttonSend.Location = new Point(EmbeddedData.ReadInt(5132), EmbeddedData.ReadInt(5136));
			buttonSend.Name = StringTable.ReadString(4483);
			buttonSend.Size = new Size(EmbeddedData.ReadInt(5140), EmbeddedData.ReadInt(5144));
			buttonSend.TabIndex = EmbeddedData.ReadInt(5148);
			buttonSend.Text = StringTable.ReadString(9120);
			buttonSend.UseVisualStyleBackColor = EmbeddedData.ReadInt(5152) != 0;
			buttonCancel.DialogResult = (DialogResult)EmbeddedData.ReadInt(5156);
			buttonCancel.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5160), (FontStyle)EmbeddedData.ReadInt(5164), (GraphicsUnit)EmbeddedData.ReadInt(5168), (byte)EmbeddedData.ReadInt(5172));
			buttonCancel.Location = new Point(EmbeddedData.ReadInt(5176), EmbeddedData.ReadInt(5180));
			buttonCancel.Name = StringTable.ReadString(1048);
			buttonCancel.Size = new Size(EmbeddedData.ReadInt(5184), EmbeddedData.ReadInt(5188));
			buttonCancel.TabIndex = EmbeddedData.ReadInt(5192);
			buttonCancel.Text = StringTable.ReadString(2766);
			buttonCancel.UseVisualStyleBackColor = EmbeddedData.ReadInt(5196) != 0;
			textboxValue.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5200), (FontStyle)EmbeddedData.ReadInt(5204), (GraphicsUnit)EmbeddedData.ReadInt(5208), (byte)EmbeddedData.ReadInt(5212));
			textboxValue.Location = new Point(EmbeddedData.ReadInt(5216), EmbeddedData.ReadInt(5220));
			textboxValue.Name = StringTable.ReadString(9135);
			textboxValue.Size = new Size(EmbeddedData.ReadInt(5224), EmbeddedData.ReadInt(5228));
			textboxValue.TabIndex = EmbeddedData.ReadInt(5232);
			textboxValue.KeyDown += new KeyEventHandler(OnKeyDown);
			labelHelpText.AutoSize = EmbeddedData.ReadInt(5236) != 0;
			labelHelpText.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5240), (FontStyle)EmbeddedData.ReadInt(5244), (GraphicsUnit)EmbeddedData.ReadInt(5248), (byte)EmbeddedData.ReadInt(5252));
			labelHelpText.Location = new Point(EmbeddedData.ReadInt(5256), EmbeddedData.ReadInt(5260));
			labelHelpText.Name = StringTable.ReadString(9160);
			labelHelpText.Size = new Size(EmbeddedData.ReadInt(5264), EmbeddedData.ReadInt(5268));
			labelHelpText.TabIndex = EmbeddedData.ReadInt(5272);
			labelHelpText.Text = StringTable.ReadString(9187);
			radioEmail.AutoSize = EmbeddedData.ReadInt(5276) != 0;
			radioEmail.Checked = EmbeddedData.ReadInt(5280) != 0;
			radioEmail.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5284), (FontStyle)EmbeddedData.ReadInt(5288), (GraphicsUnit)EmbeddedData.ReadInt(5292), (byte)EmbeddedData.ReadInt(5296));
			radioEmail.Location = new Point(EmbeddedData.ReadInt(5300), EmbeddedData.ReadInt(5304));
			radioEmail.Name = StringTable.ReadString(9204);
			radioEmail.Size = new Size(EmbeddedData.ReadInt(5308), EmbeddedData.ReadInt(5312));
			radioEmail.TabIndex = EmbeddedData.ReadInt(5316);
			radioEmail.TabStop = EmbeddedData.ReadInt(5320) != 0;
			radioEmail.Text = StringTable.ReadString(9237);
			radioEmail.UseVisualStyleBackColor = EmbeddedData.ReadInt(5324) != 0;
			radioEmail.CheckedChanged += new EventHandler(OnEnterValue);
			radioMobilePhone.AutoSize = EmbeddedData.ReadInt(5328) != 0;
			radioMobilePhone.Font = new Font(StringTable.ReadString(5342), EmbeddedData.ReadFloat(5332), (FontStyle)EmbeddedData.ReadInt(5336), (GraphicsUnit)EmbeddedData.ReadInt(5340), (byte)EmbeddedData.ReadInt(5344));
			radioMobilePhone.Location = new Point(EmbeddedData.ReadInt(5348), EmbeddedData.ReadInt(5352));
			radioMobilePhone.Name = StringTable.ReadString(9250);
			radioMobilePhone.Size = new Size(EmbeddedData.ReadInt(5356), EmbeddedData.ReadInt(5360));
			radioMobilePhone.TabIndex = EmbeddedData.ReadInt(5364);
			radioMobilePhone.Text = StringTable.ReadString(9281);
			radioMobilePhone.UseVisualStyleBackColor = EmbeddedData.ReadInt(5368) != 0;
			radioMobilePhone.CheckedChanged += new EventHandler(OnEnterMobilePhone);
			AutoScaleDimensions = new SizeF(EmbeddedData.ReadFloat(5372), EmbeddedData.ReadFloat(5376));
			AutoScaleMode = (AutoScaleMode)EmbeddedData.ReadInt(5380);
			ClientSize = new Size(EmbeddedData.ReadInt(5384), EmbeddedData.ReadInt(5388));
			Controls.Add(radioMobilePhone);
			Controls.Add(radioEmail);
			Controls.Add(buttonSend);
			Controls.Add(buttonCancel);
			Controls.Add(textboxValue);
			Controls.Add(labelHelpText);
			MaximizeBox = EmbeddedData.ReadInt(5392) != 0;
			MinimizeBox = EmbeddedData.ReadInt(5396) != 0;
			Name = StringTable.ReadString(9302);
			StartPosition = (FormStartPosition)EmbeddedData.ReadInt(5400);
			Text = StringTable.ReadString(9331);
			FormClosing += new FormClosingEventHandler(OnClosing);
			FormClosed += new FormClosedEventHandler(OnFormClosed);
			KeyPreview = EmbeddedData.ReadInt(5404) != 0;
			ResumeLayout();
		}
	}
}
