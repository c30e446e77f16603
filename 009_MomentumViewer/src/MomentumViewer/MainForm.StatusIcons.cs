/*
 * Keeps MainForm's status indicators current: two check/cross icon panels, the four event lists,
 * the layout toggle and a composed warning message in helpLinkLabel. Every method that touches
 * controls first checks InvokeRequired and re-runs itself on the UI thread, some through the
 * blocking Invoke and others through the non-blocking BeginInvoke. ThirdUseGreen and archiveReady
 * remember the state each panel last showed, so icons are swapped only when that state changes.
 * archiveReady also picks the image set that AdvanceCheckAnimation and ResetCheckIcon draw from.
 * RebuildStatusText turns a group of form flags into one message for SetLinkText, and
 * ApplyLogSettings runs it after processing the refresh log types.
 */
using System;
using System.ServiceModel;
using System.Web;
using System.Windows.Forms;
using MomentumIPC;
using PelvoNo.Logging;
using PelvoNo.Model;
using MomentumViewer;
using System.Data.Entity;

using PelvoNo;
using System.Xml.Serialization;



namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region

        /// <summary>
        /// Posts itself with BeginInvoke when called off the UI thread, so the caller returns
        /// before ThirdPanel changes. On the UI thread it compares ok with ThirdUseGreen and only
        /// assigns images on a change, putting the same brightest check or cross into both
        /// BackgroundImage and BlendImage.
        /// </summary>
        private void UpdateStatusIcon(bool ok)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BoolChangedHandler(UpdateStatusIcon), new object[] { ok });
            }
            else
            {
                bool changed = ThirdUseGreen != ok;
                ThirdUseGreen = ok;
                if (changed)
                {
                    if (ok)
                    {
                        ThirdPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                        ThirdPanel.BlendImage = Utils.greenCheckImageBrightest;
                    }
                    else
                    {
                        ThirdPanel.BackgroundImage = Utils.redCrossImageBrightest;
                        ThirdPanel.BlendImage = Utils.redCrossImageBrightest;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the blocking Invoke, so the caller waits until the frames are set. It resets
        /// contrast to 0 and shows frame 1 as the background with frame 2 as the blend image, which
        /// leaves frameIndex at 2. The set is green checks when archiveReady is true and red
        /// crosses otherwise. An image array with fewer than three entries throws, and the empty
        /// catch swallows that, leaving the old images.
        /// </summary>
        private void AdvanceCheckAnimation()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(AdvanceCheckAnimation));
                return;
            }
            contrast = 0f;
            frameIndex = 1;
            try
            {
                if (archiveReady)
                {
                    mainPanel.BackgroundImage = Utils.greenCheckImages[frameIndex];
                    frameIndex += 1;
                    mainPanel.BlendImage = Utils.greenCheckImages[frameIndex];
                }
                else
                {
                    mainPanel.BackgroundImage = Utils.redCrossImages[frameIndex];
                    frameIndex += 1;
                    mainPanel.BlendImage = Utils.redCrossImages[frameIndex];
                }
            }
            catch
            {
            }

            // Runs whether or not the frame lookup threw, so idleTimer2 always ends disabled with
            // Value 1.
            idleTimer2.Value = 1;
            idleTimer2.Enabled = false;
        }

        /// <summary>
        /// Stops idleTimer2 before changing images, then always puts the brightest check or cross
        /// on mainPanel according to archiveReady. Unlike SetWorklistIcon, it does not check
        /// whether the state changed.
        /// </summary>
        private void ResetCheckIcon()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(ResetCheckIcon));
                return;
            }
            idleTimer2.Enabled = false;
            if (archiveReady)
            {
                mainPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                mainPanel.BlendImage = Utils.greenCheckImageBrightest;
            }
            else
            {
                mainPanel.BackgroundImage = Utils.redCrossImageBrightest;
                mainPanel.BlendImage = Utils.redCrossImageBrightest;
            }
        }

        /// <summary>
        /// Same pattern as UpdateStatusIcon, but for mainPanel and archiveReady. Example:
        /// archiveReady true and ok false gives changed true, so the red cross is shown and later
        /// animation frames come from the cross set.
        /// </summary>
        private void SetWorklistIcon(bool ok)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BoolChangedHandler(SetWorklistIcon), new object[] { ok });
            }
            else
            {
                bool changed = archiveReady != ok;
                archiveReady = ok;
                if (changed)
                {
                    if (ok)
                    {
                        mainPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                        mainPanel.BlendImage = Utils.greenCheckImageBrightest;
                    }
                    else
                    {
                        mainPanel.BackgroundImage = Utils.redCrossImageBrightest;
                        mainPanel.BlendImage = Utils.redCrossImageBrightest;
                    }
                }
            }
        }

        /// <summary>
        /// When autoHideCheckBox is checked, the four lists are bound to the primary buffers;
        /// otherwise they are bound to the back buffers. The checkbox state is then copied into the
        /// AutoHide setting.
        /// </summary>
        private void OnSettingsChanged(object sender, EventArgs e)
        {
            if (autoHideCheckBox.Checked)
            {
                dicomList.SetObjects(dicomEventBuffer);
                backgroundLogList.SetObjects(momentumEventBuffer);
                hl7List.SetObjects(eventBuffer);
                databaseLogList.SetObjects(databaseLogBuffer);
            }
            else
            {
                dicomList.SetObjects(dicomEventBackBuffer);
                backgroundLogList.SetObjects(momentumEventBackBuffer);
                hl7List.SetObjects(hl7EventBackBuffer);
                databaseLogList.SetObjects(databaseLogBackBuffer);
            }
            Properties.Settings.Default.AutoHide = autoHideCheckBox.Checked;
        }

        /// <summary>
        /// mainPanel2's checked state chooses between the compact and standard layout.
        /// </summary>
        private void OnRefreshRequested(object sender, EventArgs e)
        {
            if (mainPanel2.Checked)
            {
                ApplyCompactLayout();
            }
            else
            {
                ApplyStandardLayout();
            }
        }

        /// <summary>
        /// Disables mainPanel2, enables pageFirstMenuItem, records CompactLayout as false and
        /// refreshes the header arrow from mainPanel2.Checked.
        /// </summary>
        private void ApplyStandardLayout()
        {
            mainPanel2.Enabled = false;
            pageFirstMenuItem.Enabled = true;
            Properties.Settings.Default.CompactLayout = false;
            UpdateLicenseLabel(mainPanel2.Checked);
        }

        /// <summary>
        /// Does the same as ApplyStandardLayout, but also disables filterPanel and records
        /// CompactLayout as true.
        /// </summary>
        private void ApplyCompactLayout()
        {
            mainPanel2.Enabled = false;
            filterPanel.Enabled = false;
            pageFirstMenuItem.Enabled = true;
            Properties.Settings.Default.CompactLayout = true;
            UpdateLicenseLabel(mainPanel2.Checked);
        }

        /// <summary>
        /// Sets the header arrow to "&lt;" when expanded is true and "&gt;" otherwise. Off the UI
        /// thread the change is posted with BeginInvoke.
        /// </summary>
        private void UpdateLicenseLabel(bool expanded)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BoolLicenseHandler(UpdateLicenseLabel), new object[] { expanded });
            }
            else if (expanded)
            {
                listHeaderLabel.Text = "<";
            }
            else
            {
                listHeaderLabel.Text = ">";
            }
        }

        /// <summary>
        /// Writes helpLinkLabel only when the text differs, so repeated calls with the same message
        /// leave the label untouched.
        /// </summary>
        private void SetLinkText(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DashboardTextHandler(SetLinkText), new object[] { text });
            }
            else if (!helpLinkLabel.Text.Equals(text))
            {
                helpLinkLabel.Text = text;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread, because it both reads the form's flags and sets
        /// helpLinkLabel.LinkBehavior directly.
        /// </summary>
        private void RebuildStatusText()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(RebuildStatusText));
                return;
            }
            // True when any problem flag is set. When it is false every part stays empty, and
            // SetLinkText below clears the label.
            bool showMessage = m_SubPaymentFailure || m_SubPaymentMethodInvalid || !isAutoSaveEnabled || !dicomStarted || !isAutoPlaying || (m_WorklistLicensed && (isClosing || !isConnected)) || !fallbackHintShown || isSearchPending || isDirty;
            string message = string.Empty;
            string profileText = string.Empty;
            string receiveText = string.Empty;
            string accessText = string.Empty;
            string paymentText = string.Empty;
            if (showMessage == true)
            {
                // Only one payment text is kept: a payment failure wins over an invalid payment
                // method.
                if (m_SubPaymentFailure)
                {
                    paymentText = PelvoNo.Strings.Strings.UploadingPaymentFailed;
                }
                else if (m_SubPaymentMethodInvalid)
                {
                    paymentText = PelvoNo.Strings.Strings.ExpiredPaymentMethodCannotUpload;
                }

                if (!dicomStarted)
                {
                    receiveText = PelvoNo.Strings.Strings.ExpiredLicenseCannotUpload;
                }

                if (!isAutoSaveEnabled)
                {
                    profileText = PelvoNo.Strings.Strings.ExpiredLicenseCannotUpdateProfile;
                }

                if (isSearchPending)
                {
                    accessText = PelvoNo.Strings.Strings.WindowsInfoNoAccess;
                }

                // Each later item is assigned when its part is still empty and appended otherwise,
                // then followed by CRLF. Example: !dicomStarted and !isAutoPlaying give
                // ExpiredLicenseCannotUpload + CannotReceiveStudies + "\r\n". A lone
                // expired-license text gets no CRLF.
                if (!isAutoPlaying)
                {
                    if (receiveText.IsNullOrInvalid())
                    {
                        receiveText = PelvoNo.Strings.Strings.CannotReceiveStudies;
                    }
                    else
                    {
                        receiveText += PelvoNo.Strings.Strings.CannotReceiveStudies;
                    }
                    receiveText += "\r\n";
                }

                if (isDirty)
                {
                    if (accessText.IsNullOrInvalid())
                    {
                        accessText = PelvoNo.Strings.Strings.DefaultDatabaseCannotBeAccessed;
                    }
                    else
                    {
                        accessText += PelvoNo.Strings.Strings.DefaultDatabaseCannotBeAccessed;
                    }
                    accessText += "\r\n";
                }
                if (m_WorklistLicensed && !isConnected)
                {
                    if (receiveText.IsNullOrInvalid())
                    {
                        receiveText = PelvoNo.Strings.Strings.CannotReceiveWorklists;
                    }
                    else
                    {
                        receiveText += PelvoNo.Strings.Strings.CannotReceiveWorklists;
                    }
                    receiveText += "\r\n";
                }
                if (m_WorklistLicensed && isClosing)
                {
                    if (accessText.IsNullOrInvalid())
                    {
                        accessText = PelvoNo.Strings.Strings.MergeDatabaseCannotBeAccessed;
                    }
                    else
                    {
                        accessText += PelvoNo.Strings.Strings.MergeDatabaseCannotBeAccessed;
                    }
                    accessText += "\r\n";
                }
                if (!fallbackHintShown)
                {
                    if (receiveText.IsNullOrInvalid())
                    {
                        receiveText = PelvoNo.Strings.Strings.CannotSetActiveRefreshOption;
                    }
                    else
                    {
                        receiveText += PelvoNo.Strings.Strings.CannotSetActiveRefreshOption;
                    }
                    receiveText += "\r\n";
                }
                // The label is not underlined when a payment problem is shown and always
                // underlined otherwise. This is set only while some message is being built.
                if (!paymentText.IsNullOrInvalid())
                {
                    helpLinkLabel.LinkBehavior = LinkBehavior.NeverUnderline;
                    message = paymentText;
                }
                else
                {
                    helpLinkLabel.LinkBehavior = LinkBehavior.AlwaysUnderline;
                }

                // The parts are joined in the order payment, receive, access, profile, with
                // BulletPoint placed between non-empty parts. Example: payment and access texts
                // give paymentText + BulletPoint + accessText.
                if (!receiveText.IsNullOrInvalid())
                {
                    if (!message.IsNullOrInvalid())
                    {
                        message = message + PelvoNo.Strings.Strings.BulletPoint + receiveText;
                    }
                    else
                    {
                        message = receiveText;
                    }
                }

                if (!accessText.IsNullOrInvalid())
                {
                    if (!message.IsNullOrInvalid())
                    {
                        message = message + PelvoNo.Strings.Strings.BulletPoint;
                    }
                    message = message + accessText;
                }
                if (!profileText.IsNullOrInvalid())
                {
                    if (!message.IsNullOrInvalid())
                    {
                        message = message + PelvoNo.Strings.Strings.BulletPoint;
                    }
                    message = message + profileText;
                }
            }
            // Already on the UI thread here, so SetLinkText updates the label directly, or clears
            // it when message is empty.
            SetLinkText(message);
        }
        /// <summary>
        /// Processes the refresh log types in a fixed order; the worklist target is processed only
        /// when m_WorklistLicensed, and it is the only call passing true. The status text is
        /// rebuilt next. The switch refreshes the menu or the panels according to
        /// currentDisplayMode, and any other mode skips it. Because the mode is reset to Idle at
        /// the end, a later call does no menu or panel work until something sets the mode again.
        /// </summary>
        void ApplyLogSettings()
        {
            ProcessEvents(SvcLogType.ACTIVE_REFRESH_TARGET, false);
            ProcessEvents(SvcLogType.ACTIVE_REFRESH_OPTIONAL, false);
            if (m_WorklistLicensed)
            {
                ProcessEvents(SvcLogType.ACTIVE_REFRESH_WORKLIST_TARGET, true);
            }
            ProcessEvents(SvcLogType.ACTIVE_REFRESH_WORKLIST_OPTIONAL, false);
            RebuildStatusText();
            switch (currentDisplayMode)
            {
                case DisplayMode.Menu:
                    UpdateMenuState();
                    break;
                case DisplayMode.Panels:
                    ShowMainPanels();
                    break;
            }
            UpdateStatusText();
            currentDisplayMode = DisplayMode.Idle;
        }
        #endregion
    }
}
