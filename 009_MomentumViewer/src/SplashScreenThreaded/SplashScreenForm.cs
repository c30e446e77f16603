/*
 * Implements a borderless splash window with a background picture, a marquee spinner, a status
 * label and hidden OK and Yes/No buttons that callers reveal when they need an answer. Every
 * public method checks InvokeRequired and re-enters itself on the form's UI thread through Invoke,
 * so any thread can drive it. The public bThreaded field picks one of two modes: when set, button
 * clicks, activation and closing are reported through the custom events; when clear, the buttons
 * set DialogResult instead. In threaded mode the window can only be closed through
 * CloseSplashScreen, which raises the _isClosing flag that the FormClosing handler checks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SplashScreenThreaded
{
    /// <summary>
    /// Form whose operations can be driven from a worker thread while it stays alive on its own UI
    /// thread, or shown modally and answered through DialogResult.
    /// </summary>
    public class SplashScreenForm : Form
    {
        /// <summary>
        /// Created in the constructor and given the same text as the label on each update, so a
        /// message longer than the 500 by 20 label can still be read in full by hovering.
        /// </summary>
        private ToolTip toolTip1;
        /// <summary>
        /// Set only by CloseSplashScreen; while false, a threaded form cancels every close request.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Read each time a handler or button method runs, so it controls which path each click,
        /// focus, activation or close takes at that moment.
        /// </summary>
        public bool bThreaded;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar pbarSpinner;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox pbSplashScreen;
        private System.Windows.Forms.Button ButtonOkayToProceed;
        private System.Windows.Forms.Button buttonYes;
        private System.Windows.Forms.Button buttonNo;

        #region Constructor
        public SplashScreenForm()
        {
            InitializeComponent();

            SetAppIcon();

            // Reparenting the label onto the picture box makes the Transparent back colour show
            // the splash image behind the text instead of the form's black background.
            this.lblMessage.Parent = this.pbSplashScreen;
            this.lblMessage.BackColor = Color.Transparent;

            // Clears the designer's "Loading..." text, so the label stays empty until the first
            // status update.
            this.lblMessage.Text = string.Empty;
            this.lblMessage.ForeColor = Color.LimeGreen;

            this.toolTip1 = new ToolTip();
            this.pbarSpinner.Show();
        }
        #endregion

        /// <summary>
        /// True while the form is on screen.
        /// </summary>
        public bool IsShowing()
        {
            // IsDisposed is tested first, so Visible is not read on a form that has already been
            // disposed.
            return !IsDisposed && Visible;
        }

        #region Event Properties
        /// <summary>
        /// Backing field for OkayToProceedChanged; buttonOkayToProceed_Click invokes it directly
        /// when bThreaded is set.
        /// </summary>
        private EventHandler ButtonOkayToProceedClickedEvent;

        public event EventHandler OkayToProceedChanged
        {
            add
            {
                EventHandler handler = ButtonOkayToProceedClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    // Lock-free subscribe: the combined delegate is stored only if the field still
                    // holds the value read; if another thread changed it in between, the loop
                    // retries with the newer value, so simultaneous subscriptions are not lost.
                    // Every accessor below repeats this pattern with + or -.
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonOkayToProceedClickedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = ButtonOkayToProceedClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonOkayToProceedClickedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Raised by buttonYes_Click, only in threaded mode.
        /// </summary>
        private EventHandler ButtonYesClickedEvent;

        public event EventHandler YesSelectedChanged
        {
            add
            {
                EventHandler handler = ButtonYesClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonYesClickedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = ButtonYesClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonYesClickedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Raised by buttonNo_Click, only in threaded mode.
        /// </summary>
        private EventHandler ButtonNoClickedEvent;

        public event EventHandler NoSelectedChanged
        {
            add
            {
                EventHandler handler = ButtonNoClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonNoClickedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = ButtonNoClickedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonNoClickedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Raised from splash_form_FormClosed, only in threaded mode.
        /// </summary>
        private EventHandler SplashFormClosedEvent;

        public event EventHandler FormClosedChanged
        {
            add
            {
                EventHandler handler = SplashFormClosedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref SplashFormClosedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = SplashFormClosedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref SplashFormClosedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Raised from splash_form_Activated, only in threaded mode.
        /// </summary>
        private EventHandler SplashFormActivatedEvent;

        public event EventHandler FormActivatedChanged
        {
            add
            {
                EventHandler handler = SplashFormActivatedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref SplashFormActivatedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = SplashFormActivatedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref SplashFormActivatedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Raised by ShowOKButton and EnableOKButton after they focus the OK button, only in
        /// threaded mode.
        /// </summary>
        private EventHandler ButtonOKFocusedEvent;

        public event EventHandler ButtonOKFocusedChanged
        {
            add
            {
                EventHandler handler = ButtonOKFocusedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonOKFocusedEvent, comparand + value, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = ButtonOKFocusedEvent;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref ButtonOKFocusedEvent, comparand - value, comparand);
                } while (handler != comparand);
            }
        }
        #endregion

        #region Icon Methods
        private void SetAppIcon()
        {
            // Reads an icon embedded in the executing assembly; when no resource has that name the
            // stream is null and the form keeps its default icon.
            System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MomentumViewer.media.app.ico");
            if (iconStream != null)
            {
                Icon icon = new Icon(iconStream);
                this.Icon = icon;
            }
        }
        #endregion

        #region Splash Methods
        public void ShowSplashScreen()
        {
            // Invoke blocks the calling thread until the UI thread has run the call, so the form
            // is already shown when this returns to a worker.
            if (this.InvokeRequired)
            {
                this.Invoke(new CloseSplashScreenDelegate(ShowSplashScreen));
                return;
            }

            this.Show();

            // Activation is requested only in threaded mode, where the splash runs on its own
            // thread and would otherwise not take focus.
            if (bThreaded)
            {
                this.Activate();
            }

            // Refresh paints the form at once, so the splash appears even if its thread goes
            // straight on to other work.
            this.Refresh();
        }

        public void CloseSplashScreen()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CloseSplashScreenDelegate(CloseSplashScreen));
                return;
            }

            // Must be set before Close, otherwise splash_form_FormClosing cancels the close in
            // threaded mode.
            _isClosing = true;
            this.Close();
        }

        public void HideSplashScreen()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HideSplashScreenDelegate(HideSplashScreen));
                return;
            }

            // Hiding keeps the form and its handle alive, so RevealSplashScreen can show it again;
            // CloseSplashScreen is the only way to end it in threaded mode.
            this.Hide();
        }

        public void RevealSplashScreen()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RevealSplashScreenDelegate(RevealSplashScreen));
                return;
            }

            this.Show();
        }
        #endregion

        #region Update Methods
        public void UpdateStatusText(string text)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateStatusTextDelegate(UpdateStatusText), new object[] { text });
                return;
            }

            // Plain status text is always white, overriding any colour left by
            // UpdateStatusTextWithStatus.
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Text = text;
            this.toolTip1.SetToolTip(this.lblMessage, text);
        }

        public void UpdateStatusTextWithStatus(string text, TypeOfMessage tom)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateStatusWithStatusDelegate(UpdateStatusTextWithStatus), new object[] { text, tom });
                return;
            }

            // The switch has no default, so any TypeOfMessage value not listed keeps the label's
            // current colour.
            switch (tom)
            {
                case TypeOfMessage.Error:
                    this.lblMessage.ForeColor = Color.Red;
                    break;
                case TypeOfMessage.Warning:
                // Questions share the orange warning colour.
                case TypeOfMessage.Question:
                    this.lblMessage.ForeColor = Color.Orange;
                    break;
                case TypeOfMessage.Success:
                    this.lblMessage.ForeColor = Color.LimeGreen;
                    break;
            }

            this.lblMessage.Text = text;
            this.toolTip1.SetToolTip(this.lblMessage, text);
        }

        #endregion

        #region Okay Buttons
        public void ShowOKButton(string buttonText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ShowOkButtonDelegate(ShowOKButton), new object[] { buttonText });
                return;
            }

            this.ButtonOkayToProceed.Text = buttonText;
            this.ButtonOkayToProceed.Visible = true;

            // Focus is moved to the button before the event is raised, so a handler sees the
            // button as the focus target.
            this.ButtonOkayToProceed.Focus();

            if (bThreaded)
            {
                // The event fires whether or not Focus actually moved focus.
                if (ButtonOKFocusedEvent != null)
                {
                    ButtonOKFocusedEvent(this, new EventArgs());
                }
            }
        }

        public void HideOKButton()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HideOkButtonDelegate(HideOKButton));
                return;
            }

            // Only hides the button; its text and Enabled state remain for the next ShowOKButton.
            this.ButtonOkayToProceed.Visible = false;
        }

        public void EnableOKButton()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EnableOkButtonDelegate(EnableOKButton));
                return;
            }

            // Re-enabling also gives the button focus and, in threaded mode, raises
            // ButtonOKFocusedChanged, just like ShowOKButton.
            this.ButtonOkayToProceed.Enabled = true;
            this.ButtonOkayToProceed.Focus();

            if (bThreaded)
            {
                if (ButtonOKFocusedEvent != null)
                {
                    ButtonOKFocusedEvent(this, new EventArgs());
                }
            }
        }

        public void DisableOKButton()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DisableOkButtonDelegate(DisableOKButton));
                return;
            }

            this.ButtonOkayToProceed.Enabled = false;
        }
        #endregion

        #region Yes/No Buttons
        public void ShowYesNoButtons(string yesButtonText, string noButtonText, bool focusYesButton = true)
        {
            if (this.InvokeRequired)
            {
                // All three arguments are passed explicitly, since the optional default is not
                // applied through Invoke.
                this.Invoke(new ShowYesNoButtonsDelegate(ShowYesNoButtons), new object[] { yesButtonText, noButtonText, focusYesButton });
                return;
            }

            //yes
            buttonYes.Text = yesButtonText;
            buttonYes.Visible = true;

            // Exactly one of the two buttons gets focus: Yes when focusYesButton is true, No
            // otherwise.
            if (focusYesButton == true)
            {
                buttonYes.Focus();
            }

            //no
            buttonNo.Text = noButtonText;
            buttonNo.Visible = true;

            if (focusYesButton == false)
            {
                buttonNo.Focus();
            }
        }

        public void HideYesNoButtons()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HideYesNoButtonsDelegate(HideYesNoButtons));
                return;
            }

            buttonYes.Visible = false;

            buttonNo.Visible = false;
        }
        #endregion

        #region Form Events
        /// <summary>
        /// In threaded mode any close not started by CloseSplashScreen (for example Alt+F4) is
        /// cancelled; in modal mode every close proceeds, including the one caused by setting
        /// DialogResult.
        /// </summary>
        private void splash_form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.bThreaded)
            {
                if (!_isClosing)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs only after a close that was not cancelled, which in threaded mode means one started
        /// by CloseSplashScreen.
        /// </summary>
        private void splash_form_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.bThreaded)
            {
                if (SplashFormClosedEvent != null)
                {
                    SplashFormClosedEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// In modal mode, setting DialogResult to OK closes the form and ends ShowDialog with that
        /// result; in threaded mode the form stays open and subscribers decide what happens.
        /// </summary>
        private void buttonOkayToProceed_Click(object sender, EventArgs e)
        {
            if (this.bThreaded)
            {
                if (ButtonOkayToProceedClickedEvent != null)
                {
                    ButtonOkayToProceedClickedEvent(this, new EventArgs());
                }
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Same split as the OK button: event in threaded mode, DialogResult.Yes otherwise.
        /// </summary>
        private void buttonYes_Click(object sender, EventArgs e)
        {
            if (this.bThreaded)
            {
                if (ButtonYesClickedEvent != null)
                {
                    ButtonYesClickedEvent(this, new EventArgs());
                }
            }
            else
            {
                this.DialogResult = DialogResult.Yes;
            }
        }

        /// <summary>
        /// Same split: event in threaded mode, DialogResult.No otherwise.
        /// </summary>
        private void buttonNo_Click(object sender, EventArgs e)
        {
            if (this.bThreaded)
            {
                if (ButtonNoClickedEvent != null)
                {
                    ButtonNoClickedEvent(this, new EventArgs());
                }
            }
            else
            {
                this.DialogResult = DialogResult.No;
            }
        }

        private void splash_form_Load(object sender, EventArgs e)
        {
            // Raises the splash above other windows of the application as it first loads.
            this.BringToFront();
        }

        private void splash_form_Activated(object sender, EventArgs e)
        {
            // Fires on every activation, not only the first, so subscribers may be called several
            // times.
            if (this.bThreaded)
            {
                if (SplashFormActivatedEvent != null)
                {
                    SplashFormActivatedEvent(this, new EventArgs());
                }
            }
        }
        #endregion

        /// <summary>
        /// The tooltip is not added to components, so disposing the container does not release it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Lays out a 500 by 300 client area: the picture fills the area above the 20-pixel label
        /// and 10-pixel spinner docked at the bottom, and the three hidden 75 by 23 buttons sit on
        /// the picture at y 240, with Yes at x 251, No at 332 and OK at 413.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbarSpinner = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbSplashScreen = new System.Windows.Forms.PictureBox();
            this.ButtonOkayToProceed = new System.Windows.Forms.Button();
            this.buttonYes = new System.Windows.Forms.Button();
            this.buttonNo = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbSplashScreen)).BeginInit();
            this.SuspendLayout();
            // 
            // pbarSpinner
            // 
            this.pbarSpinner.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pbarSpinner.Location = new System.Drawing.Point(0, 290);
            this.pbarSpinner.MarqueeAnimationSpeed = 30;
            this.pbarSpinner.Name = "pbarSpinner";
            this.pbarSpinner.Size = new System.Drawing.Size(500, 10);
            this.pbarSpinner.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbarSpinner.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.LimeGreen;
            this.lblMessage.Location = new System.Drawing.Point(0, 270);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(500, 20);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "Loading...";
            // 
            // pbSplashScreen
            // 
            this.pbSplashScreen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbSplashScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbSplashScreen.Image = global::MomentumViewer.Properties.Resources.imgSplashScreenBackground;
            this.pbSplashScreen.InitialImage = global::MomentumViewer.Properties.Resources.imgSplashScreenInitial;
            this.pbSplashScreen.Location = new System.Drawing.Point(0, 0);
            this.pbSplashScreen.Name = "pbSplashScreen";
            this.pbSplashScreen.Size = new System.Drawing.Size(500, 270);
            this.pbSplashScreen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbSplashScreen.TabIndex = 2;
            this.pbSplashScreen.TabStop = false;
            // 
            // ButtonOkayToProceed
            // 
            this.ButtonOkayToProceed.Location = new System.Drawing.Point(413, 240);
            this.ButtonOkayToProceed.Name = "ButtonOkayToProceed";
            this.ButtonOkayToProceed.Size = new System.Drawing.Size(75, 23);
            this.ButtonOkayToProceed.TabIndex = 3;
            this.ButtonOkayToProceed.Text = "OK";
            this.ButtonOkayToProceed.UseVisualStyleBackColor = true;
            this.ButtonOkayToProceed.Visible = false;
            this.ButtonOkayToProceed.Click += new System.EventHandler(this.buttonOkayToProceed_Click);
            // 
            // buttonYes
            // 
            this.buttonYes.Location = new System.Drawing.Point(251, 240);
            this.buttonYes.Name = "buttonYes";
            this.buttonYes.Size = new System.Drawing.Size(75, 23);
            this.buttonYes.TabIndex = 4;
            this.buttonYes.Text = "Yes";
            this.buttonYes.UseVisualStyleBackColor = true;
            this.buttonYes.Visible = false;
            this.buttonYes.Click += new System.EventHandler(this.buttonYes_Click);
            // 
            // buttonNo
            // 
            this.buttonNo.Location = new System.Drawing.Point(332, 240);
            this.buttonNo.Name = "buttonNo";
            this.buttonNo.Size = new System.Drawing.Size(75, 23);
            this.buttonNo.TabIndex = 5;
            this.buttonNo.Text = "No";
            this.buttonNo.UseVisualStyleBackColor = true;
            this.buttonNo.Visible = false;
            this.buttonNo.Click += new System.EventHandler(this.buttonNo_Click);
            // 
            // SplashScreenForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(500, 300);
            this.Controls.Add(this.buttonNo);
            this.Controls.Add(this.buttonYes);
            this.Controls.Add(this.ButtonOkayToProceed);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pbSplashScreen);
            this.Controls.Add(this.pbarSpinner);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreenForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreenForm";
            this.Activated += new System.EventHandler(this.splash_form_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.splash_form_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.splash_form_FormClosed);
            this.Load += new System.EventHandler(this.splash_form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbSplashScreen)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Each delegate matches the signature of the method that creates it, so Invoke can call
        /// that same method again on the UI thread with the original arguments.
        /// </summary>
        private delegate void ShowOkButtonDelegate(string buttonText);
        private delegate void HideYesNoButtonsDelegate();
        private delegate void UpdateStatusWithStatusDelegate(string text, TypeOfMessage tom);
        private delegate void UpdateStatusTextDelegate(string text);
        private delegate void DisableOkButtonDelegate();
        private delegate void CloseSplashScreenDelegate();
        private delegate void EnableOkButtonDelegate();
        private delegate void HideSplashScreenDelegate();
        private delegate void HideOkButtonDelegate();
        private delegate void ShowYesNoButtonsDelegate(string yesButtonText, string noButtonText, bool focusYesButton = true);
        private delegate void RevealSplashScreenDelegate();
        #endregion
    }
}
