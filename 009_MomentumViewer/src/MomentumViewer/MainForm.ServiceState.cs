/*
 * Reports IPC exceptions and shuts down the two IPC command senders, and switches which of four
 * list views is shown based on the checked radio button. HandleIpcException builds one text from
 * the exception, optionally shows it in a dialog and logs it. DisposeIpcSenders marshals itself
 * onto the UI thread, then stops each sender under its own lock and clears that sender's flags.
 * HandleServiceStateChanged sets isBusy before applying a view mode. HandleBusyStateChanged
 * consumes that flag, so it can skip the filter toggle that would otherwise collapse the view just
 * applied.
 */
using BrightIdeasSoftware;
using MomentumIPC;
using System;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void HandleIpcException(object sender, IPCEventExceptionArgs e)
        {
            // While the form is disposing, the exception is dropped entirely: no dialog and no log
            // entry.
            if (!isDisposing)
            {
                // The pieces join with no separator. An IOException therefore yields a first line
                // reading "Exception: IOException", then e.msg, then the full ToString output.
                string[] errorMsgComponents = new string[]{
                    "Exception: ",
                    e.ex.GetType().Name,
                    Environment.NewLine,
                    e.msg,
                    Environment.NewLine,
                    e.ex.ToString() };

                string errorMsg = String.Join(string.Empty, errorMsgComponents);

                if (Properties.Settings.Default.ShowIpcErrorDialogs)
                {
                    // Timeouts never raise a dialog, even with dialogs enabled, but they are still
                    // logged below.
                    if (!(e.ex is TimeoutException))
                    {
                        MessageBox.Show(errorMsg);
                    }
                }

                // Logging happens whether or not a dialog was shown.
                log.Error(errorMsg, e.ex);
            }
        }

        private void DisposeIpcSenders()
        {
            // Called from another thread, the method re-invokes itself on the UI thread and
            // returns, so the body runs exactly once, on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(DisposeIpcSenders));
                return;
            }

            // The stop call and the flag resets share the lock, so they happen together under it.
            lock (dicomSenderLock)
            {
                if (dicomCommandSender != null)
                {
                    dicomCommandSender.Stop();
                }
                // The flags are cleared even when no sender exists.
                dicomServiceRunning = false;
                dicomServiceStopping = false;
            }

            lock (momentumSenderLock)
            {
                if (momentumCommandSender != null)
                {
                    momentumCommandSender.Stop();
                }
                isCommandQueued = false;
                isSending = false;
            }
        }

        private void HandleServiceStateChanged(object sender, EventArgs e)
        {
            // This must be set before ApplyViewMode, because HandleBusyStateChanged reads and
            // clears it on its next call.
            isBusy = true;
            ApplyViewMode((RadioButton)sender);
        }

        private void UpdateStatusLabel()
        {
            // The checks run in a fixed order: compare, momentum, grid. When none of the three is
            // checked, radioAllViews is the fallback.
            RadioButton viewModeToSelect;
            if (compareLayoutRadio.Checked)
            {
                viewModeToSelect = compareLayoutRadio;
            }
            else if (momentumRadio.Checked)
            {
                viewModeToSelect = momentumRadio;
            }
            else if (gridLayoutRadio.Checked)
            {
                viewModeToSelect = gridLayoutRadio;
            }
            else
            {
                viewModeToSelect = radioAllViews;
            }

            // Each branch has two texts, and it picks the one with the warning suffix when that
            // branch's own flag is false.
            if (viewModeToSelect == compareLayoutRadio)
            {
                if (!dicomStarted)
                {
                    seriesLabel.Text = "Showing 'Exams To Download' (WARNING: Upgrade to 64-bit to enable Momentum)";
                }
                else
                {
                    seriesLabel.Text = "Showing 'Exams To Download'";
                }
            }
            else if (viewModeToSelect == momentumRadio)
            {
                if (!isAutoPlaying)
                {
                    seriesLabel.Text = "Showing 'Exams To Download' and 'Exams To Process' (WARNING: Upgrade to 64-bit to enable Momentum)";
                }
                else
                {
                    seriesLabel.Text = "Showing 'Exams To Download' and 'Exams To Process'";
                }
            }
            else if (viewModeToSelect == gridLayoutRadio)
            {
                if (!isConnected)
                {
                    seriesLabel.Text = "Showing 'Urgent Exams Only' (WARNING: Upgrade to 64-bit to enable Momentum)";
                }
                else
                {
                    seriesLabel.Text = "Showing 'Urgent Exams Only'";
                }
            }
            else
            {
                if (!fallbackHintShown)
                {
                    seriesLabel.Text = "Showing 'Hide Additional Info' (WARNING: Upgrade to 64-bit to enable Momentum)";
                }
                else
                {
                    seriesLabel.Text = "Showing 'Hide Additional Info'";
                }
            }
        }

        private void ApplyViewMode(RadioButton selectedRadio)
        {
            // A radio losing its check also raises the event, so only the newly checked radio gets
            // past here.
            if (!selectedRadio.Checked)
            {
                return;
            }

            // A known radio leaves exactly one list visible. A radio matching none of the four
            // leaves visibility unchanged.
            if (selectedRadio == compareLayoutRadio)
            {
                dicomList.Visible = true;
                backgroundLogList.Visible = false;
                hl7List.Visible = false;
                databaseLogList.Visible = false;
            }
            else if (selectedRadio == momentumRadio)
            {
                dicomList.Visible = false;
                backgroundLogList.Visible = true;
                hl7List.Visible = false;
                databaseLogList.Visible = false;
            }
            else if (selectedRadio == gridLayoutRadio)
            {
                dicomList.Visible = false;
                backgroundLogList.Visible = false;
                hl7List.Visible = true;
                databaseLogList.Visible = false;
            }
            else if (selectedRadio == radioAllViews)
            {
                dicomList.Visible = false;
                backgroundLogList.Visible = false;
                hl7List.Visible = false;
                databaseLogList.Visible = true;
            }

            // The status text refreshes only when isConnected2 is set, but the label is always
            // refreshed.
            if (isConnected2)
            {
                UpdateStatusText();
            }
            UpdateStatusLabel();
        }

        private void ApplyFilterMode(RadioButton selectedRadio)
        {
            if (!selectedRadio.Checked)
            {
                return;
            }

            // If the panel is hidden, selecting a radio opens it on the matching list and persists
            // ShowListPanel as true.
            if (!filterPanel.Visible)
            {
                ApplyViewMode(selectedRadio);
                filterPanel.Visible = true;
                actionButton4.Visible = true;
                Properties.Settings.Default.ShowListPanel = true;
                return;
            }

            // Selecting the view that is already shown collapses everything. radioAllViews counts
            // as already shown when none of the other three lists is visible.
            bool collapse = false;
            if (selectedRadio == compareLayoutRadio && dicomList.Visible)
            {
                collapse = true;
            }
            else if (selectedRadio == momentumRadio && backgroundLogList.Visible)
            {
                collapse = true;
            }
            else if (selectedRadio == gridLayoutRadio && hl7List.Visible)
            {
                collapse = true;
            }
            else if (selectedRadio == radioAllViews && !dicomList.Visible && !backgroundLogList.Visible && !hl7List.Visible)
            {
                collapse = true;
            }

            if (collapse)
            {
                dicomList.Visible = false;
                backgroundLogList.Visible = false;
                hl7List.Visible = false;
                databaseLogList.Visible = false;
                actionButton4.Visible = false;
                filterPanel.Visible = false;
            }
        }

        /// <summary>
        /// This hides the four lists, the fourth action button and the filter panel, without
        /// touching any setting.
        /// </summary>
        private void ResetListViews()
        {
            dicomList.Visible = false;
            backgroundLogList.Visible = false;
            hl7List.Visible = false;
            databaseLogList.Visible = false;
            actionButton4.Visible = false;
            filterPanel.Visible = false;
        }

        private void HandleBusyStateChanged(object sender, EventArgs e)
        {
            // After a service state change, the flag is cleared once. If the panel is visible,
            // this call stops here so the toggle does not collapse the view just applied. If the
            // panel is hidden, ApplyFilterMode still runs and opens it.
            if (isBusy)
            {
                isBusy = false;
                if (filterPanel.Visible)
                {
                    return;
                }
            }

            ApplyFilterMode((RadioButton)sender);
        }

        private void RefreshViewMenu(object sender, EventArgs e)
        {
            // This flips the menu item's check state.
            if (pageFirstMenuItem.Checked)
            {
                pageFirstMenuItem.Checked = false;
            }
            else
            {
                pageFirstMenuItem.Checked = true;
            }

            // The panel visibility and the persisted setting both follow the new check state, and
            // the license label receives the resulting visibility.
            mainPanel2.Visible = pageFirstMenuItem.Checked;
            Properties.Settings.Default.ShowListPanel = pageFirstMenuItem.Checked;
            UpdateLicenseLabel(mainPanel2.Visible);
        }
    }
}
