/*
 * Animates three panels with the same per-call routine, one method per panel, each with the
 * event-handler signature. Every call adds StepFactor times a stored float to the panel's phase.
 * When the phase reaches a stored threshold, it is reset and the panel's image index takes one
 * step through greenCheckImages or redCrossImages, chosen by its UseGreen flag, moving forward or
 * backward by its Reverse flag. Each method reads and writes only its own panel's Phase, Index and
 * Reverse fields, shares StepFactor and the Utils arrays, and ends by passing the panel and its
 * phase to Holder1503.Apply. Every constant comes from an EmbeddedData read at a fixed offset.
 */
using System;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Drives FirstPanel. The image index changes only on calls where the phase crosses the
        /// threshold, so doubling StepFactor roughly halves the number of calls between image
        /// changes.
        /// </summary>
        private void AnimateFirstPanel(object sender, EventArgs e)
        {
            // The increment is scaled by StepFactor, so the phase advances by a different amount
            // per call when StepFactor changes.
            FirstPhase += StepFactor * EmbeddedData.ReadFloat(16476);

            if (FirstPhase >= EmbeddedData.ReadFloat(16480))
            {
                // The phase is reset before the image step, so on a turnover call Holder1503.Apply
                // at the end receives the reset value, not the value that crossed the threshold.
                FirstPhase = EmbeddedData.ReadFloat(16484);

                if (FirstUseGreen)
                {
                    if (FirstReverse)
                    {
                        // The forward step is allowed only while the index plus the stored amount
                        // stays below the array length; the same length test guards the red branch
                        // against redCrossImages.
                        if ((FirstIndex + EmbeddedData.ReadInt(16488)) < Utils.greenCheckImages.Length)
                        {
                            // In a forward step, BlendPanelImageSetter receives the outgoing image
                            // and SingletonHolder0333 receives the incoming one after FirstIndex
                            // advances.
                            BlendPanelImageSetter.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                            FirstIndex += EmbeddedData.ReadInt(16492);
                            SingletonHolder0333.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                        }
                        else
                        {
                            // At the upper end, the direction flag is replaced by a nonzero test
                            // on a stored int. Both helpers then receive the same unchanged image,
                            // SingletonHolder0333 first, and FirstIndex stays put.
                            FirstReverse = EmbeddedData.ReadInt(16496) != 0;
                            SingletonHolder0333.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                            BlendPanelImageSetter.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                        }
                    }
                    else if ((FirstIndex - EmbeddedData.ReadInt(16500)) > EmbeddedData.ReadInt(16504))
                    {
                        // The backward step swaps the helper order of the forward step:
                        // SingletonHolder0333 gets the outgoing image and BlendPanelImageSetter
                        // gets the new one.
                        SingletonHolder0333.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                        FirstIndex -= EmbeddedData.ReadInt(16508);
                        BlendPanelImageSetter.Apply(FirstPanel, Utils.greenCheckImages[FirstIndex]);
                    }
                    else
                    {
                        // At the lower end, the flag is again read from stored data, but the
                        // images come from stored indices rather than FirstIndex, and FirstIndex
                        // itself is left unchanged.
                        FirstReverse = EmbeddedData.ReadInt(16512) != 0;
                        SingletonHolder0333.Apply(FirstPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16516)]);
                        BlendPanelImageSetter.Apply(FirstPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16520)]);
                    }
                }
                else if (FirstReverse)
                {
                    // The red branch mirrors the green one exactly, with its own offsets and
                    // redCrossImages in place of greenCheckImages.
                    if ((FirstIndex + EmbeddedData.ReadInt(16524)) < Utils.redCrossImages.Length)
                    {
                        BlendPanelImageSetter.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                        FirstIndex += EmbeddedData.ReadInt(16528);
                        SingletonHolder0333.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                    }
                    else
                    {
                        FirstReverse = EmbeddedData.ReadInt(16532) != 0;
                        SingletonHolder0333.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                        BlendPanelImageSetter.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                    }
                }
                else if ((FirstIndex - EmbeddedData.ReadInt(16536)) > EmbeddedData.ReadInt(16540))
                {
                    SingletonHolder0333.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                    FirstIndex -= EmbeddedData.ReadInt(16544);
                    BlendPanelImageSetter.Apply(FirstPanel, Utils.redCrossImages[FirstIndex]);
                }
                else
                {
                    FirstReverse = EmbeddedData.ReadInt(16548) != 0;
                    // As in the green lower-end case, both images here come from stored indices,
                    // not from FirstIndex.
                    SingletonHolder0333.Apply(FirstPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16552)]);
                    BlendPanelImageSetter.Apply(FirstPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16556)]);
                }
            }

            // Runs on every call, turnover or not, so the panel receives each intermediate phase
            // value.
            Holder1503.Apply(FirstPanel, FirstPhase);
        }

        /// <summary>
        /// Same routine as AnimateFirstPanel for SecondPanel, using the Second fields and the next
        /// block of offsets. A change to the stepping logic has to be repeated in all three methods
        /// to keep the panels in step.
        /// </summary>
        private void AnimateSecondPanel(object sender, EventArgs e)
        {
            SecondPhase += StepFactor * EmbeddedData.ReadFloat(16560);

            // SecondPhase keeps accumulating across calls until it meets this threshold; it is not
            // clamped before the reset.
            if (SecondPhase >= EmbeddedData.ReadFloat(16564))
            {
                SecondPhase = EmbeddedData.ReadFloat(16568);

                if (SecondUseGreen)
                {
                    if (SecondReverse)
                    {
                        if ((SecondIndex + EmbeddedData.ReadInt(16572)) < Utils.greenCheckImages.Length)
                        {
                            // Forward step: the outgoing image goes to BlendPanelImageSetter
                            // before SecondIndex advances, and the new image goes to
                            // SingletonHolder0333.
                            BlendPanelImageSetter.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                            SecondIndex += EmbeddedData.ReadInt(16576);
                            SingletonHolder0333.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                        }
                        else
                        {
                            // Upper end: the flag comes from stored data and both helpers get the
                            // current image, with SecondIndex unchanged.
                            SecondReverse = EmbeddedData.ReadInt(16580) != 0;
                            SingletonHolder0333.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                            BlendPanelImageSetter.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                        }
                    }
                    else if ((SecondIndex - EmbeddedData.ReadInt(16584)) > EmbeddedData.ReadInt(16588))
                    {
                        SingletonHolder0333.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                        SecondIndex -= EmbeddedData.ReadInt(16592);
                        BlendPanelImageSetter.Apply(SecondPanel, Utils.greenCheckImages[SecondIndex]);
                    }
                    else
                    {
                        // Lower end: the images come from stored indices, so what is shown can
                        // differ from SecondIndex until the next step.
                        SecondReverse = EmbeddedData.ReadInt(16596) != 0;
                        SingletonHolder0333.Apply(SecondPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16600)]);
                        BlendPanelImageSetter.Apply(SecondPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16604)]);
                    }
                }
                else if (SecondReverse)
                {
                    if ((SecondIndex + EmbeddedData.ReadInt(16608)) < Utils.redCrossImages.Length)
                    {
                        BlendPanelImageSetter.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                        SecondIndex += EmbeddedData.ReadInt(16612);
                        SingletonHolder0333.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                    }
                    else
                    {
                        SecondReverse = EmbeddedData.ReadInt(16616) != 0;
                        SingletonHolder0333.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                        BlendPanelImageSetter.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                    }
                }
                else if ((SecondIndex - EmbeddedData.ReadInt(16620)) > EmbeddedData.ReadInt(16624))
                {
                    SingletonHolder0333.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                    SecondIndex -= EmbeddedData.ReadInt(16628);
                    BlendPanelImageSetter.Apply(SecondPanel, Utils.redCrossImages[SecondIndex]);
                }
                else
                {
                    SecondReverse = EmbeddedData.ReadInt(16632) != 0;
                    SingletonHolder0333.Apply(SecondPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16636)]);
                    BlendPanelImageSetter.Apply(SecondPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16640)]);
                }
            }

            // Passes the phase as it stands after any reset.
            Holder1503.Apply(SecondPanel, SecondPhase);
        }

        /// <summary>
        /// Same routine for ThirdPanel, with the Third fields and the last block of offsets.
        /// </summary>
        private void AnimateThirdPanel(object sender, EventArgs e)
        {
            ThirdPhase += StepFactor * EmbeddedData.ReadFloat(16644);

            if (ThirdPhase >= EmbeddedData.ReadFloat(16648))
            {
                ThirdPhase = EmbeddedData.ReadFloat(16652);

                if (ThirdUseGreen)
                {
                    if (ThirdReverse)
                    {
                        // The bound is taken from the live array length, so resizing
                        // greenCheckImages changes where the forward run stops.
                        if ((ThirdIndex + EmbeddedData.ReadInt(16656)) < Utils.greenCheckImages.Length)
                        {
                            BlendPanelImageSetter.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                            ThirdIndex += EmbeddedData.ReadInt(16660);
                            // The incoming image is read after the index moves, so it is the
                            // element at the new ThirdIndex.
                            SingletonHolder0333.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                        }
                        else
                        {
                            ThirdReverse = EmbeddedData.ReadInt(16664) != 0;
                            SingletonHolder0333.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                            BlendPanelImageSetter.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                        }
                    }
                    else if ((ThirdIndex - EmbeddedData.ReadInt(16668)) > EmbeddedData.ReadInt(16672))
                    {
                        SingletonHolder0333.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                        ThirdIndex -= EmbeddedData.ReadInt(16676);
                        BlendPanelImageSetter.Apply(ThirdPanel, Utils.greenCheckImages[ThirdIndex]);
                    }
                    else
                    {
                        // Lower end: the flag and both image indices come from stored data, not
                        // from ThirdIndex.
                        ThirdReverse = EmbeddedData.ReadInt(16680) != 0;
                        SingletonHolder0333.Apply(ThirdPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16684)]);
                        BlendPanelImageSetter.Apply(ThirdPanel, Utils.greenCheckImages[EmbeddedData.ReadInt(16688)]);
                    }
                }
                else if (ThirdReverse)
                {
                    if ((ThirdIndex + EmbeddedData.ReadInt(16692)) < Utils.redCrossImages.Length)
                    {
                        BlendPanelImageSetter.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                        ThirdIndex += EmbeddedData.ReadInt(16696);
                        SingletonHolder0333.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                    }
                    else
                    {
                        // Red upper end: the flag is reset and both helpers receive the current
                        // image in the same order as the green case.
                        ThirdReverse = EmbeddedData.ReadInt(16700) != 0;
                        SingletonHolder0333.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                        BlendPanelImageSetter.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                    }
                }
                else if ((ThirdIndex - EmbeddedData.ReadInt(16704)) > EmbeddedData.ReadInt(16708))
                {
                    SingletonHolder0333.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                    ThirdIndex -= EmbeddedData.ReadInt(16712);
                    BlendPanelImageSetter.Apply(ThirdPanel, Utils.redCrossImages[ThirdIndex]);
                }
                else
                {
                    ThirdReverse = EmbeddedData.ReadInt(16716) != 0;
                    // As in the other lower-end branches, the image choice ignores ThirdIndex.
                    SingletonHolder0333.Apply(ThirdPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16720)]);
                    BlendPanelImageSetter.Apply(ThirdPanel, Utils.redCrossImages[EmbeddedData.ReadInt(16724)]);
                }
            }

            // Called last, after any image change on this call.
            Holder1503.Apply(ThirdPanel, ThirdPhase);
        }
    }
}
