using System;
using DWORD = System.UInt32;
using QWORD = System.UInt64;
using BYTE = System.Byte;
using DICOMSharp;
using System.ServiceProcess;
using System.Threading;
using log4net;
using DICOMSharp.Network.Workers;
using log4net.Repository.Hierarchy;
using System.ComponentModel;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using DICOMSharp.Network;
using LogicNP.CryptoLicensing;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Runtime.CompilerServices;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed run has no result to read; its empty record (Visible set) logs
            // it as aborted or as an error.
            LogRecord result = (e.Cancelled || e.Error != null) ? new LogRecord() : (LogRecord)e.Result;

            string logTitle = PelvoNo.Constants.Globals.conDICOMServiceName;

            // Notify tells an internal database run apart from a database storage cleaning run. It
            // picks the log title, the event text prefix and the DICOMEventType below.
            if (result.Notify)
                logTitle += " - " + Momentum.Strs.internalDatabase;

            logTitle += " -  " + Momentum.Strs.databaseStorageCleaning;

            string logMessage;
            LogLevel logLevel;

            // Cancellation is checked before Visible, so a cancelled run logs as a warning even
            // when Visible is set. Visible is the error flag here and is also what the admin tool
            // receives.
            if (e.Cancelled)
            {
                logMessage = logTitle + " - " + Momentum.Strs.aborted;
                logLevel = LogLevel.Warning;
            }
            else if (result.Visible)
            {
                logMessage = logTitle + " - " + Momentum.Strs.error;
                logLevel = LogLevel.Error;
            }
            else
            {
                logMessage = logTitle + " - " + Momentum.Strs.done;
                logLevel = LogLevel.Info;
            }

            DLog(logLevel, logMessage, logMessage, result.Notify ? Momentum.Strs.internalDatabase + " : " + logMessage : Momentum.Strs.databaseStorageCleaner + " : " + logMessage, result.Notify ? DICOMEventType.internalDatabaseCleaner : DICOMEventType.databaseStorageCleaner, true, null);

            // Only a pending cleanUpDatabase command is answered and cleared. A pending command of
            // any other type stays in place for its own handler.
            if (pendingCommand != null)
            {
                if (pendingCommand.CommandType == IPCCommandType.cleanUpDatabase)
                {
                    SendCommandResponse(IPCCommandType.cleanUpDatabase, result.Visible, result.Notify, "", "", "", "", "", "");
                    pendingCommand = null;
                }
            }

            // The follow-up store file cleanup runs only after a normal storage cleaning, never
            // after an internal database run.
            if (result.Persist && !result.Notify)     // Perform automatic store file cleanup after normal database storage cleanup has been completed
            {
                DateTime deletionDate = Database.momentumTools.m_DBUtils.deleteFilesOlderThanDate(true); // Get deletion target date

                // DateTime.MinValue means no deletion target date, so nothing is scheduled.
                if (deletionDate != DateTime.MinValue )
                {
                    // A false return means the store file cleaner is busy. The run is not retried
                    // here; it is only logged as a warning.
                    if (!scheduleStoreFileDeletion(m_ArchivePath, deletionDate, true, true))
                    {

                        logMessage = logTitle + " - Storage file cleaner is busy";
                        logLevel = LogLevel.Warning;

                        DLog(logLevel, logMessage, logMessage, logTitle + " : " + logMessage, DICOMEventType.databaseStorageCleaner, true, null);
                    }
                }
            }
        }

        /// <summary>
        /// Probes the database on the configured port first, then on the other known ports. The
        /// fallback order depends on the starting port. Legacy goes to default, then legacy 2.
        /// Default goes to legacy, then legacy 2. Legacy 2 goes to legacy, then default. A port
        /// outside these three gets no fallback.
        /// </summary>
        Boolean TryConnectDatabase()
        {
            Boolean setMax = true;
            string logMessage;

            try
            {
                dbBack.SetDBConnectionParams(dbType,
                              dbAddress,
                              dbUserName,
                              dbPassword,
                              dbPort,
                              dbName);

                if (!Database.attachToDatabase(false))                // Try to attach to database, but don't create new database if not found
                {
                    // Each probe first rebuilds dbBack with the port under test, because
                    // attachToDatabase works on whatever dbBack was last created with. On success
                    // dbPort keeps the port that answered, so later use of dbPort refers to the
                    // live instance rather than the configured one.
                    if (dbPort == conOldDBPort)             // We are using legacy port
                    {
                        dbPort = conMariaDBPort;     // Try to attach to database running on default port
                        dbBack.SetDBConnectionParams(dbType,
                                      dbAddress,
                                      dbUserName,
                                      dbPassword,
                                      dbPort,
                                      dbName);

                        if (Database.attachToDatabase(false))         // Try to attach to database running on default port, but don't create new database if not found
                        {
                            logMessage = "Detected operational database instance running on default port.";
                            DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on default port.", DICOMEventType.None, true, null);

                            // The warning must reach the database before startup continues.
                            FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                        }
                        else
                        {
                            dbPort = conNewDBPort;      // Try to attach to database running on legacy port 2

                            dbBack.SetDBConnectionParams(dbType,
                                          dbAddress,
                                          dbUserName,
                                          dbPassword,
                                          dbPort,
                                          dbName);

                            if (Database.attachToDatabase(false))          // Try to attach to database running on legacy port 2, but don't create new database if not found
                            {
                                logMessage = "Detected operational database instance running on legacy port 2.";
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on legacy port 2.", DICOMEventType.None, true, null);

                                FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                            }
                            else
                            {
                                // No known port answered, so dbPort goes back to the configured
                                // value. Later code then does not keep a port that was only
                                // probed.
                                dbPort = dbConfiguredPort;                            // Reset to configured port
                                setMax = true;

                                logMessage = "Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort;
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort, DICOMEventType.None, true, null);

                            }
                        }
                    }
                    else if (dbPort == conMariaDBPort)        // We are using default port
                    {
                        dbPort = conOldDBPort;                // Try to attach to db running on legacy port
                        dbBack.SetDBConnectionParams(dbType,
                                      dbAddress,
                                      dbUserName,
                                      dbPassword,
                                      dbPort,
                                      dbName);

                        if (Database.attachToDatabase(false))        // Try to attach to database running on legacy port, but don't create new database if not found
                        {
                            logMessage = "Detected operational database instance running on legacy port.";
                            DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on the legacy port.", DICOMEventType.None, true, null);

                            FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                        }
                        else
                        {
                            dbPort = conNewDBPort;   // Try to attach to DB running on legacy port2

                            dbBack.SetDBConnectionParams(dbType,
                                          dbAddress,
                                          dbUserName,
                                          dbPassword,
                                          dbPort,
                                          dbName);

                            if (Database.attachToDatabase(false))              // Try to attach to database running on legacy port 2, but don't create new database if not found
                            {
                                logMessage = "Detected operational database instance running on legacy port 2.";
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on legacy port 2.", DICOMEventType.None, true, null);

                                FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                            }
                            else
                            {
                                // Same reset as the legacy branch. A failed probe must not leave
                                // dbPort on a port that was only tried.
                                dbPort = dbConfiguredPort;                            // Reset to configured port
                                setMax = true;

                                logMessage = "Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort;
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort, DICOMEventType.None, true, null);

                            }
                        }
                    }
                    else if (dbPort == conNewDBPort)       // We are using legacy port 2 
                    {
                        dbPort = conOldDBPort;              // Try to attach to db running on legacy port
                        dbBack.SetDBConnectionParams(dbType,
                                      dbAddress,
                                      dbUserName,
                                      dbPassword,
                                      dbPort,
                                      dbName);

                        if (Database.attachToDatabase(false))        // Try to attach to database running on legacy port, but don't create new database if not found
                        {
                            logMessage = "Detected operational database instance running on legacy port.";
                            DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on the legacy port.", DICOMEventType.None, true, null);

                            FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                        }
                        else
                        {
                            dbPort = conMariaDBPort;  // Try to attach to DB running on default port

                            dbBack.SetDBConnectionParams(dbType,
                                          dbAddress,
                                          dbUserName,
                                          dbPassword,
                                          dbPort,
                                          dbName);

                            if (Database.attachToDatabase(false))              // Try to attach to database running on default port, but don't create new database if not found
                            {
                                logMessage = "Detected operational database instance running on default port.";
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Detected operational database instance running on the default port.", DICOMEventType.None, true, null);

                                FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written to the database before we continue

                            }
                            else
                            {
                                // Same reset as the other branches. dbPort returns to the
                                // configured value after both fallbacks fail.
                                dbPort = dbConfiguredPort;                            // Reset to configured port
                                setMax = true;

                                logMessage = "Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort;
                                DLog(LogLevel.Warning, logMessage, logMessage, "Warning : Unable find operational DB instance on default port. Please configure Momentum with the correct parameters. Using configured port: " + dbConfiguredPort, DICOMEventType.None, true, null);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                /* Database connection failed */
                setMax = true;

                logMessage = "Cannot connect to database. Service terminated. Check service installation or database configuration. Error: " + ex.Message;

                DLog(LogLevel.Error, logMessage, logMessage, logMessage, DICOMEventType.dbConnectionFailed, true, null);
            }

            return setMax;
        }
                

        protected override void OnStart(string[] args)
        {
            // Start on a separate thread to speed things up.
            Boolean OK = ThreadPool.QueueUserWorkItem(new WaitCallback((a) =>
            {
                ipcDisabled = false;
                InitializeService(args);

            }));

            // If the work item cannot be queued, the service stops instead of running without it.
            if (!OK)
                Stop();
        }

        protected override void OnStop()
        {
            // IPC is disabled first, so no new commands arrive while resources are torn down.
            ipcDisabled = true;

            string logMessage = "Shutting down service.";

            DLog(LogLevel.Info, logMessage, logMessage, logMessage, DICOMEventType.DICOM_SYS_Stopping, true, null);

            // The shutdown entry is flushed before the database is detached at the end of this
            // method. The log is written to the database, so it needs the connection.
            FlushErrorLog();        // Log function is normally delayed few seconds - we have to wait for the log to be written before we continue

            // Each step below tolerates a part that startup never created. That is why the
            // listener, the administration service and dbBack are null-checked.
            DisconnectEventSender();
            DisconnectCommandReceiver();
            StopPollTimer();

            if (_DICOMListener != null)
                _DICOMListener.StopListening();

            if (administrationService != null)
                administrationService.Stop();

            // The database is detached last, because the steps above may still log to it.
            if (dbBack != null)
                dbBack.Disconnect();
        }


        void StartPollTimer()
        {
            // configuredLimit is both the due time and the period, so the first callback comes one
            // full interval after start. For example, 60000 ms fires at 60 s, 120 s, and so on.
            pollTimer = new Timer(timerCallback, null, configuredLimit, configuredLimit);
        }

        void StopPollTimer()
        {
            if (pollTimer != null)                               // Stop poll timer if we have one
            {
                // Setting the field to null after Dispose makes repeated StopPollTimer calls
                // harmless, as happens when OnStop follows an earlier stop.
                pollTimer.Dispose();
                pollTimer = null;
            }
        }

        /// <summary>
        /// This method can be used to generated a random enum value.
        /// This is useful for testing purpose.
        /// 
        /// use this:
        /// <example>
        /// RandomEnumValue<MyEnum>();
        /// </example>
        /// instead of this:
        /// <example>
        /// (MyEnum)values.GetValue(random.Next(values.Length));
        /// </example>
        /// 
        /// </summary>
        /// <typeparam name="T">enum type</typeparam>
        /// <returns>random enum value</returns>
        public static T RandomEnumValue<T>()
        {
            // Enum.GetValues throws ArgumentException when T is not an enum type.
            var v = Enum.GetValues(typeof(T));
            // RNG is shared across threads, so calls to Next are serialized under its lock.
            lock (RNG)
            {
                return (T)v.GetValue(RNG.Next(v.Length));
            }
        }

    }
}
