/*
 * Edits one patient study record in a dialog. LoadValues copies a PatientStudyShort into the
 * fields, the user edits them, and GetValues builds a new PatientStudyShort from the fields,
 * turning an empty birth date into DateTimePicker.MinimumDateTime. Settings read when the form is
 * built decide which fields must be filled before closing. IsNew decides whether a failed check
 * keeps the dialog open. Pressing OK runs the checks in HandleOKCancelOnFormClosing, while Cancel
 * or Escape closes without them; when IsNew is false, any edit hides OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace MomentumViewer
{
    public class EditPatientForm : Form
    {
        /// <summary>
        /// Settings read once when the form is constructed. Each Require flag turns on one
        /// empty-field check in HandleOKCancelOnFormClosing, and setting ValidateDataFields to
        /// false skips every check.
        /// </summary>
        public bool ValidateDataFields = Factory.Settings.GetBooleanSetting("Studies_View_Validate_Info", true);
        public bool AssumeFemale = Factory.Settings.GetBooleanSetting("Assume_Patient_Female_For_View_OB", true);
        /// <summary>
        /// When true, a failed check cancels the close and keeps the dialog open. When false, the
        /// dialog still closes with OK after showing the message. LoadValues reads this setting
        /// again.
        /// </summary>
        private bool IsNew = Factory.Settings.GetBooleanSetting("Study_Info_New_Study", false);
        public bool RequirePatientSex = Factory.Settings.GetBooleanSetting("Valid_Patient_Sex", true);

        public bool RequireRefPhysician = Factory.Settings.GetBooleanSetting("Studies_View_Autofill_Ref_Phys", true);
        public bool RequirePerfPhysician = Factory.Settings.GetBooleanSetting("Studies_View_Autofill_Ref_Phys", true);
        public bool RequireAccessionNum = Factory.Settings.GetBooleanSetting("Studies_View_Autofill_Ref_Phys", true);
        public bool RequireStudyDesc = Factory.Settings.GetBooleanSetting("Studies_View_Autofill_Ref_Phys", true);


        private System.ComponentModel.IContainer components;

        private Button btnOK;
        private Button btnCancel;

        private Label labelPatientMRN;
        private Label labelPatientName;
        private Label labelPatientDOB;
        private Label labelPatientSex;
        private Label labelRefPhysician;
        private Label labelPerfPhysician;
        private Label labelAccessionNumber;
        private Label labelStudyDescription;

        private TextBox tbPatientMRN;
        private TextBox tbPatientName;
        private TextBox ddPatientSex;
        private ProjectMentor.Windows.Controls.NullableDateTimePicker dateTimePatientDOB;
        private TextBox tbRefPhysician;
        private TextBox tbPerfPhysician;
        private TextBox tbAccessionNumber;
        private TextBox tbStudyDescription;

        public EditPatientForm()
        {
            InitializeComponent();
            // Stops the user from picking a date later than the moment the form was built,
            // replacing the fixed MaxDate set in InitializeComponent.
            dateTimePatientDOB.MaxDate = DateTime.Now;
        }

        public void LoadValues(PatientStudyShort patStudy)
        {
            IsNew = Factory.Settings.GetBooleanSetting("Study_Info_New_Study", false);

            tbPatientMRN.Text = patStudy.PatID;
            tbPatientName.Text = patStudy.PatName;
            // DateTime.MinValue or DateTimePicker.MinimumDateTime marks a record with no date; the
            // picker then shows its own MinDate, 1800-01-01 from the designer.
            if (patStudy.PatBirthDate != DateTime.MinValue && patStudy.PatBirthDate != DateTimePicker.MinimumDateTime)
            {
                dateTimePatientDOB.Value = patStudy.PatBirthDate;
            }
            else
            {
                dateTimePatientDOB.ResetText();
                // Puts the picker on its own MinDate as a "no date" placeholder; GetValues later
                // maps that placeholder back to MinimumDateTime.
                dateTimePatientDOB.Value = Factory.Lib.ConvertDateTime(dateTimePatientDOB.MinDate.ToShortDateString());
            }

            ddPatientSex.Text = patStudy.PatSex;
            tbRefPhysician.Text = patStudy.RefPhysician;
            tbPerfPhysician.Text = patStudy.PerfPhysician;
            tbAccessionNumber.Text = patStudy.AccessionNum;
            tbStudyDescription.Text = patStudy.StuDesc;

            IsNew = Factory.Settings.GetBooleanSetting("Study_Info_New_Study", true);

        }

        public PatientStudyShort GetValues()
        {
            DateTime serviceDate;
            // A null picker value, the picker's MinDate placeholder and DateTimePicker.MinimumDateTime
            // all come back as MinimumDateTime, so callers see one "no date" value.
            if (dateTimePatientDOB.Value != null)
            {
                DateTime enteredDate = (DateTime)dateTimePatientDOB.Value;
                // Comparing only the .Date part means MinDate at any time of day still counts as
                // the placeholder. For example, 1800-01-01 10:30 becomes MinimumDateTime.
                if (enteredDate != DateTimePicker.MinimumDateTime && enteredDate.Date != dateTimePatientDOB.MinDate.Date)
                {
                    serviceDate = enteredDate;
                }
                else
                {
                    serviceDate = DateTimePicker.MinimumDateTime;
                }

            }
            else
            {
                serviceDate = DateTimePicker.MinimumDateTime;
            }
            // Passes the fields in this order: MRN, name, date, sex, referring physician,
            // performing physician, accession number, description.
            return new PatientStudyShort(tbPatientMRN.Text, tbPatientName.Text, serviceDate, ddPatientSex.Text,
                tbRefPhysician.Text, tbPerfPhysician.Text, tbAccessionNumber.Text, tbStudyDescription.Text);
        }

        /// <summary>
        /// Runs on every close, but only closes with DialogResult OK are checked. The checks stop
        /// at the first empty or invalid field, so the user sees one message per attempt.
        /// </summary>
        private void HandleOKCancelOnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            if (ValidateDataFields == true)
            {
                if (tbPatientMRN.Text.Length == 0)
                {
                    DialogResult dialogRes = MessageBox.Show("Please type in a MRN. It may also contain Patient ID.  Check your entries also.");
                    e.Cancel = (IsNew == true);
                    return;
                }
                if (tbPatientName.Text.Length == 0)
                {
                    DialogResult dialogRes = MessageBox.Show("Please type in a valid name. Check your entries also.");
                    e.Cancel = (IsNew == true);
                    return;
                }
                // A null date, or one after Factory.Lib.TodaysDate, fails. The 1800-01-01
                // placeholder passes this check because it lies in the past.
                if ((dateTimePatientDOB.Value == null) || ((dateTimePatientDOB.Value != null) && 
                        (((DateTime)dateTimePatientDOB.Value) > Factory.Lib.TodaysDate())))
                {
                    DialogResult dialogRes = MessageBox.Show("Please type in a Date of Service (Date of Birth). Check your entries also.");
                    e.Cancel = (IsNew == true);
                    return;
                }
                // Sex is required only when AssumeFemale is off and RequirePatientSex is on.
                if (!AssumeFemale && RequirePatientSex)
                {
                    if (ddPatientSex.Text.Length == 0)
                    {
                        DialogResult dialogRes = MessageBox.Show("Please select a Patient Sex. Check your entries also.");
                        e.Cancel = (IsNew == true);
                        return;
                    }
                }
                if (RequireRefPhysician)
                {
                    if (tbRefPhysician.Text.Length == 0)
                    {
                        MessageBox.Show("Please type in a Referring Physician. Check your entries also.");
                        e.Cancel = (IsNew == true);
                        return;
                    }
                }
                if (RequirePerfPhysician)
                {
                    if (tbPerfPhysician.Text.Length == 0)
                    {
                        MessageBox.Show("Please type in a Performing Physician. Check your entries also.");
                        e.Cancel = (IsNew == true);
                        return;
                    }
                }
                if (RequireAccessionNum)
                {
                    if (tbAccessionNumber.Text.Length == 0)
                    {
                        DialogResult dialogRes = MessageBox.Show("Please type in an Accession Number. Check your entries also.");
                        e.Cancel = (IsNew == true);
                        return;
                    }
                }
                if (RequireStudyDesc)
                {
                    if (tbStudyDescription.Text.Length == 0)
                    {
                        DialogResult dialogRes = MessageBox.Show("Please type in a Study Description. Check your entries also.");
                        e.Cancel = (IsNew == true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form gets Escape before the focused
        /// control does. Setting DialogResult closes a dialog shown with ShowDialog, and because
        /// the result is Cancel, the closing checks do not run.
        /// </summary>
        private void KeyPressOCEscape(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode) == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Shared handler for every text box's TextChanged and the date picker's Leave. When IsNew
        /// is false, any edit hides OK, leaving only Cancel or Escape to close the dialog.
        /// </summary>
        private void tbPatientMRN_TextChanged(object sender, EventArgs e)
        {
            if (!IsNew)
            {
                btnOK.Visible = false;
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

        /// <summary>
        /// Builds and lays out the controls. Every text box's TextChanged and the picker's Leave go
        /// to tbPatientMRN_TextChanged, FormClosing goes to the validation handler, and KeyDown
        /// goes to the Escape handler. btnOK is the AcceptButton, so pressing Enter in a field
        /// presses OK and runs the checks.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.labelPatientMRN = new System.Windows.Forms.Label();
            this.labelPatientName = new System.Windows.Forms.Label();
            this.labelPatientDOB = new System.Windows.Forms.Label();
            this.labelPatientSex = new System.Windows.Forms.Label();
            this.labelRefPhysician = new System.Windows.Forms.Label();
            this.labelPerfPhysician = new System.Windows.Forms.Label();
            this.labelAccessionNumber = new System.Windows.Forms.Label();
            this.labelStudyDescription = new System.Windows.Forms.Label();
            this.tbPatientMRN = new System.Windows.Forms.TextBox();
            this.tbPatientName = new System.Windows.Forms.TextBox();
            this.ddPatientSex = new System.Windows.Forms.TextBox();
            this.dateTimePatientDOB = new ProjectMentor.Windows.Controls.NullableDateTimePicker();
            this.tbRefPhysician = new System.Windows.Forms.TextBox();
            this.tbPerfPhysician = new System.Windows.Forms.TextBox();
            this.tbAccessionNumber = new System.Windows.Forms.TextBox();
            this.tbStudyDescription = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(155, 355);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 21;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Visible = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(419, 355);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 22;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // labelPatientMRN
            // 
            this.labelPatientMRN.AutoSize = true;
            this.labelPatientMRN.Location = new System.Drawing.Point(30, 78);
            this.labelPatientMRN.Name = "labelPatientMRN";
            this.labelPatientMRN.Size = new System.Drawing.Size(30, 13);
            this.labelPatientMRN.TabIndex = 1;
            this.labelPatientMRN.Text = "MRN";
            // 
            // labelPatientName
            // 
            this.labelPatientName.AutoSize = true;
            this.labelPatientName.Location = new System.Drawing.Point(30, 111);
            this.labelPatientName.Name = "labelPatientName";
            this.labelPatientName.Size = new System.Drawing.Size(35, 13);
            this.labelPatientName.TabIndex = 3;
            this.labelPatientName.Text = "Name";
            // 
            // labelPatientDOB
            // 
            this.labelPatientDOB.AutoSize = true;
            this.labelPatientDOB.Location = new System.Drawing.Point(30, 144);
            this.labelPatientDOB.Name = "labelPatientDOB";
            this.labelPatientDOB.Size = new System.Drawing.Size(78, 13);
            this.labelPatientDOB.TabIndex = 5;
            this.labelPatientDOB.Text = "Date of Service";
            // 
            // labelPatientSex
            // 
            this.labelPatientSex.AutoSize = true;
            this.labelPatientSex.Location = new System.Drawing.Point(30, 178);
            this.labelPatientSex.Name = "labelPatientSex";
            this.labelPatientSex.Size = new System.Drawing.Size(25, 13);
            this.labelPatientSex.TabIndex = 7;
            this.labelPatientSex.Text = "Sex";
            // 
            // labelRefPhysician
            // 
            this.labelRefPhysician.AutoSize = true;
            this.labelRefPhysician.Location = new System.Drawing.Point(30, 211);
            this.labelRefPhysician.Name = "labelRefPhysician";
            this.labelRefPhysician.Size = new System.Drawing.Size(100, 13);
            this.labelRefPhysician.TabIndex = 9;
            this.labelRefPhysician.Text = "Referring Physician";
            // 
            // labelPerfPhysician
            // 
            this.labelPerfPhysician.AutoSize = true;
            this.labelPerfPhysician.Location = new System.Drawing.Point(30, 244);
            this.labelPerfPhysician.Name = "labelPerfPhysician";
            this.labelPerfPhysician.Size = new System.Drawing.Size(117, 13);
            this.labelPerfPhysician.TabIndex = 11;
            this.labelPerfPhysician.Text = "Performing Physician";
            // 
            // labelAccessionNumber
            // 
            this.labelAccessionNumber.AutoSize = true;
            this.labelAccessionNumber.Location = new System.Drawing.Point(30, 278);
            this.labelAccessionNumber.Name = "labelAccessionNumber";
            this.labelAccessionNumber.Size = new System.Drawing.Size(98, 13);
            this.labelAccessionNumber.TabIndex = 13;
            this.labelAccessionNumber.Text = "Accession Number";
            // 
            // labelStudyDescription
            // 
            this.labelStudyDescription.AutoSize = true;
            this.labelStudyDescription.Location = new System.Drawing.Point(30, 311);
            this.labelStudyDescription.Name = "labelStudyDescription";
            this.labelStudyDescription.Size = new System.Drawing.Size(104, 13);
            this.labelStudyDescription.TabIndex = 15;
            this.labelStudyDescription.Text = "Study Description";
            // 
            // tbPatientMRN
            // 
            this.tbPatientMRN.Location = new System.Drawing.Point(171, 70);
            this.tbPatientMRN.Name = "tbPatientMRN";
            this.tbPatientMRN.Size = new System.Drawing.Size(313, 20);
            this.tbPatientMRN.TabIndex = 2;
            this.tbPatientMRN.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // tbPatientName
            // 
            this.tbPatientName.Location = new System.Drawing.Point(171, 103);
            this.tbPatientName.Name = "tbPatientName";
            this.tbPatientName.Size = new System.Drawing.Size(313, 20);
            this.tbPatientName.TabIndex = 4;
            this.tbPatientName.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // ddPatientSex
            // 
            this.ddPatientSex.Location = new System.Drawing.Point(171, 170);
            this.ddPatientSex.Name = "ddPatientSex";
            this.ddPatientSex.Size = new System.Drawing.Size(313, 20);
            this.ddPatientSex.TabIndex = 8;
            this.ddPatientSex.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // dateTimePatientDOB
            // 
            this.dateTimePatientDOB.CustomFormat = "MM/dd/yyyy";
            this.dateTimePatientDOB.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePatientDOB.Location = new System.Drawing.Point(171, 137);
            this.dateTimePatientDOB.MaxDate = new System.DateTime(2023, 5, 23, 0, 53, 19, 31);
            this.dateTimePatientDOB.MinDate = new System.DateTime(1800, 1, 1, 0, 0, 0, 0);
            this.dateTimePatientDOB.Name = "dateTimePatientDOB";
            this.dateTimePatientDOB.Size = new System.Drawing.Size(313, 20);
            this.dateTimePatientDOB.TabIndex = 6;
            this.dateTimePatientDOB.Value = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.dateTimePatientDOB.Leave += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // tbRefPhysician
            // 
            this.tbRefPhysician.Location = new System.Drawing.Point(171, 203);
            this.tbRefPhysician.Name = "tbRefPhysician";
            this.tbRefPhysician.Size = new System.Drawing.Size(313, 20);
            this.tbRefPhysician.TabIndex = 10;
            this.tbRefPhysician.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // tbPerfPhysician
            // 
            this.tbPerfPhysician.Location = new System.Drawing.Point(171, 236);
            this.tbPerfPhysician.Name = "tbPerfPhysician";
            this.tbPerfPhysician.Size = new System.Drawing.Size(313, 20);
            this.tbPerfPhysician.TabIndex = 12;
            this.tbPerfPhysician.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // tbAccessionNumber
            // 
            this.tbAccessionNumber.Location = new System.Drawing.Point(171, 270);
            this.tbAccessionNumber.Name = "tbAccessionNumber";
            this.tbAccessionNumber.Size = new System.Drawing.Size(313, 20);
            this.tbAccessionNumber.TabIndex = 14;
            this.tbAccessionNumber.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // tbStudyDescription
            // 
            this.tbStudyDescription.Location = new System.Drawing.Point(171, 304);
            this.tbStudyDescription.Name = "tbStudyDescription";
            this.tbStudyDescription.Size = new System.Drawing.Size(313, 20);
            this.tbStudyDescription.TabIndex = 16;
            this.tbStudyDescription.TextChanged += new System.EventHandler(this.tbPatientMRN_TextChanged);
            // 
            // EditPatientForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(519, 404);
            this.Controls.Add(this.tbStudyDescription);
            this.Controls.Add(this.tbAccessionNumber);
            this.Controls.Add(this.tbPerfPhysician);
            this.Controls.Add(this.tbRefPhysician);
            this.Controls.Add(this.dateTimePatientDOB);
            this.Controls.Add(this.ddPatientSex);
            this.Controls.Add(this.tbPatientName);
            this.Controls.Add(this.tbPatientMRN);
            this.Controls.Add(this.labelStudyDescription);
            this.Controls.Add(this.labelAccessionNumber);
            this.Controls.Add(this.labelPerfPhysician);
            this.Controls.Add(this.labelRefPhysician);
            this.Controls.Add(this.labelPatientSex);
            this.Controls.Add(this.labelPatientDOB);
            this.Controls.Add(this.labelPatientName);
            this.Controls.Add(this.labelPatientMRN);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditPatientForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Patient Information";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HandleOKCancelOnFormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyPressOCEscape);
            this.KeyPreview = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
