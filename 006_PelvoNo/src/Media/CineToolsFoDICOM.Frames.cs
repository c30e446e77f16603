using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Dicom;
using Dicom.Imaging;

namespace PelvoNo.Media
{
    /// <summary>
    /// Class containing functions for saving dicom in movie, gif, and image formats
    /// </summary>
    public partial class CineToolsFoDICOM
    {
        // Private Functions
        #region Private Functions

        /// <summary>
        /// Renders a frame of the Dicom image into a bitmap of the target size
        /// </summary>
        /// <param name="eKind">The kind of batch the frame belongs to</param>
        /// <param name="oDicomFile">The Dicom file of the frame</param>
        /// <param name="oDicomImage">The Dicom image to render</param>
        /// <param name="iFrame">The frame to render</param>
        /// <param name="oTargetSize">The size of the resulting bitmap</param>
        /// <param name="oDicomDisplaySize">The display size of the Dicom</param>
        /// <param name="bNormalizeFrames">Whether to normalize the frame to the crop parameters</param>
        /// <param name="bBitmapCutsFlippedInY">Whether to flip the frame</param>
        /// <param name="bStretchToSize">Whether to stretch the frame to the target size</param>
        /// <returns>The rendered bitmap, or null if the frame could not be normalized</returns>
        private Bitmap RenderDicomFrame(
            BatchKind eKind,
            DicomFile oDicomFile,
            DicomImage oDicomImage,
            int iFrame,
            Size oTargetSize,
            Size oDicomDisplaySize,
            bool bNormalizeFrames,
            bool bBitmapCutsFlippedInY,
            bool bStretchToSize
            )
        {
            // Render the image of the current frame
            IImage oImage = oDicomImage != null ? oDicomImage.RenderImage(iFrame) : null;

            // The finally block disposes the rendered image on every exit, including the null
            // return when normalization fails.
            try
            {
                // Create a bitmap
                Bitmap oBitmap = oImage.AsClonedBitmap();

                // Normalization runs on the bitmap as rendered, before any flip or resize.
                if (bNormalizeFrames)
                {
                    // If we are trying to prevent frame shifting
                    if (!this.m_Tools.DeIdentifyImage(oBitmap, oDicomFile))
                    {
                        // Dispose of the bitmap
                        oBitmap.Dispose();
                        // Callers must handle a null frame here; the partly processed bitmap is
                        // already disposed.
                        return null;
                    }
                }

                // Flip the image if necesarry
                if (bBitmapCutsFlippedInY)
                    oBitmap.RotateFlip(RotateFlipType.Rotate180FlipY);

                // If the Dicom image is bigger than the display size
                if (oDicomImage.Width > oDicomDisplaySize.Width || oDicomImage.Height > oDicomDisplaySize.Height)
                {
                    // If we were asked to stretch the image
                    if (bStretchToSize)
                    {
                        // This passes false where the fitted path passes true, and its result is
                        // returned without padding.
                        Bitmap oStretchedBitmap = new Bitmap(MediaUtils.ResizeImageGdi(oBitmap, oTargetSize, false, PixelFormat.Format24bppRgb));
                        // Each intermediate bitmap is disposed as soon as its copy exists, so only
                        // the returned bitmap stays alive.
                        oBitmap.Dispose();
                        return oStretchedBitmap;
                    }

                    // Resize the bitmap within the target size
                    Bitmap oScaledBitmap = new Bitmap(MediaUtils.ResizeImageGdi(oBitmap, oTargetSize, true, PixelFormat.Format24bppRgb));
                    oBitmap.Dispose();

                    // If the scaled bitmap already has the target size
                    if (oScaledBitmap.Width == oTargetSize.Width && oScaledBitmap.Height == oTargetSize.Height)
                    {
                        // A copy is returned so the caller owns a bitmap separate from the
                        // ResizeImage result.
                        Bitmap oResultBitmap = new Bitmap(oScaledBitmap);
                        oScaledBitmap.Dispose();
                        return oResultBitmap;
                    }

                    // Draw the scaled bitmap into the center of a bitmap of the target size
                    Bitmap oBackgroundBitmap = new Bitmap(oTargetSize.Width, oTargetSize.Height, PixelFormat.Format24bppRgb);
                    // Offsets are half the spare space, truncated; e.g. target 640x480 with scaled
                    // 640x360 gives (0, 60), and a spare 5 pixels gives 2, leaving the extra pixel
                    // on the far side.
                    Point oCenterPoint = new Point(
                        (int)((oBackgroundBitmap.Width - oScaledBitmap.Width) / 2.0),
                        (int)((oBackgroundBitmap.Height - oScaledBitmap.Height) / 2.0));
                    // The canvas and scaled image are both disposed after the overlay has been
                    // copied.
                    Bitmap oCenteredBitmap = new Bitmap(MediaUtils.SuperimposeBitmap(oBackgroundBitmap, oScaledBitmap, oCenterPoint, CompositingMode.SourceCopy, CompositingQuality.HighQuality, true));
                    oBackgroundBitmap.Dispose();
                    oScaledBitmap.Dispose();
                    return oCenteredBitmap;
                }

                // If this frame is part of a movie
                if (eKind == BatchKind.Movie)
                {
                    // Resize the bitmap within the target size
                    Bitmap oScaledBitmap = new Bitmap(MediaUtils.ResizeImageGdi(oBitmap, oTargetSize, true, PixelFormat.Format24bppRgb));
                    oBitmap.Dispose();

                    // If the scaled bitmap already has the target size
                    if (oScaledBitmap.Width == oTargetSize.Width && oScaledBitmap.Height == oTargetSize.Height)
                    {
                        Bitmap oResultBitmap = new Bitmap(oScaledBitmap);
                        oScaledBitmap.Dispose();
                        return oResultBitmap;
                    }

                    // Draw the scaled bitmap into the center of a bitmap of the target size
                    Bitmap oBackgroundBitmap = new Bitmap(oTargetSize.Width, oTargetSize.Height, PixelFormat.Format24bppRgb);
                    Point oCenterPoint = new Point(
                        (int)((oBackgroundBitmap.Width - oScaledBitmap.Width) / 2.0),
                        (int)((oBackgroundBitmap.Height - oScaledBitmap.Height) / 2.0));
                    Bitmap oCenteredBitmap = new Bitmap(MediaUtils.SuperimposeBitmap(oBackgroundBitmap, oScaledBitmap, oCenterPoint, CompositingMode.SourceCopy, CompositingQuality.HighQuality, true));
                    oBackgroundBitmap.Dispose();
                    oScaledBitmap.Dispose();
                    return oCenteredBitmap;
                }

                // Keep the bitmap as it is
                Bitmap oNewBitmap = new Bitmap(oBitmap);
                oBitmap.Dispose();
                return oNewBitmap;
            }
            finally
            {
                // Dispose the rendered image
                if (oImage != null)
                    oImage.Dispose();
            }
        }

        /// <summary>
        /// Processes the frames of the given parameters in parallel
        /// </summary>
        /// <param name="oParams">The parameters of the frames to process</param>
        private void ProcessFramesParallel(object oParams)
        {
            // One state object serves every iteration of the loop below.
            FrameLoopState oState = new FrameLoopState();
            oState.Owner = this;
            // Parallel.For excludes EndFrame and returns only after all iterations finish. The
            // cast throws if oParams is not a DicomImageInfo.
            oState.Parameters = (DicomImageInfo)oParams;

            // Parallel tasks
            System.Threading.Tasks.ParallelLoopResult aresult = System.Threading.Tasks.Parallel.For(oState.Parameters.StartFrame, oState.Parameters.EndFrame, new Action<int>(oState.RenderFrame));
        }

        #endregion
    }
}
