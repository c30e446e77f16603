/*
 * Checks a login against the user accounts table and maps study and series numbers to instance
 * UIDs, or to the study key a series row holds. Each method gets a connection from
 * GetMySqlConnection, runs one parameterised SELECT, reads only the first row, and closes the
 * connection in a finally block. CheckLogin compares the stored PASSWORD with HashPassword's
 * lowercase MD5 hex of the typed password, and otherwise falls back to a bcrypt check through
 * EncryptionUtils. Errors inside the try blocks are not thrown; they are written to
 * Globals.strLastErrorTitle and strLastErrorMessage, and the method returns false or an empty
 * string.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using MomentumGuardianLib;
using PelvoNo.Constants;
using MySql.Data.MySqlClient;
using EnterpriseServiceWrapper;
using System.Web.UI.WebControls;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns true only when the password matches. foundAccessLevel is -1 when no row is found
        /// or anything in the try throws. Otherwise it is the row's USER_LEVEL, even when the
        /// password fails, or 3 in the case handled at the end of the else branch.
        /// </summary>
        public bool CheckLogin(string strLogin, string strPass, out int foundAccessLevel)
        {
            bool bRet = false;
            foundAccessLevel = -1;

            // Only the table name is concatenated, and it comes from a constant; the login itself
            // goes in as the @login parameter.
            string strSQL = "SELECT * FROM " + Constants.Constants.strUserAccountsTable + " WHERE LOGIN_NAME = @login";

            DataSet dataSet = new DataSet();
            int found = 0;
            MySqlConnection connection = GetMySqlConnection();

            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, connection))
                {
                    cmd.Parameters.AddWithValue("@login", strLogin);
                    using (MySqlDataAdapter adapt = new MySqlDataAdapter(cmd))
                    {
                        dataSet = new System.Data.DataSet();
                        // Fill returns the number of rows added, so 0 means no account has this
                        // login name.
                        found = adapt.Fill(dataSet);
                    }
                }

                if (found > 0)
                {
                    // Only the first row counts if several rows share the login. A null or
                    // non-integer USER_LEVEL makes Int32.Parse throw, which the catch turns into
                    // false and -1.
                    foundAccessLevel = Int32.Parse(dataSet.Tables[0].Rows[0]["USER_LEVEL"].ToString());
                    string strInStorage = dataSet.Tables[0].Rows[0]["PASSWORD"].ToString();
                    string strInPass = HashPassword(strPass);
                    // string.Compare here is case-sensitive, so the stored value must be the
                    // lowercase 32-digit hex that HashPassword returns; uppercase hex of the same
                    // digest fails this test.
                    if (string.Compare(strInStorage, strInPass) == 0)
                    {
                        bRet = true;
                    }
                    else
                    {
                        //check bcrypt
                        string strForChecking = EncryptionUtils.EncryptString(strLogin);
                        // The bcrypt fallback can log in only accounts whose level is 2 or higher.
                        if (foundAccessLevel >= 2)
                        {
                            if (EncryptionUtils.VerifyBCrypt(strForChecking, strPass))
                            {
                                bRet = true;
                            }
                        }

                        // When the level is 2 or higher and the check above failed, VerifyBCrypt
                        // runs again with the same arguments. When the level is below 2 and
                        // VerifyBCrypt passes, the out level becomes 3 while the method still
                        // returns false.
                        if (!bRet && EncryptionUtils.VerifyBCrypt(strForChecking, strPass) && foundAccessLevel < 3)
                        {
                            foundAccessLevel = 3;
                        }
                    }
                }
                else
                {
                    bRet = false;
                    foundAccessLevel = -1;
                }
            }
            catch (Exception ex)
            {
                // Keeps only ex.Message, without the method name and stack trace that the look-ups
                // below record.
                bRet = false;
                Globals.strLastErrorTitle = "Error!";
                Globals.strLastErrorMessage = ex.Message;
                foundAccessLevel = -1;
            }
            finally
            {
                // Runs on every path, including a caught exception, so the connection is closed
                // even when Fill throws.
                if (connection != null) { connection.Close(); }
            }
            return bRet;
        }

        /// <summary>
        /// Returns the lowercase hex of the MD5 digest of the string, one byte per character taken
        /// from its low 8 bits. For example, "abc" hashes the bytes 0x61 0x62 0x63, and a character
        /// such as U+0141 counts as 0x41. A null argument throws at strToHash.Length.
        /// </summary>
        private string HashPassword(string strToHash)
        {
            byte[] hash = new byte[Math.Max(16, strToHash.Length)];
            string strRet = string.Empty;

            for (int i = 0; i < hash.Length; i++)
            {
                if (i < strToHash.Length)
                {
                    hash[i] = (byte)strToHash[i];
                }
                else
                {
                    hash[i] = (byte)0x00;
                }
            }

            // Hashes exactly strToHash.Length bytes; MD5 always yields 16 bytes, even for an empty
            // string.
            byte[] bytes = MD5.Create().ComputeHash(hash, 0, strToHash.Length);

            for (int i = 0; i < bytes.Length; i++)
            {
                byte n = bytes[i];
                // X2 gives two uppercase hex digits per byte, 32 characters in all, and the
                // lowercasing below turns 0x0A's "0A" into "0a".
                strRet += n.ToString("X2");
            }

            strRet = strRet.ToLower();
            return strRet;
        }

        /// <summary>
        /// Returns the study instance UID for a study number, from the current studies lookup table
        /// or from the archived one when bViewingArchive is true. Returns empty for a null or empty
        /// number, which never reaches the database, and for an unknown number, a null connection
        /// or a failed query.
        /// </summary>
        public string GetStudyUIDForStudyNum(string strStudyNum, bool bViewingArchive = false)
        {
            // The method's own name, which prefixes both error messages below.
            string file = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strRet = string.Empty;
            if (string.IsNullOrEmpty(strStudyNum)) return strRet;


            MySqlConnection conn = GetMySqlConnection();
            try
            {
                // Returning here still runs the finally block, which skips Close because conn is
                // null.
                if (conn == null)
                {
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, "Unable to connect to the database.");
                    return strRet;
                }

                string tableToCheck = bViewingArchive ? Constants.Constants.strArchivedStudiesLookupTable : Constants.Constants.strCurrentStudiesLookupTable;

                string selectStr =
                    "select " + Constants.Constants.strStudyInstanceUIDCol + " from " +
                    tableToCheck +
                    " where " + Constants.Constants.strStudyNumberCol + " = @studyNum";

                DataSet ds = new DataSet();
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand(selectStr, conn))
                    {
                        cmd.Parameters.AddWithValue("@studyNum", strStudyNum);
                        using (MySqlDataAdapter adapt = new MySqlDataAdapter(cmd))
                        {
                            ds = new System.Data.DataSet();
                            adapt.Fill(ds);
                        }
                    }

                    // String.Format turns a null column into an empty string, so a row whose UID
                    // is null reads the same as no row.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        strRet = String.Format("{0}",
                            ds.Tables[0].Rows[0][Constants.Constants.strStudyInstanceUIDCol]);
                    }
                }
                catch (Exception e)
                {
                    // e.ToString() keeps the exception type, message and stack trace, after the
                    // method name and a newline; strRet stays empty.
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, e.ToString());
                }
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return strRet;
        }

        /// <summary>
        /// Same steps as GetStudyUIDForStudyNum, over the current or archived series lookup table,
        /// returning the series instance UID for a series number.
        /// </summary>
        public string GetSeriesUIDForSerNum(string strSeriesNum, bool bViewingArchive = false)
        {
            string file = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strRet = string.Empty;
            if (string.IsNullOrEmpty(strSeriesNum)) return strRet;

            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, "Unable to connect to the database.");
                    return strRet;
                }

                string tableToCheck = bViewingArchive ? Constants.Constants.strArchivedSeriesLookupTable : Constants.Constants.strCurrentSeriesLookupTable;

                string selectStr =
                    "select " + Constants.Constants.strSeriesInstanceUIDCol + " from " +
                    tableToCheck +
                    " where " + Constants.Constants.strSeriesNumberCol + " = @seriesNum";

                DataSet ds = new DataSet();
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand(selectStr, conn))
                    {
                        cmd.Parameters.AddWithValue("@seriesNum", strSeriesNum);
                        using (MySqlDataAdapter adapt = new MySqlDataAdapter(cmd))
                        {
                            ds = new System.Data.DataSet();
                            adapt.Fill(ds);
                        }
                    }

                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        strRet = String.Format("{0}",
                            ds.Tables[0].Rows[0][Constants.Constants.strSeriesInstanceUIDCol]);
                    }
                }
                catch (Exception e)
                {
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, e.ToString());
                }
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return strRet;
        }

        /// <summary>
        /// Reads the same series row as GetSeriesUIDForSerNum but returns its strFkStudyIDCol
        /// column as a string, the study key that the series row holds.
        /// </summary>
        public string GetStuNumForSerNum(string strSeriesNum, bool bViewingArchive = false)
        {
            string file = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strRet = string.Empty;
            if (string.IsNullOrEmpty(strSeriesNum)) return strRet;

            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, "Unable to connect to the database.");
                    return strRet;
                }

                string tableToCheck = bViewingArchive ? Constants.Constants.strArchivedSeriesLookupTable : Constants.Constants.strCurrentSeriesLookupTable;

                string selectStr =
                    "select " + Constants.Constants.strFkStudyIDCol + " from " +
                    tableToCheck +
                    " where " + Constants.Constants.strSeriesNumberCol + " = @seriesNum";

                DataSet ds = new DataSet();
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand(selectStr, conn))
                    {
                        cmd.Parameters.AddWithValue("@seriesNum", strSeriesNum);
                        using (MySqlDataAdapter adapt = new MySqlDataAdapter(cmd))
                        {
                            ds = new System.Data.DataSet();
                            adapt.Fill(ds);
                        }
                    }

                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        strRet = String.Format("{0}",
                            ds.Tables[0].Rows[0][Constants.Constants.strFkStudyIDCol]);
                    }
                }
                catch (Exception e)
                {
                    Globals.strLastErrorTitle = "Error!";
                    Globals.strLastErrorMessage = string.Format("{0}:\n{1}", file, e.ToString());
                }
            }
            finally
            {
                if (conn != null) { conn.Close(); }
            }
            return strRet;
        }
    }
}
