/*
 * Applies the current service settings to a running DICOM session and routes DICOMSharp log events
 * to log4net, the Windows event log and an administration channel. ReflectSettings pushes the AE
 * title to the listener and re-runs the database setup. If the database object reports itself
 * locked afterwards, it rebuilds the connection from its own connection string and, when listening
 * is enabled and the database is configured, starts the listener on the AE port. Failures are
 * logged through DLog rather than thrown. WriteLog is the DICOMSharp logging sink, falling back to
 * the event log when log4net is absent or fails.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using DICOMSharp.Network.Workers;
using DICOMSharp.Network.Connections;
using PelvoNo;
using PelvoNo.Logging;
using MomentumIPC;
using Newtonsoft.Json;
using System.ServiceProcess;
using System.Configuration.Install;
using Microsoft.Win32;
using log4net;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        /// <summary>
        /// Check the conductor for any changes that need to be applied to an active session
        /// </summary>
        public void ReflectSettings()
        {
            String Message;
            // Only dbBack.islocked, read after the first successful database setup, can set this,
            // so a failed or skipped connection attempt leads to the else branch.
            bool changeOccurred = false;

            // A failure here is logged and the method carries on, so a bad AE title does not block
            // the database steps below.
            try
            {
                // -- AE title
                _DICOMListener.Application_Entity = myAE;
            }
            catch (Exception e)
            {
                Message = "MomentumDICOMService::ReflectSettings::AE Title::" + e.Message;
                DLog(LogLevel.Exception, Message, Message, "", DICOMEventType.Error, false, e);
            }

            // Reconnect runs before TryConnectDatabase, so the connection test works against a
            // freshly reset connection.
            dbBack.Reconnect();

            if (TryConnectDatabase())
            {
                try
                {
                    // Uses the individually configured type, address, credentials, port and name;
                    // the lock flag is read only after this call succeeds.
                    dbBack.setupMySQLConnection(dbType, dbAddress, dbUserName, dbPassword, dbPort, dbName);
                    changeOccurred |= dbBack.islocked;
                }
                catch (Exception e)
                {
                    Message = "MomentumDICOMService::ReflectSettings::CONFIG::DBERROR::" + dbPort + "-" + e.Message;
                    DLog(LogLevel.Exception, Message, Message, "", DICOMEventType.Error, false, e);

                    // Resets the connection before returning, so the listener is not started
                    // against a half-configured database.
                    dbBack.Reconnect();
                    return;
                }
            }

            if (changeOccurred)
            {
                DLog(LogLevel.Info, "Change detected configuration!", "Change detected configuration!", "", DICOMEventType.DatabaseConnection, false, null);
                try
                {
                    // This second setup rebuilds from dbBack's own connection string plus the
                    // database name, not from the separate settings fields.
                    dbBack.setupMySQLConnection(dbBack.ConnectionString, dbName);
                }
                catch (Exception e)
                {
                    Message = "MomentumDICOMService::ReflectSettings::CONFIG::dbName::" + e.Message;
                    DLog(LogLevel.Exception, Message, Message, "", DICOMEventType.Error, false, e);
                    dbBack.Reconnect();
                    return;
                }
                // Reset again, so the listener check below works against the rebuilt connection.
                dbBack.Reconnect();

                // -- actually listen
                if (enableListening)
                {
                    // Unfortunately, startListening() will just return if we are not configured, so we need to test that before attempting
                    if (!dbBack.isConfigurationSet())
                    {
                        Message = "Unable to start listening, database not properly configured";
                        DLog(LogLevel.Info, Message, Message, "", DICOMEventType.DatabaseConnection, false, null);
                        // Returning here leaves the listener stopped until a later call finds the
                        // configuration set.
                        return;
                    }

                    try
                    {
                        // A failure to bind the port is logged with the port number and not
                        // rethrown, so the service keeps running without a listener.
                        _DICOMListener.startListening(myAE.AE_Port);
                    }
                    catch (Exception e)
                    {
                        string newMessage = "MomentumDICOMService::ReflectSettings::START LISTEN::" + myAE.AE_Port + "::Message::" + e.Message;
                        DLog(LogLevel.Exception, newMessage, newMessage, "", DICOMEventType.Error, false, e);
                    }
                }
            }
            else
            {
                Message = "Listening option is currently disabled";
                // Unlike the other DLog calls in this method, this one passes true for the sixth
                // argument.
                DLog(LogLevel.Debug, Message, Message, "", DICOMEventType.Configuration, true, null);

            }
        }

        private void NotifyAdministrators()
        {
            // Stays empty when notifications are disabled, so the check further down then skips
            // logging entirely.
            string notification = string.Empty;
            if (enableNotification)
            {
                notification = notification + "Notifications are enabled";
                // Both IDs must be non-empty. With practice "12" and department "7", the text
                // becomes "Notifications are enabled - Practice ID: 12, Department ID: 7".
                if (!string.IsNullOrEmpty(obmelorPracticeId) && !string.IsNullOrEmpty(obmelorDepartmentId))
                {
                    string[] parts = { notification, " - Practice ID: ", obmelorPracticeId, ", Department ID: ", obmelorDepartmentId };
                    notification = String.Concat(parts);
                }
            }
            if (!string.IsNullOrEmpty(notification))
            {
                string Message = "Current settings: " + notification;
                DLog(LogLevel.Info, Message, Message, "Configuration", DICOMEventType.Configuration, false, null);
            }
        }

        private void WriteLog(DICOMSharp.Logging.LogLevel LL, String aMessage)
        {
            // A null message is dropped before any sink is touched, including the administration
            // channel.
            if (aMessage == null) return;
            // This timestamped form, with local time and its ToBinary value, goes only to the
            // administration service; log4net and the event log get the bare message.
            String[] messagez = { "<DICOMLogger>", DateTime.Now.ToString(), "::", DateTime.Now.ToBinary().ToString(), "::", LL.ToString(), "::", aMessage };
            String logMe = String.Concat(messagez);
            if (log != null)
            {
                try
                {
                    // A level other than these four writes nothing to log4net, and because no
                    // exception occurs, nothing reaches the event log either.
                    if (LL == DICOMSharp.Logging.LogLevel.INFORMATIONAL)
                    {
                        log.Info(aMessage);
                    }
                    else if (LL == DICOMSharp.Logging.LogLevel.WARNING)
                    {
                        log.Warn(aMessage);
                    }
                    else if (LL == DICOMSharp.Logging.LogLevel.EXCEPTION)
                    {
                        log.Error(aMessage);
                    }
                    else if (LL == DICOMSharp.Logging.LogLevel.DEBUG)
                    {
                        log.Debug(aMessage);
                    }

                }
                catch (Exception ex)
                {
                    // If log4net throws, a warning describing the failure is written first, then
                    // the original message is written at a mapped level.
                    string message = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message += "::" + ex.InnerException.Message;
                    }
                    String failedMe = "<DICOMLogger> - Unable to User Logger for the following logging event:" + message;
                    WriteEventLog(failedMe, EventLogEntryType.Warning);
                    // INFORMATIONAL maps to Information and EXCEPTION maps to Error; WARNING,
                    // DEBUG and any other level become Warning.
                    EventLogEntryType EVLE;
                    if (LL == DICOMSharp.Logging.LogLevel.INFORMATIONAL)
                    {
                        EVLE = EventLogEntryType.Information;
                    }
                    else if (LL == DICOMSharp.Logging.LogLevel.EXCEPTION)
                    {
                        EVLE = EventLogEntryType.Error;
                    }
                    else
                    {
                        EVLE = EventLogEntryType.Warning;
                    }
                    WriteEventLog(aMessage, EVLE);

                }
            }
            else
            {
                // The same mapping is used when no log4net logger exists.
                EventLogEntryType EVLE;
                if (LL == DICOMSharp.Logging.LogLevel.INFORMATIONAL)
                {
                    EVLE = EventLogEntryType.Information;
                }
                else if (LL == DICOMSharp.Logging.LogLevel.EXCEPTION)
                {
                    EVLE = EventLogEntryType.Error;
                }
                else
                {
                    EVLE = EventLogEntryType.Warning;
                }
                WriteEventLog(aMessage, EVLE);
            }

            // Runs whichever logging path was taken above. A send failure is only recorded as an
            // event-log warning, so logging never throws to the caller.
            if (administrationService != null)
            {
                try
                {
                    administrationService.SendMessage(logMe);
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message += "::" + ex.InnerException.Message;
                    }
                    String failedMe = "<DICOMLogger> - Unable to send logging event to Admin:" + message;
                    WriteEventLog(failedMe, EventLogEntryType.Warning);
                }
            }
        }
    }
}
