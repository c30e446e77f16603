/*
 * Loads the structured-report mappings and drives the form's progress panel from any thread.
 * LoadStructuredReport builds a DICOMSR from a mapping file beside the executable, or falls back
 * to the report held in ReportHolder066. The progress methods each hop onto the UI thread with a
 * synchronous Invoke and then update the bar, the labels and the panel. ShowProgress records
 * lastActivityTime, and UpdateTimeEstimate later measures throughput from it. So while
 * isLogExportRunning is set, ShowProgress has to run before any estimate. ProcessDicomSeriesSync
 * blocks the caller until the asynchronous series processing finishes.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Utils;
using Singletons;
using DateTime = System.DateTime;
using ProcessDICOMSeriesRet = PelvoNo.ProcessDICOMSeriesRet;
using Task = System.Threading.Tasks.Task;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns the held report unless the mapping file exists, in which case a new DICOMSR is
        /// always built.
        /// </summary>
        private DICOMSR LoadStructuredReport()
        {
            DICOMSR tmpRet = ReportHolder066.Report;

            // The default name list is kept if reading the file throws, because the failed
            // assignment leaves it unchanged.
            string[] tmpMappings = NameListHolder104.Names;
            string tmpPath = string.Concat(Application.StartupPath, StringTable.ReadString(7764));

            if (File.Exists(tmpPath))
            {
                try
                {
                    tmpMappings = File.ReadAllLines(tmpPath);
                }
                catch (Exception ep)
                {
                    // The read error is only reported. Execution continues, so a new DICOMSR may
                    // still be built from the default names.
                    DialogResult tmpDialogResult = MessageBox.Show(string.Concat(StringTable.ReadString(50788), tmpPath, StringTable.ReadString(13295), PelvoNo.StringHelpers.GetExceptionDetailsString(ep)));
                }

                // A null default list with no readable file falls back to the held report instead
                // of creating an empty DICOMSR.
                if (tmpMappings != null)
                {
                    tmpRet = new DICOMSR();
                    tmpRet.SRMappings = tmpMappings;
                }
            }
            return tmpRet;
        }

        private void UpdateControlStates()
        {
            // Invoke is synchronous, so a worker thread waits here until the UI thread has re-run
            // this method. Every method below follows the same pattern.
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(UpdateControlStates));
                return;
            }

            // Value and Step are only touched when the bar's style differs from the stored style
            // value.
            if ((int)progressBar.Style != EmbeddedData.ReadInt(18696))
            {
                progressBar.Value = progressBar.Minimum;
                progressBar.Step = EmbeddedData.ReadInt(18700);
            }

            // Collapses the panel to the bar's height and restores the default label texts used
            // before an export starts.
            progressPanel.Height = progressBar.Height;
            countLabel.Visible = EmbeddedData.ReadInt(18704) != 0;
            rateLabel.Visible = EmbeddedData.ReadInt(18708) != 0;
            rateLabel.Text = StringTable.ReadString(50837);
            percentLabel.Visible = EmbeddedData.ReadInt(18712) != 0;
            remainingLabel.Visible = EmbeddedData.ReadInt(18716) != 0;
            remainingLabel.Text = StringTable.ReadString(50848);
        }

        private void UpdateTimeEstimate(int currentIndex)
        {
            if (InvokeRequired)
            {
                Invoke(new IntAction(UpdateTimeEstimate), new object[] { currentIndex });
                return;
            }

            // Indexes outside the bar's Minimum..Maximum range are ignored entirely, so neither
            // the labels nor the bar move.
            if (currentIndex <= progressBar.Maximum)
            {
                if (currentIndex >= progressBar.Minimum)
                {
                    if (isLogExportRunning)
                    {
                        DateTime tmpNow = DateTime.Now;
                        TimeSpan tmpSinceStart = tmpNow.Subtract(lastActivityTime);
                        // Whole elapsed seconds, floored. A zero result is replaced by a stored
                        // value so the next division cannot divide by zero.
                        int elapsedSeconds = (int)Math.Floor(tmpSinceStart.TotalSeconds);
                        if (elapsedSeconds == 0)
                        {
                            elapsedSeconds = EmbeddedData.ReadInt(18728);
                        }

                        // All three operands are int, so this is integer division and the rate is
                        // truncated before it becomes a double.
                        double rate = currentIndex / elapsedSeconds / EmbeddedData.ReadInt(18732);
                        TimeSpan tmpElapsed = DateTime.Now - lastActivityTime;
                        // Items left divided by items per second. For example, Maximum 100, index
                        // 25 after 10 s gives 2.5 per second and 75 / 2.5 = 30 s remaining. Index
                        // 0 gives 0.
                        TimeSpan tmpRemaining = TimeSpan.FromSeconds(currentIndex > 0
                            ? (progressBar.Maximum - currentIndex) / (currentIndex / tmpElapsed.TotalSeconds)
                            : 0);
                        double estimatedTimeRemaining = tmpRemaining.TotalSeconds;

                        int displayValue = (int)Math.Floor(rate);
                        rateLabel.Text = string.Concat(displayValue.ToString(), StringTable.ReadString(50853));

                        // At or above the stored threshold, the time is split into a quotient part
                        // and a remainder part joined by a separator. Below it, whole seconds are
                        // shown.
                        if (estimatedTimeRemaining >= EmbeddedData.ReadDouble(18736))
                        {
                            displayValue = (int)Math.Floor(estimatedTimeRemaining / EmbeddedData.ReadDouble(18744));
                            string tmpMajor = displayValue.ToString();
                            string tmpSeparator = StringTable.ReadString(50862);
                            displayValue = (int)Math.Floor(estimatedTimeRemaining % EmbeddedData.ReadDouble(18752));
                            remainingLabel.Text = string.Concat(tmpMajor, tmpSeparator, displayValue.ToString(), StringTable.ReadString(50867));
                        }
                        else
                        {
                            displayValue = (int)Math.Floor(estimatedTimeRemaining);
                            remainingLabel.Text = string.Concat(displayValue.ToString(), StringTable.ReadString(50867));
                        }
                    }

                    // The bar's Value is set only under the same style check used for Step and
                    // Maximum.
                    if ((int)progressBar.Style != EmbeddedData.ReadInt(18760))
                    {
                        progressBar.Value = currentIndex;
                    }
                }
            }
        }

        private void ShowProgress(int maxValue)
        {
            if (InvokeRequired)
            {
                Invoke(new MaxChangedHandler(ShowProgress), new object[] { maxValue });
                return;
            }

            // Starting the clock here is what UpdateTimeEstimate measures elapsed time against.
            // The panel is enlarged so the rate and remaining labels fit.
            if (isLogExportRunning)
            {
                lastActivityTime = DateTime.Now;
                progressPanel.Height = EmbeddedData.ReadInt(18772);
                countLabel.Visible = EmbeddedData.ReadInt(18776) != 0;
                rateLabel.Visible = EmbeddedData.ReadInt(18780) != 0;
                percentLabel.Visible = EmbeddedData.ReadInt(18784) != 0;
                remainingLabel.Visible = EmbeddedData.ReadInt(18788) != 0;
            }

            // Maximum is applied only under the style check, so a later index above the old
            // Maximum is ignored by UpdateTimeEstimate.
            if ((int)progressBar.Style != EmbeddedData.ReadInt(18792))
            {
                progressBar.Maximum = maxValue;
            }
        }

        private void SetProgressValue(int step)
        {
            if (InvokeRequired)
            {
                Invoke(new CountAction(SetProgressValue), new object[] { step });
                return;
            }

            // The new Step only affects later PerformStep calls made by ResetProgress.
            if ((int)progressBar.Style != EmbeddedData.ReadInt(18804))
            {
                progressBar.Step = step;
            }
        }

        private void SetMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new MessageAction(SetMessage), new object[] { message });
                return;
            }

            messageLabel.Text = message;
        }

        private void ShowMessage()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(ShowMessage));
                return;
            }

            // Visibility comes from a stored flag, not a literal. HideMessage reads a separate
            // flag.
            messageLabel.Visible = EmbeddedData.ReadInt(18816) != 0;
        }

        private void HideMessage()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(HideMessage));
                return;
            }

            messageLabel.Visible = EmbeddedData.ReadInt(18820) != 0;
        }

        private void SetProgressBarStyle(ProgressBarStyle progressBarStyle)
        {
            if (InvokeRequired)
            {
                Invoke(new ProgressStyleAction(SetProgressBarStyle), new object[] { progressBarStyle });
                return;
            }

            // This style is what the other methods compare against before they touch Value, Step
            // or Maximum.
            progressBar.Style = progressBarStyle;
        }

        private void ShowProgressPanel()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(ShowProgressPanel));
                return;
            }

            // ShowProgressPanel and HideProgressPanel each read their own stored flag for the
            // panel's visibility.
            progressPanel.Visible = EmbeddedData.ReadInt(18832) != 0;
        }

        private void HideProgressPanel()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(HideProgressPanel));
                return;
            }

            progressPanel.Visible = EmbeddedData.ReadInt(18836) != 0;
        }

        private void ResetProgress()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(ResetProgress));
                return;
            }

            // Advances Value by the current Step, under the same style check.
            if ((int)progressBar.Style != EmbeddedData.ReadInt(18840))
            {
                progressBar.PerformStep();
            }
        }

        private void SetRunningState()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(SetRunningState));
                return;
            }

            // Runs only while an export is active. It then sets the flag and the enabled state of
            // the button, the rotate menu item and the left splitter panel from stored values.
            if (isLogExportRunning)
            {
                isLogExportRunning = EmbeddedData.ReadInt(18844) != 0;
                actionButton3.Enabled = EmbeddedData.ReadInt(18848) != 0;
                rotateMenuItem.Enabled = EmbeddedData.ReadInt(18852) != 0;
                mainSplitter.Panel1.Enabled = EmbeddedData.ReadInt(18856) != 0;
            }
        }

        /// <summary>
        /// Blocks the calling thread until ProcessDICOMSeries completes. A failure in the task
        /// surfaces from Wait as an AggregateException.
        /// </summary>
        private ProcessDICOMSeriesRet ProcessDicomSeriesSync(string inputPath, ImageProcessMode processMode, string outputPath, ImageFormat imageFormat)
        {
            Task<ProcessDICOMSeriesRet> task = ProcessDICOMSeries(inputPath, processMode, outputPath, imageFormat);
            task.Wait();
            return task.Result;
        }
    }
}
