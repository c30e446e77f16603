/*
 * Event data that carries a message for a progress bar through MsgVal, which stays null until set.
 */
using System;

namespace PelvoNo
{
    public class ProgressBarMsgArgs : EventArgs
    {
        public ProgressBarMsgArgs()
        {
        }

        private string pMsgVal;

        public string MsgVal
        {
            get
            {
                return pMsgVal;
            }
            set
            {
                pMsgVal = value;
            }
        }
    }
}
