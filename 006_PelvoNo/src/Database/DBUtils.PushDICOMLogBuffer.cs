/*
 * Copies log events into database buffer tables: it inserts single DICOM log events, and it seeds
 * the buffer tables from a service log file. Both methods return early with a stored flag when
 * dbHelper is not connected, and both hold a lock on dbHelper while they work, so their commands
 * do not interleave with other code that locks the same instance. Every flag, count and threshold
 * is read from EmbeddedData, and SQL text and parameter names come from StringResources.
 * Exceptions are caught, logged through Log.Error, and turned into the returned flag.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using PelvoNo.Logging;
using MomentumIPC;
using Support;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Inserts one event row and, for two particular IPC event types, a second row built from
        /// the same seven values.
        /// </summary>
        public bool PushToDICOMLogBuffer(DateTime dtEvent, IPCEventType etIpc, DICOMEventType etDICOM, string shortMsg, string fullMsg, string fullMsgNoPHI, string strEx)
        {
            // The result starts from a stored flag and stays unchanged unless the catch block
            // replaces it.
            var bRetVal = EmbeddedData.ReadInt32(17104) != 0;

            if (!dbHelper.IsConnected)
            {
                // The disconnected path returns without touching the database or logging anything.
                return EmbeddedData.ReadInt32(17108) != 0;
            }

            try
            {
                lock (dbHelper)
                {
                    string strQuery;
                    DbCommand cmd;
                    var iParamCount = EmbeddedData.ReadInt32(17116);

                    // The statement text is two resource fragments joined around the parameter
                    // count, so the count and the seven parameters added below must agree.
                    strQuery = string.Concat(StringResources.ReadString(52878), iParamCount.ToString(), StringResources.ReadString(53344));
                    cmd = dbHelper.CreateCommand(strQuery);

                    // Only a database type equal to the stored code takes the MySQL path; any
                    // other type is treated as SQL Server, and a command that is not a SqlCommand
                    // throws at the cast and ends up in the catch block.
                    if ((int)dbHelper.DatabaseType == EmbeddedData.ReadInt32(17120))
                    {
                        var myCmd = (MySqlCommand)cmd;

                        // Enum arguments are bound as their int values; the same seven parameter
                        // names are reused in every branch in this method.
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52732), dtEvent);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52753), (int)etIpc);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52774), (int)etDICOM);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52805), shortMsg);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52832), fullMsg);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(53399), fullMsgNoPHI);
                        myCmd.Parameters.AddWithValue(StringResources.ReadString(52857), strEx);
                    }
                    else
                    {
                        var sqlCmd = (SqlCommand)cmd;

                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), dtEvent);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), (int)etIpc);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52774), (int)etDICOM);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), shortMsg);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), fullMsg);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(53399), fullMsgNoPHI);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), strEx);
                    }

                    cmd.ExecuteNonQuery();

                    // The second statement uses its own resource prefix and parameter count but
                    // binds exactly the same values as the first.
                    if ((int)etIpc == EmbeddedData.ReadInt32(17124) || (int)etIpc == EmbeddedData.ReadInt32(17128))
                    {
                        iParamCount = EmbeddedData.ReadInt32(17132);
                        strQuery = string.Concat(StringResources.ReadString(53434), iParamCount.ToString(), StringResources.ReadString(53344));
                        cmd = dbHelper.CreateCommand(strQuery);

                        if ((int)dbHelper.DatabaseType == EmbeddedData.ReadInt32(17136))
                        {
                            var myCmd = (MySqlCommand)cmd;

                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52732), dtEvent);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52753), (int)etIpc);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52774), (int)etDICOM);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52805), shortMsg);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52832), fullMsg);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(53399), fullMsgNoPHI);
                            myCmd.Parameters.AddWithValue(StringResources.ReadString(52857), strEx);
                        }
                        else
                        {
                            var sqlCmd = (SqlCommand)cmd;

                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), dtEvent);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), (int)etIpc);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52774), (int)etDICOM);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), shortMsg);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), fullMsg);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(53399), fullMsgNoPHI);
                            sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), strEx);
                        }

                        // No transaction is opened here, so if this second insert fails the first
                        // row stays written and the catch block still reports failure.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                bRetVal = EmbeddedData.ReadInt32(17140) != 0;
                var strShortMsg = StringResources.ReadString(53900);
                // The logged full message is the short message, a separator string, and the
                // exception text.
                var strFullMsg = string.Concat(strShortMsg, StringResources.ReadString(688), ex.Message);
                Log.Error((LogLevel)EmbeddedData.ReadInt32(17144), strFullMsg, strShortMsg, ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// Reads the service log file and hands up to two capped lists of its lines to
        /// SaveIpcEvents; bNeededInit reports whether the DICOM log buffer was enabled.
        /// </summary>
        public bool InitServiceLogBuffer(string strLogFilePath, out bool bNeededInit)
        {
            var bRetVal = EmbeddedData.ReadInt32(17148) != 0;

            // bNeededInit is assigned before any early return, as an out parameter must be.
            bNeededInit = EmbeddedData.ReadInt32(17152) != 0;

            if (!dbHelper.IsConnected)
            {
                return EmbeddedData.ReadInt32(17156) != 0;
            }

            try
            {
                lock (dbHelper)
                {
                    bool bErrBufferEnabled, bDICOMLogBufferEnabled, bOtherEnabled;
                    // The early return inside the lock releases it; the tables check also reports
                    // which buffers are enabled.
                    if (!LogBufferTablesExist(out bErrBufferEnabled, out bDICOMLogBufferEnabled, out bOtherEnabled))
                    {
                        return EmbeddedData.ReadInt32(17164) != 0;
                    }

                    if (bDICOMLogBufferEnabled)
                    {
                        bNeededInit = EmbeddedData.ReadInt32(17168) != 0;

                        var slInjectionCandidates = new List<string>();
                        var mowInjectionCandidates = new List<string>();

                        // A missing file is not an error: both lists stay empty and nothing is
                        // saved.
                        if (File.Exists(strLogFilePath))
                        {
                            // File.ReadLines streams lazily, so the break below stops reading the
                            // rest of the file.
                            foreach (var strInputLine in File.ReadLines(strLogFilePath, Encoding.Default))
                            {
                                if (!string.IsNullOrWhiteSpace(strInputLine))
                                {
                                    if (!string.IsNullOrEmpty(strInputLine))
                                    {
                                        // Lines shorter than the stored minimum length are skipped
                                        // entirely and reach neither list.
                                        if (strInputLine.Length >= EmbeddedData.ReadInt32(17172))
                                        {
                                            // The first list keeps every qualifying line until its
                                            // cap is reached.
                                            if (slInjectionCandidates.Count < EmbeddedData.ReadInt32(17176))
                                            {
                                                slInjectionCandidates.Add(strInputLine);
                                            }

                                            // The value from GetFlanksFromSqlRecord decides
                                            // whether the line also qualifies for the second list.
                                            var strData = Log.GetFlanksFromSqlRecord(strInputLine);

                                            // The default comes from a stored flag, and only an
                                            // exact match with one of the two resource strings
                                            // replaces it.
                                            var bAddMOW = EmbeddedData.ReadInt32(17180) != 0;

                                            if (strData == StringResources.ReadString(51475))
                                            {
                                                bAddMOW = EmbeddedData.ReadInt32(17184) != 0;
                                            }
                                            else if (strData == StringResources.ReadString(51488))
                                            {
                                                bAddMOW = EmbeddedData.ReadInt32(17188) != 0;
                                            }

                                            if (bAddMOW && mowInjectionCandidates.Count < EmbeddedData.ReadInt32(17192))
                                            {
                                                mowInjectionCandidates.Add(strInputLine);
                                            }
                                        }
                                    }
                                }

                                // This check sits outside the line filters, so it also runs after
                                // blank or short lines; reading stops once both lists have reached
                                // their stored counts.
                                if (slInjectionCandidates.Count >= EmbeddedData.ReadInt32(17196) && mowInjectionCandidates.Count >= EmbeddedData.ReadInt32(17200))
                                {
                                    break;
                                }
                            }
                        }

                        if (slInjectionCandidates.Count > EmbeddedData.ReadInt32(17204))
                        {
                            // The two SaveIpcEvents calls pass different stored flags, so the
                            // lists are saved in different modes.
                            SaveIpcEvents(slInjectionCandidates, EmbeddedData.ReadInt32(17208) != 0);

                            slInjectionCandidates.Clear();

                            // The second list is nested inside the first branch, so it is saved
                            // only when the first list was also large enough to be saved.
                            if (mowInjectionCandidates.Count > EmbeddedData.ReadInt32(17212))
                            {
                                SaveIpcEvents(mowInjectionCandidates, EmbeddedData.ReadInt32(17216) != 0);

                                mowInjectionCandidates.Clear();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRetVal = EmbeddedData.ReadInt32(17220) != 0;
                var strAdditional = ex.Message;
                if (ex.InnerException != null)
                {
                    // The inner exception message, when present, is appended after a separator so
                    // both causes appear in the log.
                    strAdditional = string.Concat(strAdditional, StringResources.ReadString(821), ex.InnerException.Message);
                }

                var strFullMsg = StringResources.ReadString(53961) + strAdditional;
                // The same text is passed as both the full and the short message.
                Log.Error((LogLevel)EmbeddedData.ReadInt32(17224), strFullMsg, strFullMsg, ex);
            }

            return bRetVal;
        }
    }
}
