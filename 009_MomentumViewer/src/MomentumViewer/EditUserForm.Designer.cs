namespace MomentumViewer
{
    partial class EditUserForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            cbAccessLevel = new System.Windows.Forms.ComboBox();
            lbAccessLevel = new System.Windows.Forms.Label();
            tbFullName = new System.Windows.Forms.TextBox();
            lbUserName = new System.Windows.Forms.Label();
            tbUserName = new System.Windows.Forms.TextBox();
            lbFullName = new System.Windows.Forms.Label();
            bOK = new System.Windows.Forms.Button();
            bCancel = new System.Windows.Forms.Button();
            lbPwVerify = new System.Windows.Forms.Label();
            lbPassword = new System.Windows.Forms.Label();
            tbPassword = new System.Windows.Forms.TextBox();
            tbVerifyPassword = new System.Windows.Forms.TextBox();
            base.SuspendLayout();
            cbAccessLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbAccessLevel.Items.AddRange(new object[]
            {
                "User",
                "Power User",
                "Administrator"
            });
            cbAccessLevel.Location = new System.Drawing.Point(137, 84);
            cbAccessLevel.Name = "cbAccessLevel";
            cbAccessLevel.Size = new System.Drawing.Size(174, 21);
            cbAccessLevel.TabIndex = 15;
            lbAccessLevel.AutoSize = true;
            lbAccessLevel.Location = new System.Drawing.Point(33, 88);
            lbAccessLevel.Name = "lbAccessLevel";
            lbAccessLevel.Size = new System.Drawing.Size(98, 13);
            lbAccessLevel.TabIndex = 14;
            lbAccessLevel.Text = "User Access Level:";
            lbAccessLevel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            tbFullName.Location = new System.Drawing.Point(137, 32);
            tbFullName.Name = "tbFullName";
            tbFullName.Size = new System.Drawing.Size(174, 20);
            tbFullName.TabIndex = 13;
            lbUserName.AutoSize = true;
            lbUserName.Location = new System.Drawing.Point(47, 10);
            lbUserName.Name = "lbUserName";
            lbUserName.Size = new System.Drawing.Size(84, 13);
            lbUserName.TabIndex = 10;
            lbUserName.Text = "Credentials ID:";
            lbUserName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            tbUserName.Location = new System.Drawing.Point(137, 6);
            tbUserName.Name = "tbUserName";
            tbUserName.Size = new System.Drawing.Size(174, 20);
            tbUserName.TabIndex = 11;
            lbFullName.AutoSize = true;
            lbFullName.Location = new System.Drawing.Point(71, 36);
            lbFullName.Name = "lbFullName";
            lbFullName.Size = new System.Drawing.Size(60, 13);
            lbFullName.TabIndex = 12;
            lbFullName.Text = "Full Name:";
            lbFullName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            bOK.Enabled = false;
            bOK.Location = new System.Drawing.Point(137, 127);
            bOK.Name = "bOK";
            bOK.Size = new System.Drawing.Size(85, 26);
            bOK.TabIndex = 16;
            bOK.Text = "OK";
            bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            bCancel.Location = new System.Drawing.Point(226, 127);
            bCancel.Name = "bCancel";
            bCancel.Size = new System.Drawing.Size(85, 26);
            bCancel.TabIndex = 17;
            bCancel.Text = "Cancel";
            lbPwVerify.Location = new System.Drawing.Point(20, 114);
            lbPwVerify.Name = "lbPwVerify";
            lbPwVerify.Size = new System.Drawing.Size(114, 13);
            lbPwVerify.TabIndex = 9;
            lbPwVerify.Text = "Verify New Password:";
            lbPwVerify.TextAlign = System.Drawing.ContentAlignment.TopRight;
            lbPassword.Location = new System.Drawing.Point(34, 62);
            lbPassword.Name = "lbPassword";
            lbPassword.Size = new System.Drawing.Size(97, 13);
            lbPassword.TabIndex = 7;
            lbPassword.Text = "Set New Password:";
            lbPassword.TextAlign = System.Drawing.ContentAlignment.TopRight;
            tbPassword.Location = new System.Drawing.Point(137, 58);
            tbPassword.Name = "tbPassword";
            tbPassword.PasswordChar = '*';
            tbPassword.Size = new System.Drawing.Size(174, 20);
            tbPassword.TabIndex = 8;
            tbPassword.TextChanged += tbPassword_TextChanged;
            tbVerifyPassword.Location = new System.Drawing.Point(137, 110);
            tbVerifyPassword.Name = "tbVerifyPassword";
            tbVerifyPassword.PasswordChar = '*';
            tbVerifyPassword.Size = new System.Drawing.Size(174, 20);
            tbVerifyPassword.TabIndex = 10;
            tbVerifyPassword.TextChanged += tbPassword_TextChanged;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(396, 156);
            base.Controls.Add(cbAccessLevel);
            base.Controls.Add(lbAccessLevel);
            base.Controls.Add(tbFullName);
            base.Controls.Add(lbUserName);
            base.Controls.Add(tbUserName);
            base.Controls.Add(lbFullName);
            base.Controls.Add(bOK);
            base.Controls.Add(bCancel);
            base.Controls.Add(lbPwVerify);
            base.Controls.Add(lbPassword);
            base.Controls.Add(tbPassword);
            base.Controls.Add(tbVerifyPassword);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "EditUserForm";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Edit Credentials";
            Load += EditUserForm_Load;
            FormClosing += EditUserForm_FormClosing;
            KeyPreview = true;
            base.ResumeLayout();
        }

        private System.Windows.Forms.ComboBox cbAccessLevel;
        private System.Windows.Forms.Label lbAccessLevel;
        private System.Windows.Forms.TextBox tbFullName;
        private System.Windows.Forms.Label lbUserName;
        private System.Windows.Forms.TextBox tbUserName;
        private System.Windows.Forms.Label lbFullName;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lbPwVerify;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbVerifyPassword;
    }
}
