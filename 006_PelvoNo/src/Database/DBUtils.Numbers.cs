/*
 * Translates one identifier into another by a single-row lookup in a MySQL database, choosing
 * between a live table and its "rev_"-prefixed archive table by a flag. Each method follows the
 * same path: it rejects blank input, gets a connection from GetMySqlConnection, builds a
 * parameterized SELECT, fills a DataSet through a MySqlDataAdapter and reads one column from the
 * first row as a string. Failures are not thrown to the caller. They are written into
 * Globals.strLastErrorTitle and Globals.strLastErrorMessage, and the method returns an empty
 * string, the same value it returns when no row matches. Once a connection has been obtained, a
 * finally block disposes it on every path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Runtime.CompilerServices;
using PelvoNo.Constants;
using DataRow = System.Data.DataRow;

namespace PelvoNo.Database
{
    /// <summary>
    /// Methods for handling transactions with the database, and other database related tasks
    /// </summary>
    public partial class DBUtils
    {
        /// <summary>
        /// Returns the patNum of the study whose stuNum equals strStudyNum, searching rev_studies
        /// instead of studies when bViewingArchive is true. It returns an empty string when the
        /// input is blank, the connection fails, the query throws or no row matches.
        /// </summary>
        public String GetPatNumForStuNum(
            String strStudyNum,
            bool bViewingArchive = false)
        {
            // Prefix for the error messages, so the stored text shows which lookup failed.
            string methodName = "==== DBUtils::GetPatNumForStuNum ==== ";

            // Stays empty unless a row is found, so every early exit and error path returns an
            // empty string.
            string strRet = string.Empty;
            // Null, empty and whitespace-only input return at once without opening a connection,
            // so a study number of "   " never reaches the query.
            if (String.IsNullOrEmpty(strStudyNum) ||
                String.IsNullOrWhiteSpace(strStudyNum))
            {
                return strRet;
            }

            // Obtained before the try so that the finally block below can dispose it whatever
            // happens inside.
            MySqlConnection mySqlCon = GetMySqlConnection();
            try
            {
                // Check connection was made
                if (mySqlCon == null)
                {
                    // Display error and return an empty string
                    Globals.strLastErrorTitle = "Connection Error.";
                    // Error code 685 marks a missing connection, distinct from code 1156, which is
                    // used below for failures while querying.
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 685: A connection could not be established.", methodName);

                    // Returning here still runs the finally block, which skips disposal because
                    // the connection is null.
                    return strRet;
                }


                DataSet ds = new DataSet();
                // Worked example: with bViewingArchive true, the query becomes SELECT patNum FROM
                // rev_studies WHERE stuNum = @stuNum.
                string tableName = bViewingArchive ? "rev_studies" : "studies";
                // Only the table name is formatted into the text, and it is always one of the two
                // literals above. The caller's value travels as a parameter, because a parameter
                // can stand for a value but not for a table name.
                string szSQLqry = String.Format(
                    "SELECT patNum FROM {0} WHERE stuNum = @stuNum",
                    tableName);

                // Using the above MySQL command, create a DataAdapter to fill a DataSet with the matching row.
                try
                {
                    using (var mySqlDA = new MySqlDataAdapter(szSQLqry, mySqlCon))
                    {
                        // Binding the study number as @stuNum keeps its text from being read as
                        // SQL, so any quotes in it are compared literally.
                        mySqlDA.SelectCommand.Parameters.AddWithValue("@stuNum", strStudyNum);
                        ds = new DataSet();
                        // Fill adds a result table even when no row matches, so Tables[0] exists
                        // below and the row count decides the result.
                        mySqlDA.Fill(ds);
                    }

                    // Retrieve the patient number, if it exists
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // If several rows share the study number, only the first one returned is
                        // used. A NULL patNum becomes an empty string through DBNull's ToString.
                        strRet = ds.Tables[0].Rows[0]["patNum"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from filling or reading, such as a missing table or column, is
                    // recorded with code 1156 and the full exception text. The method then falls
                    // through and returns whatever strRet holds.
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 1156: {1}", methodName, ex.ToString());
                }
            }
            finally
            {
                // Guards the null case from a failed connection, which returned above with nothing
                // to release.
                if (mySqlCon != null)
                {
                    mySqlCon.Dispose();
                }
            }

            // This value alone cannot tell "not found" from an error; the Globals error fields are
            // set only on the failure paths.
            return strRet;
        }

        /// <summary>
        /// Returns the patId of the patient whose patNum equals strPatientNum, from rev_patients
        /// when bViewingArchive is true and from patients otherwise. It gives the same empty-string
        /// results for blank input, failure or no match as the study lookup above.
        /// </summary>
        public String GetPatIdForPatNum(
            String strPatientNum,
            bool bViewingArchive = false)
        {
            string methodName = "==== DBUtils::GetPatNumForPatId ==== ";

            string strRet = string.Empty;
            if (String.IsNullOrEmpty(strPatientNum) ||
                String.IsNullOrWhiteSpace(strPatientNum))
            {
                return strRet;
            }

            MySqlConnection mySqlCon = GetMySqlConnection();
            try
            {
                // Check connection was made
                if (mySqlCon == null)
                {
                    // Display error and return an empty string
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 685: A connection could not be established.", methodName);

                    return strRet;
                }


                DataSet ds = new DataSet();
                // Example: a patient number looked up with bViewingArchive false is read from
                // patients.
                string tableName = bViewingArchive ? "rev_patients" : "patients";
                string szSQLqry = String.Format(
                    "SELECT patId FROM {0} WHERE patNum = @patNum",
                    tableName);

                // Using the above MySQL command, create a DataAdapter to fill a DataSet with the matching row.
                try
                {
                    using (var mySqlDA = new MySqlDataAdapter(szSQLqry, mySqlCon))
                    {
                        mySqlDA.SelectCommand.Parameters.AddWithValue("@patNum", strPatientNum);
                        ds = new DataSet();
                        mySqlDA.Fill(ds);
                    }

                    // Retrieve the patient ID, if it exists
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // patId is read from the first matching row only, and a NULL value yields
                        // an empty string.
                        strRet = ds.Tables[0].Rows[0]["patId"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 1156: {1}", methodName, ex.ToString());
                }
            }
            finally
            {
                if (mySqlCon != null)
                {
                    mySqlCon.Dispose();
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns the serNum of the series whose serInstId equals strSerInstId, from rev_series or
        /// series depending on bViewingArchive. It returns an empty string on blank input, failure
        /// or no match.
        /// </summary>
        public String GetSerNumForSerInstId(
            String strSerInstId,
            bool bViewingArchive = false)
        {
            string methodName = "==== DBUtils::GetSerNumForSerInstId ==== ";

            string strRet = string.Empty;
            if (String.IsNullOrEmpty(strSerInstId) ||
                String.IsNullOrWhiteSpace(strSerInstId))
            {
                return strRet;
            }

            MySqlConnection mySqlCon = GetMySqlConnection();
            try
            {
                // Check connection was made
                if (mySqlCon == null)
                {
                    // Display error and return an empty string
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 685: A connection could not be established.", methodName);

                    return strRet;
                }


                DataSet ds = new DataSet();
                string tableName = bViewingArchive ? "rev_series" : "series";
                // LIMIT 1 makes the server stop after one match. When several series rows share an
                // instance ID, the returned serNum is whichever row the server yields first, since
                // no ORDER BY fixes which one.
                string szSQLqry = String.Format(
                    "SELECT serNum FROM {0} WHERE serInstId = @serInstId LIMIT 1",
                    tableName);

                // Using the above MySQL command, create a DataAdapter to fill a DataSet with the matching row.
                try
                {
                    using (var mySqlDA = new MySqlDataAdapter(szSQLqry, mySqlCon))
                    {
                        mySqlDA.SelectCommand.Parameters.AddWithValue("@serInstId", strSerInstId);
                        ds = new DataSet();
                        mySqlDA.Fill(ds);
                    }

                    // Retrieve the series number, if it exists
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The row count here is 0 or 1 because of the LIMIT in the query.
                        strRet = ds.Tables[0].Rows[0]["serNum"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 1156: {1}", methodName, ex.ToString());
                }
            }
            finally
            {
                if (mySqlCon != null)
                {
                    mySqlCon.Dispose();
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns the stuNum of the study whose stuInstId equals strStuInstId, reading rev_studies
        /// or studies by bViewingArchive. Its result is the stuNum that GetPatNumForStuNum takes as
        /// input, so the two can be chained to go from a study instance ID to a patient number.
        /// </summary>
        public String GetStuNumForStuInstId(
            String strStuInstId,
            bool bViewingArchive = false)
        {
            string methodName = "==== DBUtils::GetStuNumForStuInstId ==== ";

            string strRet = string.Empty;
            if (String.IsNullOrEmpty(strStuInstId) ||
                String.IsNullOrWhiteSpace(strStuInstId))
            {
                return strRet;
            }

            MySqlConnection mySqlCon = GetMySqlConnection();
            try
            {
                // Check connection was made
                if (mySqlCon == null)
                {
                    // Display error and return an empty string
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 685: A connection could not be established.", methodName);

                    return strRet;
                }


                DataSet ds = new DataSet();
                string tableName = bViewingArchive ? "rev_studies" : "studies";
                // As in the series lookup, LIMIT 1 caps the result at one row when an instance ID
                // appears more than once.
                string szSQLqry = String.Format(
                    "SELECT stuNum FROM {0} WHERE stuInstId = @stuInstId LIMIT 1",
                    tableName);

                // Using the above MySQL command, create a DataAdapter to fill a DataSet with the matching row.
                try
                {
                    using (var mySqlDA = new MySqlDataAdapter(szSQLqry, mySqlCon))
                    {
                        mySqlDA.SelectCommand.Parameters.AddWithValue("@stuInstId", strStuInstId);
                        ds = new DataSet();
                        mySqlDA.Fill(ds);
                    }

                    // Retrieve the study, if it exists
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // With the LIMIT, this is the single returned row, and a NULL stuNum
                        // becomes an empty string.
                        strRet = ds.Tables[0].Rows[0]["stuNum"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 1156: {1}", methodName, ex.ToString());
                }
            }
            finally
            {
                if (mySqlCon != null)
                {
                    mySqlCon.Dispose();
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns the patNum of the patient whose patId equals strPatId, the reverse of
        /// GetPatIdForPatNum, reading rev_patients or patients according to bViewingArchive. It
        /// returns an empty string on blank input, failure or no match.
        /// </summary>
        public String GetPatNumForPatId(
            String strPatId,
            bool bViewingArchive = false)
        {
            string methodName = "==== DBUtils::GetPatNumForPatId ==== ";

            string strRet = string.Empty;
            if (String.IsNullOrEmpty(strPatId) ||
                String.IsNullOrWhiteSpace(strPatId))
            {
                return strRet;
            }

            MySqlConnection mySqlCon = GetMySqlConnection();
            try
            {
                // Check connection was made
                if (mySqlCon == null)
                {
                    // Display error and return an empty string
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 685: A connection could not be established.", methodName);

                    return strRet;
                }


                DataSet ds = new DataSet();
                // Example: bViewingArchive true selects rev_patients, so the query reads SELECT
                // patNum FROM rev_patients WHERE patId = @patId.
                string tableName;
                if (bViewingArchive)
                {
                    tableName = "rev_patients";
                }
                else
                {
                    tableName = "patients";
                }
                string szSQLqry = String.Format(
                    "SELECT patNum FROM {0} WHERE patId = @patId",
                    tableName);

                // Using the above MySQL command, create a DataAdapter to fill a DataSet with the matching row.
                try
                {
                    using (var mySqlDA = new MySqlDataAdapter(szSQLqry, mySqlCon))
                    {
                        mySqlDA.SelectCommand.Parameters.AddWithValue("@patId", strPatId);
                        ds = new DataSet();
                        mySqlDA.Fill(ds);
                    }

                    // Retrieve the patient number, if it exists
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // Without a LIMIT, every row with this patId is loaded into the DataSet,
                        // but only the first row's patNum is returned.
                        strRet = ds.Tables[0].Rows[0]["patNum"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = "Connection Error.";
                    Globals.strLastErrorMessage =
                        String.Format("{0} - Error Code 1156: {1}", methodName, ex.ToString());
                }
            }
            finally
            {
                // Disposing the connection at the end of each call means none of these lookups
                // leaves it open for the next.
                if (mySqlCon != null)
                {
                    mySqlCon.Dispose();
                }
            }

            return strRet;
        }

    }
}
