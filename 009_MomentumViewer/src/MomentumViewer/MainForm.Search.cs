/*
 * Handles search, licence-gated access, feature switches and background database polling for
 * MainForm. OnLicenseCheck either takes a flag straight from embedded data or prompts for input
 * and checks it against the database, then validates a composed path and refreshes the page list.
 * The Enable and Set methods flip feature fields and menu item states, and most of them skip the
 * free edition. PollDatabaseInBackground runs on a BackgroundWorker and queries through a
 * MySqlConnection on a loop until the worker reports cancellation. SaveReportIfNeeded,
 * DeleteReportIfExists and OnBackgroundWorkCompleted coordinate with that loop through
 * backgroundWorker and workerSignal.
 */
namespace MomentumViewer
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;

    public partial class MainForm
    {
        /// <summary>
        /// continueWithSearch is set in one of two ways: directly from embedded data when
        /// LoggedInAccessLevel is at or above the embedded threshold, or through a prompt and
        /// database check when it is below. The search path is built only when the flag ends up
        /// true.
        /// </summary>
        private void OnLicenseCheck(object sender, System.EventArgs e)
        {
            // This default survives when the prompt's out flag is set or the check fails. The byte
            // cast means only the low eight bits decide the result, so a stored 256 gives false.
            bool continueWithSearch = (byte)Singletons.EmbeddedData.ReadInt(19888) != 0;
            if (PelvoNo.Constants.Globals.LoggedInAccessLevel < Singletons.EmbeddedData.ReadInt(19892))
            {
                int intAccessLevel = 0;
                // The out flag returned here gates the check below; when it is set, nothing is
                // verified and continueWithSearch keeps its default.
                string strMessage = Utils.InputBox(
                    Singletons.StringTable.ReadString(54792), Singletons.StringTable.ReadString(54761), string.Empty, out bool bReenableAutoLogoffOnBadPassword,
                    Singletons.EmbeddedData.ReadInt(19896) != 0);
                if (!bReenableAutoLogoffOnBadPassword)
                {
                    // SharedInstanceHolder33 receives the database, a table string and the entered
                    // text, and fills intAccessLevel by ref. On success the search flag is set; on
                    // failure intAccessLevel is matched against two embedded codes to choose the
                    // text given to Holder1532.
                    if (Singletons.SharedInstanceHolder33.Call(database, Singletons.StringTable.ReadString(26624), strMessage, ref intAccessLevel))
                    {
                        continueWithSearch = (byte)Singletons.EmbeddedData.ReadInt(19900) != 0;
                    }
                    else if (intAccessLevel == Singletons.EmbeddedData.ReadInt(19904))
                    {
                        Singletons.Holder1532.Invoke(Singletons.StringTable.ReadString(54847));
                    }
                    else if (intAccessLevel == Singletons.EmbeddedData.ReadInt(19908))
                    {
                        // For this code the text joins a table string with
                        // Globals.strLastErrorMessage, so what is shown depends on the last error
                        // recorded before this call.
                        System.Windows.Forms.DialogResult logonErrorResult = Singletons.Holder1532.Invoke(Singletons.PathCombiner.Invoke(Singletons.StringTable.ReadString(32372), PelvoNo.Constants.Globals.strLastErrorMessage));
                    }
                    else
                    {
                        System.Windows.Forms.DialogResult deniedResult = Singletons.Holder1532.Invoke(Singletons.StringTable.ReadString(54906));
                    }
                }
            }
            else
            {
                continueWithSearch = (byte)Singletons.EmbeddedData.ReadInt(19912) != 0;
            }

            if (continueWithSearch == true)
            {
                // The path joins Holder1273's result with a table string, and SingletonHolder19
                // must accept it before any validation runs.
                string strSearchText = Singletons.PathCombiner.Invoke(Singletons.Holder1273.Invoke(), Singletons.StringTable.ReadString(54945));
                if (Singletons.SingletonHolder19.Invoke(strSearchText))
                {
                    string messageText = Singletons.ValidationHolder.Invoke(strSearchText);
                    // When Holder0072 rejects the message, Holder1532 receives it and the method
                    // returns before RefreshPageList, so the list is left unchanged.
                    if (!Singletons.Holder0072.Invoke(messageText))
                    {
                        Singletons.Holder1532.Invoke(messageText);
                        return;
                    }

                    RefreshPageList();
                }
            }
        }

        private void OnSearchKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Each key test reads the key through SingletonHolder28 and compares it with an
            // embedded code. The two ifs are independent, so one key-down event can do both.
            if ((int)Singletons.SingletonHolder28.Call(e) == Singletons.EmbeddedData.ReadInt(19916))
            {
                allowWrapSelect = Singletons.EmbeddedData.ReadInt(19920) != 0;
            }

            if ((int)Singletons.SingletonHolder28.Call(e) == Singletons.EmbeddedData.ReadInt(19924))
            {
                RefreshPageList(string.Empty);
            }
        }

        private void OnSearchKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Pairs with OnSearchKeyDown, where allowWrapSelect is set on a key press; here a
            // matching release sets it again from a separate embedded value.
            if ((int)Singletons.SingletonHolder28.Call(e) == Singletons.EmbeddedData.ReadInt(19928))
            {
                allowWrapSelect = Singletons.EmbeddedData.ReadInt(19932) != 0;
            }
        }

        private void OnSearchClick(object sender, System.EventArgs e)
        {
            // Performs the same refresh as the key-down branch, passing an empty string.
            RefreshPageList(string.Empty);
        }

        private void OnLinkClicked(object sender, System.EventArgs e)
        {
            // Routes e through HandledMouseEventArgsCast before handing it, with an embedded flag,
            // to SharedInstanceHolder78.
            Singletons.SharedInstanceHolder78.Call(Singletons.HandledMouseEventArgsCast.ToHandledMouseEventArgs(e), Singletons.EmbeddedData.ReadInt(19936) != 0);
        }

        public void SetTrialMode()
        {
            // Writes m_TrialMode, then passes a flag for each of two menu items to
            // SharedInstanceHolder125; the other feature setters below use the same pattern.
            m_TrialMode = Singletons.EmbeddedData.ReadInt(19940) != 0;
            Singletons.SharedInstanceHolder125.Call(supportMenuItem, Singletons.EmbeddedData.ReadInt(19944) != 0);
            Singletons.SharedInstanceHolder125.Call(searchNextMenuItem, Singletons.EmbeddedData.ReadInt(19948) != 0);
        }

        public void DisableStructuredReporting()
        {
            m_StructuredReportingEnabled = Singletons.EmbeddedData.ReadInt(19952) != 0;
            Singletons.SharedInstanceHolder125.Call(helpMenuItem2, Singletons.EmbeddedData.ReadInt(19956) != 0);
            Singletons.SharedInstanceHolder125.Call(saveImageMenuItem, Singletons.EmbeddedData.ReadInt(19960) != 0);
        }

        public void EnableWebExport()
        {
            // In the free edition nothing happens here, so m_WebExportEnabled and
            // copyImageMenuItem keep whatever state they had.
            if (!m_FreeEdition)
            {
                m_WebExportEnabled = Singletons.EmbeddedData.ReadInt(19964) != 0;
                Singletons.SharedInstanceHolder125.Call(copyImageMenuItem, Singletons.EmbeddedData.ReadInt(19968) != 0);
            }
        }

        public void EnableEmailImages()
        {
            m_EmailImagesEnabled = Singletons.EmbeddedData.ReadInt(19972) != 0;
            Singletons.SharedInstanceHolder125.Call(searchPrevMenuItem, Singletons.EmbeddedData.ReadInt(19976) != 0);
        }

        public void EnableHL7()
        {
            if (!m_FreeEdition)
            {
                m_HL7Licensed = Singletons.EmbeddedData.ReadInt(19980) != 0;
            }
        }

        public void EnableCine()
        {
            // Unlike the other setters, both editions assign m_CineLicensed, each from its own
            // embedded value. Both branches copy the value to momentumTools so that it matches the
            // form's field.
            if (!m_FreeEdition)
            {
                m_CineLicensed = Singletons.EmbeddedData.ReadInt(19984) != 0;
                momentumTools.m_CineLicensed = m_CineLicensed;
            }
            else
            {
                m_CineLicensed = Singletons.EmbeddedData.ReadInt(19988) != 0;
                momentumTools.m_CineLicensed = m_CineLicensed;
            }
        }

        public void EnableWorklist()
        {
            if (!m_FreeEdition)
            {
                m_WorklistLicensed = Singletons.EmbeddedData.ReadInt(19992) != 0;
                Singletons.SharedInstanceHolder125.Call(contextSaveMenuItem, Singletons.EmbeddedData.ReadInt(19996) != 0);
                // The print item's state is not read from embedded data. It comes from
                // EmptyValueChecker applied to SingletonHolder1342's result, so it follows runtime
                // state.
                Singletons.SharedInstanceHolder125.Call(contextPrintMenuItem, Singletons.EmptyValueChecker.Call(Singletons.SingletonHolder1342.Invoke()));
            }
        }

        public void EnableObmelorMDP()
        {
            if (!m_FreeEdition)
            {
                m_ObmelorMDPLicensed = Singletons.EmbeddedData.ReadInt(20000) != 0;
            }
        }

        private void OnCertificatePromptSetup(object sender, System.EventArgs e)
        {
            // The global is assigned before Holder098 and SharedInstanceHolder34 run, so anything
            // those calls read already sees the new value.
            PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = Singletons.EmbeddedData.ReadInt(20004) != 0;
            System.Windows.Forms.DialogResult bret = Singletons.Holder098.Call(Singletons.DefaultHolder128.Invoke());
            Singletons.SharedInstanceHolder34.Invoke();
        }

        private bool CreateDatabaseSchema()
        {
            // The method returns bLoggedInOK. It starts from embedded data, can be changed by ref
            // in SharedInstanceHolder82, and if still false after both steps succeed it takes
            // bAdminUserNotFound. If either step fails, strLastErrorMessage goes to Holder1532 and
            // the current value is returned.
            bool bLoggedInOK = Singletons.EmbeddedData.ReadInt(20008) != 0;
            bool bAdminUserNotFound = default(bool);
            // Holder0703 gates all schema work. On false, only the last error message is passed
            // on, and SentinelHolder019 is not called.
            if (Singletons.Holder0703.Call(database) == true)
            {
                if (!Singletons.SharedInstanceHolder82.Call(database, databaseName2, ref bLoggedInOK, (PelvoNo.Database.DBUtils.CreateDBSchemaMode)Singletons.EmbeddedData.ReadInt(20012), Singletons.EmbeddedData.ReadInt(20016) != 0))
                {
                    System.Windows.Forms.DialogResult schemaErrorResult = Singletons.Holder1532.Invoke(PelvoNo.Constants.Globals.strLastErrorMessage);
                }
                else if (!Singletons.AdminUserChecker.Call(database, databaseName2, ref bAdminUserNotFound, Singletons.EmbeddedData.ReadInt(20020) != 0))
                {
                    System.Windows.Forms.DialogResult adminErrorResult = Singletons.Holder1532.Invoke(PelvoNo.Constants.Globals.strLastErrorMessage);
                }
                else
                {
                    if (bLoggedInOK == false)
                    {
                        bLoggedInOK = bAdminUserNotFound;
                    }
                }

                // This call runs after the inner checks regardless of which of them failed.
                Singletons.SentinelHolder019.Call(database);
            }
            else
            {
                Singletons.Holder1532.Invoke(PelvoNo.Constants.Globals.strLastErrorMessage);
            }

            return bLoggedInOK;
        }

        private void PollDatabaseInBackground(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // When SingletonHolder1272 returns false, the icon is set, Holder095 runs and
            // workerSignal is signalled before the early return, so anything tied to that signal
            // is released without touching the database.
            if (Singletons.SingletonHolder1272.Invoke() == true)
            {
                SetWorklistIcon(Singletons.EmbeddedData.ReadInt(20024) != 0);
            }
            else
            {
                SetWorklistIcon(Singletons.EmbeddedData.ReadInt(20028) != 0);
                Singletons.Holder095.Invoke(Singletons.EmbeddedData.ReadInt(20032));
                Singletons.SignalHolder.Call(workerSignal);
                return;
            }

            // When either payment flag is set, the status text is rebuilt before polling starts,
            // and the standard layout is applied if InstanceHolder081 reports false for
            // mainPanel2.
            if (m_SubPaymentFailure || m_SubPaymentMethodInvalid)
            {
                RebuildStatusText();
                if (Singletons.InstanceHolder081.Call(mainPanel2) == false)
                {
                    ApplyStandardLayout();
                }
            }

            System.ComponentModel.BackgroundWorker worker = Singletons.BackgroundWorkerAsCast.AsBackgroundWorker(sender);
            int intMaxNumberOfImages = Singletons.EmbeddedData.ReadInt(20036);
            int i = Singletons.EmbeddedData.ReadInt(20040);
            string strOrderBy = Singletons.StringTable.ReadString(54996);
            int iRecordChunk = Singletons.EmbeddedData.ReadInt(20044);
            // Grows linearly with autoSaveIntervalMinutes. The loop stops on it only when
            // iRecordChunk lands exactly on this value, because the test uses ==.
            int iMaxRecordsToRetrieve = autoSaveIntervalMinutes * Singletons.EmbeddedData.ReadInt(20048) + Singletons.EmbeddedData.ReadInt(20052);
            bool bIncreaseChunkSize = (byte)Singletons.EmbeddedData.ReadInt(20056) != 0;
            MySql.Data.MySqlClient.MySqlConnection mySqlConnection = Singletons.ConnectionHolder.Connection;
            try
            {
                ConnectServiceEvents();
                ConnectSecondaryServices();
                do
                {
                    // The connection is replaced through Holder0562 when it is null or when
                    // SingletonHolder0214 reports 0 or an embedded state code.
                    if ((object)mySqlConnection == null || ((int)Singletons.SingletonHolder0214.Call(mySqlConnection) == 0) || ((int)Singletons.SingletonHolder0214.Call(mySqlConnection) == Singletons.EmbeddedData.ReadInt(20060)))
                    {
                        mySqlConnection = Singletons.Holder0562.Call(database, Singletons.EmbeddedData.ReadInt(20064) != 0);
                    }

                    // i acts as a pass counter. A query runs only when i equals an embedded value,
                    // i is then reset, and an embedded step is added at the end of every pass.
                    if ((object)mySqlConnection != null && i == Singletons.EmbeddedData.ReadInt(20068))
                    {
                        i = Singletons.EmbeddedData.ReadInt(20072);
                        try
                        {
                            System.Data.DataSet dataSet = Singletons.SingletonHolder0124.Invoke();
                            try
                            {
                                // The adapter and dataSet are each passed to Holder102 in their
                                // own finally blocks, so both are released even if the fill or the
                                // checks throw.
                                MySql.Data.MySqlClient.MySqlDataAdapter adapter = Singletons.DataAdapterFactory.Invoke(strOrderBy, mySqlConnection);
                                try
                                {
                                    int rowCount = Singletons.SentinelHolder107.Call(adapter, dataSet);
                                }
                                finally
                                {
                                    if (adapter != null)
                                    {
                                        Singletons.Holder102.Call(adapter);
                                    }
                                }

                                // Results are examined further only when the measure of the data
                                // set exceeds an embedded threshold and the value Holder084 picks
                                // at an embedded index passes a second threshold.
                                if (Singletons.SingletonHolder1463.Call(Singletons.SingletonHolder1255.Call(dataSet)) > Singletons.EmbeddedData.ReadInt(20076))
                                {
                                    if (Singletons.SingletonHolder1463.Call(
                                            Singletons.SingletonHolder1153.Call(
                                                Singletons.Holder084.Call(
                                                    Singletons.SingletonHolder1255.Call(dataSet),
                                                    Singletons.EmbeddedData.ReadInt(20080))))
                                        > Singletons.EmbeddedData.ReadInt(20084))
                                    {
                                        int newMaxNumberOfImages = Singletons.SingletonHolder0762.Invoke(
                                            Singletons.SingletonHolder0323.Call(Singletons.SingletonHolder1133.Call(Singletons.SingletonHolder1153.Call(Singletons.Holder084.Call(Singletons.SingletonHolder1255.Call(dataSet), Singletons.EmbeddedData.ReadInt(20088))), Singletons.EmbeddedData.ReadInt(20092)), Singletons.EmbeddedData.ReadInt(20096)));
                                        // While intMaxNumberOfImages is 0, the first reading is
                                        // adopted. A larger reading raises the maximum, resets
                                        // iRecordChunk and turns on bIncreaseChunkSize. An equal
                                        // or smaller reading grows iRecordChunk by a step, but
                                        // only while that flag is set.
                                        if (intMaxNumberOfImages == 0)
                                        {
                                            intMaxNumberOfImages = newMaxNumberOfImages;
                                        }
                                        else if (newMaxNumberOfImages > intMaxNumberOfImages)
                                        {
                                            intMaxNumberOfImages = newMaxNumberOfImages;
                                            iRecordChunk = Singletons.EmbeddedData.ReadInt(20100);
                                            if (!bIncreaseChunkSize)
                                            {
                                                bIncreaseChunkSize = (byte)Singletons.EmbeddedData.ReadInt(20104) != 0;
                                            }
                                        }
                                        else
                                        {
                                            if (bIncreaseChunkSize)
                                            {
                                                iRecordChunk += Singletons.EmbeddedData.ReadInt(20108);
                                                if (iRecordChunk == iMaxRecordsToRetrieve)
                                                {
                                                    // Leaving the loop here still runs the dataSet
                                                    // finally and the outer finally, so workerSignal is
                                                    // signalled.
                                                    break; // exit from do while
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (dataSet != null)
                                {
                                    Singletons.Holder102.Call(dataSet);
                                }
                            }
                        }
                        catch (System.Exception exc)
                        {
                            // A query error is reported through Holder122 with e and ends polling
                            // rather than retrying.
                            Singletons.Holder122.Call(e, exc);
                            break; // exit from do while
                        }
                    }

                    // Holder095 runs on every pass, including passes that skip the query, before i
                    // advances and InstanceHolder029 checks the worker.
                    Singletons.Holder095.Invoke(Singletons.EmbeddedData.ReadInt(20112));
                    i += Singletons.EmbeddedData.ReadInt(20116);
                } while (Singletons.InstanceHolder029.Call(worker) == false);
                return;
            }
            catch (System.Exception exc)
            {
                Singletons.Holder122.Call(e, exc);
                return;
            }
            finally
            {
                // When InstanceHolder029 reports true, e is marked through CancelSetter.
                // workerSignal is then signalled on every exit from the try, whether normal, by
                // break or by exception.
                if (Singletons.InstanceHolder029.Call(worker) == true)
                {
                    Singletons.CancelSetter.Call(e, Singletons.EmbeddedData.ReadInt(20120) != 0);
                }

                Singletons.SignalHolder.Call(workerSignal);
            }
        }

        private void OnBackgroundWorkCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Nothing happens when SingletonHolder135 reports true for e. Otherwise, the first of
            // three checks that holds, in order the error, the value from InstanceHolder076 and
            // SharedInstanceHolder93, decides what follows. Exceptions raised in this handler are
            // caught and discarded.
            if (Singletons.SingletonHolder135.Call(e))
            {
                return;
            }

            try
            {
                if (Singletons.ErrorHolder.Call(e) != null)
                {
                    System.Windows.Forms.DialogResult errorResult = Singletons.Holder1532.Invoke(Singletons.PathCombiner.Invoke(Singletons.StringTable.ReadString(55119), Singletons.ExceptionMessageFormatter.Call(Singletons.ErrorHolder.Call(e))));
                }
                else if (Singletons.InstanceHolder076.Call(e) != null)
                {
                    // InstanceHolder076's value is converted to an Exception and formatted the
                    // same way as in the error branch.
                    System.Exception ex = Singletons.ExceptionCast.ToException(Singletons.InstanceHolder076.Call(e));
                    Singletons.Holder1532.Invoke(Singletons.PathCombiner.Invoke(Singletons.StringTable.ReadString(55162), Singletons.ExceptionMessageFormatter.Call(ex)));
                }
                else if (Singletons.SharedInstanceHolder93.Call(Singletons.SingletonHolder1342.Invoke()))
                {
                    // The dialog result, cast to int, is compared with an embedded code. A match
                    // calls EnableFullEdition; any other answer updates the status bar and calls
                    // SaveReportIfNeeded.
                    if ((int)Singletons.MessageBoxHolder.Invoke(
                            null, Singletons.InstanceHolder096.Invoke(Singletons.StringTable.ReadString(55213), Singletons.InstanceHolder036.Invoke(), Singletons.InstanceHolder036.Invoke(), Singletons.StringTable.ReadString(55300)),
                            Singletons.StringTable.ReadString(55496),
                            (System.Windows.Forms.MessageBoxButtons)Singletons.EmbeddedData.ReadInt(20124),
                            (System.Windows.Forms.MessageBoxIcon)Singletons.EmbeddedData.ReadInt(20128),
                            (System.Windows.Forms.MessageBoxDefaultButton)Singletons.EmbeddedData.ReadInt(20132)) ==
                        Singletons.EmbeddedData.ReadInt(20136))
                    {
                        EnableFullEdition();
                    }
                    else
                    {
                        UpdateStatusBar();
                        SaveReportIfNeeded();
                    }
                }
                else
                {
                    UpdateStatusBar();
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        private void SaveReportIfNeeded()
        {
            // Acts only when SingletonHolder108 reports false for backgroundWorker. Holder0633 is
            // called on workerSignal before SingletonHolder0394 is called on the worker, and
            // PollDatabaseInBackground signals workerSignal again when it ends.
            if (!Singletons.SingletonHolder108.Call(backgroundWorker))
            {
                DeleteReportIfExists();
                Singletons.Holder0633.Call(workerSignal);
                Singletons.SingletonHolder0394.Call(backgroundWorker);
            }
        }

        private void DeleteReportIfExists()
        {
            // The opposite case: when SingletonHolder108 reports true, SentinelHolder149 is called
            // on the worker and then WaitHolder on workerSignal, which pairs with the signal set
            // in PollDatabaseInBackground's finally.
            if (Singletons.SingletonHolder108.Call(backgroundWorker))
            {
                Singletons.SentinelHolder149.Call(backgroundWorker);
                Singletons.WaitHolder.Call(workerSignal);
            }
        }

        private void UpdateStatusBar()
        {
            Singletons.InstanceHolder131.Call(statusTimer);
            // boldButton receives an embedded factor times baseFontSize, passed through
            // SingletonHolder1263 and cast to int. For example, a factor of 1.5 and a size of 10
            // give 15.
            Singletons.Holder137.Call(boldButton, (int)Singletons.SingletonHolder1263.Invoke(Singletons.EmbeddedData.ReadDouble(20140) * Singletons.InstanceHolder055.Invoke(ref baseFontSize)));
            RestoreLayout();
            // dragModeCheckBox is updated by two calls in a row: ToggleHolder with an embedded
            // flag, then SharedInstanceHolder108 with an embedded integer.
            Singletons.ToggleHolder.Call(dragModeCheckBox, Singletons.EmbeddedData.ReadInt(20148) != 0);
            Singletons.SharedInstanceHolder108.Call(dragModeCheckBox, Singletons.EmbeddedData.ReadInt(20152));
        }
    }
}
