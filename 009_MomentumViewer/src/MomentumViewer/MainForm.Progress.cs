/*
 * Bridges background work and the main form. The progress handlers receive events that may come
 * from a worker thread, move each one onto the UI thread with Invoke, and then pass the event's
 * value on to the form's own display methods. The rest of the file handles startup and shutdown:
 * it loads the form icon, reads the connection settings and tries the known alternate passwords
 * until the database accepts one, and writes window layout and the file list back to the settings.
 */
using System;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Database;
using static PelvoNo.MomentumTools;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MomentumIPC;
using MomentumViewer.Properties;
using Newtonsoft.Json;
using System.IO;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region Progress Bar Helpers
        /// <summary>
        /// Each progress handler below follows the same pattern. When called off the UI thread,
        /// Invoke runs the same method again on the UI thread and blocks the caller until it
        /// returns. On that second entry InvokeRequired is false, so the control update runs on the
        /// thread that owns the form.
        /// </summary>
        private void OnProgressReset(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressResetHandler resetCallback = new ProgressResetHandler(OnProgressReset);
                this.Invoke(resetCallback, new object[] { sender, e });
            }
            else
                UpdateControlStates();
        }

        private void OnProgressShow(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressShowHandler showCallback = new ProgressShowHandler(OnProgressShow);
                this.Invoke(showCallback, new object[] { sender, e });
            }
            else
                ShowProgressPanel();
        }

        private void OnProgressHide(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressHideHandler hideCallback = new ProgressHideHandler(OnProgressHide);
                this.Invoke(hideCallback, new object[] { sender, e });
            }
            else
                HideProgressPanel();
        }

        /// <summary>
        /// Passes only the new position, e.NewVal, to UpdateTimeEstimate, which redraws the
        /// estimate from it.
        /// </summary>
        private void OnProgressSet(object sender, ProgressBarSetArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressSetHandler setCallback = new ProgressSetHandler(OnProgressSet);
                this.Invoke(setCallback, new object[] { sender, e });
            }
            else
                UpdateTimeEstimate(e.NewVal);
        }

        /// <summary>
        /// The maximum arrives separately from the position, so ShowProgress gets e.MaxVal before
        /// the OnProgressSet calls that follow it.
        /// </summary>
        private void OnProgressSetMax(object sender, ProgressBarMaxArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressSetMaxHandler maxCallback = new ProgressSetMaxHandler(OnProgressSetMax);
                this.Invoke(maxCallback, new object[] { sender, e });
            }
            else
                ShowProgress(e.MaxVal);
        }

        private void OnProgressFinished(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressFinishedHandler finishedCallback = new ProgressFinishedHandler(OnProgressFinished);
                this.Invoke(finishedCallback, new object[] { sender, e });
            }
            else
                SetRunningState();
        }

        private void OnProgressSetMsg(object sender, ProgressBarMsgArgs e)
        {
            if (this.InvokeRequired)
            {
                ProgressSetMsgHandler msgCallback = new ProgressSetMsgHandler(OnProgressSetMsg);
                this.Invoke(msgCallback, new object[] { sender, e });
            }
            else
                SetMessage(e.MsgVal);
        }

        /// <summary>
        /// Shows the titled error dialog with its error icon only when both title and message are
        /// non-empty. Otherwise it falls back to a plain box with just the message.
        /// </summary>
        private void OnErrorMessage(object sender, ErrorMsgArgs e)
        {
            if (!String.IsNullOrEmpty(e.ErrorTitle))
            {
                if (!String.IsNullOrEmpty(e.ErrorMessage))
                {
                    DialogResult dr = MessageBox.Show(null, e.ErrorMessage, e.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            MessageBox.Show(e.ErrorMessage);
        }

        #endregion

        /// <summary>
        /// Empty lists are ignored, so the thumbnail controller is only given a non-empty array of
        /// the tuples, in their enumeration order.
        /// </summary>
        private void OnThumbListReady(object sender, ThumbListReadyArgs e)
        {
            if (e.ThumbList.Any())
            {
                Tuple<string, bool, int>[] tupleItems = e.ThumbList.ToArray();
                thumbnailController.AddFileList(tupleItems);
            }
        }

        /// <summary>
        /// GetManifestResourceStream returns null when no embedded resource has that name, and in
        /// that case the form keeps its existing icon.
        /// </summary>
        private void LoadIcon()
        {
            // Get the icon
            Stream stream = GetType().Assembly.GetManifestResourceStream("TeamViewer.ico");
            if (stream != null)
            {
                Icon icon = new Icon(stream);
                this.Icon = icon;
            }
        }

        /// <summary>
        /// Reads five connection values from settings into fields, whose names are kept as they
        /// stand: ServerPort goes into lastWarningText and ServerPassword into configFilePath.
        /// SetConnectInfo takes them in the order IP, database, username, password, port.
        /// </summary>
        private void LoadConnectionSettings()
        {
            firstConnectionValue = Settings.Default["ServerIP"] as string;
            databaseName2 = Settings.Default["DatabaseName"] as string;
            lastWarningText = Settings.Default["ServerPort"] as string;
            fourthConnectionValue = Settings.Default["ServerUsername"] as string;
            configFilePath = Settings.Default["ServerPassword"] as string;

            bool result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
            // If the first attempt fails and the stored password is one of three known values, the
            // code tries the other two in a fixed order. For example, if the stored value is the
            // first and fails, it tries the second, then the third. Whichever succeeds is written
            // to the ServerPassword setting in memory. That change persists only when
            // Settings.Default.Save runs, as it does in BindControls.
            if (!result)
            {
                if (configFilePath == "<password-1>")
                {
                    configFilePath = "<password-2>";
                    result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                    if (result)
                    {
                        Settings.Default["ServerPassword"] = "<password-2>";
                    }
                    else
                    {
                        configFilePath = "<password-3>";
                        result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                        if (result)
                        {
                            Settings.Default["ServerPassword"] = "<password-3>";
                        }
                        else
                        {
                            // All alternates failed, so configFilePath goes back to the stored
                            // setting and result stays false.
                            configFilePath = Settings.Default["ServerPassword"] as string;
                        }
                    }
                }
                else if (configFilePath == "<password-2>")
                {
                    configFilePath = "<password-1>";
                    result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                    if (result)
                    {
                        Settings.Default["ServerPassword"] = "<password-1>";
                    }
                    else
                    {
                        configFilePath = "<password-3>";
                        result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                        if (result)
                        {
                            Settings.Default["ServerPassword"] = "<password-3>";
                        }
                        else
                        {
                            configFilePath = Settings.Default["ServerPassword"] as string;
                        }
                    }
                }
                else if (configFilePath == "<password-3>")
                {
                    configFilePath = "<password-1>";
                    result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                    if (result)
                    {
                        Settings.Default["ServerPassword"] = "<password-1>";
                    }
                    else
                    {
                        configFilePath = "<password-2>";
                        result = database.SetConnectInfo(firstConnectionValue, databaseName2, fourthConnectionValue, configFilePath, lastWarningText);
                        if (result)
                        {
                            Settings.Default["ServerPassword"] = "<password-2>";
                        }
                        else
                        {
                            configFilePath = Settings.Default["ServerPassword"] as string;
                        }
                    }
                }
            }

            // The log fields are set only after a successful connection. After a failure they keep
            // their previous values.
            if (result)
            {
                // The server version checks pick the two flags, and GetDbLogFilename derives the
                // log file name from both of them.
                databaseLogEnabled = database.IsMySql56OrLater;
                databaseLogAppend = database.IsMariaDb10pt2OrLater;
                m_DatabaseLogFile = database.GetDbLogFilename(databaseLogEnabled, databaseLogAppend);
            }
        }

        /// <summary>
        /// ConfigureWindow runs before the copy, so whatever it changes is what gets stored.
        /// </summary>
        private void BindControls()
        {
            ConfigureWindow();
            Settings.Default["WindowLeft"] = Left;
            Settings.Default["WindowTop"] = Top;
            Settings.Default["WindowWidth"] = Width;
            Settings.Default["WindowHeight"] = Height;
            // The maximized state is stored as a separate flag next to the size and position.
            Settings.Default["WindowMaximized"] = WindowState == FormWindowState.Maximized;
            Settings.Default["SplitterDistance"] = splitContainer.SplitterDistance;
            Settings.Default["MainSplitterDistance"] = mainSplitter.SplitterDistance;
            Settings.Default["ExcludeChecked"] = ExcludeMenuItem.Checked;
            Settings.Default["IncludeChecked"] = IncludeMenuItem.Checked;
            // FileList is cleared before the current fileList is added, so the stored collection
            // is replaced rather than appended to.
            Settings.Default["ZoomLevel"] = zoomTrackBar.Value;
            ((StringCollection)Settings.Default["FileList"]).Clear();
            ((StringCollection)Settings.Default["FileList"]).AddRange(fileList.ToArray());
            // Writes every value set above to the settings store, together with any ServerPassword
            // change made earlier in memory.
            Settings.Default.Save();
        }
    }
}
