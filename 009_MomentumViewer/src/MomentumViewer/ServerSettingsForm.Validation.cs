/*
 * Lets the user pick folders for three text boxes through one shared folder browser dialog, and
 * closes the form as cancelled when Escape is pressed. Each of the three browse handlers follows
 * the same steps: set the dialog's description, seed its starting folder from the text box, show
 * it, and copy the chosen path back.
 */
namespace MomentumViewer
{
    using System.IO;
    using System.Windows.Forms;
    using Singletons;

    public partial class ServerSettingsForm : Form
    {
        private void ValidatePathInput(object sender, System.EventArgs e)
        {
            // The description is set on every call because the same backupFolderDialog instance
            // serves all three text boxes.
            this.backupFolderDialog.Description = StringTable.ReadString(28009);

            // The box text seeds the dialog only when it names an existing directory; otherwise
            // SelectedPath is cleared, so a folder chosen for another box does not carry over.
            if (Directory.Exists(this.pathTextBox.Text))
            {
                this.backupFolderDialog.SelectedPath = this.pathTextBox.Text;
            }
            else
            {
                this.backupFolderDialog.SelectedPath = string.Empty;
            }
            // The text box changes only on OK, so cancelling keeps whatever was typed.
            if (this.backupFolderDialog.ShowDialog() == DialogResult.OK)
            {
                this.pathTextBox.Text = this.backupFolderDialog.SelectedPath;
            }
        }

        private void ValidateNameInput(object sender, System.EventArgs e)
        {
            this.backupFolderDialog.Description = StringTable.ReadString(28070);
            if (Directory.Exists(this.nameTextBox.Text))
            {
                this.backupFolderDialog.SelectedPath = this.nameTextBox.Text;
            }
            else
            {
                this.backupFolderDialog.SelectedPath = string.Empty;
            }
            if (this.backupFolderDialog.ShowDialog() == DialogResult.OK)
            {
                this.nameTextBox.Text = this.backupFolderDialog.SelectedPath;
            }
        }

        private void ValidateUrlInput(object sender, System.EventArgs e)
        {
            this.backupFolderDialog.Description = StringTable.ReadString(28169);
            if (Directory.Exists(this.logPathTextBox.Text))
            {
                this.backupFolderDialog.SelectedPath = this.logPathTextBox.Text;
            }
            else
            {
                this.backupFolderDialog.SelectedPath = string.Empty;
            }
            if (this.backupFolderDialog.ShowDialog() == DialogResult.OK)
            {
                this.logPathTextBox.Text = this.backupFolderDialog.SelectedPath;
            }
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // When the form is shown with ShowDialog, setting DialogResult closes it and
                // returns Cancel to the caller.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose call, not during finalization,
            // while the base class is always given the call.
            if (disposing && (this.componentContainer != null))
            {
                this.componentContainer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
