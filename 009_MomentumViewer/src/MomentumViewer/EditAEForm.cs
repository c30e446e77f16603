/*
 * Shows a modal dialog for editing one DICOM application entity: its AE title, host, port and
 * description. The caller fills the fields with SetInformation, shows the form, and reads the
 * values back with GetInformation once OK closes it. Text values come back trimmed, and the port
 * comes back as an int that always lies in the range the spinner allows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MomentumViewer
{
    /// <summary>
    /// Edits an application entity of the DICOM service: its AE title, host, port and description.
    /// </summary>
    public class EditAEForm : Form
    {
        private readonly TextBox nameTextBox = new TextBox { Width = 240 };
        private readonly TextBox hostTextBox = new TextBox { Width = 240 };
        /// <summary>
        /// The spinner accepts only 1 to 65535 and starts at 104, so an unset port reads back as
        /// 104.
        /// </summary>
        private readonly NumericUpDown portUpDown = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 104 };
        private readonly TextBox descriptionTextBox = new TextBox { Width = 240 };

        /// <summary>
        /// Whether the dialog shows its advanced options; the caller sets it before showing.
        /// </summary>
        public bool Advanced;

        public EditAEForm()
        {
            Text = "Application Entity";
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            layout.Controls.AddRange(new Control[] { new Label { Text = "AE Title", AutoSize = true }, nameTextBox, new Label { Text = "Host", AutoSize = true }, hostTextBox,
                new Label { Text = "Port", AutoSize = true }, portUpDown, new Label { Text = "Description", AutoSize = true }, descriptionTextBox });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow the first control added sits rightmost, so Cancel ends up at
            // the far right and OK just to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(layout);
            Controls.Add(buttons);
            FormLayout.Dialog(this, new Size(380, 180), ok, cancel);
        }

        public void SetInformation(string name, string host, int port, string description)
        {
            nameTextBox.Text = name;
            hostTextBox.Text = host;
            // Setting NumericUpDown.Value outside Minimum to Maximum throws, so the port is
            // clamped first; for example, 0 becomes 1 and 70000 becomes 65535.
            portUpDown.Value = Math.Max(portUpDown.Minimum, Math.Min(portUpDown.Maximum, port));
            descriptionTextBox.Text = description;
        }

        public void GetInformation(out string name, out string host, out int port, out string description)
        {
            // Nothing checks the values, so an empty or all-blank field comes back as an empty
            // string.
            name = nameTextBox.Text.Trim();
            host = hostTextBox.Text.Trim();
            // The cast can't lose range, because the value is bounded to 1 to 65535.
            port = (int)portUpDown.Value;
            description = descriptionTextBox.Text.Trim();
        }
    }
}
