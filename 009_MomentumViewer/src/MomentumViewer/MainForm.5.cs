using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Database;
using PelvoNo.Licensing;
using PelvoNo.Constants;

using log4net;
using log4net.Util;
using System;
using System.Windows.Forms;
using System.Linq;

using Newtonsoft.Json;

using PelvoNo.Cloud.Responses;

namespace MomentumViewer {
    public partial class MainForm : Form
    {
        /// <summary>
        /// Handles licence progress events. Events whose args are not LicenseProgressEventArgs are
        /// ignored. In application style the text goes to the splash screen, otherwise to a message
        /// box or a popup.
        /// </summary>
        void OnLicenseProgress(EventArgs e)
        {
            LicenseProgressEventArgs args = e as LicenseProgressEventArgs;
            if (args != null)
            {
                // Errors and info messages pass their message type so the splash screen styles
                // them. Any other message is shown there as plain text.
                if (m_UseApplicationStyle)
                {
                    if (GetError(args))
                    {
                        SplashScreenThreaded.HideSplashScreen(GetText(args), GetTypeOfMessage(args));
                    }
                    else if (GetInfo(args))
                    {
                        SplashScreenThreaded.HideSplashScreen(GetText(args), GetTypeOfMessage(args));
                    }
                    else
                    {
                        SplashScreenThreaded.HideSplashScreen(GetText(args));
                    }
                }
                else
                {
                    // Errors need a modal OK box. Every other message is a non-blocking popup with
                    // a 10 second argument.
                    if (GetError(args))
                    {
                        DialogResult dlgRes = MessageBox.Show( GetText(args),
                            GetCaption(args), MessageBoxButtons.OK
                            );
                    }
                    else
                    {
                        ShowPopup(GetCaption(args), GetText(args),
                            PopupNotificationType.Information, 10);
                    }
                }

            }
        }
        /// <summary>
        /// Validates the licence at startup, or again when bDoLicense is true. It then either sets
        /// up the form for the granted edition or ends the session through ResetSession.
        /// </summary>
        void LoadLicense(bool bDoLicense = false)
        {
            if (IsHandleCreated)
            {
                WindowAnimation.AnimateWindow(this);
            }
            SetFormBounds(
                Properties.GUIsettings.Default.LastFormBounds.Left != 0
                );
            WindowState = Properties.GUIsettings.Default.LastFormWindowState;
            StartPosition = Properties.GUIsettings.Default.LastFormStartPos;
            Text = exportFolderPath;

            LoginForm login = LoginForm.GetInstance();

            if (bDoLicense)
            {
                // A re-licence run shows and then ends the splash first. It also stops the idle
                // timer so it cannot fire during validation; the timer is turned back on near the
                // end only when emailRetryCount > 0.
                SplashScreenThreaded.ShowSplashScreen(true);
                SplashScreenThreaded.EndSplashScreen();

                if (idleTimer != null)
                {
                    if (idleTimer.Enabled)
                    {
                        idleTimer.Enabled = false;
                    }
                }
            }

            SplashScreenThreaded.HideSplashScreen("Validating license...");

            CryptoLicenseRet cryptoLicenseRet;
            // cryptoLicenseRet is an out argument, so the expiry and trial checks below may read
            // it even when RetValue is false.
            bool RetValue = DoLicenseProcessing(bDoLicense,
                out cryptoLicenseRet,
                Properties.GUIsettings.Default.SuppressTrialExpiredDialog,
                Properties.GUIsettings.Default.SuppressTrialDaysRemaining,
                Properties.GUIsettings.Default.SuppressTrialModeDialog
                );
            if (RetValue)
            {
                LoginForm.bTrialMode = cryptoLicenseRet.TrialMode;
                LoginForm.strUserData = cryptoLicenseRet.UserData;
                LoginForm.bStructuredReporting = cryptoLicenseRet.StructuredReporting;
                LoginForm.bWebExport = cryptoLicenseRet.WebExport;
                LoginForm.bEmailImages = cryptoLicenseRet.EmailImages;
                LoginForm.bHL7Licensed = cryptoLicenseRet.HL7Licensed;
                LoginForm.bCineLicensed = cryptoLicenseRet.CineLicensed;
                LoginForm.bWorklistLicensed = cryptoLicenseRet.WorklistLicensed;
                LoginForm.bObmelorMDPLicensed = cryptoLicenseRet.ObmelorMDPLicensed;
                LoginForm.bFreeEdition = cryptoLicenseRet.FreeEdition;

                m_SubExpirationDate = cryptoLicenseRet.SubExpirationDate;
                m_SubPaymentFailure = cryptoLicenseRet.PaymentFailure;
                m_SubPaymentMethodInvalid = cryptoLicenseRet.PaymentMethodInvalid;
                m_LicensePostalCode = cryptoLicenseRet.PostalCode;
                m_LicenseCountryCode = cryptoLicenseRet.CountryCode;
                // BabyFlix is enabled only when both the postal code and the country code are
                // non-empty.
                m_BabyFlixEnabled = !string.IsNullOrEmpty(m_LicensePostalCode) && !string.IsNullOrEmpty(m_LicenseCountryCode);
				
                if (m_BabyFlixEnabled)
                {
                    // The cloud endpoints are replaced here, so any later CloudUtils call in this
                    // session uses these URIs.
                    CloudUtils.m_strCloudDataServiceURI       = "https://data-api.cloud.example/dev";
                    CloudUtils.m_strCloudInputServiceURI      = "input-service.cloud.example";
                    CloudUtils.m_strCloudInputURI             = "http://input-service.cloud.example/input";
                    CloudUtils.m_strCloudBaseURI              = "http://api.cloud.example";
                    CloudUtils.m_strCloudAuthURI              = "http://auth-api.cloud.example";
                }
            }
            // This check runs whether or not validation succeeded. An expired subscription ends
            // the session before any trial handling. A payment failure takes precedence over the
            // expiry-date message.
            if(cryptoLicenseRet.SubscriptionExpired)
            {
                if (cryptoLicenseRet.PaymentFailure)
                {
                    SplashScreenThreaded.HideSplashScreen("Payment Failure", SplashScreenThreaded.TypeOfMessage.ERROR);
                }
                else
                {
                    // The date is written as MM/dd/yyyy.
                    SplashScreenThreaded.HideSplashScreen(
                        String.Concat("Subscription expired on ",
                            cryptoLicenseRet.SubExpirationDate.ToString("MM/dd/yyyy"),
                            "."
                                     ), 
                        SplashScreenThreaded.TypeOfMessage.ERROR
                        );
                }

                ResetSession();
                return;
            }
            
            // The free edition is never asked for an access code when its trial has expired.
            if((cryptoLicenseRet.TrialExpired) && (!cryptoLicenseRet.FreeEdition))
            {
                if (InputBox.Show(Lang.Confirm_Continued_Evaluation, Lang.Please_enter_access_code,
                    String.Empty, InputBox.Type9x9ComboButton.IDD_LOGIN_PASSCODE_9X9, Comm.COMMAND_TRIAL_MODE_ACCESS_CODE) != DialogResult.OK)
                {
                    SplashScreenThreaded.HideSplashScreen(Lang.Continued_evaluation_cancelled, SplashScreenThreaded.TypeOfMessage.ERROR);
                    ResetSession();
                    return;
                }
                else
                {
                    // The free and trial flags are cleared before licensing runs again, so this
                    // pass is treated as a full licence. Only RetValue is refreshed; the checks
                    // below still read the first cryptoLicenseRet.
                    m_FreeEdition = false;
                    LoginForm.bFreeEdition = false;
                    m_TrialMode = false;
                    LoginForm.bTrialMode = false;

                    RetValue = DoLicenseProcessing(false);
                }
            }


            // Choosing Exit on the trial dialog ends the session, but only outside the free
            // edition.
            if( cryptoLicenseRet.ClickedExitOnTrialDialog && !cryptoLicenseRet.FreeEdition)
            {
                ResetSession();
            }
            else
            {
                // The splash screen must be closed before the menus change and before any dialog
                // is shown.
                SplashScreenThreaded.EndSplashScreen();
                
                if (RetValue)
                {
                    // This value is read back from LoginForm so that the access-code override
                    // above takes effect.
                    m_FreeEdition = LoginForm.bFreeEdition;

                    if (m_FreeEdition)
                    {
                        Text = "Free Edition";

                        filterMenuSeparator.Visible = false;
                        adminMenuItem.Visible = false;
                        mainButton.Enabled = false;
                        exitMenuItem.Enabled = false;
                        helpMenuItem2.Enabled = false;
                        copyImageMenuItem.Enabled = false;
                        saveImageMenuItem.Enabled = false;
                        openImageMenuItem.Enabled = false;
                        viewMenuItem.Enabled = false;
                        printMenuItem.Enabled = false;
                        flipMenuItem.Visible = false;
                        m_EmailImagesEnabled = false;
                        dragModeCheckBox.Visible = false;
                    }
                    else
                    {
                        Text = "Licensed User";
                    }

                    // The plain edition title is kept in exportFolderPath and becomes the prefix
                    // of the full title built below.
                    exportFolderPath = Text;
                    // Add-on menus are wired only at BASIC_ENTITLEMENT. Any other access level
                    // ends the session in the else branch.
                    if (login.GetAccessLevel() == (int)LoginForm.ELevel.BASIC_ENTITLEMENT)
                    {
                        if (LoginForm.bTrialMode)
                        {
                            AddAMistakeTrapClick(this);
                        }

                        if (m_FreeEdition)
                        {
                            AddTimeOutClick(this);
                        }
                        else
                        {
                            // The timeout click is added when structured reporting is not
                            // licensed.
                            if (!LoginForm.bStructuredReporting)
                            {
                                AddTimeOutClick(this);
                            }
                            if (LoginForm.bWebExport)
                            {
                                AddWebBrowserClick(this);
                            }
                            if (LoginForm.bEmailImages)
                            {
                                AddEmailCfgsClick(this);
                            }
                            if (LoginForm.bHL7Licensed)
                            {
                                AddHL7LogClick(this);
                            }
                            if (LoginForm.bCineLicensed)
                            {
                                Add3DImageClick(this);
                            }
                            else
                            {
                                // An unlicensed cine feature must also be switched off in
                                // momentumTools, which keeps its own copy of the flag.
                                m_CineLicensed = false;
                                momentumTools.m_CineLicensed = m_CineLicensed;
                            }
                            if (LoginForm.bWorklistLicensed)
                            {
                                AddAdminWorklistClick(this);
                            }
                            if (LoginForm.bObmelorMDPLicensed)
                            {
                                AddMedicalDeviceProviderClick(this);
                            }
                        }
                        RenderTimerAndSetCloseTimerFunctionality();

                        m_LicenseUserData = LoginForm.strUserData;

                        // The login form is disposed only after strUserData has been copied.
                        login.DisposeLoginForm();

                        String AccessLevel;
                        if (PelvoNo.Constants.Globals.LoggedInAccessLevel == (int)LoginForm.ELevel.UNLIMITED_ENTITLEMENT)
                        {
                            AccessLevel = "Full";
                        }
                        else if (PelvoNo.Constants.Globals.LoggedInAccessLevel == (int)LoginForm.ELevel.FULL_ENTITLEMENT)
                        {
                            AccessLevel = "Advanced";
                        }
                        else if (PelvoNo.Constants.Globals.LoggedInAccessLevel == (int)LoginForm.ELevel.BASIC_ENTITLEMENT)
                        {
                            AccessLevel = "Basic";
                        }
                        else
                        {
                            AccessLevel = "N/A";
                        }

                        // The result looks like "Licensed User - User: name (Basic)".
                        exportFileName = String.Concat(new string[] {
                            exportFolderPath,
                            " - User: ",
                            PelvoNo.Constants.Globals.LoggedInUserName,
                            " (",
                            AccessLevel,
                            ")"
                        });
                        Text = exportFileName;

                        if(DBUtilsValid(database))
                        {
                            ActivityLogIT(database, DBUtils.ActivityAction.SUCCESSFULLY_ACCESSED_VIEWER, string.Empty);
                        }

                        if (emailRetryCount > 0)
                        {
                            idleTimer.Enabled = true;
                        }

                        DoGatherPerformanceTimerForm();

                        if (bDoLicense)
                        {
                            MessagePending(this);
                        }
                    }
                    else
                    {
                        ResetSession();
                        return;
                    }
                }
                else
                {
                    login.DisposeLoginForm();
                    // The no-internet message is skipped only when a request was sent and it also
                    // raised a web exception.
                    if (!cryptoLicenseRet.RequestSent ||
                        !cryptoLicenseRet.WebException
                        )
                    {
                        DialogResult dlgRes = MessageBox.Show(LNPLicenseInterface.Lang.PC_No_Internet_Connection);
                    }
                    ResetSession();
                }
            }
        }
        /// <summary>
        /// Marks the form as disposing and stops the render timer. It does not close the form
        /// itself.
        /// </summary>
        void ResetSession()
        {
            isDisposing = true;
            m_timerRenderImage.Enabled = false;
        }
    }
}
