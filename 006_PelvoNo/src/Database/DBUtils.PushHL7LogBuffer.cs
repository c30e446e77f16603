using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.IO;
using System.Windows;
using MySql;
using MomentumIPC;
using PelvoNo.Database;
using System.Security;
using PelvoNo.Logging;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Push the strings and whatnot to the HL7LogBuffer table
        /// </summary>
        public bool PushToHL7LogBuffer(DateTime dtEvent, IPCEventType etIpc, HL7ServiceEventType etHL7,
            string shortMsg, string fullMsg, string fullMsgNoPHI, string strEx)
        {
            bool bRet = false;

            // If we're using MariaDb, do nothing here. 
            if (IsMariaDb10pt2OrLater) // Failure case is handled internally
            {
                // MariaDb reports success without writing anything, so no HL7 or MPPS rows are
                // kept for it.
                return true;
            }


            // Wrap this function in it's own nice try catch to ensure that we are not
            // crashing the calling application ...
            try
            {
                bool bFinallyConnClose = false;
                try
                {
                    //  If the connection is currently closed then, open it ...
                    EnsureOpen(dbHelper, ref bFinallyConnClose);

                    // The SQL Statement ...
                    string strFmt = "insert into HL7LogBuffer " +
                            "(DTEvent,IPCEventType,HL7EventType,ShortMsg,FullMsg,FullMsgNoPHI,Ex) " +
                            "values (@DT,@IpcEvt,@HL7Evt,@ShortTxt,@FullMsg,@FullMsgNoPHI,@EX)";
                    int nFieldSize = MaxMomentumConfigValueLength + 100;
                    string strSql = String.Format(strFmt, nFieldSize);

                    // Setup the SQL Command/Connection ...
                    DbCommand cmd = dbHelper.CreateCommand(strSql);
                    // The casts below assume buildCommand returns the provider type matching
                    // getSqlType. A mismatch throws InvalidCastException, which the outer catch
                    // logs.
                    if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                    {
                        MySqlCommand myCmd = (MySqlCommand)cmd;
                        // Add the System Message Arguements
                        MySqlParameter DTParam = myCmd.Parameters.Add("@DT", MySqlDbType.DateTime);
                        myCmd.Parameters.Add("@IpcEvt", MySqlDbType.Int32);
                        myCmd.Parameters.Add("@HL7Evt", MySqlDbType.Int32);
                        // The sizes 200 and 2000 appear in four places: both providers, for both
                        // tables. Keep them in step with each other and with the table columns.
                        MySqlParameter ShortTxtParam = myCmd.Parameters.Add("@ShortTxt", MySqlDbType.VarChar, 200);
                        MySqlParameter FullMsgParam = myCmd.Parameters.Add("@FullMsg", MySqlDbType.VarChar, 2000);
                        MySqlParameter FullMsgNoPHIParam = myCmd.Parameters.Add("@FullMsgNoPHI", MySqlDbType.VarChar, 2000);
                        myCmd.Parameters.Add("@EX", MySqlDbType.VarChar, 200);
                        // Set the event data
                        DTParam.Value = dtEvent;
                        // The enum's numeric value is what gets stored. Renumbering IPCEventType
                        // or HL7ServiceEventType changes the meaning of rows already in the
                        // tables.
                        myCmd.Parameters["@IpcEvt"].Value = (Int32)etIpc;
                        myCmd.Parameters["@HL7Evt"].Value = (Int32)etHL7;
                        // Truncate the description fields at the maximum allowable size
                        ShortTxtParam.Value = shortMsg;
                        FullMsgParam.Value = fullMsg;
                        FullMsgNoPHIParam.Value = fullMsgNoPHI;
                        myCmd.Parameters["@EX"].Value = strEx;
                    }
                    else
                    {
                        SqlCommand ssCmd = (SqlCommand)cmd;
                        // Add the System Message Arguements
                        SqlParameter DTParam = ssCmd.Parameters.Add("@DT", SqlDbType.DateTime);
                        ssCmd.Parameters.Add("@IpcEvt", SqlDbType.Int);
                        ssCmd.Parameters.Add("@HL7Evt", SqlDbType.Int);
                        SqlParameter ShortTxtParam = ssCmd.Parameters.Add("@ShortTxt", SqlDbType.VarChar, 200);
                        SqlParameter FullMsgParam = ssCmd.Parameters.Add("@FullMsg", SqlDbType.VarChar, 2000);
                        SqlParameter FullMsgNoPHIParam = ssCmd.Parameters.Add("@FullMsgNoPHI", SqlDbType.VarChar, 2000);
                        ssCmd.Parameters.Add("@EX", SqlDbType.VarChar, 200);
                        // Set the event data
                        DTParam.Value = dtEvent;
                        ssCmd.Parameters["@IpcEvt"].Value = (Int32)etIpc;
                        ssCmd.Parameters["@HL7Evt"].Value = (Int32)etHL7;
                        // Truncate the description fields at the maximum allowable size
                        ShortTxtParam.Value = shortMsg;
                        FullMsgParam.Value = fullMsg;
                        FullMsgNoPHIParam.Value = fullMsgNoPHI;
                        ssCmd.Parameters["@EX"].Value = strEx;
                    }

                    // Do the Database Transaction ...
                    cmd.ExecuteNonQuery();

                    // Is this a MPPS Event, we should also store this here ...
                    if ((etIpc == IPCEventType.MPPS_N_CREATE)
                     || (etIpc == IPCEventType.MPPS_N_SET))
                    {
                        string strMyFmt = "insert into MPPSLogBuffer " +
                            "(DTEvent,IPCEventType,HL7EventType,ShortMsg,FullMsg,FullMsgNoPHI,Ex) " +
                            "values (@DT,@IpcEvt,@HL7Evt,@ShortTxt,@FullMsg,@FullMsgNoPHI,@EX)";
                        int nMyFieldSize = MaxMomentumConfigValueLength + 100;
                        string strMySql = String.Format(strMyFmt, nMyFieldSize);

                        // Setup the SQL Command/Connection ...
                        cmd = dbHelper.CreateCommand(strMySql);
                        if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                        {
                            MySqlCommand myCmd = (MySqlCommand)cmd;
                            // Add the System Message Arguements
                            MySqlParameter DTParam = myCmd.Parameters.Add("@DT", MySqlDbType.DateTime);
                            myCmd.Parameters.Add("@IpcEvt", MySqlDbType.Int32);
                            myCmd.Parameters.Add("@HL7Evt", MySqlDbType.Int32);
                            MySqlParameter ShortTxtParam = myCmd.Parameters.Add("@ShortTxt", MySqlDbType.VarChar, 200);
                            MySqlParameter FullMsgParam = myCmd.Parameters.Add("@FullMsg", MySqlDbType.VarChar, 2000);
                            MySqlParameter FullMsgNoPHIParam = myCmd.Parameters.Add("@FullMsgNoPHI", MySqlDbType.VarChar, 2000);
                            myCmd.Parameters.Add("@EX", MySqlDbType.VarChar, 200);
                            // Set the event data
                            DTParam.Value = dtEvent;
                            myCmd.Parameters["@IpcEvt"].Value = (Int32)etIpc;
                            myCmd.Parameters["@HL7Evt"].Value = (Int32)etHL7;
                            // Truncate the description fields at the maximum allowable size
                            ShortTxtParam.Value = shortMsg;
                            FullMsgParam.Value = fullMsg;
                            FullMsgNoPHIParam.Value = fullMsgNoPHI;
                            myCmd.Parameters["@EX"].Value = strEx;
                        }
                        else
                        {
                            SqlCommand ssCmd = (SqlCommand)cmd;
                            // Add the System Message Arguements
                            SqlParameter DTParam = ssCmd.Parameters.Add("@DT", SqlDbType.DateTime);
                            ssCmd.Parameters.Add("@IpcEvt", SqlDbType.Int);
                            ssCmd.Parameters.Add("@HL7Evt", SqlDbType.Int);
                            SqlParameter ShortTxtParam = ssCmd.Parameters.Add("@ShortTxt", SqlDbType.VarChar, 200);
                            SqlParameter FullMsgParam = ssCmd.Parameters.Add("@FullMsg", SqlDbType.VarChar, 2000);
                            SqlParameter FullMsgNoPHIParam = ssCmd.Parameters.Add("@FullMsgNoPHI", SqlDbType.VarChar, 2000);
                            ssCmd.Parameters.Add("@EX", SqlDbType.VarChar, 200);
                            // Set the event data
                            DTParam.Value = dtEvent;
                            ssCmd.Parameters["@IpcEvt"].Value = (Int32)etIpc;
                            ssCmd.Parameters["@HL7Evt"].Value = (Int32)etHL7;
                            // Truncate the description fields at the maximum allowable size
                            ShortTxtParam.Value = shortMsg;
                            FullMsgParam.Value = fullMsg;
                            FullMsgNoPHIParam.Value = fullMsgNoPHI;
                            ssCmd.Parameters["@EX"].Value = strEx;
                        }

                        // Do the Database Transaction ...
                        cmd.ExecuteNonQuery();
                    }


                    bRet = true;
                }
                finally
                {
                    // The connection is closed only if OpenIfClosed set the flag, so a connection
                    // the caller had open stays open.
                    if (bFinallyConnClose)
                    {
                        dbHelper.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception stops here and is logged with ex.ToString(). The caller sees
                // only the return value.
                bRet = false;

                // Prepare the Description string to log ...
                string logDesc = "Exception within DBUtils.PushToHL7LogBuffer! " + ex.ToString();

                // Prepare the snippet to log ...
                string logSnippet = logDesc;

                // log the exception
                Log.Error(LogLevel.Error, logDesc, logSnippet, ex);
            }

            // return the results ...
            return bRet;
        }

        //
        // Check Logger.cs to see some Log Parsing ... Which is analogous to this
        //
        public static bool IsMariaDbLogStartupEvent(string logLine)
        {
            // Is this a Null line, or an empty or whitespace one ... it's going
            // to be False
            if (!string.IsNullOrWhiteSpace(logLine))
            {
                // Case 1: This is a MariaDB database lower than v10.2.4.6, or 10.1.16, so look for "mysqld: ready for connections." substring
                if (logLine.Contains("mysqld: ready for connections."))
                {
                    // Contains is an ordinal, case-sensitive match, so a change in case or wording
                    // in the log line is not detected.
                    return true;
                }
                // Case 2: This is a MariaDB database at v10.2.4.6, or 10.1.16 or later with multiple ports. Earlier versions log once for each port configured
                if (logLine.Contains("mysqld: Number of processes running now: 0"))
                {
                    return true;
                }
            }

            // Null, empty or whitespace-only lines are never startup events.
            return false;
        }

        /// <summary>
        /// Both flags are reset first so callers always get definite values. Because of the
        /// else-if, at most one of them is set for any line.
        /// </summary>
        public static void IsMariaDbLogCorruptionEvent(string logLine, out bool bDicomImagesTableCorrupted, out bool bSystemTableCorrupted)
        {
            bDicomImagesTableCorrupted = false;
            bSystemTableCorrupted = false;

            if (!string.IsNullOrWhiteSpace(logLine))
            {
                // The exact spacing and backslashes must match the log text. The C# "\\" is a
                // single backslash in the line being searched.
                if (logLine.Contains("Note   InnoDB: Table '.\\DICOM\\Images' is corrupted"))
                {
                    // Both checks require the Images corruption phrase above. A line with only one
                    // of these sub-phrases sets nothing.
                    if (logLine.Contains("Can't find record in 'Images'"))
                    {
                        bDicomImagesTableCorrupted = true;
                    }
                    else if (logLine.Contains("get a correct SYS_INDEXES record from table 'Images'"))
                    {
                        bSystemTableCorrupted = true;
                    }
                }
            }
        }

        // this returns the name of the log you're looking for ...
        public string GetDbLogFilename(bool bIsMySql56OrLater, bool bIsMariaDb10pt2OrLater)
        {
            string sqlLog;
            string sqlCmd = string.Empty;
            string logName = string.Empty;

            // This path has no service fallback, so an empty variable result returns an empty
            // name.
            if (bIsMariaDb10pt2OrLater)
            {
                // The 10.2+ version supports a Sql Db VARIABLE call!
                string varMsg = "'log_error'";
                // The variable name is passed with its single quotes included.
                sqlCmd = StringHelpers.GetStringFromDbField(ExecuteQuerySingleResult("SHOW GLOBAL VARIABLES WHERE Variable_name = " + varMsg, 1), false);
                sqlLog = sqlCmd?.Trim();
                if (!string.IsNullOrEmpty(sqlLog))
                {
                    logName = sqlLog;
                }
            }
            else
            {
                // Use the older version for MariaDb10.1.21-, MariaDb 10.2, or Mysql 5.6 ...ok
                if (bIsMySql56OrLater)
                {
                    sqlCmd = "SELECT @@log_error";
                    sqlLog = StringHelpers.GetStringFromDbField(ExecuteScalar(sqlCmd), true);
                }
                else // MySql 5.5
                {
                    sqlCmd = "SELECT @@log_error";
                    sqlLog = StringHelpers.GetStringFromDbField(ExecuteScalar(sqlCmd), true);
                }

                if (!string.IsNullOrEmpty(sqlLog))
                {
                    logName = sqlLog;
                }
                else // Try and look for it as a Service
                {
                    // Get the name of the log from the service. It's more reliable than "/log_error.log" (not found in MariaDB) , "/mysqld.log", doesn't work with "/MAMP", etc.
                    // Surprisingly "SELECT @@log_error" didn't work with MariaDB
                    // Alrguably it might should be gotten from the service MAMPMariaDB10.exe -> C:\MAMP\mariadb10.2.25\bin\mysqld --defaults-file="C:\MAMP\conf\mariadb10.2.25.cnf" MAMPMariaDB10
                    // Quoted sub-string is the path to the cnf file
                    // But this way, we can read the service whether the DB is running or not (for example, maybe we want to fix DB issues)

                    string queryValue = "PathName";
                    // The PathName value can be read from the service configuration whether or not
                    // the database is running.
                    string serviceName = "Momentum MySQL";
                    logName = MomentumTools.GetServiceProperty(".", serviceName, queryValue);
                    if (!string.IsNullOrWhiteSpace(logName))
                    {
                        // Remove any quotes
                        logName = logName.Replace("\"", string.Empty);

                        // MariaDB log is in .err instead of .log
                        logName = Path.ChangeExtension(logName, MomentumConstants.LOGGING_EXTENSION);
                    }
                }
            }
            // The result is empty when the variable lookups return nothing. It can also be null if
            // the service lookup returns null.
            return logName;
        }

    }
}
