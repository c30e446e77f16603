/*
 * Drives image-frame animations on four panels of the main form. AnimateMainPanel raises a
 * contrast value on each call and, whenever that value reaches a stored threshold, steps mainPanel
 * through either the green-check or the red-cross frame array, depending on archiveReady. It moves
 * forward while isAnimating is set and backward otherwise. The First, Second and Third method
 * groups each own one panel with its index, phase, colour flag and timer. Start resets the index
 * and phase and configures the timer, Stop sets the timer's Enabled flag and shows the brightest
 * image, and Set records the colour, with each method marshalling itself onto the UI thread before
 * touching controls.
 */
using System;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Has an event-handler signature. On every call, contrast grows by StepFactor times a
        /// stored float, and frames change only on calls where it reaches the stored threshold, so
        /// StepFactor sets how many calls pass between frame steps.
        /// </summary>
        private void AnimateMainPanel(object sender, EventArgs e)
        {
            contrast = contrast + StepFactor * EmbeddedData.ReadFloat(16728);

            // Once the threshold is reached, contrast restarts from a stored value, and
            // archiveReady picks the frame array: green checks when true, red crosses otherwise.
            if (contrast >= EmbeddedData.ReadFloat(16732))
            {
                contrast = EmbeddedData.ReadFloat(16736);

                if (archiveReady)
                {
                    if (isAnimating)
                    {
                        // Forward step: one stored offset is checked against the array length,
                        // then the index advances by another stored step. BlendImage keeps the
                        // frame from before the step and BackgroundImage gets the frame after it.
                        if (frameIndex + EmbeddedData.ReadInt(16740) < Utils.greenCheckImages.Length)
                        {
                            mainPanel.BlendImage = Utils.greenCheckImages[frameIndex];
                            frameIndex = frameIndex + EmbeddedData.ReadInt(16744);
                            mainPanel.BackgroundImage = Utils.greenCheckImages[frameIndex];
                        }
                        else
                        {
                            // The forward run has reached the end of the array, so isAnimating is
                            // reassigned from a stored flag and both images show the same frame,
                            // leaving no differing pair to blend.
                            isAnimating = EmbeddedData.ReadInt(16748) != 0;
                            mainPanel.BackgroundImage = Utils.greenCheckImages[frameIndex];
                            mainPanel.BlendImage = Utils.greenCheckImages[frameIndex];
                        }
                    }
                    else
                    {
                        // The backward step mirrors the forward one with the roles swapped:
                        // BackgroundImage keeps the frame from before the step and BlendImage gets
                        // the one after. It continues while the index minus a stored offset stays
                        // above a stored lower bound.
                        if (frameIndex - EmbeddedData.ReadInt(16752) > EmbeddedData.ReadInt(16756))
                        {
                            mainPanel.BackgroundImage = Utils.greenCheckImages[frameIndex];
                            frameIndex = frameIndex - EmbeddedData.ReadInt(16760);
                            mainPanel.BlendImage = Utils.greenCheckImages[frameIndex];
                        }
                        else
                        {
                            // At the lower bound, both images are set to a stored fixed index
                            // rather than to frameIndex, and isAnimating is reassigned from a
                            // stored flag. frameIndex itself is left unchanged here.
                            isAnimating = EmbeddedData.ReadInt(16764) != 0;
                            mainPanel.BackgroundImage = Utils.greenCheckImages[EmbeddedData.ReadInt(16768)];
                            mainPanel.BlendImage = Utils.greenCheckImages[EmbeddedData.ReadInt(16772)];
                        }
                    }
                }
                else
                {
                    // The same forward and backward logic as above, applied to redCrossImages when
                    // archiveReady is false. frameIndex and isAnimating are shared by both arrays,
                    // so a change of archiveReady carries the current index over to the other
                    // array.
                    if (isAnimating)
                    {
                        if (frameIndex + EmbeddedData.ReadInt(16776) < Utils.redCrossImages.Length)
                        {
                            mainPanel.BlendImage = Utils.redCrossImages[frameIndex];
                            frameIndex = frameIndex + EmbeddedData.ReadInt(16780);
                            mainPanel.BackgroundImage = Utils.redCrossImages[frameIndex];
                        }
                        else
                        {
                            isAnimating = EmbeddedData.ReadInt(16784) != 0;
                            mainPanel.BackgroundImage = Utils.redCrossImages[frameIndex];
                            mainPanel.BlendImage = Utils.redCrossImages[frameIndex];
                        }
                    }
                    else
                    {
                        if (frameIndex - EmbeddedData.ReadInt(16788) > EmbeddedData.ReadInt(16792))
                        {
                            mainPanel.BackgroundImage = Utils.redCrossImages[frameIndex];
                            frameIndex = frameIndex - EmbeddedData.ReadInt(16796);
                            mainPanel.BlendImage = Utils.redCrossImages[frameIndex];
                        }
                        else
                        {
                            isAnimating = EmbeddedData.ReadInt(16800) != 0;
                            mainPanel.BackgroundImage = Utils.redCrossImages[EmbeddedData.ReadInt(16804)];
                            mainPanel.BlendImage = Utils.redCrossImages[EmbeddedData.ReadInt(16808)];
                        }
                    }
                }
            }

            // Progress is written on every call, including calls that step no frame, so the panel
            // receives each intermediate contrast value.
            mainPanel.Progress = contrast;
        }

        /// <summary>
        /// The Invoke check re-runs the method on the UI thread when it is called from another
        /// thread, because WinForms controls may only be touched on the thread that created them.
        /// </summary>
        private void StartBlinkSequence()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(this.StartBlinkSequence));
                return;
            }

            // Phase and index restart from stored values. The panel then gets the starting frame
            // as its background and the frame one stored step later as its blend, both taken from
            // the array chosen by FirstUseGreen.
            FirstPhase = EmbeddedData.ReadFloat(16812);
            FirstIndex = EmbeddedData.ReadInt(16816);

            // Any exception raised while indexing or assigning images is caught and ignored, so
            // the timer below is configured either way.
            try
            {
                if (FirstUseGreen)
                {
                    FirstPanel.BackgroundImage = Utils.greenCheckImages[FirstIndex];
                    FirstIndex = FirstIndex + EmbeddedData.ReadInt(16820);
                    FirstPanel.BlendImage = Utils.greenCheckImages[FirstIndex];
                }
                else
                {
                    FirstPanel.BackgroundImage = Utils.redCrossImages[FirstIndex];
                    FirstIndex = FirstIndex + EmbeddedData.ReadInt(16824);
                    FirstPanel.BlendImage = Utils.redCrossImages[FirstIndex];
                }
            }
            catch
            { }

            // Interval and Enabled both come from stored values; blinkTimer is the timer paired
            // with FirstPanel.
            blinkTimer.Interval = EmbeddedData.ReadInt(16828);
            blinkTimer.Enabled = EmbeddedData.ReadInt(16832) != 0;
        }
        /// <summary>
        /// Sets blinkTimer's Enabled from a stored flag, then shows the brightest image of the
        /// current colour as both background and blend, so the panel holds one static image.
        /// </summary>
        private void StopBlinkSequence()
        {
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(this.StopBlinkSequence));
                return;
            }

            blinkTimer.Enabled = EmbeddedData.ReadInt(16836) != 0;

            if (FirstUseGreen)
            {
                FirstPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                FirstPanel.BlendImage = Utils.greenCheckImageBrightest;
            }
            else
            {
                FirstPanel.BackgroundImage = Utils.redCrossImageBrightest;
                FirstPanel.BlendImage = Utils.redCrossImageBrightest;
            }
        }
        /// <summary>
        /// Records the colour for the first panel. refresh compares 1 (colour unchanged) or 0
        /// (colour changed) with a stored int. For example, FirstUseGreen true and status false
        /// gives 0, so the brightest image is redrawn only if the stored int is 0. The flag is
        /// stored either way.
        /// </summary>
        private void SetBlinkState(bool status)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new BoolChangedHandler(SetBlinkState), new object[] { status });
                return;
            }

            bool refresh = (FirstUseGreen == status ? 1 : 0) == EmbeddedData.ReadInt(16848);
            FirstUseGreen = status;
            if (refresh)
            {
                if (status)
                {
                    FirstPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                    FirstPanel.BlendImage = Utils.greenCheckImageBrightest;
                }
                else
                {
                    FirstPanel.BackgroundImage = Utils.redCrossImageBrightest;
                    FirstPanel.BlendImage = Utils.redCrossImageBrightest;
                }
            }
        }

        /// <summary>
        /// Same steps as StartBlinkSequence, but for SecondPanel, using SecondPhase, SecondIndex,
        /// SecondUseGreen and licenseTimer.
        /// </summary>
        private void StartSecondarySequence()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ActionHandler(this.StartSecondarySequence));
                return;
            }
            SecondPhase = EmbeddedData.ReadFloat(16852);
            SecondIndex = EmbeddedData.ReadInt(16856);

            try
            {
                if (SecondUseGreen)
                {
                    SecondPanel.BackgroundImage = Utils.greenCheckImages[SecondIndex];
                    SecondIndex = SecondIndex + EmbeddedData.ReadInt(16860);
                    SecondPanel.BlendImage = Utils.greenCheckImages[SecondIndex];
                }
                else
                {
                    SecondPanel.BackgroundImage = Utils.redCrossImages[SecondIndex];
                    SecondIndex = SecondIndex + EmbeddedData.ReadInt(16864);
                    SecondPanel.BlendImage = Utils.redCrossImages[SecondIndex];
                }
            }
            catch
            { }

            licenseTimer.Interval = EmbeddedData.ReadInt(16868);
            licenseTimer.Enabled = EmbeddedData.ReadInt(16872) != 0;
        }
        /// <summary>
        /// Mirrors StopBlinkSequence for SecondPanel and licenseTimer, leaving the brightest image
        /// of the SecondUseGreen colour in place.
        /// </summary>
        private void StopSecondarySequence()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ActionHandler(this.StopSecondarySequence));
                return;
            }

            licenseTimer.Enabled = EmbeddedData.ReadInt(16876) != 0;

            if (SecondUseGreen)
            {
                SecondPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                SecondPanel.BlendImage = Utils.greenCheckImageBrightest;
            }
            else
            {
                SecondPanel.BackgroundImage = Utils.redCrossImageBrightest;
                SecondPanel.BlendImage = Utils.redCrossImageBrightest;
            }
        }
        /// <summary>
        /// Mirrors SetBlinkState for SecondUseGreen: the same 1-or-0 comparison against a stored
        /// int decides whether SecondPanel is redrawn with the brightest image.
        /// </summary>
        private void SetSecondaryState(bool status)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new BoolChangedHandler(SetSecondaryState), new object[] { status });
                return;
            }

            bool refresh = (SecondUseGreen == status ? 1 : 0) == EmbeddedData.ReadInt(16888);
            SecondUseGreen = status;
            if (refresh)
            {
                if (status)
                {
                    SecondPanel.BackgroundImage = Utils.greenCheckImageBrightest;
                    SecondPanel.BlendImage = Utils.greenCheckImageBrightest;
                }
                else
                {
                    SecondPanel.BackgroundImage = Utils.redCrossImageBrightest;
                    SecondPanel.BlendImage = Utils.redCrossImageBrightest;
                }
            }
        }

        /// <summary>
        /// Third copy of the start logic, for ThirdPanel, ThirdPhase, ThirdIndex, ThirdUseGreen and
        /// animationTimer. As in the other two, an exception in the image block does not stop the
        /// timer setup.
        /// </summary>
        private void StartTertiarySequence()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ActionHandler(this.StartTertiarySequence));
                return;
            }

            ThirdPhase = EmbeddedData.ReadFloat(16892);
            ThirdIndex = EmbeddedData.ReadInt(16896);

            try
            {
                if (ThirdUseGreen)
                {
                    ThirdPanel.BackgroundImage = Utils.greenCheckImages[ThirdIndex];
                    ThirdIndex = ThirdIndex + EmbeddedData.ReadInt(16900);
                    ThirdPanel.BlendImage = Utils.greenCheckImages[ThirdIndex];
                }
                else
                {
                    ThirdPanel.BackgroundImage = Utils.redCrossImages[ThirdIndex];
                    ThirdIndex = ThirdIndex + EmbeddedData.ReadInt(16904);
                    ThirdPanel.BlendImage = Utils.redCrossImages[ThirdIndex];
                }
            }
            catch
            { }

            animationTimer.Interval = EmbeddedData.ReadInt(16908);
            animationTimer.Enabled = EmbeddedData.ReadInt(16912) != 0;
        }
        /// <summary>
        /// Sets animationTimer's Enabled from a stored flag and leaves ThirdPanel on the brightest
        /// image of the colour held in ThirdUseGreen.
        /// </summary>
        private void StopTertiarySequence()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ActionHandler(this.StopTertiarySequence));
                return;
            }

            animationTimer.Enabled = EmbeddedData.ReadInt(16916) != 0;

            if (ThirdUseGreen)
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
