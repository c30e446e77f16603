using System;
using System.Threading;
using System.Windows.Forms;
using PelvoNo.Logging;

namespace SplashScreenThreaded
{
    #region ThreadedSplashScreen

    /// <summary>
    /// To use:
    /// Display and close a Splash Screen from ANY thread:
    /// SplashScreen.ShowSplashScreen();
    /// SplashScreen.CloseSplashScreen();
    /// You can now interact with the Splash Screen before it gets closed:
    /// SplashScreen.UpdateStatusText("Some status..."); - Updates the status text
    /// SplashScreen.ShowOKButton("&Something..."); - Shows and enables the OK button - user can thus bail out
    /// SplashScreen.ShowYesNoButtons("&Yes...","&No..."); - Shows and enables the Yes/No buttons - user can interact
    /// SplashScreen.HideSplashScreen(); - Hides the Splash Screen but doesn't close it
    /// SplashScreen.RevealSplashScreen(); - Shows the Splash Screen after it has been hidden
    /// SplashScreen.ShowModalSplashMessage("Message",TypeOfMessage.Warning);
    ///                                                             - displays a modal form (on small/empty sc)
    /// _OKToContinue = SplashScreen.ShowYesNoSplashMessage("Message","&Yes...","&No...");
    ///                                                             - displays a modal form (empty splash sc)
    /// </summary>
    public static class SplashScreen
    {
        #region Private Properties

        private static SplashScreenForm ssf;
        private static bool bHasThreadFinished;

        #endregion Private Properties

        #region Public Properties

        public static bool _OKToContinue;

        public static bool _YesSelected;

        public static bool _NoSelected;
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The splash screen's form (null before it is made).
        /// </summary>
        public static Form GetForm()
        {
            return ssf;
        }

        public static bool IsShowing()
        {
            // Once the created event has fired, this returns false even while the form still
            // exists.
            if (!bHasThreadFinished)
            {
                if (ssf != null)
                {
                    return ssf.IsShowing();
                }
            }

            // Once, bHasThreadFinished is TRUE, then the Splash Screen is never showing!
            return false;
        }

        public static void ShowSplashScreen()
        {
            // Non-threaded path: the form is created on the calling thread and none of the button
            // events are hooked, so the static answer flags are not set by this form.
            if (ssf == null)
            {
                ssf = new SplashScreenForm();
                ssf.Show();
            }
            else
            {
                ssf.Show();
            }
        }

        /// <summary>
        /// Creates a thread to show the Splash Screen.
        /// </summary>
        public static void ShowSplashScreenThreaded()
        {
            // A second call while a form exists does nothing; the first form and its handlers stay
            // in place.
            if (ssf == null)
            {
                ssf = new SplashScreenForm();

                // Set before Show so the form knows how it is being run when it starts; the Close
                // and message methods branch on this flag.
                ssf.bThreaded = true;

                ssf.FormClosedChanged += ProcessSplashScreenCreated;
                ssf.OkayToProceedChanged += ProcessOKSelected;
                ssf.YesSelectedChanged += ProcessYesSelected;
                ssf.NoSelectedChanged += ProcessNoSelected;

                // The form runs its message loop on this thread, which the calls from other
                // threads (Invoke) and its closing need.
                Application.Run(ssf);
            }
        }

        static void ProcessSplashScreenCreated(object sender, EventArgs e)
        {
            bHasThreadFinished = true;
        }

        static void ProcessOKSelected(object sender, EventArgs e)
        {
            _OKToContinue = true;
        }

        static void ProcessYesSelected(object sender, EventArgs e)
        {
            _YesSelected = true;
        }

        static void ProcessNoSelected(object sender, EventArgs e)
        {
            _NoSelected = true;
        }

        /// <summary>
        /// Unconditionally closes the Splash Screen
        /// When the Splash Screen runs threaded, we wait for the thread to end processing after closing the Form.
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (ssf != null)
            {
                ssf.CloseSplashScreen();

                if (ssf.bThreaded)
                {
                    // In threaded mode the flag is set only by the SplashScreenCreated handler, so
                    // this loop blocks in 100 ms steps until the form raises that event; if it
                    // never fires, the caller never returns.
                    while (!bHasThreadFinished)
                    {
                        Thread.Sleep(100);
                    }
                }
                // Clearing the field lets a later ShowSplashScreen or ShowSplashScreenThreaded
                // build a fresh form.
                ssf = null;
            }
        }

        public static void HideSplashScreen()
        {
            if (ssf != null)
            {
                ssf.Hide();
            }
        }

        public static void RevealSplashScreen()
        {
            if (ssf != null)
            {
                ssf.Show();
            }
        }

        #region Message updates

        public static void UpdateStatusText(string Text)
        {
            if (ssf != null)
            {
                ssf.UpdateStatusText(Text);
            }
        }

        public static void UpdateStatusTextWithStatus(string Text, TypeOfMessage tom)
        {
            if (ssf != null)
            {
                ssf.UpdateStatusTextWithStatus(Text, tom);
            }
        }
        #endregion


        /// <summary>
        /// Call this method to interact with the Splash Screen...
        /// </summary>
        public static void ShowOKButton(string buttonText)
        {
            if (ssf != null)
            {
                // Reset before the button appears so an old OK answer cannot be mistaken for a new
                // one.
                _OKToContinue = false;
                ssf.ShowOKButton(buttonText);
            }
        }

        public static void HideOKButton()
        {
            if (ssf != null)
            {
                ssf.HideOKButton();
            }
        }

        public static void EnableOKButton()
        {
            if (ssf != null)
            {
                ssf.EnableOKButton();
            }
        }

        public static void DisableOKButton()
        {
            if (ssf != null)
            {
                ssf.DisableOKButton();
            }
        }

        public static void ShowYesNoButtons(string YesButtonText, string NoButtonText, bool FocusYesButton = true)
        {
            if (ssf != null)
            {
                // Both answers are cleared together so the threaded wait sees only the coming
                // click.
                _YesSelected = false;
                _NoSelected = false;
                ssf.ShowYesNoButtons(YesButtonText, NoButtonText, FocusYesButton);
            }
        }

        public static void HideYesNoButtons()
        {
            if (ssf != null)
            {
                ssf.HideYesNoButtons();
            }
        }

        /// <summary>
        /// The Splash Screen is hidden (after first displaying the modal message), and this just displays the message...
        /// </summary>
        public static void ShowModalSplashMessage(string strMsg, TypeOfMessage msgType)
        {
            if (ssf != null)
            {
                // YesNoCancel gets an OK button; every other message type gets a Retry button,
                // though both set the same OK flag.
                if (msgType == TypeOfMessage.Warning)
                {
                    ShowOKButton("&OK");
                }
                else
                {
                    ShowOKButton("&Retry");
                }

                UpdateStatusTextWithStatus(strMsg, msgType);

                if (ssf.bThreaded)
                {
                    // Threaded mode polls the flag set by ProcessOKSelected instead of running a
                    // dialog; ShowOKButton has just reset it to false, so only a new OK click
                    // releases the wait.
                    while (!_OKToContinue)
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    // Hide before ShowDialog, since a form that is already visible cannot be shown
                    // modally.
                    ssf.Hide();

                    DialogResult dr = ssf.ShowDialog();
                    ssf.Hide();
                }

                // Both modes end with the splash hidden but not closed, so RevealSplashScreen can
                // bring it back.
                HideSplashScreen();
            }
        }


        /// <summary>
        /// The Splash Screen is hidden (after first displaying the modal message), and this just displays the message...
        /// </summary>
        public static bool ShowYesNoSplashMessage(string strMsg, string YesButtonText, string NoButtonText, bool FocusYesButton = true)
        {
            // Stays false when no splash form exists.
            bool bResult = false;

            if (ssf != null)
            {
                ShowYesNoButtons(YesButtonText, NoButtonText, FocusYesButton);
                UpdateStatusTextWithStatus(strMsg, TypeOfMessage.Question);

                if (ssf.bThreaded)
                {
                    // Waits until either Yes or No raises its event; both flags were cleared by
                    // ShowYesNoButtons, so an answer from an earlier prompt cannot end this wait.
                    while (!_YesSelected && !_NoSelected)
                    {
                        Thread.Sleep(100);
                    }
                    // If both flags were somehow set, Yes takes precedence.
                    bResult = _YesSelected;
                }
                else
                {
                    ssf.Hide();

                    // Any result other than Yes, including closing the dialog, counts as false.
                    if (ssf.ShowDialog() == DialogResult.Yes)
                    {
                        bResult = true;
                    }
                    ssf.Close();
                }

                HideSplashScreen();
            }

            return bResult;
        }
        #endregion Public Methods


        /// <summary>
        /// Effectively desingates the use for the MessageBoxIcon and the TypeOfMessage colour...
        /// </summary>
        public static TypeOfMessage GetMessageTypeForLogLevel(LogLevel lvl)
        {
            if (lvl == LogLevel.Debug)
            {
                return TypeOfMessage.Success;
            }
            else if (lvl == LogLevel.Info)
            {
                return TypeOfMessage.Question;
            }
            else if (lvl == LogLevel.Warning)
            {
                return TypeOfMessage.Warning;
            }
            return TypeOfMessage.Success;
        }

        /// <summary>
        /// Uses the same level order as GetMessageTypeForLogLevel; keep the two in step when adding
        /// levels.
        /// </summary>
        public static MessageBoxIcon GetMessageIconForLogLevel(LogLevel lvl)
        {
            if (lvl == LogLevel.Debug)
            {
                return MessageBoxIcon.Information;
            } 
            else if (lvl == LogLevel.Info)
            {
                return MessageBoxIcon.Question;
            }
            else if (lvl == LogLevel.Warning)
            {
                return MessageBoxIcon.Exclamation;
            }
            return MessageBoxIcon.Information;
        }
    }
        #endregion ThreadedSplashScreen
}
