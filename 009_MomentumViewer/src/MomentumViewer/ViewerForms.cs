/*
 * Small modal dialogs and a flow-layout helper for the viewer's forms. InputBoxForm,
 * ListBoxPickerForm and EmailAddressBookForm all get their frame from FormLayout.Dialog, so Enter
 * and Escape close them with DialogResult OK or Cancel. A caller fills them through Data or
 * SetItems, shows them, and reads their properties afterwards. EmailAddressBookForm starts from
 * the user settings but writes nothing back to them. CloudAccessCodeForm reads its rows only when
 * it loads, so m_EFConnString must be set before it is shown, and FormLayout.Place builds the
 * flowing pages that the designer code uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MomentumViewer
{
    /// <summary>
    /// Asks for one line of text (hidden for a password): OK or Cancel.
    /// </summary>
    public class InputBoxForm : Form
    {
        /// <summary>
        /// The controls sit at fixed positions instead of in a panel, sized to the 384-pixel client
        /// width passed to Dialog: 12 + 360 + 12 = 384 leaves an equal margin on both sides.
        /// </summary>
        private readonly Label questionLabel = new Label { Location = new Point(12, 12), Size = new Size(360, 40) };
        private readonly TextBox valueBox = new TextBox { Location = new Point(12, 56), Width = 360 };

        public InputBoxForm()
        {
            // With the default button width of 75, Cancel ends at 297 + 75 = 372, which keeps the
            // same 12-pixel margin. Because each button carries a DialogResult, a click closes the
            // modal form without any handler.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 88) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 88) };
            FormLayout.Dialog(this, new Size(384, 122), ok, cancel);
            Controls.AddRange(new Control[] { questionLabel, valueBox, ok, cancel });
        }

        /// <summary>
        /// The text is returned whatever the dialog's result, even after Cancel, so callers check
        /// the ShowDialog result before using it.
        /// </summary>
        public string Value => valueBox.Text;

        /// <summary>
        /// Every call sets all four values, including the mask, so a reused instance never keeps
        /// password masking from an earlier question.
        /// </summary>
        public void Data(string question, string title, string defaultText, bool bPassword = false)
        {
            questionLabel.Text = question;
            Text = title;
            valueBox.Text = defaultText;
            valueBox.UseSystemPasswordChar = bPassword;
        }
    }

    /// <summary>
    /// Lets the user pick one entry of a list (by its text): OK with a selection, or Cancel.
    /// </summary>
    public class ListBoxPickerForm : Form
    {
        private readonly Label promptLabel = new Label { Location = new Point(12, 12), Size = new Size(360, 40) };
        private readonly ListBox itemList = new ListBox { Location = new Point(12, 56), Size = new Size(360, 160) };

        public ListBoxPickerForm()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 226) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 226) };
            FormLayout.Dialog(this, new Size(384, 260), ok, cancel);
            Controls.AddRange(new Control[] { promptLabel, itemList, ok, cancel });
        }

        /// <summary>
        /// This is -1 when nothing is selected. Items are added in the same order as the list given
        /// to SetItems, so the caller maps the index back to its Guid with items[SelectedIndex].
        /// </summary>
        public int SelectedIndex => itemList.SelectedIndex;

        public void Data(string title, string prompt)
        {
            Text = title;
            promptLabel.Text = prompt;
        }

        /// <summary>
        /// Only the text of each pair is shown and the Guids are not kept. Selecting the first
        /// entry means OK returns 0 instead of -1 when the list has entries; an empty list leaves
        /// -1.
        /// </summary>
        public void SetItems(List<KeyValuePair<Guid, string>> items)
        {
            itemList.Items.Clear();
            foreach (KeyValuePair<Guid, string> item in items)
                itemList.Items.Add(item.Value);
            if (itemList.Items.Count > 0)
                itemList.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// The plain layout of the designers: the controls put on their parent, flowing, in their order.
    /// </summary>
    internal static class FormLayout
    {
        /// <summary>
        /// Each call adds a new scrolling FlowLayoutPanel that fills the parent and keeps the
        /// arguments in their given order. A control that already has a parent moves into the new
        /// panel, which is how a group box placed first can later be placed on its tab.
        /// </summary>
        internal static void Place(Control parent, params Control[] controls)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            panel.Controls.AddRange(controls);
            parent.Controls.Add(panel);
        }

        /// <summary>
        /// The frame of a fixed OK/Cancel dialog of that size, centred on its owner.
        /// </summary>
        internal static void Dialog(Form form, Size clientSize, Button ok, Button cancel)
        {
            // The client size is set before the border style, so the given size is the area inside
            // the fixed frame. CenterParent takes effect when the form is shown with ShowDialog.
            form.ClientSize = clientSize;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MaximizeBox = form.MinimizeBox = false;
            form.AcceptButton = ok;
            form.CancelButton = cancel;
        }
    }

    /// <summary>
    /// The recipient of an e-mail (from the address book or typed), the password of the sending
    /// account, and whether only the report goes.
    /// </summary>
    public class EmailAddressBookForm : Form
    {
        private readonly ComboBox addressBox = new ComboBox { Location = new Point(12, 28), Width = 360 };
        private readonly TextBox passwordBox = new TextBox { Location = new Point(12, 76), Width = 360, UseSystemPasswordChar = true };
        private readonly CheckBox reportOnlyBox = new CheckBox { Location = new Point(12, 106), Width = 360, Text = "E-mail the report only" };

        public EmailAddressBookForm()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 136) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 136) };
            Text = "E-mail";
            FormLayout.Dialog(this, new Size(384, 170), ok, cancel);
            // EmailAddressBook has no default value, so it is null until something is assigned and
            // saved; that is why it is checked here.
            if (Properties.Settings.Default.EmailAddressBook != null)
                foreach (string address in Properties.Settings.Default.EmailAddressBook)
                    addressBox.Items.Add(address);
            // The combo box is editable, so the last recipient comes back as typed text even if it
            // is not in the address book.
            addressBox.Text = Properties.Settings.Default.LastEmailRecipient;
            reportOnlyBox.Checked = Properties.Settings.Default.EmailReportOnly;
            Controls.AddRange(new Control[] { new Label { Text = "To:", Location = new Point(12, 8), AutoSize = true }, addressBox,
                new Label { Text = "Password:", Location = new Point(12, 56), AutoSize = true }, passwordBox, reportOnlyBox, ok, cancel });
        }

        /// <summary>
        /// Only the address is trimmed. The password is returned exactly as typed.
        /// </summary>
        public string EmailAddress => addressBox.Text.Trim();
        public string Password => passwordBox.Text;
        public bool EmailReportOnly => reportOnlyBox.Checked;
    }

    /// <summary>
    /// Shows the Excel export configuration that the export of a format gives.
    /// </summary>
    public class ExcelConfigForm : Form
    {
        private readonly TextBox configBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

        public ExcelConfigForm()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Text = "Excel configuration";
            ClientSize = new Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            Controls.AddRange(new Control[] { configBox, ok });
        }

        /// <summary>
        /// Set before the form is shown. The box is read-only, so the user can select and copy the
        /// text but cannot change it.
        /// </summary>
        public string ConfigText
        {
            get { return configBox.Text; }
            set { configBox.Text = value; }
        }
    }

    /// <summary>
    /// The cloud access codes given to patients (the cloudaccesscode table through the EF model).
    /// </summary>
    public class CloudAccessCodeForm : Form
    {
        /// <summary>
        /// The connection string handed to GetMomentumContext. LoadCodes reads it during Load, so
        /// an assignment after Show comes too late.
        /// </summary>
        public string m_EFConnString;
        private readonly ListView codeList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public CloudAccessCodeForm()
        {
            Text = "Cloud access codes";
            ClientSize = new Size(560, 320);
            StartPosition = FormStartPosition.CenterParent;
            foreach (string column in new[] { "Patient ID", "Patient name", "Access code", "E-mail", "Phone", "Study date" })
                codeList.Columns.Add(column, 90);
            Controls.Add(codeList);
            // Loading in the Load event instead of the constructor lets the caller set
            // m_EFConnString after construction.
            Load += (sender, e) => LoadCodes();
        }

        /// <summary>
        /// Newest InsertDate comes first. ToList runs the query before any row is added, and the
        /// using block then disposes the context. A null StudyDate gives a null cell. Data,
        /// argument and invalid-operation exceptions are shown under the form's caption, and any
        /// other exception reaches the caller.
        /// </summary>
        private void LoadCodes()
        {
            try
            {
                using (var context = PelvoNo.Constants.Globals.GetMomentumContext(m_EFConnString))
                    foreach (var code in context.cloudaccesscodes.OrderByDescending(c => c.InsertDate).ToList())
                        codeList.Items.Add(new ListViewItem(new[] { code.PatID, code.PatName, code.AccessCode.ToString(), code.EmailAddr, code.PhoneNum, code.StudyDate?.ToShortDateString() }));
            }
            catch (Exception ex) when (ex is System.Data.DataException || ex is ArgumentException || ex is InvalidOperationException)
            {
                MessageBox.Show(this, ex.Message, Text);
            }
        }
    }
}
