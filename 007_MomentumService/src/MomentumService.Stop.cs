/*
 * Handles the service's stop sequence, a one-time database startup check and the poll timer.
 * OnStop shuts down the upload worker, the worker, the sender, the receiver and the poll timer,
 * logs the stop and then calls ApplyConfiguration. RunStartupChecks logs into the database,
 * creates the schema, loads the HL7 configuration and checks that the database is initialized,
 * stopping the service if any step fails. When the check passes, BackupEnabled is set, so later
 * calls return at once. If IsMailSent and IsArchiveQueued are also set, queued HL7 files are
 * imported.
 */
namespace MomentumService
{
    using Holders;
    using MomentumIPC;
    using PelvoNo;
    using PelvoNo.Constants;
    using PelvoNo.Database;
    using PelvoNo.Logging;

    using System;
    using System.Data;
    using System.IO;
    using System.ServiceProcess;

    public partial class MomentumService : ServiceBase
    {
        protected override void OnStop()
        {
            // The debug flag is reread from the embedded blob on every stop rather than kept from
            // startup.
            IsDebugMode = (EmbeddedBlob.ReadInt32(376) != 0);
            // The workers are stopped before the sender and receiver, and the poll timer is
            // stopped last.
            StopUploadWorker();
            StopWorker();
            CancelWorker();
            StopSender();
            StopReceiver();
            StopPollTimer();

            string strFuncName = "OnStop";
            // The stop is logged only after every component has been asked to stop, and
            // ApplyConfiguration runs after that.
            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(380), strFuncName, strFuncName, EmbeddedStrings.ReadInternedString(1488), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(384), (EmbeddedBlob.ReadInt32(388) != 0), ErrorHolder.LastError);
            ApplyConfiguration();
        }

        private void RunStartupChecks()
        {
            string strFuncName = "InitSolution";
            bool bAutoCreatedConfigTables = false;
            bool m_bLastDBAutoCreateConfigTables = false;
            string strMsg;
            DataSet dsTemp = null;

            // BackupEnabled is set from the database's initialized state further down, so once a
            // check succeeds, later calls return here.
            if (BackupEnabled)
                return;

            try
            {
                bool ret = dbUtils.LoginDB(DataSourceSetting, ApiKey, dbUser, dbPassword, BackupFolder);

                if (dbUtils.IsOpen())
                {
                    // Both schema creation and the HL7 config load take their mode and flags from
                    // fixed offsets in the embedded blob, and each failure follows the same path:
                    // log, dump the error log, stop the service.
                    if (!dbUtils.CreateDBSchema(ApiKey, out bAutoCreatedConfigTables, (DBUtils.CreateDBSchemaMode)EmbeddedBlob.ReadInt32(392), EmbeddedBlob.ReadInt32(396) != 0))
                    {
                        strMsg = EmbeddedStrings.ReadInternedString(1532);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(400), strMsg, strMsg, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(404), (EmbeddedBlob.ReadInt32(408) != 0), ErrorHolder.LastError);
                        DumpErrorLog((EmbeddedBlob.ReadInt32(412) != 0), (EmbeddedBlob.ReadInt32(416) != 0), (EmbeddedBlob.ReadInt32(420) != 0), LogHolder.Log);
                        Stop();
                        return;
                    }

                    if (!dbUtils.Tool_LoadHL7Config(ApiKey, ref m_bLastDBAutoCreateConfigTables, EmbeddedBlob.ReadInt32(424) != 0))
                    {
                        strMsg = EmbeddedStrings.ReadInternedString(1628);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(428), strMsg, strMsg, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(432), (EmbeddedBlob.ReadInt32(436) != 0), ErrorHolder.LastError);
                        DumpErrorLog((EmbeddedBlob.ReadInt32(440) != 0), (EmbeddedBlob.ReadInt32(444) != 0), (EmbeddedBlob.ReadInt32(448) != 0), LogHolder.Log);
                        Stop();
                        return;
                    }

                    // Auto-created tables are reported if either the schema step or the config
                    // load created them, but the message is logged only once.
                    if (!bAutoCreatedConfigTables)
                    {
                        bAutoCreatedConfigTables = m_bLastDBAutoCreateConfigTables;
                    }

                    if (bAutoCreatedConfigTables)
                    {
                        strMsg = EmbeddedStrings.ReadInternedString(1693);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(452), strMsg, strMsg, EmbeddedStrings.ReadInternedString(974), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(456), (EmbeddedBlob.ReadInt32(460) != 0), ErrorHolder.LastError);
                    }

                    BackupEnabled = dbUtils.IsDatabaseInitialized();

                    // An uninitialized database stops the service even when the schema and config
                    // steps succeeded.
                    if (!BackupEnabled)
                    {
                        strMsg = EmbeddedStrings.ReadInternedString(1764);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(464), strMsg, strMsg, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(468), (EmbeddedBlob.ReadInt32(472) != 0), ErrorHolder.LastError);
                        DumpErrorLog((EmbeddedBlob.ReadInt32(476) != 0), (EmbeddedBlob.ReadInt32(480) != 0), (EmbeddedBlob.ReadInt32(484) != 0), LogHolder.Log);
                        Stop();
                    }
                    else if (IsMailSent && IsArchiveQueued)
                    {
                        string strExtension;
                        // A configured extension wins; otherwise the NextGen and Logician modes
                        // share one default and every other mode gets a second one.
                        if (!string.IsNullOrEmpty(momentumTools.m_HL7Extension))
                        {
                            strExtension = momentumTools.m_HL7Extension;
                        }
                        else if (momentumTools.m_HL7NextGen || momentumTools.m_HL7Logician)
                        {
                            strExtension = EmbeddedStrings.ReadInternedString(1843);
                        }
                        else
                        {
                            strExtension = EmbeddedStrings.ReadInternedString(1848);
                        }

                        // Files are imported only when the query returns 0, and they are searched
                        // in the HL7 queue folder with a pattern built from a fixed prefix plus
                        // the chosen extension.
                        if (dbUtils.GetQueryResults(EmbeddedStrings.ReadInternedString(1855), out dsTemp) == 0)
                        {
                            string[] files = Directory.GetFiles(momentumTools.m_HL7QueueDir, EmbeddedStrings.ReadInternedString(1946) + strExtension, (SearchOption)EmbeddedBlob.ReadInt32(488));
                            ImportFiles(files);
                        }
                    }
                }
                else
                {
                    // The global last-error text is copied into the message and then cleared, so
                    // it is not reported again. This branch logs but does not stop the service,
                    // and BackupEnabled stays false, so a later call retries the login.
                    string strErrorMessage = EmbeddedStrings.ReadInternedString(1951) + Globals.strLastErrorMessage;
                    Globals.SetLastError(string.Empty, string.Empty);

                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(492), strErrorMessage, strErrorMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(496), (EmbeddedBlob.ReadInt32(500) != 0), ErrorHolder.LastError);
                }
            }
            catch (Exception ex)
            {
                // The logged function name is "InitSolution", as set above, not this method's
                // name.
                string strMessage = strFuncName + EmbeddedStrings.ReadInternedString(270) + ex.ToString();
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(504), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(508), (EmbeddedBlob.ReadInt32(512) != 0), ex);
            }
        }

        private void StartPollTimer()
        {
            // BatchSize is used as both the first delay and the repeat interval, in milliseconds.
            // For example, 5000 fires TimerCallbackHandler after 5 s and then every 5 s.
            SchedulerTimer = new System.Threading.Timer(TimerCallbackHandler, null, BatchSize, BatchSize);
        }

        private void StopPollTimer()
        {
            // The null check makes repeated calls harmless, and clearing the field lets
            // StartPollTimer create a fresh timer.
            if (SchedulerTimer != null)
            {
                SchedulerTimer.Dispose();
                SchedulerTimer = null;
            }
        }
    }
}
