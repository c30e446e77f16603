/*
 * Adds database operations to the partial DBUtils class: storing a cine duration on an image row,
 * recording user activity, connecting the shared dbHelper and making sure the configured database
 * exists, and adapting a schema script to the target database type. Most failures are reported by
 * setting Globals.strLastErrorTitle and Globals.strLastErrorMessage and returning, rather than by
 * throwing. ConnectDBHelper connects with the class's host, userId, password, port and
 * databaseName fields, then calls EnsureDatabaseExists. EnsureDatabaseExists acts on the code
 * returned by VerifyDatabaseExists.
 */
using System;
using PelvoNo.Constants;
using MySql.Data.MySqlClient;
using System.IO;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.ServiceModel;
using DICOMSharp;
using PelvoNo.Cloud;
using System.Text.RegularExpressions;
using System.Diagnostics;
using static System.ServiceModel.OperationContext;
using System.Security;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using MomentumIPC;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        public bool SetCineDuration(string strInstUID, int iDuration, bool bViewingArchive = false)
        {
            bool bReturn = false;
            string strErrorTitle = "SetCineDuration";

            // Viewers in view-only or offline view-only mode may not write, so the method returns
            // false before it builds a query or opens a connection.
            if (Globals.StudyBrowserIsViewOnly || Globals.StudyBrowserIsOfflineViewOnly)
            {
                return bReturn;
            }

            // When bViewingArchive is true, the update targets the table name with "_archive"
            // appended, so "images" becomes "images_archive".
            string strArchive = (bViewingArchive ? "_archive" : "");
            string[] strParams = new string[7];

            strParams[0] = "@cmdType<sp>UPDATE";
            strParams[1] = "@cmdObject<sp>images" + strArchive;
            strParams[2] = "@cmdOption<sp>duration";
            strParams[3] = "@cmdData1<sp>" + iDuration;
	        strParams[4] = "@cmdData1<sp>=";
            // The instance UID is escaped before it goes into the command text, and a null UID
            // becomes an empty string. The error message on a zero-row result uses the raw,
            // unescaped value.
            strParams[5] = "@cmdData1<sp>'" + MySqlHelper.EscapeString(strInstUID ?? "") + "'";
            strParams[6] = "@cmdData1<sp>1";

            // CreateDBCmd turns the seven tagged parameters into the final query text. Their order
            // here is the order it receives them.
            string query = CreateDBCmd(strParams);
            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                    Globals.strLastErrorMessage = strErrorTitle + " could not connect to database on server.";
                    return bReturn;
                }

                MySqlCommand sqlSvrCmd = new MySqlCommand(query, conn);
                try
                {
                    // Success means at least one row was changed. If no row matches the UID, or
                    // the stored duration already equals iDuration, the count can be zero and the
                    // method returns false with an error recorded.
                    bReturn = sqlSvrCmd.ExecuteNonQuery() > 0;
                    if (!bReturn)
                    {
                        Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                        Globals.strLastErrorMessage = strErrorTitle + " failed to update database for <" + strInstUID + ">";

                    }
                    return bReturn;
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                    Globals.strLastErrorMessage = strErrorTitle + " failed to update database<" + ex.ToString() + ">";
                    return bReturn;
                }
                finally
                {
                    if (sqlSvrCmd != null)
                        sqlSvrCmd.Dispose();
                }
            }
            finally
            {
                // The outer finally disposes the connection on every path, including the early
                // return when the connection is null.
                if (conn != null)
                    conn.Dispose();
            }
        }

         /// <summary>
        /// For debugging, purging, monitoring, etc.
        /// </summary>
         public void LogActivity(ActivityAction action, string strDetail)
        {
            string strErrorTitle = "LogActivity";
            string strShort;
            // Each known action gets a short label that is used in both the file and the database.
            // Any value not listed is logged as "UNKNOWN" instead of failing.
            switch (action)
            {
                case ActivityAction.Login:
                    strShort = "Login";
                    break;
                case ActivityAction.Logout:
                    strShort = "Logout";
                    break;
                case ActivityAction.ViewStudy:
                    strShort = "View";
                    break;
                case ActivityAction.ExportData:
                    strShort = "Export";
                    break;
                case ActivityAction.EmailData:
                    strShort = "Email";
                    break;
                case ActivityAction.CloudDataAnonymous:
                    strShort = "Cloud[Anon]";
                    break;
                case ActivityAction.CloudDataClinical:
                    strShort = "Cloud[Clin]";
                    break;
                case ActivityAction.DeletePatient:
                    strShort = "DeleteStudy[Pat]";   // Because delete patient deletes all studies
                    break;
                case ActivityAction.DeleteStudy:
                    strShort = "DeleteStudy[ALL]";
                    break;
                case ActivityAction.DeleteSeries:
                    strShort = "DeleteSeries";
                    break;
                default:
                    strShort = "UNKNOWN";
                    break;
            }

            // A null, empty or whitespace-only detail is replaced by the short label, so the
            // Detail column is never blank. For example, Logout with no detail logs "Logout".
            if (string.IsNullOrWhiteSpace(strDetail))
            {
                strDetail = strShort;
            }

            // log local file first
            string loggedInUserName = Globals.LoggedInUserName == null ? "" : Globals.LoggedInUserName;
            string clientMAC = Utils.HardwareIdTools.GetMacAddr()?.ToString() ?? string.Empty;
            DateTime logDate = DateTime.Now;
            // The local file is written only when ActivityLogPath is set. The database insert
            // below runs either way.
            if (!string.IsNullOrEmpty(ActivityLogPath))
            {
                StreamWriter sw = null;
                string strFilename = Path.Combine(ActivityLogPath, "activity_log.txt");
                try
                {
                    // A new file gets a tab-separated header row first. An existing file is
                    // appended to, and its header is not checked again.
                    if (File.Exists(strFilename))
                        sw = File.AppendText(strFilename);
                    else
                    {
                        sw = File.CreateText(strFilename);
                        sw.WriteLine("Date/Time\tMomentum-Version\tUser\tMAC\tAction\tDetail");
                    }

                    sw.WriteLine("" + DateTime.Now + "\t" + Utils.Utils.GetApplicationVersion() + "\t" 
                        + loggedInUserName + "\t"
                        + clientMAC + "\t"
                        + strShort + "\t"
                        + strDetail);
                }
                catch (Exception e2)
                {
                }
                // The writer is closed outside the try, so a file that was opened is still closed
                // after a failed write.
                if (sw != null)
                    sw.Close();
            }

            // log database
            string query = "INSERT INTO activity_log ( operator, mac, log_date, action, detail ) VALUES ( @operator, @mac_address, @log_date, @action, @detail )";
            MySqlConnection conn = GetMySqlConnection();
            try
            {
                // A missing connection or a failed insert only sets the global error fields.
                // LogActivity returns nothing, so callers cannot tell whether the activity was
                // stored.
                if (conn == null)
                {
                    Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                    Globals.strLastErrorMessage = strErrorTitle + " could not connect to database on server.";
                }
                else
                {
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    try
                    {
                        MySqlParameter myparm1 = cmd.Parameters.AddWithValue("@operator", loggedInUserName);
                        cmd.Parameters.AddWithValue("@mac_address", clientMAC);
                        MySqlParameter myparm2 = cmd.Parameters.AddWithValue("@log_date", logDate);
                        cmd.Parameters.AddWithValue("@action", strShort);
                        MySqlParameter myparm3 = cmd.Parameters.AddWithValue("@detail", strDetail);

                        if (cmd.ExecuteNonQuery() <= 0)
                        {
                            Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                            Globals.strLastErrorMessage = strErrorTitle + " failed to update database.";
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.strLastErrorTitle = "Error Connecting to PACS Database";
                        Globals.strLastErrorMessage = strErrorTitle + " failed to update database<" + ex.ToString() + ">";
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
        }

        public bool ConnectDBHelper()
        {
            bool bSuccess = false;
            // The impersonation object lives only for this block. It is disposed after connecting
            // and checking the database, before the result is returned.
            using( new RunWorkerThreadImpersonation())
            {
                dbHelper.AddConnectionPoolDebugDataToLog();
                // If a connection attempt is already running, no new one is started and the method
                // returns false.
                if (!dbHelper.IsConnecting)
                {
                    dbHelper.setDBConnectionParams(DBHelper.DBType.MySQL, host, userId, password, port, databaseName);
                    dbHelper.Connect();
                    bSuccess = dbHelper.IsConnected;
                    // A successful connection still reports failure if the configured database
                    // cannot be found or created.
                    if (bSuccess)
                        bSuccess = EnsureDatabaseExists(databaseName);
                }
            }
            return bSuccess;
        }

        public void DisconnectDBHelper()
        {
            using (new RunWorkerThreadImpersonation())
            {
                dbHelper.AddConnectionPoolDebugDataToLog();
                dbHelper.Disconnect();
            }
        }

        #region dbUtils Helpers
        public bool EnsureDatabaseExists(string dbName )
        {
            // Only a return of 1 from VerifyDatabaseExists is treated as already present. Zero or
            // negative values and values above 1 take the two different creation paths below.
            int nErr = VerifyDatabaseExists(dbName);
            if ( nErr == 1 )
            {
                return true;
            }
            else if (  nErr <= 0 )
            {
                string createSchema;
                try
                {
                    // This path reads a CREATE statement with SHOW CREATE SCHEMA and then runs the
                    // returned text. If ExecuteScalar returns null, ToString throws, the catch
                    // handles it, and the method returns false.
                    createSchema = ExecuteScalar(CreateDBCmdEx("SHOW CREATE SCHEMA", dbName)).ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(string.Format("{0} - {1}", "EnsureDatabaseExists", ex.ToString()));
                    return false;
                }

                try
                {
                    int iRows = ExecuteNonQuery(CreateDBCmdEx(createSchema, dbName));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(string.Format("{0} - {1}", "EnsureDatabaseExists", ex.ToString()));
                    return false;
                }
            }
            else
            {
                try
                {
                    // Codes above 1 lead to a plain CREATE DATABASE for dbName.
                    int iRows = ExecuteNonQuery(CreateDBCmdEx("CREATE DATABASE", dbName));
                }
                catch (Exception ex)
                {
                    // In every branch, exceptions are written to debug output only and turned into
                    // a false result.
                    Debug.WriteLine(string.Format("{0} - {1}", "EnsureDatabaseExists", ex.ToString()));
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Rewrites a template script by plain, case-sensitive string replacement.
        /// </summary>
        public string ReplaceCreateSchema(string createSchema)
        {
            // templates are stored in the "MOMENTUM" catalog
            string schemaIn = createSchema;
            string templateCatalog = "MOMENTUM";
            string catalogName;
            if (dbHelper.DatabaseType != DBHelper.DBType.MSSQL)
            {
                catalogName = databaseName;
            }
            else
            {
                catalogName = "[" + databaseName + "]";
            }

            // Every occurrence of "MOMENTUM" is replaced, including inside longer identifiers. For
            // example, with databaseName "pacs", "MOMENTUM.images" becomes "pacs.images" on MySQL
            // and "[pacs].images" on MSSQL.
            createSchema = schemaIn.Replace(templateCatalog, catalogName);
            // On MSSQL, "root::1" becomes "[dbo]". On other types it is removed entirely.
            createSchema = createSchema.Replace("root::1", ( dbHelper.DatabaseType == DBHelper.DBType.MSSQL ? "[dbo]" : ""));

            if (dbHelper.DatabaseType == DBHelper.DBType.MSSQL)
            {
                createSchema = createSchema.Replace("CREATE SCHEMA", "CREATE DATABASE");
            }
            else
            {
                // On non-MSSQL types, this removes the line starting with "Create Procedure
                // IP_ShowHide2" together with the line after it. The pattern needs "\n" after both
                // lines, so a last line with no trailing newline is left in place.
                createSchema = Regex.Replace(createSchema, "Create Procedure IP_ShowHide2[^\n]*\n[^\n]*\n", "");
            }

            // The MySQL definer prefix becomes a plain CREATE TRIGGER on every type.
            createSchema = createSchema.Replace("CREATE DEFINER=`root`@`localhost` TRIGGER", "CREATE TRIGGER");
            // Bracketed [permissions] and [defaults] are removed on MSSQL and become
            // backtick-quoted names on other types.
            createSchema = createSchema.Replace(@"[permissions]", (dbHelper.DatabaseType == DBHelper.DBType.MSSQL ? "" : @"`permissions`"));
            createSchema = createSchema.Replace(@"[defaults]", (dbHelper.DatabaseType == DBHelper.DBType.MSSQL ? "" : @"`defaults`"));
            return createSchema;
        }
        #endregion
    }
}
