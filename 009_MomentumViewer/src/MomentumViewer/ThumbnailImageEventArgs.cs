using System;

namespace MomentumViewer
{
    /// <summary>
    /// Carries a single thumbnail size value to event handlers.
    /// </summary>
    public class ThumbnailImageEventArgs : EventArgs
    {
        public int Size;

        public ThumbnailImageEventArgs(int inp_Size)
        {
            Size = inp_Size;
        }
    }
}
