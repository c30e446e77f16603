/*
 * Reads and updates study and patient records in MySQL for the DBUtils class, switching between
 * the live and archive tables with a boolean flag on each method. The readers each open a
 * connection from GetMySqlConnection, fill a DataSet through a parameterised query and dispose
 * both objects in finally blocks. Failures do not throw: they write a title and message to
 * Globals.strLastErrorTitle and Globals.strLastErrorMessage and return an empty result.
 * GetNewestStuNumForPatId first turns the patient ID into a patient number through
 * GetPatNumForPatId, then runs the same newest-study query as GetNewestStuNumForPatNum.
 */
using DICOMSharp;
using PelvoNo.Constants;
using System;
using System.Data;
using System.Linq;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>Updates a string value for a study</summary>
        /// <param name="strStuNum">Study to update</param>
        /// <param name="strColName">Column name</param>
        /// <param name="strColVal">Value to store</param>
        /// <param name="bViewingArchive">True to update in the archived tables</param>
        /// <returns>True if value was updated successfully, otherwise false</returns>
        public bool UpdateStringValForStudy(string strStuNum, string strColName, string strColVal, bool bViewingArchive = false)
        {
            // IsNullOrWhiteSpace also covers null and empty, so null, "" and "   " all return
            // false before any SQL is built.
            if ((string.IsNullOrEmpty(strStuNum)) || (string.IsNullOrWhiteSpace(strStuNum)))
                return false;

            // Without a column name the SET clause could not be formed, so this also returns false
            // without touching the database.
            if ((string.IsNullOrEmpty(strColName)) || (string.IsNullOrWhiteSpace(strColName)))
                return false;

            // The archive flag only changes the table name; the column names and the WHERE clause
            // are the same for both tables.
            string strStuDBTable = Constants.Database.strSTUDBTABLE;
            if (bViewingArchive)
                strStuDBTable = Constants.Database.strARCHIVESTUDBTABLE;

            // The column name sits in backticks with any backtick doubled, so a`b becomes `a``b`.
            // EscapeString backslash-escapes the quoted values, so O'Brien is written as O\'Brien.
            // A null value is stored as an empty string, not SQL NULL. Every row whose study
            // number matches is updated.
            string strSQLCmd = "UPDATE " + strStuDBTable + " SET `" + strColName.Replace("`", "``") + "`='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strColVal ?? string.Empty) + "' WHERE `" + Constants.Database.strSTUCOL16_STUDY_NUM + "`='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strStuNum) + "'";
            // The result of ExecuteSql is passed straight back to the caller.
            return (ExecuteSql(strSQLCmd));
        }

        /// <summary>Gets the patient's email address and phone number matching the supplied ID</summary>
        /// <param name="strPatID">Patient ID to find</param>
        /// <param name="strEmailAddr">Email address to populate from DB</param>
        /// <param name="strPhoneNum">Phone number to populate from DB</param>
        /// <param name="bViewingArchive">True to read from the archived tables</param>
        public void GetEmailAddrAndPhoneForPatient(string strPatID, out string strEmailAddr, out string strPhoneNum, bool bViewingArchive = false)
        {
            // C# requires out parameters to be assigned on every path, and setting them here means
            // every early return hands back empty strings.
            strEmailAddr = string.Empty;
            strPhoneNum = string.Empty;

            string strLogTag = "DBUtils::GetEmailAddrAndPhoneForPatient";

            // A blank ID returns here before any connection is opened, and no error is recorded in
            // Globals.
            if ((string.IsNullOrEmpty(strPatID)) || (string.IsNullOrWhiteSpace(strPatID)))
                return;

            // The connection is created outside the try, but the outer finally still disposes it
            // on every exit, including the early return after a null connection.
            MySql.Data.MySqlClient.MySqlConnection dbCon = GetMySqlConnection();
            try
            {
                if (dbCon == null)
                {
                    // The error text is formatted with strLogTag so the message names the method
                    // that failed.
                    Globals.strLastErrorTitle = PelvoNo.Constants.Messages.Errors.strConnectionCreateTitle;
                    Globals.strLastErrorMessage = string.Format(PelvoNo.Constants.Messages.Errors.strConnectionCreateError, strLogTag);
                    return;
                }

                DataSet dsPatDB = null;

                string strPatDBTable = Constants.Database.strPATDBTABLE;
                if (bViewingArchive)
                    strPatDBTable = Constants.Database.strARCHIVEPATDBTABLE;

                // The patient ID goes in as the @PatID parameter instead of being concatenated.
                // The utf8mb4_general_ci collation makes the comparison case-insensitive, so
                // "ab12" matches "AB12".
                string strSQLCommand = "SELECT `" + Constants.Database.strSTUCOL14_EMAIL + "`," + strPatDBTable + ".* FROM " + strPatDBTable + " WHERE `" + Constants.Database.strSTUCOL7_PATIENT_ID + "`=@PatID COLLATE utf8mb4_general_ci";
                try
                {
                    MySql.Data.MySqlClient.MySqlDataAdapter dataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(strSQLCommand, dbCon);
                    try
                    {
                        // The parameter must be added before Fill, because Fill runs the select
                        // command.
                        dataAdapter.SelectCommand.Parameters.AddWithValue("@PatID", strPatID);
                        dsPatDB = new DataSet();
                        int iRows = dataAdapter.Fill(dsPatDB);
                    }
                    finally
                    {
                        if (dataAdapter != null)
                        {
                            dataAdapter.Dispose();
                        }
                    }

                    // If several patients match, only the first row returned is read.
                    if (dsPatDB.Tables[0].Rows.Count > 0)
                    {
                        // A DBNull field is not null, so it passes this check, and
                        // DBNull.ToString() yields an empty string.
                        if (dsPatDB.Tables[0].Rows[0][Constants.Database.strSTUCOL14_EMAIL] != null)
                            strEmailAddr = dsPatDB.Tables[0].Rows[0][Constants.Database.strSTUCOL14_EMAIL].ToString();
                        if (dsPatDB.Tables[0].Rows[0][Constants.Database.strSTUCOL49_PHONE_NUMBER] != null)
                            strPhoneNum = dsPatDB.Tables[0].Rows[0][Constants.Database.strSTUCOL49_PHONE_NUMBER].ToString();
                    }

                }
                catch (Exception ex)
                {
                    // The exception is caught here, so the out parameters keep whatever values
                    // they had reached, and callers must read Globals to tell a failure from a
                    // patient who has no data.
                    Globals.strLastErrorTitle = Constants.Messages.Errors.strDatabaseQueryTitle;
                    Globals.strLastErrorMessage = string.Format(Constants.Messages.Errors.strDatabaseQueryError, strLogTag, strSQLCommand, ex);
                }
            }
            finally
            {
                if (dbCon != null)
                {
                    dbCon.Dispose();
                }
            }
        }

        /// <summary>Gets the newest study for a given patient number</summary>
        /// <param name="strPatNum">Patient number to check</param>
        /// <param name="bViewingArchive">True to get study from archived tables</param>
        /// <returns>Newest study, otherwise blank string.</returns>
        public string GetNewestStuNumForPatNum(string strPatNum, bool bViewingArchive = false)
        {
            // Empty is the result for blank input, a missing connection, no matching study or a
            // query error.
            string strRetStuNum = string.Empty;

            string strLogTag = "DBUtils::GetNewestStuNumForPatNum";

            if ((string.IsNullOrEmpty(strPatNum)) || (string.IsNullOrWhiteSpace(strPatNum)))
                return strRetStuNum;

            MySql.Data.MySqlClient.MySqlConnection dbCon = GetMySqlConnection();
            try
            {
                if (dbCon == null)
                {
                    Globals.strLastErrorTitle = PelvoNo.Constants.Messages.Errors.strConnectionCreateTitle;
                    Globals.strLastErrorMessage = string.Format(PelvoNo.Constants.Messages.Errors.strConnectionCreateError, strLogTag);
                    return strRetStuNum;
                }

                DataSet dsLastStuDB = null;

                string strLastStuDBTable = Constants.Database.strSTUDBTABLE;
                if (bViewingArchive)
                    strLastStuDBTable = Constants.Database.strARCHIVESTUDBTABLE;

                // Sorting the study-number column in descending order puts the newest study first,
                // and only row 0 is read. The order follows MySQL's ordering for that column's
                // type.
                string strSQLCommand = "SELECT `" + Constants.Database.strSTUCOL16_STUDY_NUM + "`," + strLastStuDBTable + ".* FROM " + strLastStuDBTable + " WHERE `" + Constants.Database.strSTUCOL20_PATIENT_NUM + "`=@PatNum" +
                    " ORDER BY `" + Constants.Database.strSTUCOL16_STUDY_NUM + "` DESC LIMIT 2";
                try
                {
                    MySql.Data.MySqlClient.MySqlDataAdapter dataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(strSQLCommand, dbCon);
                    try
                    {
                        // Like the patient ID lookup, the patient number is bound as a parameter
                        // rather than concatenated.
                        dataAdapter.SelectCommand.Parameters.AddWithValue("@PatNum", strPatNum);
                        dsLastStuDB = new DataSet();
                        int iRows = dataAdapter.Fill(dsLastStuDB);
                    }
                    finally
                    {
                        if (dataAdapter != null)
                        {
                            dataAdapter.Dispose();
                        }
                    }

                    // The table count is checked before Tables[0] is indexed.
                    if (dsLastStuDB.Tables.Count > 0)
                    {
                        if (dsLastStuDB.Tables[0].Rows.Count > 0)
                        {
                            // As with the email field, a DBNull study number becomes an empty
                            // string.
                            if (dsLastStuDB.Tables[0].Rows[0][Constants.Database.strSTUCOL16_STUDY_NUM] != null)
                                strRetStuNum = dsLastStuDB.Tables[0].Rows[0][Constants.Database.strSTUCOL16_STUDY_NUM].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The query text is put into the error message so the failing statement can be
                    // seen.
                    Globals.strLastErrorTitle = Constants.Messages.Errors.strDatabaseQueryTitle;
                    Globals.strLastErrorMessage = string.Format(Constants.Messages.Errors.strDatabaseQueryError, strLogTag, strSQLCommand, ex);
                }

            }
            finally
            {
                if (dbCon != null)
                {
                    dbCon.Dispose();
                }
            }

            // Every path that does not return early ends here, whether the query succeeded or
            // failed.
            return strRetStuNum;
        }

        /// <summary>Gets the newest study for a given patient ID</summary>
        /// <param name="strPatID">Patient ID to check</param>
        /// <param name="bViewingArchive">True to get study from archived tables</param>
        /// <returns>Newest study, otherwise blank string.</returns>
        public string GetNewestStuNumForPatId(string strPatID, bool bViewingArchive = false)
        {
            // This method returns the same results in the same cases as GetNewestStuNumForPatNum,
            // plus empty when the ID maps to no patient number.
            string strRetStuNum = string.Empty;

            string strLogTag = "DBUtils::GetNewestStuNumForPatId";

            if ((string.IsNullOrEmpty(strPatID)) || (string.IsNullOrWhiteSpace(strPatID)))
                return strRetStuNum;

            MySql.Data.MySqlClient.MySqlConnection dbCon = GetMySqlConnection();
            try
            {
                if (dbCon == null)
                {
                    Globals.strLastErrorTitle = PelvoNo.Constants.Messages.Errors.strConnectionCreateTitle;
                    Globals.strLastErrorMessage = string.Format(PelvoNo.Constants.Messages.Errors.strConnectionCreateError, strLogTag);
                    return strRetStuNum;
                }

                // GetPatNumForPatId is called without the archive flag and is not given the open
                // dbCon. If it returns empty, the newest-study query is skipped, and the outer
                // finally still disposes the connection.
                string strPatNum = GetPatNumForPatId(strPatID);
                if (string.IsNullOrEmpty(strPatNum))
                    return strRetStuNum;

                DataSet dsLastStuDB = null;

                string strLastStuDBTable = Constants.Database.strSTUDBTABLE;
                if (bViewingArchive)
                    strLastStuDBTable = Constants.Database.strARCHIVESTUDBTABLE;

                // This is the same query as in GetNewestStuNumForPatNum, bound to the patient
                // number found above instead of the caller's input.
                string strSQLCommand = "SELECT `" + Constants.Database.strSTUCOL16_STUDY_NUM + "`," + strLastStuDBTable + ".* FROM " + strLastStuDBTable + " WHERE `" + Constants.Database.strSTUCOL20_PATIENT_NUM + "`=@PatNum" +
                    " ORDER BY `" + Constants.Database.strSTUCOL16_STUDY_NUM + "` DESC LIMIT 2";

                try
                {
                    MySql.Data.MySqlClient.MySqlDataAdapter dataAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(strSQLCommand, dbCon);
                    try
                    {
                        dataAdapter.SelectCommand.Parameters.AddWithValue("@PatNum", strPatNum);
                        dsLastStuDB = new DataSet();
                        int iRows = dataAdapter.Fill(dsLastStuDB);
                    }
                    finally
                    {
                        if (dataAdapter != null)
                        {
                            dataAdapter.Dispose();
                        }
                    }

                    // Only the first row, which is the highest study number, is used.
                    if (dsLastStuDB.Tables[0].Rows.Count > 0)
                    {
                        if (dsLastStuDB.Tables[0].Rows[0][Constants.Database.strSTUCOL16_STUDY_NUM] != null)
                            strRetStuNum = dsLastStuDB.Tables[0].Rows[0][Constants.Database.strSTUCOL16_STUDY_NUM].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Globals.strLastErrorTitle = Constants.Messages.Errors.strDatabaseQueryTitle;
                    Globals.strLastErrorMessage = string.Format(Constants.Messages.Errors.strDatabaseQueryError, strLogTag, strSQLCommand, ex);
                }
            }
            finally
            {
                if (dbCon != null)
                {
                    dbCon.Dispose();
                }
            }

            // The result is a study number string, or empty in any of the cases listed above.
            return strRetStuNum;
        }
    }
}
