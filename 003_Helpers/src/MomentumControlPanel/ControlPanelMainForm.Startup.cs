/*
 * Runs the panel's startup: a timer job calls three helper delegates and, once a license object
 * exists, checks the license on a background thread. It then sets the form's controls from the
 * result. Control writes after each await rely on resuming on the form's UI context.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using PelvoNo;
using LogicNP.CryptoLicensing;
using PelvoNo.Licensing;
using PelvoNo.Cloud;
using Helpers;
namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        #region Structures 

        private async Task<bool> CheckLicenseAsync()
        {
            // Task.Run moves LoadLicenseInfo onto a thread-pool thread, and its bool result comes
            // back through the awaited task.
            return await Task.Run(new Func<bool>(CheckInBackground));
        }
        private bool CheckInBackground()
            {
                return LoadLicenseInfo();
            }

#endregion
        #region Alert Events


        private async Task LoadStartupDataAsync()
        {
            // The label is blank during the check and shows previousExportPath afterwards,
            // whatever the result.
            obmelorWorklistLabel.Text = string.Empty;
            bool success = await CheckLicenseAsync();
            obmelorWorklistLabel.Text = previousExportPath;
            if (success && exportAllImages)
            {
                hl7EnabledCheckBox.Checked = true;
                RefreshFeatureState();
                subfoldersCheckBox.Checked = true;
                EnableFileLoggingGroupBox();
            }
            if (success && isValidating)
            {
                obmelorEnabledCheckBox.Checked = true;
                // Enabled follows isSaving only while isDirty is false; otherwise it keeps its
                // current value.
                if (!isDirty)
                {
                    obmelorEnabledCheckBox.Enabled = isSaving;
                }
                RefreshLicensedFeatures();
            }
        }

        private async void initObmelorTimerJob()
        {
            AppHelpers.RequestMarker.Invoke();
            AppHelpers.ResponseToken.Invoke();
            // Any exception from Startup is swallowed, so the license test below still runs.
            try
            {
                AppHelpers.Startup.Invoke();
            }
            catch
            {
            }
            if (CryptoLicenseTools.license != null)
            {
                await LoadStartupDataAsync();
            }
        }
        #endregion

    }
}
