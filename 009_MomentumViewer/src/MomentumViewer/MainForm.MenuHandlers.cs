/*
 * Menu, popup and idle-timer handlers for the main window. ShowPopup and OnPopupClicked share
 * activeStudyKey: the popup saves the first link found in its message, and a click opens that
 * link. OnIdleTimerTick uses GetSecondsIdle to count seconds since the last user input. Once the
 * idle time nears a limit set by emailRetryCount, it shows a countdown in the title bar and then
 * calls LoadLicense(false).
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tulpep.NotificationWindow;

namespace MomentumViewer
{
	public partial class MainForm : Form
	{
		private void OnCloudAccessClick(object sender, EventArgs e)
		{
			CloudAccessCodeForm cloudForm = new CloudAccessCodeForm();
			// The connection string is given to the dialog before ShowDialog, so the dialog has it
			// when it opens.
			string connectionString = this.LoadConnectionString();
			cloudForm.m_EFConnString = connectionString;
			DialogResult dialogResult = cloudForm.ShowDialog();
		}

		private void OnSyncClick(object sender, EventArgs e)
		{
			MomentumStandaloneViewer.Current.Synchronize(Guid.Empty);
		}

		private void OnPlaceholderClick(object sender, EventArgs e)
		{
		}

		private void OnRefreshClick(object sender, EventArgs e)
		{
			MomentumStandaloneViewer.RefreshAll();
		}

		private void OnCheckAndConfirmClick(object sender, EventArgs e)
		{
			bool check_trick = MomentumWinRT.isWindowsFeatureEnabled();
			DialogResult dialogResult = MessageBox.Show("Check complete.");
		}

		private void ShowPopup(string strTitle, string strMessage, MainForm.PopupNotificationType messageType = MainForm.PopupNotificationType.Default, int timeDisplay = 8000)
		{
			PopupNotifier popup = new PopupNotifier();
			Assembly thisExe = MethodBase.GetCurrentMethod().ReflectedType.Assembly;
			string imageName;
			if (messageType == MainForm.PopupNotificationType.Error)
			{
				imageName = "MomentumViewer.MessageSystem.png";
			}
			else if (messageType == MainForm.PopupNotificationType.Message)
			{
				imageName = "MomentumViewer.resources._49_light.png";
			}
			else
			{
				imageName = "MomentumViewer.MessageBubble.png";
			}
			// GetManifestResourceStream returns null when no resource has this name, and the popup
			// is then shown without an image.
			Stream file = thisExe.GetManifestResourceStream(imageName);
			string[] newItemEntryList;
			if (file != null)
			{
				Bitmap image = (Bitmap)Bitmap.FromStream(file);
				popup.Image = image;
			}
			popup.TitleText = strTitle;
			popup.ContentText = strMessage;
			popup.Delay = timeDisplay;
			popup.Click += this.OnPopupClicked;
			this.popupNotifiers.Add(popup);
			string item = strMessage;
			string[] separator = new string[]
			{
				MomentumConfig.LINK_TEXT_BLUE_BEGIN
			};
			newItemEntryList = item.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (null != newItemEntryList && newItemEntryList.Count<string>() > 1)
			{
				for (int i = 1; i < newItemEntryList.Count<string>(); i++)
				{
					if (MomentumWinRT.isUrl(newItemEntryList[i]))
					{
						this.activeStudyKey = newItemEntryList[i];
						break;
					}
				}
			}
			else
			{
				this.activeStudyKey = string.Empty;
			}
			this.popupNotifiers.ShowNotifierPopup();
		}

		private void OnPopupClicked(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this.activeStudyKey))
			{
				if (MomentumWinRT.isUrl(this.activeStudyKey))
				{
					Process.Start(this.activeStudyKey);
				}
				// The key is cleared after use, so a later popup click cannot reopen the same
				// link.
				this.activeStudyKey = string.Empty;
			}
		}

		private void OnEmptyEvent(object sender, EventArgs e)
		{
		}

		private void OnInitializeSelection(object sender, EventArgs e)
		{
			if (!this.isLoading)
			{
				// isLoading2 is set before the modality selection is changed, so a call that comes
				// back through selection events skips this block. It is cleared at the end of
				// every call.
				if (!this.isLoading2)
				{
					MomentumStandaloneViewer.Current.SelectFolder(this.folderComboBox.SelectedIndex);
					this.isLoading2 = true;
					this.isAutoHideEnabled = false;
					this.autoPlayTimer.Stop();
					// An index of -1 means nothing is selected. It is set to 0 so the fileList
					// lookup below uses a valid index.
					if (this.modalityComboBox.SelectedIndex == -1)
					{
						this.modalityComboBox.SelectedIndex = 0;
					}
					this.ApplyPathFilter(this.fileList[this.modalityComboBox.SelectedIndex]);
				}
			}
			this.isLoading2 = false;
		}

		private void OnNoOpClick(object sender, EventArgs e)
		{
		}

		private async void OnCheckForUpdates(object sender, EventArgs e)
		{
			// With no network, neither the check nor its log entries run.
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				this.TryWriteLogEntry("Checking for updates.");
				await this.CheckForUpdate(true);
				bool written = this.TryWriteLogEntry("Update check finished.");
			}
		}

		private void OnTestDatabaseClick(object sender, EventArgs e)
		{
			DialogResult dialogResult = new WorklistManagerForm(this.database).ShowDialog();
		}

		private void OnOpenHelpLink(object sender, EventArgs e)
		{
			Process helpProcess = Process.Start("https://help.example/");
		}

		private void OnValidateControl(object sender, EventArgs e)
		{
			bool committed = this.dataGrid.EndEdit();
		}

		private void OnIdleNoOp(object sender, EventArgs e)
		{
		}

		private void OnIdleTimerTick(object sender, EventArgs e)
		{
			// When emailRetryCount is 0, no idle limit applies, and the timer is only kept
			// running.
			if (emailRetryCount == 0)
			{
				idleTimer.Enabled = true;
				return;
			}
			exportCount = GetSecondsIdle();
			// The limit is emailRetryCount × 16 seconds, and the warning starts 5 seconds before
			// it. With emailRetryCount = 2, the limit is 32. At 28 idle seconds the title shows "4
			// seconds left". At 31 idle seconds only 1 is left, which is not > 1, so
			// LoadLicense(false) runs.
			int num = emailRetryCount * 16;
			int num2 = num - 5;
			if (exportCount > num2)
			{
				if (num - exportCount > 1)
				{
					// The tick is set to one second so the countdown updates every second.
					if (idleTimer.Interval != 1000)
					{
						idleTimer.Interval = 1000;
					}
					MainForm mainForm = this;
					string title = exportFileName;
					string text = " -- MomentumPhase3 - Viewer -- Activity : ";
					int num3 = num - exportCount;
					mainForm.Text = title + text + num3.ToString() + " seconds left until shutdown";
					return;
				}
				idleTimer.Interval = 1000;
				LoadLicense(false);
				return;
			}
			else
			{
				// Below the warning point, the title goes back to the plain file name.
				if (this.Text != exportFileName)
				{
					this.Text = exportFileName;
				}
			}
		}

		public int GetSecondsIdle()
		{
			int result = 0;
			// The Win32 GetLastInputInfo call needs the struct size filled in before it is called.
			this.lastInputInfo.Size = Marshal.SizeOf<LastInputInfo>(this.lastInputInfo);
			this.lastInputInfo.LastInputTick = 0;
			if (MainForm.GetLastInputInfo(ref this.lastInputInfo))
			{
				// Environment.TickCount is a signed int, while LastInputTick is read as unsigned.
				// When the current count is lower than LastInputTick, the else branch measures the
				// gap across 4294967295. The checked cast throws OverflowException if the result
				// does not fit in an int.
				if ((long)Environment.TickCount >= (long)((ulong)this.lastInputInfo.LastInputTick))
				{
					result = (int)((long)Environment.TickCount - (long)((ulong)this.lastInputInfo.LastInputTick));
				}
				else
				{
					result = checked((int)(4294967295L - (long)((ulong)this.lastInputInfo.LastInputTick) + checked((long)Environment.TickCount)));
					if (result < 0)
					{
						result = 0;
					}
				}
			}
			if (0 == result)
			{
				return 0;
			}
			// Milliseconds are turned into whole seconds, with the remainder dropped.
			return result / 1000;
		}

		private void OnIdleWatchToggled(object sender, EventArgs e)
		{
			// Toggling the idle watch calls LoadLicense(false), the same call the countdown makes
			// when it ends.
			LoadLicense(false);
		}
	}
}
