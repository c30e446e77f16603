/*
 * Runs SQL text against MySQL through a connection from GetMySqlConnection, in several result
 * shapes: success flag, DataSet plus row count, scalar, or one or two cells of the first row.
 * Every method follows the same pattern: get a connection, wrap it in using so it is disposed on
 * exit, catch any exception, and record failures in Globals.strLastErrorTitle and
 * Globals.strLastErrorMessage instead of throwing. Callers therefore detect failure from the null,
 * false or zero return and read the Globals pair for details. Those Globals are never cleared on
 * success, so they always describe the most recent failure, which may come from an earlier call.
 */
using System;
using System.Data;
using System.Data.Common;

using PelvoNo;
using PelvoNo.Constants;

using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        public bool ExecuteSql(string strQuery)
        {
            bool bResult = false;
            string strErrTitle = "Execute SQL";

            // A null connection short-circuits before any command is built, so the query is never
            // sent.
            MySqlConnection myConn = GetMySqlConnection();
            if(myConn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;         // Persist last title
                Globals.strLastErrorMessage = "Connection is invalid";   // Persist last message
                return bResult;
            }

            using(myConn)
            {
                MySqlCommand myCmd = new MySqlCommand(strQuery, myConn);

                try
                {
                    // The affected-row count is ignored, so an UPDATE matching zero rows still
                    // counts as success.
                    int iRows = myCmd.ExecuteNonQuery();

                    // Only reached when ExecuteNonQuery returns without throwing, so false means a
                    // connection or SQL error.
                    bResult = true;
                }
                catch(Exception e)
                {
                    Globals.strLastErrorTitle = strErrTitle;                                                 // Persist last title
                    Globals.strLastErrorMessage = string.Format("Error in SQL: {0}, validity: {1}; Exception: {2}",  // Persist last message
                                                                strQuery, "", StringHelpers.GetExceptionDetailsString(e));
                }
                finally
                {
                    myCmd.Dispose();
                }
            }

            return bResult;
        }


        /// <summary>
        /// Returns the row count of the first result table and hands back the whole DataSet through
        /// DS. A return of 0 covers three cases: no connection (DS stays null), an exception (DS
        /// may be an empty or partly filled DataSet), or a query that matched no rows. Check
        /// Globals.strLastErrorMessage to tell them apart.
        /// </summary>
        public int GetQueryResults(string strQuery, out DataSet DS)
        {
            bool bResult = false;
            int iResult = 0;
            DS = null;

            string strErrTitle = "UtilsDB: Query Results";

            MySqlConnection myConn = GetMySqlConnection();
            if(myConn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;         // Persist last title
                Globals.strLastErrorMessage = "Connection is invalid";   // Persist last message
                return iResult;
            }

            using(myConn)
            {
                DS = null;
                try
                {
                    using(MySqlDataAdapter myDA = new MySqlDataAdapter(strQuery, myConn))
                    {
                        // DS is created before Fill, so after a failed Fill the caller can still
                        // get a non-null DataSet.
                        DS = new DataSet();

                        int iRows = myDA.Fill(DS);

                        bResult = true;
                    }
                }
                catch(Exception e)
                {
                    Globals.strLastErrorTitle = strErrTitle;                                                 // Persist last title
                    Globals.strLastErrorMessage = string.Format("Error in SQL: {0}, validity: {1}; Exception: {2}",  // Persist last message
                                                                strQuery, "", StringHelpers.GetExceptionDetailsString(e));
                }
            }

            if(bResult)
            {
                // Only the first table is counted; rows from any further result sets in a
                // multi-statement query are not included.
                if(DS.Tables.Count > 0) iResult = DS.Tables[0].Rows.Count;
            }

            return iResult;
        }


        /// <summary>
        /// All three checks must pass, in order. Short-circuiting means pat_organization is queried
        /// only after the exceptions table is confirmed present and non-empty. Any lookup failure
        /// reads as no data.
        /// </summary>
        public bool PatientDataIsPresent()
        {
            //
            // Check if ANY data is in the database at all 
            //

            if(ExceptionsDataIsPresent())
            {
                if(GetTableRowCount("exceptions") > 0)
                {
                    DataSet DS;
                    // GetQueryResults returns 0 on error as well as on an empty table, so a failed
                    // query also gives false.
                    return GetQueryResults("SELECT Organization FROM pat_organization", out DS) > 0;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the first column of the first row, or null if there is no connection, an error,
        /// or no rows. A SQL NULL in that cell comes back as DBNull.Value rather than null, so
        /// callers must check for both.
        /// </summary>
        public object ExecuteScalar(string strQuery)
        {
            object objResult = null;

            string strErrTitle = "UtilsDB: Execute Scalar";

            MySqlConnection myConn = GetMySqlConnection();
            if(myConn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;         // Persist last title
                Globals.strLastErrorMessage = "Connection is invalid";   // Persist last message
                return objResult;
            }

            using(myConn)
            {
                MySqlCommand myCmd = new MySqlCommand(strQuery, myConn);

                try
                {
                    objResult = myCmd.ExecuteScalar();
                }
                catch(Exception e)
                {
                    Globals.strLastErrorTitle = strErrTitle;                                                 // Persist last title
                    Globals.strLastErrorMessage = string.Format("Error in SQL: {0}, validity: {1}; Exception: {2}",  // Persist last message
                                                                strQuery, "", StringHelpers.GetExceptionDetailsString(e));
                }
                finally
                {
                    myCmd.Dispose();
                }
            }

            return objResult;
        }


        /// <summary>
        /// Fills the full result set and then picks row 0 at column iColIndex. An index past the
        /// last column throws inside the try, so it is recorded like a SQL error and the method
        /// returns null.
        /// </summary>
        public object ExecuteQuerySingleResult(string strQuery, int iColIndex = 0)
        {
            //
            // Look for a 1-row 1-column result
            //

            object objResult = null;

            string strErrTitle = "UtilsDB: Query Single Result";

            MySqlConnection myConn = GetMySqlConnection();
            if(myConn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;         // Persist last title
                Globals.strLastErrorMessage = "Connection is invalid";   // Persist last message
                return objResult;
            }

            using(myConn)
            {
                try
                {
                    DataSet DS = null;

                    using(MySqlDataAdapter myDA = new MySqlDataAdapter(strQuery, myConn))
                    {
                        DS = new DataSet();

                        int iRows = myDA.Fill(DS);

                        if(DS.Tables.Count > 0)
                        {
                            if(DS.Tables[0].Rows.Count > 0)
                            {
                                // Rows beyond the first are read but discarded. A NULL cell yields
                                // DBNull.Value.
                                objResult = DS.Tables[0].Rows[0][iColIndex];
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Globals.strLastErrorTitle = strErrTitle;                                                 // Persist last title
                    Globals.strLastErrorMessage = string.Format("Error in SQL: {0}, validity: {1}; Exception: {2}",  // Persist last message
                                                                strQuery, "", StringHelpers.GetExceptionDetailsString(e));
                }
            }

            return objResult;
        }


        /// <summary>
        /// Same approach as ExecuteQuerySingleResult, returning two cells of the first row: one as
        /// the return value and one through secondResult. Both stay null when there is no
        /// connection, no rows, or an error before assignment.
        /// </summary>
        public object ExecuteQueryDualResult(string strQuery, int iColIndex1, int iColIndex2,
                                             out Object secondResult)
        {
            //
            // Look for a 1-row 2-column result
            //

            object objResult = null;
            secondResult = null;

            string strErrTitle = "UtilsDB: Query Dual Result";

            MySqlConnection myConn = GetMySqlConnection();
            if(myConn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;         // Persist last title
                Globals.strLastErrorMessage = "Connection is invalid";   // Persist last message
                return objResult;
            }

            using(myConn)
            {
                try
                {
                    DataSet DS = null;

                    using(MySqlDataAdapter myDA = new MySqlDataAdapter(strQuery, myConn))
                    {
                        DS = new DataSet();

                        int iRows = myDA.Fill(DS);

                        if(DS.Tables.Count > 0)
                        {
                            if(DS.Tables[0].Rows.Count > 0)
                            {
                                // The first cell is assigned before the second is read. If
                                // iColIndex2 is out of range, the method returns this value while
                                // secondResult stays null and an error is recorded.
                                objResult = DS.Tables[0].Rows[0][iColIndex1];
                                secondResult = DS.Tables[0].Rows[0][iColIndex2];
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Globals.strLastErrorTitle = strErrTitle;                                                 // Persist last title
                    Globals.strLastErrorMessage = string.Format("Error in SQL: {0}, validity: {1}; Exception: {2}",  // Persist last message
                                                                strQuery, "", StringHelpers.GetExceptionDetailsString(e));
                }
            }

            return objResult;
        }

    }  // end class
}  // end namespace
