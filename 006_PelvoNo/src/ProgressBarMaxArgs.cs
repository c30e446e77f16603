/*
 * Event data that carries the maximum value for a progress bar through MaxVal, stored in pMaxVal.
 */
using System;

namespace PelvoNo
{
    public class ProgressBarMaxArgs : EventArgs
    {
        public ProgressBarMaxArgs() { }

        private int pMaxVal;

        public int MaxVal
        {
            get
            {
                return (pMaxVal);
            }
            set
            {
                pMaxVal = value;
            }
        }
    }
}
