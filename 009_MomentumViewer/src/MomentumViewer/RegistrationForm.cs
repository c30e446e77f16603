/*
 * A license activation dialog that collects site and product details, shows the machine code once
 * every required field is filled, and submits a registration request through RegWriter.DoRegWrite.
 * Editing any input runs ValidateInput, which enables Activate and fills the machine-code box only
 * when all eight required fields are non-empty after StripNonRegChars; Notes is optional. Activate
 * cleans the fields, saves them to the request-fields file through SaveRegFields, and then tries
 * the write. The constructor reloads that file through LoadRegItems, so earlier entries come back.
 * If the write fails, a text version of the request, including the machine code, is put on the
 * clipboard.
 */
#pragma warning disable 1591

namespace MomentumViewer
{
	using System.IO;
	using System.Collections.Generic;
	using System;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using PelvoNo;
	using PelvoNo.Licensing;

	public class RegistrationForm : Form
	{
		public bool bTrialMode = false;
		public bool bDontExit = false;

		/// <summary>
		/// InitializeComponent must run first: it creates the controls and attaches their
		/// TextChanged handlers. The fields LoadRegItems fills later then pass through
		/// ValidateInput and can enable Activate straight away.
		/// </summary>
		public RegistrationForm()
		{
			InitializeComponent();
			SetRegIcon();
			LoadRegItems();
		}

		private void SetRegIcon()
		{
			// GetManifestResourceStream returns null when no resource has this exact manifest
			// name, and the form then keeps its default icon.
			System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Momentum.ico");
			if (iconStream != null)
			{
				Icon icon = new Icon(iconStream);
				this.Icon = icon;
			}
		}

		private void InputKeyPress(object sender, EventArgs e)
		{
			ValidateInput();
		}

		private void InputKeyDown(object sender, KeyEventArgs e)
		{
		}

		/// <summary>
		/// Requires a non-empty result from StripNonRegChars for each of the five text boxes and
		/// the three combo boxes. Notes is not checked. The machine code is shown only while the
		/// input is valid, and ButtonActivateClicked uses an empty machine-code box as its signal
		/// to do nothing.
		/// </summary>
		private void ValidateInput()
		{
			bool validInput =
				textBoxDistrict.Text.StripNonRegChars().Length > 0 &&
				textBoxFacilityID.Text.StripNonRegChars().Length > 0 &&
				textBoxBuildingNumber.Text.StripNonRegChars().Length > 0 &&
				textBoxLocationID.Text.StripNonRegChars().Length > 0 &&
				textBoxSystemID.Text.StripNonRegChars().Length > 0 &&
				comboBoxProductName.Text.StripNonRegChars().Length > 0 &&
				comboBoxAccountType.Text.StripNonRegChars().Length > 0 &&
				comboBoxModule.Text.StripNonRegChars().Length > 0;

			buttonActivate.Enabled = validInput;
			if(buttonActivate.Enabled)
			{
				textBoxMachine.Text = CryptoLicenseTools.CryptoLicenseMachineCode;
			} 
			else
			{
				textBoxMachine.Text = string.Empty;
			}
		}

		/// <summary>
		/// Keeps letters, digits, whitespace and the characters - _ . / from the StripNonRegChars
		/// result. For example, if StripNonRegChars returned "Bldg #4/B", the filter would return
		/// "Bldg 4/B".
		/// </summary>
		private string CleanFieldText(string orig)
		{
			var str = orig.StripNonRegChars();
			var chars = str.Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || (c == '-') || (c == '_') || (c == '.') || (c == '/'));
			return new string(chars.ToArray());
		}

		private void ButtonActivateClicked(object sender, EventArgs e)
		{

			// The machine-code box is empty whenever ValidateInput found a required field blank,
			// so a click in that state does nothing.
			if (string.IsNullOrEmpty(textBoxMachine.Text))
			{
				return;
			}

			// Each assignment raises TextChanged, so ValidateInput runs again against the cleaned
			// values before the request is saved and sent.
			textBoxDistrict.Text = CleanFieldText(textBoxDistrict.Text);
			textBoxFacilityID.Text = CleanFieldText(textBoxFacilityID.Text);
			textBoxBuildingNumber.Text = CleanFieldText(textBoxBuildingNumber.Text);
			textBoxLocationID.Text = CleanFieldText(textBoxLocationID.Text);
			textBoxSystemID.Text = CleanFieldText(textBoxSystemID.Text);
			comboBoxProductName.Text = CleanFieldText(comboBoxProductName.Text);
			comboBoxAccountType.Text = CleanFieldText(comboBoxAccountType.Text);
			comboBoxModule.Text = CleanFieldText(comboBoxModule.Text);
			textBoxNotes.Text = CleanFieldText(textBoxNotes.Text);
			SaveRegFields();

			bool regRequestSuccess = false;
			// Set after the first failed write. Later clicks skip DoRegWrite and only rebuild the
			// clipboard text.
			if (!reqRegistered)
			{
				try
				{
					// Facility ID comes before District here, which is the reverse of the
					// on-screen order. Any exception leaves regRequestSuccess false, so the
					// failure path below runs.
					regRequestSuccess = RegWriter.DoRegWrite(
						textBoxFacilityID.Text, textBoxDistrict.Text,
						textBoxBuildingNumber.Text, textBoxLocationID.Text,
						textBoxSystemID.Text, comboBoxProductName.Text,
						comboBoxAccountType.Text, comboBoxModule.Text,
						textBoxNotes.Text);
				}
				catch (Exception WriteError)
				{
					if (Properties.Settings.Default.ShowDebugInfo)
					{
						DialogResult dResult = MessageBox.Show("DEBUG INFO:\r\n" + WriteError.Message);
					}
				}
			}

			if (regRequestSuccess)
			{
				DialogResult cResult = MessageBox.Show("Registration Complete." + Environment.NewLine + Environment.NewLine + "Please restart the app.");
				Close();
				return;
			}

			// Runs on the first failure only: it shows the error, sets the flag and relabels the
			// button.
			if (!reqRegistered)
			{
				DialogResult pResult = MessageBox.Show("Error registering!");
				reqRegistered = true;
				buttonActivate.Text = "Close";
			}

			// Builds the request text for the clipboard. With District "12" and Facility "34", the
			// second line is "12.34", followed by one labelled line per field and then the machine
			// code.
			string request = "Request Registration failed!";
			string[] req = new string[6];
			req[0] = request;
			req[1] = Environment.NewLine;
			req[2] = textBoxDistrict.Text;
			req[3] = ".";
			req[4] = textBoxFacilityID.Text;
			req[5] = Environment.NewLine;
			request = string.Concat(req);
			request = string.Concat(request, "Building: ", textBoxBuildingNumber.Text, Environment.NewLine);
			request = string.Concat(request, "Location: ", textBoxLocationID.Text, Environment.NewLine);
			request = string.Concat(request, "System: ", textBoxSystemID.Text, Environment.NewLine);
			request = string.Concat(request, "Product: ", comboBoxProductName.Text, Environment.NewLine);
			request = string.Concat(request, "Account Type: ", comboBoxAccountType.Text, Environment.NewLine);
			request = string.Concat(request, "Module: ", comboBoxModule.Text, Environment.NewLine);
			request = string.Concat(request, "Notes: ", textBoxNotes.Text, Environment.NewLine);
			string[] mailto = new string[5];
			mailto[0] = request;
			mailto[1] = Environment.NewLine;
			mailto[2] = "Machine Code:";
			mailto[3] = Environment.NewLine;
			mailto[4] = textBoxMachine.Text;
			request = string.Concat(mailto);
			Clipboard.Clear();
			Clipboard.SetText(request);
		}

		private void RegistrationFormShown(object sender, EventArgs e)
		{
			// Handles pending window messages so the dialog is fully painted before Activate
			// brings it to the front.
			Application.DoEvents();
			Activate();
		}

		private void ValidationTimerTick(object sender, EventArgs e)
		{
			validationTimer.Stop();
		}

		/// <summary>
		/// Writes one Key=Value line per field. The keys are the ones LoadRegItems looks for. An
		/// existing file is deleted first, so the new file holds only these nine lines.
		/// </summary>
		private void SaveRegFields()
		{
			List<string> regFields = new List<string>();
			regFields.Add("District=" + textBoxDistrict.Text.StripNonRegChars());
			regFields.Add("Facility=" + textBoxFacilityID.Text.StripNonRegChars());
			regFields.Add("Building=" + textBoxBuildingNumber.Text.StripNonRegChars());
			regFields.Add("Location=" + textBoxLocationID.Text.StripNonRegChars());
			regFields.Add("System=" + textBoxSystemID.Text.StripNonRegChars());
			regFields.Add("Product=" + comboBoxProductName.Text.StripNonRegChars());
			regFields.Add("AccountType=" + comboBoxAccountType.Text.StripNonRegChars());
			regFields.Add("Module=" + comboBoxModule.Text.StripNonRegChars());
			regFields.Add("Notes=" + textBoxNotes.Text.StripNonRegChars());
			try
			{
				if (File.Exists(CryptoLicenseTools.CryptoLicenseRequestFieldsFile))
				{
					File.Delete(CryptoLicenseTools.CryptoLicenseRequestFieldsFile);
				}
				File.WriteAllLines(CryptoLicenseTools.CryptoLicenseRequestFieldsFile, regFields);

				string systemId = textBoxSystemID.Text.StripNonRegChars();
				if (!string.IsNullOrEmpty(systemId))
				{
					string systemName = Properties.Settings.Default.SystemName;
					if (!string.IsNullOrEmpty(systemName))
					{
						systemName = systemName.Trim();
					}
					// A setting that is missing, only whitespace, or equal to the placeholder
					// "SYSTEM" after trimming is replaced with the system ID. A name the user set
					// themselves is kept.
					if (string.IsNullOrEmpty(systemName) || systemName == "SYSTEM")
					{
						Properties.Settings.Default.SystemName = systemId;
					}

					string siteName = Properties.Settings.Default.SiteName;
					if (!string.IsNullOrEmpty(siteName))
					{
						siteName = siteName.Trim();
					}
					// SiteName follows the same rule with the "SITE" placeholder, and is also set
					// from the system ID.
					if (string.IsNullOrEmpty(siteName) || siteName == "SITE")
					{
						Properties.Settings.Default.SiteName = systemId;
					}
				}
			}
			catch (Exception SaveError)
			{
				// Any failure in the delete, the write or the settings update shows the error
				// together with the file path, and the form stays open.
				MessageBox.Show(SaveError.Message + ": " + CryptoLicenseTools.CryptoLicenseRequestFieldsFile);
			}
		}

		// Load LastReg if present
		private void LoadRegItems()
		{
			Dictionary<string, string> regFields = null;
			if (File.Exists(CryptoLicenseTools.CryptoLicenseRequestFieldsFile))
			{
				try
				{
					KeyValueFile.Load(CryptoLicenseTools.CryptoLicenseRequestFieldsFile, ref regFields);
					// Only keys found in the file are applied. Any field without a key keeps its
					// empty designer value.
					if (regFields.ContainsKey("District"))
					{
						textBoxDistrict.Text = regFields["District"];
					}
					if (regFields.ContainsKey("Facility"))
					{
						textBoxFacilityID.Text = regFields["Facility"];
					}
					if (regFields.ContainsKey("Building"))
					{
						textBoxBuildingNumber.Text = regFields["Building"];
					}
					if (regFields.ContainsKey("System"))
					{
						textBoxSystemID.Text = regFields["System"];
					}
					if (regFields.ContainsKey("Location"))
					{
						textBoxLocationID.Text = regFields["Location"];
					}
					if (regFields.ContainsKey("Product"))
					{
						comboBoxProductName.Text = regFields["Product"];
					}
					if (regFields.ContainsKey("AccountType"))
					{
						comboBoxAccountType.Text = regFields["AccountType"];
					}
					if (regFields.ContainsKey("Module"))
					{
						comboBoxModule.Text = regFields["Module"];
					}
					if (regFields.ContainsKey("Notes"))
					{
						textBoxNotes.Text = regFields["Notes"];
					}
				}
				catch (Exception LoadError)
				{
					DialogResult lResult = MessageBox.Show(LoadError.Message + ": " + CryptoLicenseTools.CryptoLicenseRequestFieldsFile);
				}
			}
		}

		/// <summary>
		/// Rebuilds the Module list for the chosen account type: Customer 2 options, Reseller 7,
		/// Landlord 24, Field Engineer 16, Demo 12, Training 4, Other 6. An unmatched type leaves
		/// the list empty.
		/// </summary>
		private void comboBoxAccountType_SelectedIndexChanged(object sender, EventArgs e)
		{
			string accountType = comboBoxAccountType.Text.Trim();
			List<string> modules = new List<string>();
			switch (accountType)
			{
				case "Customer":
					modules.Add("Option 1");
					modules.Add("Option 2");
					break;
				case "Reseller":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					modules.Add("Option 5");
					modules.Add("Option 6");
					modules.Add("Option 7");
					break;
				case "Landlord":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					modules.Add("Option 5");
					modules.Add("Option 6");
					modules.Add("Option 7");
					modules.Add("Option 8");
					modules.Add("Option 9");
					modules.Add("Option 10");
					modules.Add("Option 11");
					modules.Add("Option 12");
					modules.Add("Option 13");
					modules.Add("Option 14");
					modules.Add("Option 15");
					modules.Add("Option 16");
					modules.Add("Option 17");
					modules.Add("Option 18");
					modules.Add("Option 19");
					modules.Add("Option 20");
					modules.Add("Option 21");
					modules.Add("Option 22");
					modules.Add("Option 23");
					modules.Add("Option 24");
					break;
				case "Field Engineer":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					modules.Add("Option 5");
					modules.Add("Option 6");
					modules.Add("Option 7");
					modules.Add("Option 8");
					modules.Add("Option 9");
					modules.Add("Option 10");
					modules.Add("Option 11");
					modules.Add("Option 12");
					modules.Add("Option 13");
					modules.Add("Option 14");
					modules.Add("Option 15");
					modules.Add("Option 16");
					break;
				case "Demo":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					modules.Add("Option 5");
					modules.Add("Option 6");
					modules.Add("Option 7");
					modules.Add("Option 8");
					modules.Add("Option 9");
					modules.Add("Option 10");
					modules.Add("Option 11");
					modules.Add("Option 12");
					break;
				case "Training":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					break;
				case "Other":
					modules.Add("Option 1");
					modules.Add("Option 2");
					modules.Add("Option 3");
					modules.Add("Option 4");
					modules.Add("Option 5");
					modules.Add("Option 6");
					break;
			}
			comboBoxModule.Items.Clear();
			var mbItems = comboBoxModule.Items;
			object[] moduleItems = modules.ToArray();
			mbItems.AddRange(moduleItems);
			// Clearing the module means the old choice cannot outlive a type change. ValidateInput
			// then disables Activate until a module is picked.
			comboBoxModule.Text = string.Empty;
			ValidateInput();
		}

		private void RegistrationFormLoad(object sender, EventArgs e)
		{
		}

		private void RegModeCancel(object sender, KeyEventArgs e)
		{
			// KeyPreview is set on the form, so Escape reaches this handler even when a child
			// control has focus. Setting DialogResult closes a form that is shown modally.
			if (e.KeyCode == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxDistrict = new System.Windows.Forms.TextBox();
			this.textBoxSystemID = new System.Windows.Forms.TextBox();
			this.textBoxNotes = new System.Windows.Forms.TextBox();
			this.textBoxMachine = new System.Windows.Forms.TextBox();
			this.buttonActivate = new System.Windows.Forms.Button();
			this.validationTimer = new System.Windows.Forms.Timer(this.components);
			this.textBoxFacilityID = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.textBoxBuildingNumber = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxLocationID = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.comboBoxProductName = new System.Windows.Forms.ComboBox();
			this.comboBoxAccountType = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.comboBoxModule = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Reg District ID Number";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 168);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(81, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Reg DSI System";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 275);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 13);
			this.label3.TabIndex = 16;
			this.label3.Text = "Notes";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 301);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(109, 13);
			this.label4.TabIndex = 18;
			this.label4.Text = "Reg Machine ID Lock";
			// 
			// textBoxDistrict
			// 
			this.textBoxDistrict.Location = new System.Drawing.Point(170, 60);
			this.textBoxDistrict.Name = "textBoxDistrict";
			this.textBoxDistrict.Size = new System.Drawing.Size(210, 20);
			this.textBoxDistrict.TabIndex = 1;
			this.textBoxDistrict.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxDistrict.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// textBoxSystemID
			// 
			this.textBoxSystemID.Location = new System.Drawing.Point(170, 164);
			this.textBoxSystemID.Name = "textBoxSystemID";
			this.textBoxSystemID.Size = new System.Drawing.Size(210, 20);
			this.textBoxSystemID.TabIndex = 9;
			this.textBoxSystemID.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxSystemID.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// textBoxNotes
			// 
			this.textBoxNotes.Location = new System.Drawing.Point(170, 271);
			this.textBoxNotes.Name = "textBoxNotes";
			this.textBoxNotes.Size = new System.Drawing.Size(210, 20);
			this.textBoxNotes.TabIndex = 17;
			this.textBoxNotes.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxNotes.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// textBoxMachine
			// 
			this.textBoxMachine.Location = new System.Drawing.Point(170, 297);
			this.textBoxMachine.ReadOnly = true;
			this.textBoxMachine.Name = "textBoxMachine";
			this.textBoxMachine.TabStop = false;
			this.textBoxMachine.Size = new System.Drawing.Size(210, 20);
			this.textBoxMachine.TabIndex = 19;
			this.textBoxMachine.TextChanged += new System.EventHandler(InputKeyPress);
			// 
			// buttonActivate
			// 
			this.buttonActivate.Enabled = false;
			this.buttonActivate.Location = new System.Drawing.Point(305, 330);
			this.buttonActivate.Name = "buttonActivate";
			this.buttonActivate.Size = new System.Drawing.Size(75, 23);
			this.buttonActivate.TabIndex = 20;
			this.buttonActivate.Text = "Activate";
			this.buttonActivate.UseVisualStyleBackColor = true;
			this.buttonActivate.Click += new System.EventHandler(ButtonActivateClicked);
			// 
			// validationTimer
			// 
			this.validationTimer.Interval = 1000;
			this.validationTimer.Tick += new System.EventHandler(ValidationTimerTick);
			// 
			// textBoxFacilityID
			// 
			this.textBoxFacilityID.Location = new System.Drawing.Point(170, 86);
			this.textBoxFacilityID.Name = "textBoxFacilityID";
			this.textBoxFacilityID.Size = new System.Drawing.Size(210, 20);
			this.textBoxFacilityID.TabIndex = 3;
			this.textBoxFacilityID.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxFacilityID.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 90);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(102, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "Reg Facility Number";
			// 
			// textBoxBuildingNumber
			// 
			this.textBoxBuildingNumber.Location = new System.Drawing.Point(170, 112);
			this.textBoxBuildingNumber.Name = "textBoxBuildingNumber";
			this.textBoxBuildingNumber.Size = new System.Drawing.Size(210, 20);
			this.textBoxBuildingNumber.TabIndex = 5;
			this.textBoxBuildingNumber.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxBuildingNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 116);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(141, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "Reg Studio/Building Number";
			// 
			// textBoxLocationID
			// 
			this.textBoxLocationID.Location = new System.Drawing.Point(170, 138);
			this.textBoxLocationID.Name = "textBoxLocationID";
			this.textBoxLocationID.Size = new System.Drawing.Size(210, 20);
			this.textBoxLocationID.TabIndex = 7;
			this.textBoxLocationID.TextChanged += new System.EventHandler(InputKeyPress);
			this.textBoxLocationID.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 142);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(70, 13);
			this.label7.TabIndex = 6;
			this.label7.Text = "Reg Location";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 193);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(22, 13);
			this.label8.TabIndex = 10;
			this.label8.Text = "DSI";
			// 
			// comboBoxProductName
			// 
			this.comboBoxProductName.FormattingEnabled = true;
			this.comboBoxProductName.Items.AddRange(new object[] {
            "Product 1",
            "Product 2",
            "Product 3",
            "Product 4",
            "Product 5",
            "Product 6",
            "Product 7",
            "Product 8",
            "Product 9",
            "Product 10",
            "Product 11",
            "Product 12",
            "Product 13",
            "Product 14",
            "Product 15",
            "Product 16",
            "Product 17",
            "Product 18",
            "Product 19",
            "Product 20",
            "Product 21",
            "Product 22"});
			this.comboBoxProductName.Location = new System.Drawing.Point(170, 190);
			this.comboBoxProductName.Name = "comboBoxProductName";
			this.comboBoxProductName.Size = new System.Drawing.Size(210, 21);
			this.comboBoxProductName.TabIndex = 11;
			this.comboBoxProductName.SelectedIndexChanged += new System.EventHandler(InputKeyPress);
			this.comboBoxProductName.TextChanged += new System.EventHandler(InputKeyPress);
			this.comboBoxProductName.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// comboBoxAccountType
			// 
			this.comboBoxAccountType.FormattingEnabled = true;
			this.comboBoxAccountType.Items.AddRange(new object[] {
            "Customer",
            "Reseller",
            "Landlord",
            "Field Engineer",
            "Demo",
            "Training",
            "Other"});
			this.comboBoxAccountType.Location = new System.Drawing.Point(170, 217);
			this.comboBoxAccountType.Name = "comboBoxAccountType";
			this.comboBoxAccountType.Size = new System.Drawing.Size(210, 21);
			this.comboBoxAccountType.TabIndex = 13;
			this.comboBoxAccountType.SelectedIndexChanged += new System.EventHandler(comboBoxAccountType_SelectedIndexChanged);
			this.comboBoxAccountType.TextChanged += new System.EventHandler(InputKeyPress);
			this.comboBoxAccountType.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 220);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(91, 13);
			this.label9.TabIndex = 12;
			this.label9.Text = "Reg Account Type";
			// 
			// comboBoxModule
			// 
			this.comboBoxModule.FormattingEnabled = true;
			this.comboBoxModule.Location = new System.Drawing.Point(170, 244);
			this.comboBoxModule.Name = "comboBoxModule";
			this.comboBoxModule.Size = new System.Drawing.Size(210, 21);
			this.comboBoxModule.TabIndex = 15;
			this.comboBoxModule.SelectedIndexChanged += new System.EventHandler(InputKeyPress);
			this.comboBoxModule.TextChanged += new System.EventHandler(InputKeyPress);
			this.comboBoxModule.KeyDown += new System.Windows.Forms.KeyEventHandler(InputKeyDown);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(12, 247);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(104, 13);
			this.label10.TabIndex = 14;
			this.label10.Text = "Reg Product Module";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(12, 9);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(368, 42);
			this.label11.TabIndex = 21;
			this.label11.Text = "Reg Request Help Response";
			// 
			// RegistrationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(392, 365);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.comboBoxModule);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.comboBoxAccountType);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.comboBoxProductName);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.textBoxLocationID);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.textBoxBuildingNumber);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.textBoxFacilityID);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.buttonActivate);
			this.Controls.Add(this.textBoxMachine);
			this.Controls.Add(this.textBoxNotes);
			this.Controls.Add(this.textBoxSystemID);
			this.Controls.Add(this.textBoxDistrict);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistrationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "License Activation";
			this.Shown += new System.EventHandler(RegistrationFormShown);
			this.Load += new System.EventHandler(RegistrationFormLoad);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(RegModeCancel);
			this.KeyPreview = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// False until the first failed registration attempt. From then on the form only recopies
		/// the request text.
		/// </summary>
		private bool reqRegistered;
		/// <summary>
		/// Owns the validation timer, and is disposed with the form in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxDistrict;
		private System.Windows.Forms.TextBox textBoxSystemID;
		private System.Windows.Forms.TextBox textBoxNotes;
		/// <summary>
		/// Read-only. It holds the machine code only while the inputs are valid, and an empty value
		/// blocks activation.
		/// </summary>
		private System.Windows.Forms.TextBox textBoxMachine;
		private System.Windows.Forms.Button buttonActivate;
		private System.Windows.Forms.Timer validationTimer;
		private System.Windows.Forms.TextBox textBoxFacilityID;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBoxBuildingNumber;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBoxLocationID;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
    private System.Windows.Forms.ComboBox comboBoxProductName;
    private System.Windows.Forms.ComboBox comboBoxAccountType;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.ComboBox comboBoxModule;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label11;
  }
}
