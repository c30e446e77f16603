/*
 * Handles the main form's sidebar and menu actions: refreshing the layout, loading records, the
 * preferences and license dialogs, the thumbnail zoom control, the layout menu and thumbnail
 * highlighting. The license flags (m_FreeEdition, m_CineLicensed and the rest) are shared by two
 * methods: they decide which preference sections are disabled and which feature lines the about
 * box lists. Settings.Default holds the saved zoom level and window mode that these handlers read
 * or write. After the preferences dialog closes with OK, changed database settings are reloaded
 * first, and then the window and the viewer calibration are reapplied.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Net.Mime;
using System.Net.Mail;
using System.Windows.Forms;
using MomentumViewer.Properties;
using DICOMSharp;
using Newtonsoft.Json;
using GemBox.Spreadsheet;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using LogicNP.CryptoLicensing;
using PelvoNo;
using PelvoNo.Database;
using MomentumIPC;
using log4net.Core;
using log4net.Repository.Hierarchy;
using static System.Windows.Forms.AxHost;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using PelvoNo.Licensing;
using Singletons;

namespace MomentumViewer
{
   public partial class MainForm : Form
   {
      private void OnFormLoad2(object sender, EventArgs e)
      {
      }

      private void ResizeSidebar()
      {
         // Integer division drops the remainder, so a splitter 950 pixels wide gives a 50-pixel
         // sidebar, and one 960 pixels wide also gives 50.
         sidebarGroupBox.Width = mainSplitter.Size.Width / 19;
      }

      private void OnRefreshClicked(object sender, EventArgs e)
      {
         // Refresh only reapplies the layout; records are reloaded by the Load Data handler.
         RestoreLayout();
      }

      private void OnLoadDataClicked(object sender, EventArgs e)
      {
         LoadRecords();
      }

      private void OnWorklistMouseDown(object sender, MouseEventArgs e)
      {
      }

      private void OnPreferencesClicked(object sender, EventArgs e)
      {
         // Each license flag that is off disables the matching part of the dialog before it is
         // shown.
         PrefsForm prefsForm = new PrefsForm();

         prefsForm.bFreeEdition = m_FreeEdition;
         if (!m_StructuredReportingEnabled)
         {
            prefsForm.DisableStructuredReporting();
         }

         if (!m_EmailImagesEnabled)
         {
            prefsForm.DisableEmail();
         }

         if (!m_CineLicensed)
         {
            prefsForm.DisableCine();
         }
         // Settings are applied only when the dialog returns OK; on cancel nothing is reloaded,
         // but the dialog is still disposed below.
         if (prefsForm.ShowDialog() == DialogResult.OK)
         {
            // New database settings (saved by the dialog once they connected) take effect now.
            if (prefsForm.DBPrefsChanged)
            {
               LoadConnectionSettings();
            }
            ConfigureWindow();
            LoadCalibrationSettingsToViewerPane();
            // Turning on structured reports or cine discards the current viewer pane and rebuilds
            // the page list with an empty filter.
            if (prefsForm.bStructReportsEnabled || prefsForm.bCineEnabled)
            {
               DisposeViewerPane();
               RefreshPageList("");
            }
         }
         prefsForm.Dispose();
      }

      private void ShowLicenseDialog(object sender, EventArgs e)
      {
         AboutBox aboutBox = new AboutBox
         {
            IsRightToLeft = m_FreeEdition
         };
         string licData;
         // The about-box text is built step by step: the assignee, then the license type, then one
         // line for each enabled feature, then the machine code.
         if (!string.IsNullOrEmpty(m_LicenseUserData))
         {
            licData = string.Format("Assigned to {0}", m_LicenseUserData.Trim()) + Environment.NewLine + Environment.NewLine;
         }
         else
         {
            licData = string.Empty;
         }
         // A trial shows only the trial line, with no subscription or perpetual line, but the
         // feature lines still follow.
         if (m_TrialMode)
         {
            licData = string.Format("{0}{1}{2}{2}", licData, "Trial Edition      ", Environment.NewLine);
         }
         else
         {
            // A subscription date of DateTime.MinValue means there is no subscription, and the
            // license is then shown as perpetual.
            if (m_SubExpirationDate != DateTime.MinValue)
            {
               string str2;
               if (m_SubPaymentMethodInvalid || m_SubPaymentFailure)
               {
                  str2 = "Subscription      [experiencing payment problems]      ";
               }
               else
               {
                  str2 = "Subscription      ";
               }
               licData = string.Format("{0}{1}", licData, str2);
               string text = licData;
               // The expiry date is written as two-digit month, two-digit day and four-digit year,
               // separated by slashes.
               licData = string.Format("{0}{1}{2}", text, m_SubExpirationDate.ToString("MM/dd/yyyy"), Environment.NewLine);
               // Both payment warnings are added when both flags are set.
               if (m_SubPaymentFailure)
               {
                  licData = string.Format("{0}Your subscription is experiencing payment problems. If you do not remedy this, your current payment method {1}", licData, Environment.NewLine);
               }
               if (m_SubPaymentMethodInvalid)
               {
                  licData = string.Format("{0}Your current payment method is invalid. If you do not remedy this, your subscription {1}", licData, Environment.NewLine);
               }
            }
            else
            {
               licData = string.Format("{0}Perpetual          {1}", licData, Environment.NewLine);
            }
            // Adds a blank line between the license type and the feature list.
            licData = string.Format("{0}{1}", licData, Environment.NewLine);
         }
         // Features are always listed in this fixed order, one line each, and only when the
         // feature is enabled.
         if (m_StructuredReportingEnabled)
         {
            licData = string.Format("{0}{1}", licData, "Structured Reporting      " + Environment.NewLine);
         }
         if (m_WebExportEnabled)
         {
            licData = string.Format("{0}{1}", licData, "Cloud Strorage      " + Environment.NewLine);
         }
         if (m_EmailImagesEnabled)
         {
            licData = string.Format("{0}{1}", licData, "Email Export      " + Environment.NewLine);
         }
         if (m_HL7Licensed)
         {
            licData = string.Format("{0}{1}", licData, "HL7      " + Environment.NewLine);
         }
         if (m_CineLicensed)
         {
            licData = string.Format("{0}{1}", licData, "Cine Mode      " + Environment.NewLine);
         }
         if (m_WorklistLicensed)
         {
            licData = string.Format("{0}{1}", licData, "Worklist      " + Environment.NewLine);
         }
         if (m_ObmelorMDPLicensed)
         {
            licData = string.Format("{0}{1}", licData, "ObmelorMDP      " + Environment.NewLine);
         }
         if (m_BabyFlixEnabled)
         {
            licData = string.Format("{0}{1}", licData, "BabyFlix      " + Environment.NewLine);
         }
         licData = string.Format("{0}{1}", licData, Environment.NewLine + CryptoLicenseTools.CryptoLicenseMachineCode);
         aboutBox.AppendDetail(licData);

         // The dialog result is not used; the box is disposed once it closes.
         DialogResult dialogResult = aboutBox.ShowDialog();
         aboutBox.Dispose();
      }

      private void UpdateZoomTrackBar()
      {
         // When the splitter is narrower than 126 pixels, the zoom is forced to 6 instead of the
         // saved level; column widths are recomputed in both cases.
         if (mainSplitter.Width < 126)
         {
            zoomTrackBar.Value = 6;
         }
         else
         {
            zoomTrackBar.Value = Settings.Default.ThumbnailZoomLevel;
         }

         AdjustColumnWidths();
      }

      private void UpdateViewerState(object sender, EventArgs e)
      {
         // Data is reloaded only while actionButton2 is enabled: with a selected grid row, records
         // are reloaded; otherwise the page list is filtered by the modality text.
         if (actionButton2.Enabled)
         {
            if (dataGrid.CurrentRow != null)
            {
               LoadRecords();
            }
            else
            {
               RefreshPageList(modalityComboBox.Text);
            }
         }
         // The viewer pane is hidden and cleared whether or not data was reloaded.
         if (viewerPane != null)
         {
            viewerPane.Hide();
            viewerPane.ClearImages();
         }
      }

      /// <summary>
      /// The two menu items mirror each other's checked state. If this handler also runs for the
      /// mirrored change, the equality check returns at once, so the setting is written only once.
      /// </summary>
      private void OnLayoutMenuItemClick(object sender, EventArgs e)
      {
         bool newVal;
         if (sender == aboutMenuItem)
         {
            newVal = aboutMenuItem.Checked;
            if (rightPaneMenuItem.Checked == newVal)
            {
               return;
            }
            rightPaneMenuItem.Checked = newVal;
         }
         else if (sender == rightPaneMenuItem)
         {
            newVal = rightPaneMenuItem.Checked;
            if (aboutMenuItem.Checked == newVal)
            {
               return;
            }
            aboutMenuItem.Checked = newVal;
         }
         else
         {
            // Any other sender is ignored.
            return;
         }
         // The new mode is saved to settings, and the thumbnail panel is redrawn to show it.
         Settings.Default.ViewInWindowsMode = newVal;
         thumbnailPanel.Refresh();
      }

      private void LoadThumbnailImages(object sender, EventArgs e)
      {
         for (int i = 0; i < thumbnailPanel.Controls.Count; i++)
         {
            ImageViewer viewer = thumbnailPanel.Controls[i] as ImageViewer;

            if (viewer.ImageBitmap != null)
            {
               // Only the first viewer found with a bitmap sets AppendSuffix and enables
               // actionButton2; after that the flag stays set.
               if (!AppendSuffix)
               {
                  AppendSuffix = true;
                  actionButton2.Enabled = true;
               }
               // The active viewer is drawn opaque and every other loaded viewer transparent,
               // which highlights the current selection.
               if (viewer.IsActive)
               {
                  viewer.Transparent = false;
               }
               else
               {
                  viewer.Transparent = true;
               }
               viewer.Refresh();
            }
         }
      }

      private void OnMainFormClosed(object sender, EventArgs e)
      {
         // Releases the form's resources once it has closed.
         Dispose();
      }
   }
}
