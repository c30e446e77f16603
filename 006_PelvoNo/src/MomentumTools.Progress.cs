/*
 * Raises progress-bar, error and thumbnail-list events to subscribers, and appends text lines to
 * files. Each event's custom accessors add and remove handlers under that event's own lock object.
 * The protected On methods read the delegate under the same lock before invoking it, while the
 * public Show, Hide, Set and Raise methods copy the field without locking and invoke the copy.
 * When no error listener is attached, error text is staged in Globals. ShowPelvoNoError later
 * joins a caller's source text with that stored message before raising it. The two static writers
 * create the target file when it is absent and otherwise append, one line per string.
 */
using System;
using System.Collections.Generic;
using PelvoNo.Constants;
using System.Xml.Serialization;

using System.IO;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security;
using System.Net.NetworkInformation;
using System.Timers;
using Dicom;
using Renci.SshNet;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// The delegate is copied into a local before the null test, so the test and the call use
        /// the same delegate even if a subscriber is removed in between; the other raise methods
        /// below follow the same pattern.
        /// </summary>
        public void ResetProgressBar()
        {
            ProgressResetHandler handler = progressReset;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public event ProgressShowHandler ProgressShow
        {
            // Locking around += and -= keeps concurrent subscribe and unsubscribe calls from
            // overwriting each other's combined delegate.
            add { lock (progressShowLock) progressShow += value; }
            remove { lock (progressShowLock) progressShow -= value; }
        }
        protected virtual void OnProgressShow(EventArgs e)
        {
            ProgressShowHandler handler;
            // Reading under the accessors' lock means the handler invoked is the most recently
            // combined delegate.
            lock (progressShowLock)
                handler = progressShow;
            if (handler != null)
                handler(this, e);
        }
        public void ShowProgressBar()
        {
            // Unlike OnProgressShow, this reads the field without taking progressShowLock.
            ProgressShowHandler handler = progressShow;
            if (handler != null)
                handler(this, new EventArgs());
        }


        public event ProgressHideHandler ProgressHide
        {
            add { lock (hideLock) progressHide += value; }
            remove { lock (hideLock) progressHide -= value; }
        }
        protected virtual void OnProgressHide(EventArgs e)
        {
            ProgressHideHandler handler;
            lock (hideLock)
                handler = progressHide;
            if (handler != null)
                handler(this, e);
        }
        public void HideProgressBar()
        {
            ProgressHideHandler handler = progressHide;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public event ProgressSetMaxHandler ProgressSetMax
        {
            add { lock (progressSetMaxLock) progressSetMax += value; }
            remove { lock (progressSetMaxLock) progressSetMax -= value; }
        }
        protected virtual void OnProgressSetMax(ProgressBarMaxArgs e)
        {
            ProgressSetMaxHandler handler;
            lock (progressSetMaxLock)
                handler = progressSetMax;
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// The value is passed to handlers unchecked, so zero or a negative maximum reaches
        /// subscribers as given.
        /// </summary>
        public void SetProgressBarMax(int iNewMax)
        {
            // The new maximum travels to handlers in the MaxVal property of the event arguments.
            ProgressBarMaxArgs ba = new ProgressBarMaxArgs();
            ba.MaxVal = iNewMax;
            ProgressSetMaxHandler handler = progressSetMax;
            if (handler != null)
                handler(this, ba);
        }

        public event ProgressFinishedHandler ProgressFinished
        {
            add { lock (finishedLock) progressFinished += value; }
            remove { lock (finishedLock) progressFinished -= value; }
        }
        protected virtual void OnProgressFinished(EventArgs e)
        {
            ProgressFinishedHandler handler;
            lock (finishedLock)
                handler = progressFinished;
            if (handler != null)
                handler(this, e);
        }
        public void SetProgressFinished()
        {
            // Handlers receive a fresh, empty EventArgs.
            ProgressFinishedHandler handler = progressFinished;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public event ProgressSetMsgHandler ProgressSetMsg
        {
            add { lock (progressSetMsgLock) progressSetMsg += value; }
            remove { lock (progressSetMsgLock) progressSetMsg -= value; }
        }
        protected virtual void OnProgressSetMsg(ProgressBarMsgArgs e)
        {
            ProgressSetMsgHandler handler;
            lock (progressSetMsgLock)
                handler = progressSetMsg;
            if (handler != null)
                handler(this, e);
        }
        public void SetProgressBarMsg(string NewMsg)
        {
            // NewMsg is passed through as MsgVal without any check, so null or empty text reaches
            // handlers unchanged.
            ProgressBarMsgArgs ba = new ProgressBarMsgArgs();
            ba.MsgVal = NewMsg;
            ProgressBarMsgArgs e = ba;
            ProgressSetMsgHandler handler = progressSetMsg;
            if (handler != null)
                handler(this, e);
        }

        public event ErrorMsgHandler ErrorMsg
        {
            add { lock (errorLock) errorMsg += value; }
            remove { lock (errorLock) errorMsg -= value; }
        }
        /// <summary>
        /// Unlike RaiseErrorMessage, this does nothing when no listener is attached and stores
        /// nothing in Globals.
        /// </summary>
        protected virtual void OnErrorMsg(ErrorMsgArgs e)
        {
            ErrorMsgHandler errorMsgHandler;
            lock (errorLock)
                errorMsgHandler = errorMsg;
            if (errorMsgHandler != null)
                errorMsgHandler(this, e);
        }

        /// <summary>
        /// With no listener attached, the title and text are kept in Globals so
        /// ShowPelvoNoError can raise them once a listener exists. With a listener, Globals is
        /// left unchanged.
        /// </summary>
        private void RaiseErrorMessage(string cErrorTitle, string cErrorMsg)
        {
            ErrorMsgHandler errorMsgHandler = errorMsg;
            if (errorMsgHandler != null)
            {
                ErrorMsgArgs ea = new ErrorMsgArgs();
                ea.ErrorTitle = cErrorTitle;
                ea.ErrorMessage = cErrorMsg;
                ErrorMsgArgs e = ea;

                errorMsgHandler(this, e);

            }
            else
            {
                Globals.strLastErrorTitle = cErrorTitle;
                Globals.strLastErrorMessage = cErrorMsg;
            }
        }

        public void ShowPelvoNoError(string strSource)
        {
            // The test is only on the message, so if no message is stored, both the title and the
            // message are replaced by defaults, even if a title was already set.
            if (Globals.strLastErrorMessage == null)
            {
                Globals.strLastErrorTitle = "Momentum Error";
                Globals.strLastErrorMessage = "Unknown Momentum Error";
            }

            string strMessage;

            if (!System.String.IsNullOrEmpty(strSource))
            {
                // The length test keeps Substring's start index from going negative for short
                // sources. In the else branch the marker goes between the two parts, e.g. "Load
                // failed" becomes "Load failed\n\nSource: Unknown Momentum Error".
                if ((strSource.Length >= 9) && (strSource.Substring(strSource.Length - 9, 9) == "\n\nSource: "))
                    strMessage = strSource + Globals.strLastErrorMessage;
                else
                    strMessage = strSource + "\n\nSource: " + Globals.strLastErrorMessage;
            }
            else
                strMessage = Globals.strLastErrorMessage;


            // strMessage is empty only when the source is empty and the stored message is an empty
            // string; in that case no event is raised and Globals is left as it was.
            if (!System.String.IsNullOrEmpty(strMessage))
                RaiseErrorMessage(Globals.strLastErrorTitle, strMessage);
        }



        public event ThumbListReadyHandler ThumbListReady
        {
            add { lock (thumbListReadyLock) thumbListReady += value; }
            remove { lock (thumbListReadyLock) thumbListReady -= value; }
        }
        protected virtual void OnThumbListReady(ThumbListReadyArgs e)
        {
            ThumbListReadyHandler handler;
            lock (thumbListReadyLock)
                handler = thumbListReady;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The list is handed to handlers through ThumbListReadyArgs.ThumbList, and nothing happens
        /// when no one is subscribed.
        /// </summary>
        private void RaiseThumbListReady(List<Tuple<string, bool, int>> thumbList)
        {
            ThumbListReadyArgs thlra = new ThumbListReadyArgs();
            thlra.ThumbList = thumbList;
            ThumbListReadyArgs e = thlra;

            ThumbListReadyHandler handler = thumbListReady;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Each call writes strVal followed by a line terminator. Disposing the writer at the end
        /// of the using statement closes the file, so the text is on disk when the method returns.
        /// </summary>
        public static void WriteStringToFile(string strFile, string strVal)
        {
            if (!File.Exists(strFile))
            {
                using (StreamWriter logWr = File.CreateText(strFile))
                    logWr.WriteLine(strVal);
            }
            else
            {
                using (StreamWriter logWr = File.AppendText(strFile))
                    logWr.WriteLine(strVal);
            }
        }//write string to file -------------------------------

        /// <summary>
        /// An empty list still creates the file when it is absent but writes no lines. A null list
        /// throws NullReferenceException in the foreach, after the file has been opened.
        /// </summary>
        public static void WriteStringListToFile(string strFile, List<string> sList)
        {
            if (!File.Exists(strFile))
            {

                // All strings go through one writer, so the file is opened once per call rather
                // than once per line.
                using (StreamWriter logWr = File.CreateText(strFile))
                    foreach (string strVal in sList)
                        logWr.WriteLine(strVal);
            }
            else
            {
                using (StreamWriter logWr = File.AppendText(strFile))
                    foreach (string strVal in sList)
                        logWr.WriteLine(strVal);
            }
        }//write string list to file -----------------------------
    }//MomentumTools --------------------------------------
}//namespace ------------------------------------------
