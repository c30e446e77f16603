/*
 * Event data that carries a new current value for a progress bar through NewVal, zero until set.
 */
using System;

namespace PelvoNo
{
    public class ProgressBarSetArgs : EventArgs
    {
        public ProgressBarSetArgs()
        {
        }

        private int pNewVal;

        public int NewVal
        {
            get
            {
                return (pNewVal);
            }
            set
            {
                pNewVal = value;
            }
        }
    }
}
