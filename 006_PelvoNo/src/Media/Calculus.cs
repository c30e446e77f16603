using System;
using System.Drawing;

namespace PelvoNo.Media
{
    public static class Calculus
    {
        /// <summary>
        /// The largest size of the source's proportions that fits in the box.
        /// </summary>
        public static void Proportion(SizeF source, SizeF box, out SizeF fitted)
        {
            float scale = Math.Min(box.Width / source.Width, box.Height / source.Height);
            fitted = new SizeF(source.Width * scale, source.Height * scale);
        }
    }
}
