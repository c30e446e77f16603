/*
 * Writes service log events into a buffer table and reads recent buffered events back as a MomLog,
 * through the shared dbHelper connection of the partial DBUtils class. PushToServiceLogBuffer
 * calls a stored procedure with the event fields. For service-log and exception events it also
 * calls a second procedure with the same fields. GetRecentServiceLog picks a buffer table by log
 * type and wraps it in a sorted, limited outer query. It runs that query through
 * GetSelectTableFromDB and turns each row into a MomLogLine, on either MySQL or SQL Server as
 * chosen by dbHelper.DatabaseType.
 */
using MomentumGuardianLib;
using MomentumIPC;
using PelvoNo.Helpers;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Support;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns true only when every insert runs without throwing, and a disconnected helper
        /// returns false without touching the database. Any exception is logged and makes the
        /// result false, but an insert that already ran before the failure is not undone.
        /// </summary>
        public bool PushToServiceLogBuffer(DateTime dtEvent, IPCEventType etIPC, MomentumServiceEventType etSvc, string shortMsg, string fullMsg, string fullMsgNoPHI, string strEx)
        {
            bool ret = false;
            if (!dbHelper.IsConnected)
                return ret;
            try
            {
                // Locking on the shared dbHelper keeps this pair of inserts from interleaving with
                // other code that locks the same helper object.
                lock (dbHelper)
                {
                    string qry = @"GLB_INS_SVCLOGBUFFER";
                    DbCommand MySqlCmd = null;
                    {
                        // The procedure name gets a "1;" suffix, so the command text becomes
                        // "GLB_INS_SVCLOGBUFFER1;".
                        qry = qry + 1 + ";";
                        MySqlCmd = dbHelper.CreateCommand(qry);

                        // Both command types get the same seven parameters, and the enum values
                        // are sent as integers. Any database type other than MySQL is cast to
                        // SqlCommand, so in that case the helper must return a SqlCommand.
                        if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                        {
                            MySqlCommand cmd = (MySqlCommand)MySqlCmd;
                            cmd.Parameters.AddWithValue(MomentumConst.strEventTime, dtEvent);
                            cmd.Parameters.AddWithValue(MomentumConst.strIPCEventType, Convert.ToInt32(etIPC));
                            cmd.Parameters.AddWithValue(MomentumConst.strSvcEventType, Convert.ToInt32(etSvc));
                            cmd.Parameters.AddWithValue(MomentumConst.strShortMsg, shortMsg);
                            cmd.Parameters.AddWithValue(MomentumConst.strFullMsg, fullMsg);
                            cmd.Parameters.AddWithValue(MomentumConst.strFullMsgNoPHI, fullMsgNoPHI);
                            cmd.Parameters.AddWithValue(MomentumConst.strEx, strEx);
                        }
                        else
                        {
                            SqlCommand cmd = (SqlCommand)MySqlCmd;
                            cmd.Parameters.AddWithValue(MomentumConst.strEventTime, dtEvent);
                            cmd.Parameters.AddWithValue(MomentumConst.strIPCEventType, Convert.ToInt32(etIPC));
                            cmd.Parameters.AddWithValue(MomentumConst.strSvcEventType, Convert.ToInt32(etSvc));
                            cmd.Parameters.AddWithValue(MomentumConst.strShortMsg, shortMsg);
                            cmd.Parameters.AddWithValue(MomentumConst.strFullMsg, fullMsg);
                            cmd.Parameters.AddWithValue(MomentumConst.strFullMsgNoPHI, fullMsgNoPHI);
                            cmd.Parameters.AddWithValue(MomentumConst.strEx, strEx);
                        }
                        int iResponse = MySqlCmd.ExecuteNonQuery();
                        // Only service-log and exception events are also written through
                        // "SVC_INS_CMD1;" with the same parameter set. Other event types stop
                        // after the buffer insert.
                        if (etIPC == IPCEventType.ServiceLogEvent || etIPC == IPCEventType.ExceptionEvent)
                        {
                            qry = @"SVC_INS_CMD";
                            qry = qry + 1 + ";";
                            MySqlCmd = dbHelper.CreateCommand(qry);

                            if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                            {
                                MySqlCommand cmd = (MySqlCommand)MySqlCmd;
                                cmd.Parameters.AddWithValue(MomentumConst.strEventTime, dtEvent);
                                cmd.Parameters.AddWithValue(MomentumConst.strIPCEventType, Convert.ToInt32(etIPC));
                                cmd.Parameters.AddWithValue(MomentumConst.strSvcEventType, Convert.ToInt32(etSvc));
                                cmd.Parameters.AddWithValue(MomentumConst.strShortMsg, shortMsg);
                                cmd.Parameters.AddWithValue(MomentumConst.strFullMsg, fullMsg);
                                cmd.Parameters.AddWithValue(MomentumConst.strFullMsgNoPHI, fullMsgNoPHI);
                                cmd.Parameters.AddWithValue(MomentumConst.strEx, strEx);
                            }
                            else
                            {
                                SqlCommand cmd = (SqlCommand)MySqlCmd;
                                cmd.Parameters.AddWithValue(MomentumConst.strEventTime, dtEvent);
                                cmd.Parameters.AddWithValue(MomentumConst.strIPCEventType, Convert.ToInt32(etIPC));
                                cmd.Parameters.AddWithValue(MomentumConst.strSvcEventType, Convert.ToInt32(etSvc));
                                cmd.Parameters.AddWithValue(MomentumConst.strShortMsg, shortMsg);
                                cmd.Parameters.AddWithValue(MomentumConst.strFullMsg, fullMsg);
                                cmd.Parameters.AddWithValue(MomentumConst.strFullMsgNoPHI, fullMsgNoPHI);
                                cmd.Parameters.AddWithValue(MomentumConst.strEx, strEx);
                            }
                            int iResponse2 = MySqlCmd.ExecuteNonQuery();
                        }
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                string fn = MethodBase.GetCurrentMethod().Name;
                // The method name and the exception details go into one message, which is logged
                // at error level as both the short and the full text.
                string msg = fn + "\nMsg: " + StringHelpers.GetExceptionDetailsString(ex);
                Log.Error(LogLevel.Error, msg, msg, ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns null for SvcLogType.Svc. Other types return a MomLog, which is empty when the
        /// query brings back no rows.
        /// </summary>
        public MomLog GetRecentServiceLog(SvcLogType logType, int maxCount = 0, bool noPHI = true, bool onlyErrors = false, bool reverseOrder = false)
        {
            // Zero means no caller limit and becomes 500. Any other value goes into LIMIT as
            // given.
            if (maxCount == 0)
                maxCount = 500;
            string query;
            switch (logType)
            {
                case SvcLogType.SvcMon:
                    query = @"SELECT letime_event AS 'eventTime', loeventipctype_id AS 'IPCEventType', losvceventtype_id AS 'SvcEventType', svcbuffer_shortmsg AS 'ShortMsg', first_name AS 'FullMessage', first_name AS 'FullMessageNoPHI', svcbuffer_exception AS 'Exception' FROM svc_buffer_logs ";
                    break;
                case SvcLogType.Svc:
                    return null;
                case SvcLogType.Teleplugins:
                    query = @"SELECT letime_event AS 'eventTime', loeventipctype_id AS 'IPCEventType', losvceventtype_id AS 'SvcEventType', svcbuffer_shortmsg AS 'ShortMsg', first_name AS 'FullMessage', first_name AS 'FullMessageNoPHI', svcbuffer_exception AS 'Exception' FROM svc_buffer_logs_teleplugins ";
                    break;
                default:
                    query = "SELECT ";
                    break;
            }
            // The error filter keeps only two IPC event type ids. It is added before ORDER BY,
            // which must stay last in the inner query.
            if (onlyErrors)
                query += @"WHERE loeventipctype_id = 1025 OR loeventipctype_id = 1026 ";
            query += @"ORDER BY letime_event DESC ";
            MomLog log = new MomLog();
            string limit = @"SELECT *";
            // The derived table below shows only its aliased columns, so these use the aliases.
            if (noPHI)
                limit += @", ShortMsg, Exception";
            // With the default count this builds
            // "SELECT * FROM (<query>) AS svclog ORDER BY eventTime DESC LIMIT 500". The server may
            // drop the inner sort, so the outer one sorts newest first and LIMIT keeps the newest rows.
            string[] qry = new string[] { limit, @" FROM (", query, @") AS svclog ORDER BY eventTime DESC LIMIT ", maxCount.ToString() };
            // String.Concat joins the five parts with no separators, so each fragment carries its
            // own spacing.
            string fullQuery = String.Concat(qry);
            DataSet ds;
            if (GetSelectTableFromDB(fullQuery, out ds) > 0)
            {
                int i = 0;
                do
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    DateTime eventTime = Convert.ToDateTime(dr["eventTime"]);
                    // When onlyErrors is set, every line keeps Trace level and the stored IPC type
                    // is never read.
                    LogLevel ef = LogLevel.Trace;
                    if (!onlyErrors)
                    {
                        IPCEventType et = IPCEventType.Unknown;
                        int iipc = GetDbInt(dr["IPCEventType"], 0);
                        // A stored integer that matches no IPCEventType member falls back to
                        // Unknown before it is mapped to a log level.
                        if (Enum.IsDefined(typeof(IPCEventType), iipc))
                            et = (IPCEventType)iipc;
                        ef = et.ToLogLevel();
                    }
                    string msg = GetDbString(dr["FullMessage"], false);
                    string exStr = GetDbString(dr["Exception"], false);
                    // The message column also fills the no-PHI text only when noPHI is true.
                    // Otherwise that slot is an empty string.
                    MomLogLine logLine = new MomLogLine(eventTime, ef, msg, noPHI ? msg : String.Empty, exStr, null);
                    // Rows arrive newest first. By default each line is inserted at index 0, so
                    // rows t3, t2, t1 build [t3], then [t2, t3], then [t1, t2, t3], which leaves
                    // the log oldest first. With reverseOrder set, lines are appended instead,
                    // which keeps the log newest first.
                    if (reverseOrder)
                        log.Add(logLine);
                    else
                        log.Lines.Insert(0, logLine);
                    i++;
                } while (i < ds.Tables[0].Rows.Count);
            }
            return log;
        }
    }
}
