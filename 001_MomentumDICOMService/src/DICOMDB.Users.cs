/*
 * Keeps the DICOM user, log and target rows in the database through the shared dbHelper
 * connection. Each method locks dbHelper for its whole body, builds one SQL statement by joining
 * text with dbHelper.EncodeString values, and runs it. Every exception is caught and sent to
 * DGlobals.service.DLog with the inner exception's message appended. So a failed call never throws
 * to its caller: the writes return nothing, the log read returns the rows gathered so far, and the
 * target lookup returns null.
 */
using DICOMSharp.Network.Connections;
using PelvoNo.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        /// <summary>
        /// Create a new user in the dicom_users table based off the contents
        /// of newUser
        /// </summary>
        public void UserInsert(DBUserInfo newUser)
        {
            // Every method in this class locks the same dbHelper object, so one thread's command
            // and reader never run at the same time as another thread's statement on that
            // connection.
            lock (dbHelper)
            {
                try
                {
                    // The text fields go through dbHelper.EncodeString before they are joined into
                    // the statement. access is written as its ToString() digits, so an access of 3
                    // ends the VALUES list with ", 3)".
                    dbHelper.CreateCommand("INSERT INTO `dicom_users` (`login`, `password`, `roles`, `access`) VALUES (" +
                        dbHelper.EncodeString(newUser.username) + ", " +
                        dbHelper.EncodeString(newUser.password) + ", " +
                        dbHelper.EncodeString(newUser.realname) + ", " +
                        newUser.access.ToString() + ")").ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The text joins both levels of the error, as "outer - inner". It is only
                    // logged and not rethrown, so the caller cannot tell from the return that the
                    // insert failed.
                    String msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg = msg + " - " + ex.InnerException.Message;
                    }
                    String msg2 = "Error inserting dicom user: " + msg;
                    DGlobals.service.DLog(LogLevel.Error, msg2, msg2, "RemoteMessageBox", MomentumIPC.DICOMEventType.General, false, ex);
                }
            }
        }

        /// <summary>
        /// Update an existing user in the dicom_users table
        /// </summary>
        public void UserUpdate(String oldLogin, DBUserInfo upd)
        {
            lock (dbHelper)
            {
                try
                {
                    // Defaults are written into the caller's own upd object before the statement
                    // is built. A lastAction still at DateTime.MinValue becomes the server's time,
                    // and a null lastIP becomes "000".
                    if (upd.lastAction == DateTime.MinValue)
                        upd.lastAction = DBHelper.FetchServerTime();
                    if (upd.lastIP == null)
                        upd.lastIP = "000";
                    // An empty password leaves the stored password as it is, because the else
                    // branch leaves out the password column. A null password throws here, and that
                    // exception is caught and logged below.
                    if (upd.password.Length > 0)
                    {
                        // lastAction is written as a zero-padded, 24-hour "yyyy-MM-dd HH:mm:ss"
                        // string. The row is found by oldLogin, so the same statement can also
                        // rename the login.
                        dbHelper.CreateCommand("UPDATE `dicom_users` SET `login` = " + dbHelper.EncodeString(upd.username) +
                            ", `password` = " + dbHelper.EncodeString(upd.password) +
                            ", `roles` = " + dbHelper.EncodeString(upd.realname) +
                            ", `access` = " + upd.access.ToString() +
                            ", `last_ip` = " + dbHelper.EncodeString(upd.lastIP) +
                            ", `last_action` = " + dbHelper.EncodeString(upd.lastAction.ToString("yyyy-MM-dd HH:mm:ss")) +
                            " WHERE `login` = " + dbHelper.EncodeString(oldLogin) + ";").ExecuteNonQuery();
                    }
                    else
                    {
                        dbHelper.CreateCommand("UPDATE `dicom_users` SET `login` = " + dbHelper.EncodeString(upd.username) +
                            ", `roles` = " + dbHelper.EncodeString(upd.realname) +
                            ", `access` = " + upd.access.ToString() +
                            ", `last_ip` = " + dbHelper.EncodeString(upd.lastIP) +
                            ", `last_action` = " + dbHelper.EncodeString(upd.lastAction.ToString("yyyy-MM-dd HH:mm:ss")) +
                            " WHERE `login` = " + dbHelper.EncodeString(oldLogin) + ";").ExecuteNonQuery();
                    }

                    // After a rename, the dicom_rx rows whose rxer held the old login are moved to
                    // the new one. The comparison is ordinal and case-sensitive, so a change in
                    // case alone also triggers this step. If the first update throws, this step is
                    // skipped.
                    if (oldLogin != upd.username)
                    {
                        dbHelper.CreateCommand("UPDATE `dicom_rx` SET `rxer` = " + dbHelper.EncodeString(upd.username) +
                            " WHERE `rxer` = " + dbHelper.EncodeString(oldLogin) + ";").ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    String msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg = msg + " - " + ex.InnerException.Message;
                    }
                    String msg2 = "Error modifying dicom user: " + msg;
                    DGlobals.service.DLog(LogLevel.Error, msg2, msg2, "RemoteMessageBox", MomentumIPC.DICOMEventType.General, false, ex);
                }
            }
        }

        /// <summary>
        /// Returns one DBLogEntry for each dicom_log row whose login matches, built straight from
        /// the reader's current row. The list is never null: it is empty when nothing matches, and
        /// it holds only the rows read before a failure when one occurs.
        /// </summary>
        public List<DBLogEntry> GetLogsForUser(string username)
        {
            List<DBLogEntry> ents = new List<DBLogEntry>();
            lock (dbHelper)
            {
                // The reader is declared outside the try block so that it can still be disposed
                // after an exception is caught.
                DbDataReader rdr = null;
                try
                {
                    rdr = dbHelper.CreateCommand("SELECT * FROM `dicom_log` WHERE `login` = " + dbHelper.EncodeString(username) + ";").ExecuteReader();
                    while (rdr.Read())
                    {
                        ents.Add(new DBLogEntry(rdr));
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg = msg + " - " + ex.InnerException.Message;
                    }
                    string msg2 = "Error modifying dicom user: " + msg;
                    DGlobals.service.DLog(LogLevel.Error, msg2, msg2, "RemoteMessageBox", MomentumIPC.DICOMEventType.General, false, ex);
                }
                // This runs after both a normal finish and a caught failure. rdr stays null only
                // when the command itself failed to open a reader.
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }
            return ents;
        }

        /// <summary>
        /// Looks up a dicom_targets row by its title. It pairs an ApplicationEntity (title,
        /// address, port) with the row's target column, and returns null if settings aren't loaded,
        /// the connection is down, no row matches, or the read fails.
        /// </summary>
        public Tuple<ApplicationEntity, string> GetEntity(string aeTitle)
        {
            Tuple<ApplicationEntity, string> ret = null;
            lock (dbHelper)
            {
                // Returning from inside the lock still releases it, because lock expands to a
                // try/finally.
                if (!DGlobals.Settings.loaded)
                    return ret;
                if (!dbHelper.IsConnected)
                    return ret;

                DbDataReader rdr = null;
                try
                {
                    rdr = dbHelper.CreateCommand("SELECT * FROM `dicom_targets` WHERE `title` = " + dbHelper.EncodeString(aeTitle) + ";").ExecuteReader();
                    // Only the first matching row is used, and any later rows with the same title
                    // are ignored.
                    if (rdr.Read())
                    {
                        // port is first unboxed as int and then narrowed to ushort, since unboxing
                        // an int directly to ushort throws InvalidCastException. A stored 104
                        // gives 104, and in an unchecked context 65536 wraps to 0.
                        ret = new Tuple<ApplicationEntity, string>(new ApplicationEntity((string)rdr["title"], (string)rdr["address"], (ushort)(int)rdr["port"]), (string)rdr["target"]);
                    }
                }
                catch (Exception ex)
                {
                    String msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg = msg + " - " + ex.InnerException.Message;
                    }
                    String msg2 = "Error getting dicom target: " + msg;
                    DGlobals.service.DLog(LogLevel.Error, msg2, msg2, "RemoteMessageBox", MomentumIPC.DICOMEventType.General, false, ex);
                }
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }
            return ret;
        }
    }
}
