using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MomentumViewer
{
    /// <summary>
    /// A panel that shows its background image with a second image laid over it, blended by
    /// Progress: 0 shows only the background, 1 only the blend image.
    /// </summary>
    public class BlendPanel : Panel
    {
        private Image blendImage;
        private float progress;

        public BlendPanel()
        {
            DoubleBuffered = true;
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        public Image BlendImage
        {
            get { return blendImage; }
            set { blendImage = value; Invalidate(); }
        }

        public float Progress
        {
            get { return progress; }
            set { progress = Math.Max(0f, Math.Min(1f, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (blendImage == null || progress <= 0f)
                return;
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = progress });
                e.Graphics.DrawImage(blendImage, ClientRectangle, 0, 0, blendImage.Width, blendImage.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }
}
