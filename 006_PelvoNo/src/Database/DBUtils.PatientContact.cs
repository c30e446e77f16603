/*
 * Looks up and updates patient identity and contact data in MySQL, using the archive table when
 * bViewingArchive is set and the active table otherwise. The name-and-birthdate lookup first
 * matches the main name and birthday columns with parameters, then retries against the other-name
 * and other-birthday columns with trailing '^' removed. The accession check fills in a missing
 * patient number and study number through other DBUtils lookups before it reads the study's date
 * and time. The update methods build UPDATE statements from values passed through EscapeSqlValue
 * and return the result of ExecuteSql. Lookup failures are written to Globals.strLastErrorTitle
 * and strLastErrorMessage and are not rethrown.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Net.WebSockets;
using System.Management;
using Newtonsoft.Json;

using PelvoNo.Constants;
using PelvoNo.Utils;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        // Attempt to get patient number for
        // patient with this name and DoB.
        // return empty string if not found
        public string GetPatNumForPatNameAndDoB(string strPatName, string strPatDoB, bool bViewingArchive = false)
        {
            // Used as the prefix of every error message this method records.
            string method = "GetPatNumForPatNameAndDoB";
            string retStr = string.Empty;

            // A null or empty name or birthdate returns the empty string without opening a
            // connection.
            if (Utils.Utils.IsNothing(strPatName) || strPatName.Equals(string.Empty))
                return retStr;

            if (Utils.Utils.IsNothing(strPatDoB) || strPatDoB.Equals(string.Empty))
                return retStr;

            // format birthdate
            DateTime dtBirthday;
            // Only a birthdate that parses is rebuilt as month, day and year strings from the
            // Utils helpers; one that does not parse is queried exactly as given. The single int
            // is reused as the ref argument for month, then day, then year.
            if (Utils.Utils.IsValidDate(strPatDoB, out dtBirthday))
            {
                int iMonth = dtBirthday.Month;
                string m = Utils.Utils.GetBirthdateMonthStrFromMonthNumber(ref iMonth);
                iMonth = dtBirthday.Day;
                string d = Utils.Utils.GetBirthdateDayStrFromDayNumber(ref iMonth);
                iMonth = dtBirthday.Year;
                strPatDoB = string.Concat(m, d, Utils.Utils.GetBirthdateYearStrFromYearNumber(ref iMonth));
            }

            // Get the connection.
            MySqlConnection conn = GetMySqlConnection();
            // The finally block disposes the connection on every path, including when a query
            // throws.
            try
            {
                if (!Utils.Utils.IsNothing(conn))
                {
                    DataSet ds = new DataSet();

                    // Retrieve the table from the database.
                    string studyTableName;
                    // Only the table name changes with the archive flag; column names come from
                    // PatientDBTableInfos in both cases.
                    if (bViewingArchive)
                        studyTableName = Globals.gMainDBName + "." + Tables.ArchiveDBTableInfos.strTableName;
                    else
                        studyTableName = Globals.gMainDBName + "." + Tables.PatientDBTableInfos.strTableName;
                    // Name and birthdate are bound as parameters @patName and @patDoB, not
                    // concatenated into the SQL text.
                    string query = string.Concat("SELECT ", Tables.PatientDBTableInfos.strColName_PatNum, " FROM ", studyTableName, " WHERE ", Tables.PatientDBTableInfos.strColName_PatName, " = @patName AND ", Tables.PatientDBTableInfos.strColName_PatBirthday, " = @patDoB");
                    try
                    {
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(query, conn))
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@patName", strPatName);
                            adapter.SelectCommand.Parameters.AddWithValue("@patDoB", strPatDoB);
                            ds = new DataSet();
                            int numRows = adapter.Fill(ds);
                        }
                        // When several rows match, only the first row's patient number is
                        // returned.
                        if ((ds.Tables[0].Rows.Count) > 0)
                        {
                            retStr = ds.Tables[0].Rows[0][Tables.PatientDBTableInfos.strColName_PatNum].ToString();
                        }
                    }
                    catch (Exception err)
                    {
                        {
                            // The error is recorded and swallowed, so retStr stays empty and the
                            // fallback query below still runs.
                            PelvoNo.Constants.Globals.strLastErrorTitle = PelvoNo.Constants.Messages.errorTitle;
                            PelvoNo.Constants.Globals.strLastErrorMessage = string.Concat(method, " - ", Messages.errDBGeneric, " - error occurred = '", err);
                        }
                    }
                    // Reached when the first query found no row or threw.
                    if (string.IsNullOrEmpty(retStr))
                    {
                        // Trailing carets are stripped before the second match; for example
                        // "DOE^JOHN^^" becomes "DOE^JOHN".
                        strPatName = strPatName.TrimEnd(new char[] { '^' });

                        // The same formatted birthdate is compared against the other-birthday
                        // column.
                        query = string.Concat("SELECT ", Tables.PatientDBTableInfos.strColName_PatNum, " FROM ", studyTableName, " WHERE ", Tables.PatientDBTableInfos.strColName_PatOtherName, " = @patName AND ", Tables.PatientDBTableInfos.strColName_PatOtherBirthday, " = @patDoB");
                        try
                        {
                            using (MySqlDataAdapter adapter = new MySqlDataAdapter(query, conn))
                            {
                                adapter.SelectCommand.Parameters.AddWithValue("@patName", strPatName);
                                adapter.SelectCommand.Parameters.AddWithValue("@patDoB", strPatDoB);
                                ds = new DataSet();
                                adapter.Fill(ds);
                            }
                            if ((ds.Tables[0].Rows.Count) > 0)
                            {
                                retStr = ds.Tables[0].Rows[0][Tables.PatientDBTableInfos.strColName_PatNum].ToString();
                            }
                        }
                        catch (Exception err)
                        {
                            {
                                PelvoNo.Constants.Globals.strLastErrorTitle = PelvoNo.Constants.Messages.errorTitle;
                                PelvoNo.Constants.Globals.strLastErrorMessage = string.Concat(method, " - ", Messages.errDBGeneric, " - error occurred = '", err);
                            }
                        }
                    }
                }
                else
                {
                    // Without a connection no query runs, and the method returns the empty string
                    // after recording this message.
                    PelvoNo.Constants.Globals.strLastErrorTitle = PelvoNo.Constants.Messages.errorTitle;
                    PelvoNo.Constants.Globals.strLastErrorMessage = string.Concat(method, " - unable to connect to the database");
                }
            }
            finally
            {
                if (!Utils.Utils.IsNothing(conn))
                {
                    conn.Dispose();
                }
            }
            return retStr;
        }

        /// <summary>
        /// Returns true, with the stored date and time in dtFoundStudy, when the given study row
        /// carries this accession number.
        /// </summary>
        public bool PastStudyHasThisAccessionNum(string strPatID, string strPatNum, string strStuNum, string strAccessionNum, out DateTime dtFoundStudy, bool bViewingArchive = false)
        {
            string method = "PastStudyHasThisAccessionNum";
            bool bFoundIt = false;
            // Stays DateTime.MinValue whenever false is returned.
            dtFoundStudy = DateTime.MinValue;

            // A missing patient ID or accession number returns false before any lookup.
            if (Utils.Utils.IsNothing(strPatID) || Utils.Utils.IsNothing(strAccessionNum))
            {
                return false;
            }

            // choose active or archived StudyDBTableInfos
            string studyTableName;
            if (bViewingArchive)
                studyTableName = Globals.gMainDBName + "." + Tables.ArchiveStudyDBTableInfos.strTableName;
            else 
                studyTableName = Globals.gMainDBName + "." + Tables.StudyDBTableInfos.strTableName;

            // Get the patient ID
            if (Utils.Utils.IsNothing(strPatNum))
            {
                // Without a patient number, it is resolved from the patient ID in the same table
                // set.
                strPatNum = GetPatNumForPatId(strPatID, bViewingArchive);
            }
            // Get the study ID
            if (Utils.Utils.IsNothing(strStuNum))
            {
                // Without a study number, the patient's newest study is used, so only that one
                // study is checked for the accession number.
                strStuNum = GetNewestStuNumForPatNum(strPatNum, bViewingArchive);
            }
            string strDB;
            // Accession and study numbers are escaped and wrapped in single quotes; the date
            // column comes first and the time column second.
            string[] whereArgs = new string[]
            {
                "SELECT ",
                Tables.StudyDBTableInfos.strColName_StuDate,
                ", ",
                Tables.StudyDBTableInfos.strColName_StuTime,
                " FROM ",
                studyTableName,
                " WHERE ",
                Tables.StudyDBTableInfos.strColName_StuAccessionNum,
                " = '",
                EscapeSqlValue(strAccessionNum),
                "' AND ",
                Tables.StudyDBTableInfos.strColName_StuNum,
                " = '",
                EscapeSqlValue(strStuNum),
                "'"
            };
            strDB = string.Concat(whereArgs);
            try
            {
                object objDBTime;
                // Column indexes 0 and 1 follow the SELECT order: the returned value is read as
                // the date and the out value as the time.
                string strDBDate = StringHelpers.GetStringFromDbField(ExecuteQueryDualResult(strDB, 0, 1, out objDBTime), false);
                string strDBTime = StringHelpers.GetStringFromDbField(objDBTime, false);

                // A found date alone is enough for true; an empty time is still passed on to the
                // date helper.
                if (!Utils.Utils.IsNothing(strDBDate))
                {
                    // The Nothrow helper joins the date and time strings into the DateTime given
                    // back to the caller.
                    dtFoundStudy = Utils.Utils.MySQLGlobalDateFormatNothrow(strDBDate, strDBTime);
                    bFoundIt = true;
                }
            }
            catch (Exception err)
            {
                PelvoNo.Constants.Globals.strLastErrorTitle = PelvoNo.Constants.Messages.errorTitle;
                PelvoNo.Constants.Globals.strLastErrorMessage = string.Concat(method, " - ", Messages.errDBGeneric, " - error occurred = '", err);
            }
            return bFoundIt;
        }

        public bool UpdateEmailAddrForPatient(string strPatNum, string strEmailAddr, bool bViewingArchive = false)
        {
            // A null or empty patient number returns false without running any SQL.
            if (Utils.Utils.IsNothing(strPatNum) || strPatNum.Equals(string.Empty))
                return false;

            string studyTableName;
            if (bViewingArchive)
                studyTableName = Globals.gMainDBName + "." + Tables.ArchiveDBTableInfos.strTableName;
            else
                studyTableName = Globals.gMainDBName + "." + Tables.PatientDBTableInfos.strTableName;

            // Every row with this patient number gets the new email; a null email is escaped to
            // null, which string.Concat treats as empty, giving ''.
            string query = string.Concat("UPDATE ", studyTableName, " SET ", Tables.PatientDBTableInfos.strColName_PatEmail, " = '", EscapeSqlValue(strEmailAddr), "' WHERE ", Tables.PatientDBTableInfos.strColName_PatNum, " = '", EscapeSqlValue(strPatNum), "'");
            // Success or failure is whatever ExecuteSql reports.
            return ExecuteSql(query);
        }
        
        public bool UpdatePhoneNumForPatient(string strPatNum, string strPhoneNum, bool bViewingArchive = false)
        {
            if (Utils.Utils.IsNothing(strPatNum) || strPatNum.Equals(string.Empty))
                return false;

            string studyTableName;
            if (bViewingArchive)
                studyTableName = Globals.gMainDBName + "." + Tables.ArchiveDBTableInfos.strTableName;
            else
                studyTableName = Globals.gMainDBName + "." + Tables.PatientDBTableInfos.strTableName;

            // Writes to the cell phone column, keyed by patient number like the email update.
            string query = string.Concat("UPDATE ", studyTableName, " SET ", Tables.PatientDBTableInfos.strColName_PatCellPhone, " = '", EscapeSqlValue(strPhoneNum), "' WHERE ", Tables.PatientDBTableInfos.strColName_PatNum, " = '", EscapeSqlValue(strPatNum), "'");
            return ExecuteSql(query);
        }
        
        /// <summary>
        /// Keys on the patient ID column rather than the patient number, and sets email and cell
        /// phone together in one statement.
        /// </summary>
        public bool SetEmailAddrAndPhoneForPatientByID(string strPatientID, string strEmailAddr, string strPhoneNum, bool bViewingArchive = false)
        {
            if (Utils.Utils.IsNothing(strPatientID) || strPatientID.Equals(string.Empty))
                return false;

            string studyTableName;
            if (bViewingArchive)
                studyTableName = Globals.gMainDBName + "." + Tables.ArchiveDBTableInfos.strTableName;
            else
                studyTableName = Globals.gMainDBName + "." + Tables.PatientDBTableInfos.strTableName;

            // Both columns change in one UPDATE, so they are written together for every row with
            // this patient ID.
            string query = string.Concat("UPDATE ", studyTableName, " SET ", Tables.PatientDBTableInfos.strColName_PatEmail, " = '", EscapeSqlValue(strEmailAddr), "', ", Tables.PatientDBTableInfos.strColName_PatCellPhone, " = '", EscapeSqlValue(strPhoneNum), "' WHERE ", Tables.PatientDBTableInfos.strColName_PatientID, " = '", EscapeSqlValue(strPatientID), "'");
            return ExecuteSql(query);
        }

        /// <summary>
        /// Null stays null; any other value goes through MySqlHelper.EscapeString so that quotes
        /// inside it cannot end the quoted SQL literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }
    }
}
