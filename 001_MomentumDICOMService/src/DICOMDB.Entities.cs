/*
 * Reads and writes the application-entity table, and reads two size figures, through the shared
 * dbHelper. The public methods lock dbHelper, so only one thread issues commands through it at a
 * time. The readers return an empty list or zero when the store is disabled, the connection check
 * fails or dbHelper is not connected. Every method catches its own exceptions and logs them as a
 * database error through DGlobals.service.DLog, with the inner exception appended. It then returns
 * what it had built before the failure instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using DICOMSharp.Network.Connections;
using PelvoNo.Logging;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        /// <summary>
        /// Each row becomes a tuple of an ApplicationEntity (title, host, port) and its note. The
        /// port is read as an int and cast to ushort without a check, so a stored 65536 becomes 0.
        /// </summary>
        public List<Tuple<ApplicationEntity, string>> GetEntities()
        {
            var list = new List<Tuple<ApplicationEntity, string>>();

            // The lock is held until the reader is closed, so no other locked method can send a
            // command over the same connection while rows are being read.
            lock (dbHelper)
            {
                // The result is an empty list, never null.
                if (!IsEnabled || !IsConnectionValid())
                    return list;

                if (!dbHelper.IsConnected)
                    return list;

                // The reader is declared outside the try so it can still be closed after a read
                // fails. Rows added before the failure stay in the returned list.
                DbDataReader dr = null;
                try
                {
                    dr = dbHelper.CreateCommand(DB_PARAMS.GTE_ENTITIES).ExecuteReader();
                    while (dr.Read())
                        list.Add(new Tuple<ApplicationEntity, string>(new ApplicationEntity(PelvoNo.Database.DBUtils.GetDbString(dr[DB_PARAMS.C_ENTITY], true), PelvoNo.Database.DBUtils.GetDbString(dr[DB_PARAMS.C_HOST], true), (ushort)PelvoNo.Database.DBUtils.GetDbInt(dr[DB_PARAMS.C_PORT], 0)), PelvoNo.Database.DBUtils.GetDbString(dr[DB_PARAMS.C_NOTE], true)));
                }
                catch (Exception ex)
                {
                    string szError = ex.ToString();
                    if (ex.InnerException != null)
                        szError += ", " + ex.InnerException.ToString();

                    string szEMailMsg = "Database Error: " + szError;
                    DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
                }
                // The reader stays null when ExecuteReader itself throws, so it is only closed if
                // it was opened.
                if (dr != null)
                    dr.Close();
            }
            return (list);
        }

        /// <summary>
        /// Convert.ToInt32 turns a null scalar into 0, but a DBNull result throws
        /// InvalidCastException. That exception is logged by the catch below, and the method
        /// returns 0.
        /// </summary>
        public int GetEntityCount()
        {
            int counter = 0;

            lock (dbHelper)
            {
                if (!IsEnabled || !IsConnectionValid())
                    return counter;

                if (!dbHelper.IsConnected)
                    return counter;

                try
                {
                    counter = Convert.ToInt32(dbHelper.CreateCommand(DB_PARAMS.GT_ENTITIES_COUNTER).ExecuteScalar());
                }
                catch (Exception ex)
                {
                    string szError = ex.ToString();
                    if (ex.InnerException != null)
                        szError += ", " + ex.InnerException.ToString();

                    string szEMailMsg = "Database Error: " + szError;
                    DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
                }
            }
            return (counter);
        }

        /// <summary>
        /// The statement is the fixed DB_PARAMS text wrapped around the title passed through
        /// SetString. Unlike the readers, this method runs without the enabled or connection
        /// checks, and the affected row count is not used.
        /// </summary>
        public void EntityDelete(string aeTitle)
        {
            lock (dbHelper)
            {
                try
                {
                    dbHelper.CreateCommand(DB_PARAMS.DEL_ENTITY + dbHelper.SetString(aeTitle) + DB_PARAMS.DEL_ENTITY_END).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string szError = ex.ToString();
                    if (ex.InnerException != null)
                        szError += ", " + ex.InnerException.ToString();

                    string szEMailMsg = "Database Error: " + szError;
                    DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
                }
            }
        }

        /// <summary>
        /// The statement is assembled from nine pieces. Fixed DB_PARAMS texts alternate with the
        /// values. The name, host and note go through SetString, and the port goes in as its
        /// decimal text, so port 104 is written as 104.
        /// </summary>
        public void EntityInsert(ApplicationEntity newAE, string strNote)
        {
            lock (dbHelper)
            {
                try
                {
                    DBHelper db = dbHelper;
                    string[] strParams = new string[9];
                    strParams[0] = DB_PARAMS.ADD_AE;
                    strParams[1] = dbHelper.SetString(newAE.Name);
                    strParams[2] = DB_PARAMS.P_HOST;
                    strParams[3] = dbHelper.SetString(newAE.IP);
                    strParams[4] = DB_PARAMS.P_PORT;
                    strParams[5] = newAE.Port.ToString();
                    strParams[6] = DB_PARAMS.P_NOTE;
                    strParams[7] = dbHelper.SetString(strNote);
                    strParams[8] = DB_PARAMS.ADD_AE_END;

                    Int32 lRows = db.CreateCommand(string.Concat(strParams)).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string szError = ex.ToString();
                    if (ex.InnerException != null)
                        szError += ", " + ex.InnerException.ToString();

                    string szEMailMsg = "Database Error: " + szError;
                    DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
                }
            }
        }

        /// <summary>
        /// This takes no lock on dbHelper and checks only IsConnectionValid, not IsEnabled. It
        /// returns 0 for an invalid connection and for a failed query alike, so callers cannot tell
        /// those cases apart from a real zero.
        /// </summary>
        private long QueryPrimaryLong()
        {
            long size = 0L;

            if (!IsConnectionValid())
                return 0;
            try
            {
                // Convert.ToInt64 turns a null scalar into 0.
                size = Convert.ToInt64(dbHelper.CreateCommand(DB_PARAMS.GT_DB_CURRENT_SIZE).ExecuteScalar());
            }
            catch (Exception ex)
            {
                string szError = ex.ToString();
                if (ex.InnerException != null)
                    szError += ", " + ex.InnerException.ToString();

                string szEMailMsg = "Database Error: " + szError;
                DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
            }
            return size;
        }

        /// <summary>
        /// This works like QueryPrimaryLong, but runs the GT_DB_MAX_SIZE statement.
        /// </summary>
        private long QuerySecondaryLong()
        {
            long maxSize = 0L;

            if (!IsConnectionValid())
                return 0;
            try
            {
                maxSize = Convert.ToInt64(dbHelper.CreateCommand(DB_PARAMS.GT_DB_MAX_SIZE).ExecuteScalar());
            }
            catch (Exception ex)
            {
                string szError = ex.ToString();
                if (ex.InnerException != null)
                    szError += ", " + ex.InnerException.ToString();

                string szEMailMsg = "Database Error: " + szError;
                DGlobals.service.DLog(LogLevel.Error, szEMailMsg, szEMailMsg, "", MomentumIPC.DICOMEventType.DIET_DB_ERROR, true, ex);
            }
            return maxSize;
        }
    }
}
