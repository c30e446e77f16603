/*
 * Fills the form's Obmelor tab with agent settings each time that tab is selected. The tab handler
 * calls RefreshObmelorSettingsAsync, which calls CheckDatabaseAsync. That method connects to the
 * agent with the license email and user key, then loads the general settings and the HL7 settings
 * into form fields. Status travels back through commonDirCache: an empty string means success, and
 * any other text is shown as a connection failure. The controls are written from the fields only
 * after the check has finished.
 */
using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Licensing;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        private async Task<bool> CheckDatabaseAsync()
        {
            // isCancelRequested is set while a check runs, so a second call made during a check
            // returns false here.
            if (!isValidating || isCancelRequested)
            {
                return false;
            }
            bool succeeded = true;
            try
            {
                string email = CryptoLicenseTools.license.email;
                string userKey = CryptoLicenseTools.license.user_key;
                // The finally block clears this flag even when a call throws.
                isCancelRequested = true;
                // A new token source is made on each call, and its token is passed to the
                // connection and to both settings requests.
                cancelSource = new CancellationTokenSource();
                CancellationToken ct = cancelSource.Token;
                ObmelorMDPAgentConnection con = await ObmelorMDPAgentConnection.CreateConnectionAsync(PelvoNo.Constants.Globals.conObmelorMDPAgentAPIVersion, email, userKey, lastArchivePath, pdfReportPathText, titleText, lastExportPath, isBusy, ct);

                // This shortcut applies only before any token has been stored. Its message joins
                // the two error texts, for example "Login failed=>Timeout".
                if (string.IsNullOrEmpty(lastArchivePath) && !string.IsNullOrEmpty(con.LastErrorMessage))
                {
                    commonDirCache = string.Concat(con.LastErrorMessage, "=>", con.LastExceptionMessage);
                }
                else
                {
                    ObmelorMDPAgentRet ret = await ObmelorMDPAgent.GetSettingsAsync(con, ct);
                    if (ret.Success)
                    {
                        // Once a token is stored here, later calls no longer take the shortcut
                        // above.
                        lastArchivePath = con.GetToken();
                        activityLogText = con.OrderTypes;
                        // While busy, the department and practice IDs are kept as they are and the
                        // completeness check is skipped.
                        if (!isBusy)
                        {
                            titleText = con.DepartmentId;
                            pdfReportPathText = con.PracticeId;
                            // If either ID is empty, the message is not empty, so the refresh
                            // reports a failure.
                            commonDirCache = string.IsNullOrEmpty(titleText) || string.IsNullOrEmpty(pdfReportPathText) ? "The connection details are incomplete." : string.Empty;
                        }
                        else
                        {
                            commonDirCache = string.Empty;
                        }

                        if (ret.Result != null)
                        {
                            // The cast throws if the result is not a JSON object. The catch below
                            // then makes the method return false.
                            settingsJson = (JObject)JToken.Parse(ret.Result.ToString());
                            // HL7 settings are requested only after the general settings have come
                            // back.
                            ObmelorMDPAgentRet hl7Ret = await ObmelorMDPAgent.GetHl7SettingsAsync(con, ct);
                            if (hl7Ret.Success && hl7Ret.Result != null)
                            {
                                hl7SettingsJson = (JObject)JToken.Parse(hl7Ret.Result.ToString());
                            }
                            else
                            {
                                commonDirCache = hl7Ret.RetMessage;
                                if (!string.IsNullOrEmpty(con.LastExceptionMessage))
                                {
                                    commonDirCache = string.Concat(commonDirCache, "=>", con.LastExceptionMessage);
                                }
                            }
                        }
                        else
                        {
                            // With settingsJson null, the refresh shows "No settings were
                            // returned."
                            settingsJson = null;
                        }
                    }
                    else
                    {
                        commonDirCache = ret.RetMessage;
                        if (!string.IsNullOrEmpty(con.LastExceptionMessage))
                        {
                            commonDirCache = string.Concat(commonDirCache, "=>", con.LastExceptionMessage);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Only exceptions give false. A failure reported by the agent still returns true,
                // with its text in commonDirCache.
                succeeded = false;
                commonDirCache = err.Message;
            }
            finally
            {
                isCancelRequested = false;
            }
            return succeeded;
        }

        private async Task<bool> RefreshObmelorSettingsAsync()
        {
            bool result = false;
            // The method returns false without doing any work here; otherwise it returns true
            // whatever the connection outcome.
            if (!isValidating || isBusy || isRefreshing)
            {
                return result;
            }
            isRefreshing = true;
            result = true;
            // A false result means the check was skipped or threw. Both cases show the current
            // commonDirCache as the failure text.
            if (await CheckDatabaseAsync())
            {
                if (string.IsNullOrEmpty(commonDirCache))
                {
                    isRefreshing = false;
                    obmelorWorklistLabel.Text = previousExportPath;
                    obmelorDepartmentIdTextBox.Text = titleText;
                    obmelorPracticeIdTextBox.Text = pdfReportPathText;
                    obmelorOrderTypesTextBox.Text = activityLogText;
                    // Both objects are needed, and they are joined with a blank line between them.
                    if (settingsJson != null && hl7SettingsJson != null)
                    {
                        obmelorWorklistTextBox.Text = string.Concat(settingsJson.ToString(), Environment.NewLine, Environment.NewLine, hl7SettingsJson.ToString());
                    }
                    else
                    {
                        obmelorWorklistTextBox.Text = "No settings were returned.";
                    }
                }
                else
                {
                    isRefreshing = false;
                    obmelorWorklistLabel.Text = string.Format("Connection failed: {0}", commonDirCache);
                }
            }
            else
            {
                isRefreshing = false;
                obmelorWorklistLabel.Text = string.Format("Connection failed: {0}", commonDirCache);
            }
            return result;
        }

        private async void tabControl_Selected(object sender, TabControlEventArgs e)
        {
            // Leaving the Obmelor tab resets the label, and entering it refreshes the settings
            // again.
            if (((TabControl)sender).SelectedTab != obmelorTabPage)
            {
                obmelorWorklistLabel.Text = previousExportPath;
            }
            else
            {
                await RefreshObmelorSettingsAsync();
            }
        }
    }
}
