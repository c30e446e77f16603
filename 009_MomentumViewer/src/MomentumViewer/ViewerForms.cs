using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MomentumViewer
{
    /// <summary>
    /// Asks for one line of text (hidden for a password): OK or Cancel.
    /// </summary>
    public class InputBoxForm : Form
    {
        private readonly Label questionLabel = new Label { Location = new Point(12, 12), Size = new Size(360, 40) };
        private readonly TextBox valueBox = new TextBox { Location = new Point(12, 56), Width = 360 };

        public InputBoxForm()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 88) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 88) };
            ClientSize = new Size(384, 122);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { questionLabel, valueBox, ok, cancel });
        }

        public string Value => valueBox.Text;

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
            ClientSize = new Size(384, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { promptLabel, itemList, ok, cancel });
        }

        public int SelectedIndex => itemList.SelectedIndex;

        public void Data(string title, string prompt)
        {
            Text = title;
            promptLabel.Text = prompt;
        }

        public void SetItems(List<KeyValuePair<Guid, string>> items)
        {
            itemList.Items.Clear();
            foreach (KeyValuePair<Guid, string> item in items)
                itemList.Items.Add(item.Value);
            if (itemList.Items.Count > 0)
                itemList.SelectedIndex = 0;
        }
    }
}
