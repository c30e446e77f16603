using System;
using System.Data;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using PelvoNo;
using MomentumIPC;

namespace MomentumViewer
{
    /// <summary>
    /// Form for managing the server's Application Entities and users.
    /// </summary>
    public partial class ServerSettingsForm : Form
    {
        /// <summary>
        /// Sends an Add Application Entity request to the server.
        /// </summary>
        private void OnAddEntryClick(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Ensure we're connected to the server.
            if (!Utility.isConnected(clientSocket))
            {
                // A dropped connection is reset and the click does nothing, so no command is
                // written to a dead stream.
                ResetConnection();
                return;
            }

            // Launch the add form
            EditAEForm frmAdd = new EditAEForm();
            // Advanced is true only when AdvancedInterface is 0.
            frmAdd.Advanced = (mLib.AdvancedInterface == 0);
            if (frmAdd.ShowDialog() == DialogResult.OK)
            {
                // Retrieve the information from the form
                String Name, Host;
                int Port;
                String AE;
                frmAdd.GetInformation(out Name, out Host, out Port, out AE);
                // The port is turned into text here and parsed back in SendEntry; a value from the
                // dialog always parses.
                SendEntry(Name, Host, Convert.ToString(Port), AE);
                SendRefreshRequest();
            }
        }

        /// <summary>
        /// Sends an Add Application Entity request to the Server
        /// </summary>
        private void SendEntry(String sName, String sHost, String sPort, String sTrans)
        {
            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_ADD_AE);

            IPCUtil.Write(writer, sName);
            IPCUtil.Write(writer, sHost);
            // Convert.ToUInt32 throws on text that is not a non-negative number, e.g. "-1", before
            // any field after the command byte is written.
            IPCUtil.Write(writer, Convert.ToUInt32(sPort));
            IPCUtil.Write(writer, sTrans);
        }

        /// <summary>
        /// Sends an Edit Application Entity request to the Server.
        /// </summary>
        private void OnEditEntryClick(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Ensure we're connected to the server.
            if (!Utility.isConnected(clientSocket))
            {
                ResetConnection();
                return;
            }

            // Ensure something is selected for editing...
            if (entryListView.SelectedItems.Count == 0)
                return;

            ListViewItem lvi = entryListView.SelectedItems[0];

            // Parse out the data
            String sName, sAE;
            sName = lvi.SubItems[empname].Text;
            sAE = lvi.SubItems[empae].Text; // AE title

            // Parse Host and Port
            string sHost = lvi.SubItems[emphost].Text;
            int iPort;
            // A missing or non-numeric port cell falls back to 11112 so the dialog still opens
            // with a value.
            try { iPort = Convert.ToInt32(lvi.SubItems[empport].Text); }
            catch (Exception) { iPort = 11112; }

            // Launch the edit form...
            EditAEForm frmEdit = new EditAEForm();
            frmEdit.Advanced = (mLib.AdvancedInterface == 0);
            frmEdit.SetInformation(sName, sHost, iPort, sAE);
            if (frmEdit.ShowDialog() == DialogResult.OK)
            {
                String Name, Host;
                int Port;
                String AE;
                frmEdit.GetInformation(out Name, out Host, out Port, out AE);
                // The old name read from the list is sent so the server can find the entry even
                // when the dialog changed its name.
                SendEntryUpdate(sName, Name, Host, Convert.ToString(Port), AE);
                SendRefreshRequest();
            }
        }

        /// <summary>
        /// Replaces an Application Entity on the server: the old entry is deleted and the new one added.
        /// </summary>
        private void SendEntryUpdate(String sOldName, String sName, String sHost, String sPort, String sTrans)
        {
            // An edit is sent as a delete of the old name followed by an add, so a rename and a
            // field change take the same path. The delete goes first; if the name is unchanged,
            // the reverse order would add and then remove the same entry.
            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_DELETE_AE);

            IPCUtil.Write(writer, sOldName);
            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_ADD_AE);
            IPCUtil.Write(writer, sName);
            IPCUtil.Write(writer, sHost);
            IPCUtil.Write(writer, Convert.ToUInt32(sPort));
            IPCUtil.Write(writer, sTrans);
        }

        private void SendRefreshRequest()
        {
            // Asks the server for the entry list again so the view shows the change just sent.
            writer.Write((byte)IPCUtil.CommandCode.REQUEST_AES);
        }

        private void SendCloseRequest()
        {
            // Sends REQUEST_USERS so the user list reflects the add or update just sent.
            writer.Write((byte)IPCUtil.CommandCode.REQUEST_USERS);
        }

        private void OnDeleteEntryClick(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Ensure we're connected to the server
            if (!Utility.isConnected(clientSocket))
            {
                ResetConnection();
                return;
            }

            // Make sure we have an item selected
            if (entryListView.SelectedItems.Count == 0)
                return;

            ListViewItem item = entryListView.SelectedItems[0];
            // The delete is keyed by the name column, the same value sent as the old name on edit.
            string sAE = item.SubItems[empname].Text;
            SendDeleteEntry(sAE);
        }

        /// <summary>
        /// Sends an Delete Application Entity command to the server.
        /// </summary>
        private void SendDeleteEntry(String sName)
        {
            // A blank name sends nothing, so no DELETE_AE goes out without an argument.
            if (String.IsNullOrEmpty(sName))
                return;

            writer.Write((byte)IPCUtil.CommandCode.DICOM_SERVER_DELETE_AE);
            IPCUtil.Write(writer, sName);

            // Returns the view to the first tab after a delete.
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Add a new User to the Server.
        /// </summary>
        private void OnAddUserClick(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Ensure we're connected to the server.
            if (!Utility.isConnected(clientSocket))
            {
                ResetConnection();
                return;
            }

            // Launch the add form
            EditUserForm frmAdd = new EditUserForm();
            frmAdd.Advanced = (mLib.AdvancedInterface == 0);
            frmAdd.bEnforcePasswordPolicy = bEnforcePasswordPolicy;
            if (frmAdd.ShowDialog() == DialogResult.OK)
            {
                // Retrieve the information from the form
                String Login, Name;
                int Role;
                String Password;
                frmAdd.readValues(out Login, out Name, out Role, out Password);
                SendUser(Login, Name, Role, Password);
                SendCloseRequest();
            }
        }

        private void SendUser(String sLogin, String sName, int iRole, String sPassword)
        {
            writer.Write((byte)IPCUtil.CommandCode.ADD_USER);

            IPCUtil.Write(writer, sLogin);
            IPCUtil.Write(writer, sName);
            IPCUtil.Write(writer, iRole);

            if (!String.IsNullOrEmpty(sPassword))
            {
                // SET_PASSWORD is a separate command after ADD_USER and is only sent when a
                // password was typed. An empty field adds the user without one.
                writer.Write((byte)IPCUtil.CommandCode.RESET_PASS);
                IPCUtil.Write(writer, sLogin);
                // The password goes out only as its SHA-256 digest of the UTF-8 bytes. That is 32
                // raw bytes written with no length prefix, so the reader must take exactly 32
                // bytes after the login.
                writer.Write(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(sPassword)));
            }
        }

        /// <summary>
        /// Edit user information.
        /// </summary>
        private void OnEditUserClick(object sender, EventArgs e)
        {
            if (clientSocket == null)
                return;

            // Ensure we're connected to the server.
            if (!Utility.isConnected(clientSocket))
            {
                ResetConnection();
                return;
            }

            // Ensure something is selected for editing...
            if (rolesListView.SelectedItems.Count < 1 || String.IsNullOrEmpty(rolesListView.SelectedItems[0].SubItems[empuser].Text))
                return;

            ListViewItem lvi = rolesListView.SelectedItems[0];

            // Parse out the data
            String sUser = lvi.SubItems[empuser].Text;
            String sName = lvi.SubItems[empdispuser].Text;
            int iRole;
            // Maps the displayed role label back to its number: Super User 2, Power User 1, Web
            // User 3. Any other text, including an empty cell, becomes 0.
            if (lvi.SubItems[emprole].Text == "Super User")
                iRole = 2;
            else if (lvi.SubItems[emprole].Text == "Power User")
                iRole = 1;
            else if (lvi.SubItems[emprole].Text == "Web User")
                iRole = 3;
            else
                iRole = 0;

            // Launch the edit form...
            EditUserForm frmEdit = new EditUserForm();
            frmEdit.Advanced = (mLib.AdvancedInterface == 0);
            frmEdit.bEnforcePasswordPolicy = bEnforcePasswordPolicy;
            frmEdit.SetInformation(sUser, sName, iRole);

            if (frmEdit.ShowDialog() == DialogResult.OK)
            {
                // Retrieve the information from the form
                String Login, Password;
                frmEdit.readValues(out Login, out sName, out iRole, out Password);

                // The administrator account keeps its login and role.
                if (sUser.ToLower() == "admin")
                {
                    Login = "admin";
                    iRole = 2;
                }

                SendUserUpdate(sUser, Login, sName, iRole, Password);
                SendCloseRequest();
            }
        }

        private void SendUserUpdate(String sOldLogin, String sLogin, String sName, int iRole, String sPassword)
        {
            // The same rule is applied again here, so any caller of this method keeps "admin" as
            // login and role 2, not only the edit dialog.
            if (sOldLogin.ToLower() == "admin")
            {
                sLogin = "admin";
                iRole = 2;
            }

            writer.Write((byte)IPCUtil.CommandCode.MODIFY_USER);

            IPCUtil.Write(writer, sOldLogin);
            IPCUtil.Write(writer, sLogin);
            IPCUtil.Write(writer, sName);
            IPCUtil.Write(writer, iRole);

            // An empty password leaves the stored password unchanged; only a non-empty one
            // produces SET_PASSWORD.
            if (!String.IsNullOrEmpty(sPassword))
            {
                writer.Write((byte)IPCUtil.CommandCode.RESET_PASS);
                // The password is keyed by the new login, because UPDATE_USER has already been
                // sent and may rename the account.
                IPCUtil.Write(writer, sLogin);
                writer.Write(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(sPassword)));
            }
        }
    }
}
