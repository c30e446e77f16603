/*
 * Handles the connection side of the server settings form. TryConnect resolves the host, opens a
 * TCP socket, sends a fixed four-byte header, the login and an MD5 hash of the password, then
 * reads the server's verdict. On success it saves the settings, shows the tabs and starts
 * ReceiveLoop on a new thread. The key and closing handlers drive TryConnect and ResetConnection,
 * and closeRequested marks a close in progress.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Momentum_Viewer.Properties;

namespace MomentumViewer
{
	public partial class ServerSettingsForm : Form
	{
		private void HandleFormClosing(object sender, FormClosingEventArgs e)
		{
			this.closeRequested = true;
			// While a database has been created or the form is listening, any answer except No
			// cancels the close.
			if (this.dbCreated || this.isListening)
			{
				if (MessageBox.Show(Resources.ExitSaveChanges, Resources.Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No)
				{
					e.Cancel = true;
					this.closeRequested = false;
					return;
				}
			}
			else
			{
				// With unsaved server settings, the question is asked only when the tabs are shown
				// and no connection is pending. A disabled save button lets the form close without
				// asking.
				if (this.serverSaveButton.Enabled)
				{
					if (this.tabControl.Visible && !this.connectionPending)
					{
						string text = string.Concat(new string[]
						{
							Resources.ServerSettingsChanged,
							Environment.NewLine,
							Resources.Login,
							Environment.NewLine,
							Environment.NewLine,
							Resources.Password,
							Environment.NewLine,
							Resources.SaveTheseAdUploadSettings
						});
						if (MessageBox.Show(text, Resources.Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No)
						{
							e.Cancel = true;
						}
					}
				}
				else
				{
					e.Cancel = false;
				}
			}
			// Only a close that goes ahead resets the connection; a cancelled one clears
			// closeRequested again.
			if (!e.Cancel)
			{
				this.ResetConnection();
			}
			else
			{
				this.closeRequested = false;
			}
		}

		private void HandleFormLoad(object sender, EventArgs e)
		{
			if (this.connectionGroup.Visible)
			{
				bool focused = this.hostBox.Focus();
			}
		}

		/// <summary>
		/// Return connects only while the connect button is enabled. Escape sets DialogResult,
		/// which closes the form when it is shown as a dialog.
		/// </summary>
		private void HandleKeyDown2(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (this.connectButton.Enabled)
				{
					this.TryConnect(this.hostBox.Text, this.portBox.Text);
					return;
				}
			}
			else if (e.KeyCode == Keys.Escape)
			{
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private bool TryConnect(string login, string password)
		{
			// An already connected socket counts as success, and nothing is sent again.
			if (this.IsSocketConnected())
			{
				return true;
			}
			this.connectButton.Enabled = false;
			this.statusLabel.Text = string.Empty;
			// Any earlier socket is closed and dropped before a new attempt; errors from closing
			// it are ignored.
			if (this.clientSocket != null)
			{
				try
				{
					this.clientSocket.Close();
				}
				catch
				{
				}
				this.clientSocket = null;
			}
			IPEndPoint remoteEP = null;
			try
			{
				// The first IPv4 address returned for the host is used with port 8005. If none is
				// found, clientSocket stays null and the attempt fails below.
				IPAddress[] array = Dns.GetHostAddresses(this.hostTextBox.Text.Trim());
				int num = 0;
				while (num < array.Length)
				{
					IPAddress iPAddress = array[num];
					if (iPAddress.AddressFamily == AddressFamily.InterNetwork)
					{
						remoteEP = new IPEndPoint(iPAddress, 8005);
						Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						socket.ReceiveBufferSize = 65536;
						socket.SendBufferSize = 65536;
						this.clientSocket = socket;
						break;
					}
					num += 1;
				}
			}
			catch (Exception ex)
			{
				this.clientSocket = null;
				string text = ex.Message;
				if (ex.InnerException != null)
				{
					text = text + ": " + ex.InnerException.Message;
				}
				MessageBox.Show(this, Resources.CouldNotConnectToAccreditationServer + text);
				this.statusLabel.Text = Resources.CouldNotConnectToAccreditationServer;
			}
			if (this.clientSocket != null)
			{
				try
				{
					this.statusLabel.Text = Resources.ConnectingToAccreditationServer;
					this.clientSocket.Connect(remoteEP);
				}
				catch (SocketException ex2)
				{
					string text = ex2.Message;
					if (ex2.InnerException != null)
					{
						text = text + ": " + ex2.InnerException.Message;
					}
					MessageBox.Show(this, Resources.CouldNotConnectToAccreditationServer + text);
					this.statusLabel.Text = Resources.CouldNotConnectToAccreditationServer;
				}
			}
			// Both failed resolution and a refused connect end here with the button re-enabled.
			if (this.clientSocket == null || !this.clientSocket.Connected)
			{
				this.connectButton.Enabled = true;
				this.connectButton.Text = Resources.ErrorConnectingToServer;
				return false;
			}
			MessageBox.Show(this, Resources.ConnectedToAccreditationServer);
			// The reader and writer share one stream over the socket, and ReceiveLoop later uses
			// them.
			this.networkStream = new NetworkStream(this.clientSocket);
			this.writer = new BinaryWriter(this.networkStream);
			this.reader = new BinaryReader(this.networkStream);
			try
			{
				byte[] array2 = new byte[4];
				array2[0] = 119;
				array2[1] = 119;
				array2[2] = 119;
				array2[3] = 119;
				this.writer.Write(array2, 0, 4);
				// BinaryWriter writes the string length-prefixed, and the hash that follows is 16
				// bytes of the UTF-16 password.
				this.writer.Write(login);
				MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
				byte[] b = new MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(password));
				this.writer.Write(b);
				// A false reply is followed by one status byte that chooses the message. The
				// socket is then closed so the next attempt starts fresh.
				if (!this.reader.ReadBoolean())
				{
					byte b2 = this.reader.ReadByte();
					if (b2 == 1)
					{
						MessageBox.Show(this, Resources.LoginPasswordIncorrect);
						this.statusLabel.Text = Resources.LoginPasswordIncorrect;
					}
					else if (b2 == 2)
					{
						MessageBox.Show(this, Resources.NoUploadPermission);
						this.statusLabel.Text = Resources.NoUploadPermission;
					}
					else if (b2 == 3)
					{
						MessageBox.Show(this, Resources.UploadPermission);
						this.statusLabel.Text = Resources.UploadPermission;
					}
					else
					{
						this.statusLabel.Text = Resources.UploadPermission;
					}
					this.clientSocket.Close();
					this.clientSocket = null;
					this.connectButton.Enabled = true;
					this.connectButton.Text = Resources.ErrorConnectingToServer;
					return false;
				}
				// The connect button becomes Disconnect, and the settings are written only after a
				// successful login.
				MessageBox.Show(this, Resources.LoginSuccessful);
				this.connectButton.Enabled = true;
				this.connectButton.Text = Resources.Disconnect;
				this.tabControl.SelectedIndex = 1;
				this.WriteSettings();
			}
			catch (Exception ex)
			{
				try
				{
					this.clientSocket.Close();
				}
				catch
				{
				}
				this.clientSocket = null;
				string text = ex.Message;
				if (ex.InnerException != null)
				{
					text = text + ": " + ex.InnerException.Message;
				}
				MessageBox.Show(this, Resources.CouldNotConnectToAccreditationServer + text);
				this.statusLabel.Text = Resources.CouldNotConnectToAccreditationServer;
				this.connectButton.Enabled = true;
				this.connectButton.Text = Resources.ErrorConnectingToServer;
				return false;
			}
			// The listener thread starts only after login, and the result depends on the socket
			// still being connected.
			this.connectionGroup.Visible = false;
			this.tabControl.Visible = true;
			this.listenerThread = new Thread(new ThreadStart(this.ReceiveLoop));
			this.listenerThread.Start();
			return this.IsSocketConnected();
		}
	}
}
