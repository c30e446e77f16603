/*
 * Validates the licence for the main window and passes licence progress messages to the user.
 * LoadLicense gets a result from CryptoLicenseTools and stores its subscription and location
 * details in fields. It then either ends the session through ResetSession or sets up the window
 * title, menu items and licensed features from the result's flags. OnLicenseProgress sends
 * progress messages to the splash screen while it is showing, and to a message box or popup
 * otherwise. ResetSession is the shared exit for failed, expired and cancelled checks.
 */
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


namespace MomentumViewer {
    public partial class MainForm : Form
    {
        /// <summary>
        /// Takes any EventArgs but acts only on LicenseProgressEventArgs; for any other type the
        /// as-cast gives null and nothing happens.
        /// </summary>
        void OnLicenseProgress(EventArgs e)
        {
            LicenseProgressEventArgs args = e as LicenseProgressEventArgs;
            if (args != null)
            {
                // While the splash screen is up, messages go to its status line. Error and Info
                // levels carry a message type mapped from the level, and every other level is
                // shown as plain status text.
                if (SplashScreenThreaded.SplashScreen.IsShowing())
                {
                    if (args.Lvl == PelvoNo.Logging.LogLevel.Error)
                    {
                        SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus(args.Message, SplashScreenThreaded.SplashScreen.GetMessageTypeForLogLevel(args.Lvl));
                    }
                    else if (args.Lvl == PelvoNo.Logging.LogLevel.Info)
                    {
                        SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus(args.Message, SplashScreenThreaded.SplashScreen.GetMessageTypeForLogLevel(args.Lvl));
                    }
                    else
                    {
                        SplashScreenThreaded.SplashScreen.UpdateStatusText(args.Message);
                    }
                }
                else
                {
                    // Without a splash screen, errors need an OK click in a modal box whose result
                    // is not used, and all other levels appear as an information popup.
                    if (args.Lvl == PelvoNo.Logging.LogLevel.Error)
                    {
                        DialogResult dlgRes = MessageBox.Show( args.Message,
                            args.Title, MessageBoxButtons.OK
                            );
                    }
                    else
                    {
                        ShowPopup(args.Title, args.Message,
                            PopupNotificationType.Information, 10);
                    }
                }

            }
        }
        /// <summary>
        /// Checks the licence and applies it to the form. bDoLicense is passed on to CheckLicense;
        /// when it is true, the idle timer is also paused first and MessagePending is called at the
        /// end of a successful run.
        /// </summary>
        void LoadLicense(bool bDoLicense = false)
        {
            // The title starts as the stored exportFolderPath value and is replaced once the
            // edition is known.
            Text = exportFolderPath;

            if (bDoLicense)
            {
                SplashScreenThreaded.SplashScreen.ShowSplashScreen();
                SplashScreenThreaded.SplashScreen.CloseSplashScreen();

                // The idle timer is paused only in the bDoLicense run, and it is turned back on
                // later only if emailRetryCount is above zero.
                if (idleTimer != null)
                {
                    if (idleTimer.Enabled)
                    {
                        idleTimer.Enabled = false;
                    }
                }
            }

            SplashScreenThreaded.SplashScreen.UpdateStatusText("Validating license...");

            CryptoLicenseRet cryptoLicenseRet;
            // cryptoLicenseRet is assigned through the out parameter whatever RetValue is, so the
            // expiry and trial checks below read it even when the check failed.
            bool RetValue = CryptoLicenseTools.CheckLicense(bDoLicense, out cryptoLicenseRet);
            if (RetValue)
            {
                m_SubExpirationDate = cryptoLicenseRet.SubExpirationDate;
                m_SubPaymentFailure = cryptoLicenseRet.PaymentFailure;
                m_SubPaymentMethodInvalid = cryptoLicenseRet.PaymentMethodInvalid;
                m_LicensePostalCode = cryptoLicenseRet.PostalCode;
                m_LicenseCountryCode = cryptoLicenseRet.CountryCode;
                // The cloud endpoints in CloudUtils are switched only when the licence has both a
                // postal code and a country code; a null or empty value in either leaves them
                // unchanged.
                m_BabyFlixEnabled = !string.IsNullOrEmpty(m_LicensePostalCode) && !string.IsNullOrEmpty(m_LicenseCountryCode);
				
                if (m_BabyFlixEnabled)
                {
                    CloudUtils.m_strCloudDataServiceURI       = "https://data-api.cloud.example/dev";
                    CloudUtils.m_strCloudInputServiceURI      = "input-service.cloud.example";
                    CloudUtils.m_strCloudInputURI             = "http://input-service.cloud.example/input";
                    CloudUtils.m_strCloudBaseURI              = "http://api.cloud.example";
                    CloudUtils.m_strCloudAuthURI              = "http://auth-api.cloud.example";
                }
            }
            // An expired subscription ends the session before any trial handling. A payment
            // failure takes precedence over the expiry message, whose date is written as two-digit
            // month, two-digit day and four-digit year.
            if(cryptoLicenseRet.SubscriptionExpired)
            {
                if (cryptoLicenseRet.PaymentFailure)
                {
                    SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus("Payment Failure", SplashScreenThreaded.TypeOfMessage.Error);
                }
                else
                {
                    SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus(
                        String.Concat("Subscription expired on ",
                            cryptoLicenseRet.SubExpirationDate.ToString("MM/dd/yyyy"),
                            "."
                                     ), 
                        SplashScreenThreaded.TypeOfMessage.Error
                        );
                }

                ResetSession();
                return;
            }
            
            // A free edition skips the access-code prompt even when its trial has expired.
            if((cryptoLicenseRet.TrialExpired) && (!cryptoLicenseRet.FreeEdition))
            {
                // The access code is a licence code: it is saved and the licence is checked again.
                string accessCode = Utils.InputBox("Please enter the access code.", "Confirm continued evaluation", String.Empty, out bool accessCodeCancelled, false);
                // Cancelling the prompt or a failed save ends the session; the short-circuit means
                // SaveCryptoLicense is not called after a cancel.
                if (accessCodeCancelled || !CryptoLicenseTools.SaveCryptoLicense(accessCode))
                {
                    SplashScreenThreaded.SplashScreen.UpdateStatusTextWithStatus("Continued evaluation cancelled.", SplashScreenThreaded.TypeOfMessage.Error);
                    ResetSession();
                    return;
                }
                else
                {
                    // The local result is edited so the code below treats the session as a full
                    // licence rather than a free or trial one.
                    m_FreeEdition = false;
                    cryptoLicenseRet.FreeEdition = false;
                    m_TrialMode = false;
                    cryptoLicenseRet.TrialMode = false;

                    // The second check only updates RetValue; its result object is discarded, so
                    // the flags read below still come from the first check, with the edits just
                    // made.
                    RetValue = CryptoLicenseTools.CheckLicense(false, out CryptoLicenseRet _);
                }
            }


            // Leaving through the trial dialog's exit ends the session unless the licence is a
            // free edition.
            if( cryptoLicenseRet.ClickedExitOnTrialDialog && !cryptoLicenseRet.FreeEdition)
            {
                ResetSession();
            }
            else
            {
                // The splash screen is closed before any message box or feature setup below.
                SplashScreenThreaded.SplashScreen.CloseSplashScreen();
                
                if (RetValue)
                {
                    m_FreeEdition = cryptoLicenseRet.FreeEdition;

                    if (m_FreeEdition)
                    {
                        // A free edition hides or disables the admin, main button, exit, help,
                        // image, view, print, flip and drag controls and turns off image emailing.
                        // The per-feature enabling further down is skipped for it.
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

                    // exportFolderPath takes the edition title so it can be the first part of the
                    // user and access-level title built below.
                    exportFolderPath = Text;
                    // The edition level comes from the licence check: a valid licence gives at
                    // least the basic level.
                    if (PelvoNo.Constants.Globals.LoggedInAccessLevel < Access_Levels.User)
                        PelvoNo.Constants.Globals.LoggedInAccessLevel = Access_Levels.User;
                    if (PelvoNo.Constants.Globals.LoggedInAccessLevel >= Access_Levels.User)
                    {
                        if (cryptoLicenseRet.TrialMode)
                        {
                            SetTrialMode();
                        }

                        // Free editions always lose structured reporting, while licensed ones keep
                        // it only if the flag is set. Each other feature is switched on only by
                        // its own flag.
                        if (m_FreeEdition)
                        {
                            DisableStructuredReporting();
                        }
                        else
                        {
                            if (!cryptoLicenseRet.StructuredReporting)
                            {
                                DisableStructuredReporting();
                            }
                            if (cryptoLicenseRet.WebExport)
                            {
                                EnableWebExport();
                            }
                            if (cryptoLicenseRet.EmailImages)
                            {
                                EnableEmailImages();
                            }
                            if (cryptoLicenseRet.HL7Licensed)
                            {
                                EnableHL7();
                            }
                            if (cryptoLicenseRet.CineLicensed)
                            {
                                EnableCine();
                            }
                            else
                            {
                                // Cine is the one feature switched off explicitly, and the off
                                // state is copied into momentumTools so both objects hold the same
                                // value.
                                m_CineLicensed = false;
                                momentumTools.m_CineLicensed = m_CineLicensed;
                            }
                            if (cryptoLicenseRet.WorklistLicensed)
                            {
                                EnableWorklist();
                            }
                            if (cryptoLicenseRet.ObmelorMDPLicensed)
                            {
                                EnableObmelorMDP();
                            }
                        }
                        RenderTimerAndSetCloseTimerFunctionality();

                        m_LicenseUserData = cryptoLicenseRet.UserData;

                        String AccessLevel;
                        // The access level is turned into a label for the title. For example, an
                        // Administrator logged in as admin on a full licence gives "Licensed User
                        // - User: admin (Full)".
                        if (PelvoNo.Constants.Globals.LoggedInAccessLevel == Access_Levels.Administrator)
                        {
                            AccessLevel = "Full";
                        }
                        else if (PelvoNo.Constants.Globals.LoggedInAccessLevel == Access_Levels.Technician)
                        {
                            AccessLevel = "Advanced";
                        }
                        else if (PelvoNo.Constants.Globals.LoggedInAccessLevel == Access_Levels.User)
                        {
                            AccessLevel = "Basic";
                        }
                        else
                        {
                            AccessLevel = "N/A";
                        }

                        exportFileName = String.Concat(new string[] {
                            exportFolderPath,
                            " - User: ",
                            PelvoNo.Constants.Globals.LoggedInUserName,
                            " (",
                            AccessLevel,
                            ")"
                        });
                        Text = exportFileName;

                        // The login is recorded only when the connection test passes, so a
                        // database that cannot be reached does not stop the licence setup.
                        if(database.TestDBConn())
                        {
                            database.LogActivity(DBUtils.ActivityAction.Login, string.Empty);
                        }

                        if (emailRetryCount > 0)
                        {
                            idleTimer.Enabled = true;
                        }

                        DoGatherPerformanceTimerForm();

                        // Pending messages are handled only after the bDoLicense run.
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
                    // When the check fails, a message box about the internet connection appears
                    // unless the request was sent and a web exception was also reported. In both
                    // cases the session ends afterwards.
                    if (!cryptoLicenseRet.RequestSent ||
                        !cryptoLicenseRet.WebException
                        )
                    {
                        DialogResult dlgRes = MessageBox.Show("The licence could not be checked: there is no internet connection.");
                    }
                    ResetSession();
                }
            }
        }
        /// <summary>
        /// Ends the session by setting isDisposing and stopping the render timer; this method does
        /// not close the form.
        /// </summary>
        void ResetSession()
        {
            isDisposing = true;
            m_timerRenderImage.Enabled = false;
        }
    }
}
