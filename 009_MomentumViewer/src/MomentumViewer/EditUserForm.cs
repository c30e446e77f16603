/*
 * A dialog collects a user name, full name, access level and optional new password to create or
 * edit an account, and checks them before it closes with OK. The caller picks the mode with
 * setModifyMode, or with SetInformation, which also fills the fields through loadValues. It then
 * sets bEnforcePasswordPolicy, shows the dialog and reads the results with readValues.
 * ProcessPasswordField turns the OK button on or off whenever either password box changes, and
 * FormClosing checks the fields again and cancels the close on the first failure. bModifyMode
 * decides the rules: a new account needs a matching password, while an edit may leave both boxes
 * blank.
 */
using System;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class EditUserForm : Form
    {

        /// <summary>
        /// False means a new account is being created; it changes only through setModifyMode.
        /// </summary>
        bool bModifyMode;
        /// <summary>
        /// Holds the name loaded by loadValues; FormClosing compares the trimmed entry with it and
        /// puts it back if the user declines the rename.
        /// </summary>
        string strOriginalUserName;
        /// <summary>
        /// When true, a typed password must pass Unify.validateUserPassword before the dialog can
        /// close with OK.
        /// </summary>
        public bool bEnforcePasswordPolicy;

        public EditUserForm()
        {
            bModifyMode = false;
            strOriginalUserName = string.Empty;

            InitializeComponent();
        }

        /// <summary>
        /// Whether the dialog shows its advanced options; the caller sets it before showing.
        /// </summary>
        public bool Advanced;

        /// <summary>
        /// Opens the dialog on an existing account: edit mode, with its values loaded.
        /// </summary>
        public void SetInformation(string strUserName, string strFullName, int iAccessLevel)
        {
            setModifyMode(true);
            loadValues(strUserName, strFullName, iAccessLevel);
        }

        public void setModifyMode( bool bFlag )
        {
            bModifyMode = bFlag;

            if (bModifyMode)
            {
                Text = "Edit Credentials";
            }
            else
            {
                Text = "New Credentials";
                // Only the new-account branch turns OK off here; in edit mode the button state is
                // left to ProcessPasswordField.
                bOK.Enabled = false;
            }
        }

        //---------------------------------------------------------
        public void loadValues(string strUserName, string strFullName, int iAccessLevel)
        {
            tbUserName.Text = strUserName;
            strOriginalUserName = tbUserName.Text;
            tbFullName.Text = strFullName;
            // iAccessLevel indexes the three items (0 User, 1 Power User, 2 Administrator); -1
            // clears the selection, which FormClosing then rejects.
            cbAccessLevel.SelectedIndex = iAccessLevel;
        }

        //---------------------------------------------------------
        public void readValues(out string strUserName, out string strFullName, out int iAccessLevel, out string strPassword)
        {
            strUserName = tbUserName.Text.Trim();
            strFullName = tbFullName.Text.Trim();
            iAccessLevel = cbAccessLevel.SelectedIndex;

            // A pair that does not match gives an empty password, the same result as leaving both
            // boxes blank.
            if (tbVerifyPassword.Text.Equals(tbPassword.Text))
                strPassword = tbPassword.Text;
            else
                strPassword = string.Empty;

        }
        //---------------------------------------------------------
        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            ProcessPasswordField();
        }
        //---------------------------------------------------------
        private void ProcessPasswordField()
        {
            // If both boxes hold text, OK is on only when they match. Otherwise edit mode turns it
            // on only when both are empty (typing "abc" in the first box alone turns it off). New
            // mode turns it on when the texts are equal, and two empty boxes count as equal.
            if (tbVerifyPassword.Text.Length > 0)
            {
                if (tbPassword.Text.Length > 0)
                {
                    bOK.Enabled = (tbVerifyPassword.Text.Equals(tbPassword.Text));
                    return;
                }
            }

            if (bModifyMode)
            {
                bOK.Enabled = (tbVerifyPassword.Text.Length == 0 ) &&
                    ( tbPassword.Text.Length == 0 );
            }
            else
            {
                bOK.Enabled = (tbVerifyPassword.Text.Equals(tbPassword.Text));
            }
        }
        //---------------------------------------------------------
        private void EditUserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any result other than OK closes the dialog without these checks.
            if (DialogResult != DialogResult.OK)
            {
                // No need to bother verifying unless OK is clicked
                return;
            }

            if (tbUserName.Text.Length == 0)
            {
                DialogResult result = MessageBox.Show("You must enter a valid User Name to continue.");
                e.Cancel = true;
                return;
            }

            if (cbAccessLevel.SelectedIndex == -1)
            {
                MessageBox.Show("You must select an Access Level to continue.");
                e.Cancel = true;
                return;
            }

            if (bModifyMode)
            {
                // Both sides are trimmed, so added leading or trailing spaces do not trigger the
                // rename warning.
                if (strOriginalUserName.Trim() != tbUserName.Text.Trim())
                {
                    if (MessageBox.Show("The User Name has been changed. Do you want to continue?", "Edit Credentials",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    {
                        e.Cancel = true;
                        // Declining puts the loaded name back and keeps the dialog open.
                        tbUserName.Text = strOriginalUserName;
                        return;
                    }
                }

                // In edit mode an empty password means the password is not changed, so the policy
                // is checked only when one is typed.
                if (bEnforcePasswordPolicy && tbPassword.Text.Length > 0)
                {
                    if (!Unify.validateUserPassword(tbPassword.Text))
                    {
                        MessageBox.Show("The password does not meet the password policy requirements.");
                        e.Cancel = true;
                        return;
                    }
                }
            }
            else
            {
                // Creating A New User
                if (tbPassword.Text.Length == 0)
                {
                    MessageBox.Show("You must enter a valid Password to continue.");
                    e.Cancel = true;
                    return;
                }

                if (tbPassword.Text != tbVerifyPassword.Text)
                {
                    DialogResult result = MessageBox.Show("The passwords entered do not match.");
                    e.Cancel = true;
                    return;
                }

                if (bEnforcePasswordPolicy)
                {
                    // Checks the verify box, which equals tbPassword after the match test above.
                    if (!Unify.validateUserPassword(tbVerifyPassword.Text))
                    {
                        DialogResult result = MessageBox.Show("The password does not meet the password policy requirements.");
                        e.Cancel = true;
                    }
                }

            }

        }

        private void EditUserForm_Load(object sender, EventArgs e)
        {
            // Runs once at load so the OK state reflects the boxes' starting contents before any
            // typing.
            ProcessPasswordField();
        }


    }
}
