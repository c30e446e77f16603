/*
 * Looks up study and series numbers in the MySQL study-tracking and patient-demographic tables,
 * with a flag that switches every query to the matching "_backup" tables when viewing the archive.
 * Each method opens its own connection through GetMySqlConnection and closes it in a finally
 * block, so callers need no set-up or call order. Empty input returns an empty string without
 * touching the database. A failed connection or query also returns empty and leaves a title and
 * message in Globals.strLastErrorTitle and Globals.strLastErrorMessage, the only state the methods
 * share.
 */
using System;
using System.Data;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using PelvoNo.Constants;

using MySql.Data.MySqlClient;
using MySqlX.XDevAPI.Common;
using Renci.SshNet;
using System.Web.UI;


namespace PelvoNo.Database
{
    public partial class DBUtils
    {

        #region TabScan Archive
        /// <summary>
        /// Returns the StuNum of the first row matching a patient ID and a study date, or an empty
        /// string when nothing matches or any step fails. The date picks the match by prefix: a
        /// LIKE pattern of eight date characters followed by a percent sign.
        /// </summary>
        public string GetStuNumForStuDateAndPatID( string strStuDate, string strPatID, bool bViewingArchive = false )
        {
            string strStuNum = string.Empty;
            string strFunctionTag = "GetStuNumForStuDateAndPatID";

            // Either check failing ends the lookup before a connection is opened.
            if ( ( Utility.StringIsEmpty( strStuDate ) ) || ( Utility.IsNullOrEmptyString( strStuDate ) ) )
            {
                return strStuNum;
            }
            if ( ( Utility.StringIsEmpty( strPatID ) ) || ( Utility.IsNullOrEmptyString( strPatID ) ) )
            {
                return strStuNum;
            }

            MySqlConnection sqlConn = GetMySqlConnection();

            try
            {
                // The return below still runs the finally block, which skips the close because the
                // connection is null.
                if ( sqlConn == null )
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage = String.Concat( strFunctionTag, ": Couldn't establish connection to database, returning..." );

                    return strStuNum;
                }

                // The patient ID is escaped before it is spliced into the SQL text; an escape
                // result that is empty ends the lookup.
                string strSafeExaminerID = MySqlHelper.EscapeString( strPatID );
                if ( Utility.StringIsEmpty( strSafeExaminerID ) )
                {
                    return strStuNum;
                }

                DataSet dataSet = new DataSet();

                // The table pair keeps its trailing WHERE, so the join condition appended next
                // completes the clause.
                string sqlJoin;
                if (bViewingArchive)
                {
                    sqlJoin = " ZalrorioStuTrackingTable_backup a, ZalrorioPatientDemogTable_backup b WHERE";
                }
                else
                {
                    sqlJoin = " ZalrorioStuTrackingTable a, ZalrorioPatientDemogTable b WHERE";
                }

                // The query deliberately ends inside an open quote after the patient ID. Every
                // branch below starts its text with the closing quote, and the final append closes
                // the LIKE literal, so these pieces must stay in this order.
                string strQueryCmd = string.Concat( " SELECT a.StuNum FROM ", sqlJoin, " a.StuNum=b.StuNum AND b.PatID='", strSafeExaminerID );

                // An eight-character date is used as the LIKE prefix unchanged, on the assumption
                // that it already has the stored YYYYMMDD shape.
                if ( strStuDate.Length == 8 )
                {
                    strQueryCmd = String.Concat( strQueryCmd, "' AND a.StuDate LIKE '", MySqlHelper.EscapeString( strStuDate ) );
                }
                else
                {
                    DateTime dtmStuDate;

                    // Other lengths are treated as a written date only when they contain a slash.
                    // Otherwise the current server date is used instead.
                    if ( strStuDate.IndexOf( '/' ) >= 0 )
                    {
                        dtmStuDate = DateTime.MinValue;

                        // TryParse uses the current culture's date order. When it fails,
                        // Utility.TryParseStudyDate gets a second try with the same text.
                        if ( DateTime.TryParse( strStuDate, out dtmStuDate ) == true )
                        {
                            // Only five of the fifteen slots are filled; String.Concat treats the
                            // remaining null elements as empty strings. The zero-padded parts
                            // yield an eight-digit YYYYMMDD prefix, for example year 7, month 3,
                            // day 5 becomes 00070305.
                            string[] tmpCmd = new string[15];
                            int nCtr = 0;

                            tmpCmd[nCtr++] = strQueryCmd;
                            tmpCmd[nCtr++] = "' AND a.StuDate LIKE '";
                            tmpCmd[nCtr++] = dtmStuDate.Year.ToString( "0000" );
                            tmpCmd[nCtr++] = dtmStuDate.Month.ToString( "00" );
                            tmpCmd[nCtr++] = dtmStuDate.Day.ToString( "00" );

                            strQueryCmd = String.Concat( tmpCmd );
                        }
                        else if ( Utility.TryParseStudyDate( strStuDate, ref dtmStuDate ) == true )
                        {
                            string[] tmpCmd = new string[15];
                            int nCtr = 0;

                            tmpCmd[nCtr++] = strQueryCmd;
                            tmpCmd[nCtr++] = "' AND a.StuDate LIKE '";
                            tmpCmd[nCtr++] = dtmStuDate.Year.ToString( "0000" );
                            tmpCmd[nCtr++] = dtmStuDate.Month.ToString( "00" );
                            tmpCmd[nCtr++] = dtmStuDate.Day.ToString( "00" );

                            strQueryCmd = String.Concat( tmpCmd );
                        }
                        else
                        {
                            // Text with a slash that neither parser accepts falls back to the
                            // server's current date rather than returning empty.
                            DateTime dtmQueryDate = Utility.getCurrentServerTime();

                            string[] tmpCmd = new string[15];
                            int nCtr = 0;

                            tmpCmd[nCtr++] = strQueryCmd;
                            tmpCmd[nCtr++] = "' AND a.StuDate LIKE '";
                            tmpCmd[nCtr++] = dtmQueryDate.Year.ToString( "0000" );
                            tmpCmd[nCtr++] = dtmQueryDate.Month.ToString( "00" );
                            tmpCmd[nCtr++] = dtmQueryDate.Day.ToString( "00" );

                            strQueryCmd = String.Concat( tmpCmd );
                        }
                    }
                    else
                    {
                        DateTime dtmQueryDate = Utility.getCurrentServerTime();

                        string[] tmpCmd = new string[15];
                        int nCtr = 0;

                        tmpCmd[nCtr++] = strQueryCmd;
                        tmpCmd[nCtr++] = "' AND a.StuDate LIKE '";
                        tmpCmd[nCtr++] = dtmQueryDate.Year.ToString( "0000" );
                        tmpCmd[nCtr++] = dtmQueryDate.Month.ToString( "00" );
                        tmpCmd[nCtr++] = dtmQueryDate.Day.ToString( "00" );

                        strQueryCmd = String.Concat( tmpCmd );
                    }
                }

                // This appends the wildcard and closes the date literal, so 8-character input
                // ABCDEFGH ends the query with StuDate LIKE 'ABCDEFGH%'. At most 400 rows are
                // fetched, though only the first is read.
                strQueryCmd = String.Concat( strQueryCmd, "%' LIMIT 0,400" );

                try
                {
                    using ( var adapter = new MySqlDataAdapter( strQueryCmd, sqlConn ) )
                    {
                        dataSet = new DataSet();
                        Utility.FillDataSetWithMySqlDataAdapter( adapter, dataSet );
                    }

                    // Tables[0] is read without checking that a table exists; any exception here
                    // falls into the catch below and the result stays empty.
                    if ( dataSet.Tables[0].Rows.Count > 0 )
                    {
                        // No ORDER BY is given, so which matching row comes first is decided by
                        // the server.
                        strStuNum = dataSet.Tables[0].Rows[0][0].ToString();
                    }
                }
                catch ( Exception sqle )
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage = String.Concat( strFunctionTag, ": Application ran into a problem executing the SQL query string. ", Utility.FlattenException( sqle ) );
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early return after a failed
                // connection.
                if ( sqlConn != null )
                {
                    Utility.CloseMySqlConnection( sqlConn );
                }
            }

            return strStuNum;
        }
        #endregion


        #region TabScan Archive
        /// <summary>
        /// Returns every SerNum stored for a study number, joined with semicolons, or an empty
        /// string when there are none or the lookup fails.
        /// </summary>
        public string GetSerNumsForStuNum( string strStuNum, bool bViewingArchive = false )
        {
            string strSerNum = string.Empty;
            string strFunctionTag = "GetSerNumsForStuNum";

            if ( ( Utility.StringIsEmpty( strStuNum ) ) || ( Utility.IsNullOrEmptyString( strStuNum ) ) )
            {
                return string.Empty;
            }

            MySqlConnection sqlConn = GetMySqlConnection();

            try
            {
                if ( sqlConn == null )
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage = String.Concat( strFunctionTag, ": Couldn't establish connection to database, returning..." );

                    return string.Empty;
                }

                DataSet dataSet = new DataSet();

                string strTableName;

                if (bViewingArchive)
                {
                    // As in the study lookup, the table name carries the WHERE keyword that the
                    // condition appended below relies on.
                    strTableName = "ZalrorioStuTrackingTable_backup WHERE";
                }
                else
                {
                    strTableName = "ZalrorioStuTrackingTable WHERE";
                }

                // Unlike the study lookup, the study number is bound as the @StuNum parameter
                // rather than spliced into the text.
                string strQueryCmd = String.Concat(" SELECT SerNum FROM ", strTableName, " StuNum=@StuNum" );
         
                try
                {
                    using ( var adapter = new MySqlDataAdapter( strQueryCmd, sqlConn ) )
                    {
                        adapter.SelectCommand.Parameters.AddWithValue( "@StuNum", strStuNum );
                        dataSet = new DataSet();
                        Utility.FillDataSetWithMySqlDataAdapter( adapter, dataSet );
                    }

                    if ( dataSet.Tables[0].Rows.Count > 0 )
                    {
                        strSerNum = dataSet.Tables[0].Rows[0][0].ToString();

                        // Joining starts at the second row because the first row seeded the
                        // string. For example, rows 3, 4 and 7 give "3;4;7", and a single row
                        // gives "3" with no separator.
                        for ( int nCtr = 1; nCtr < dataSet.Tables[0].Rows.Count; nCtr++ )
                        {
                            strSerNum = String.Concat( strSerNum, ";", dataSet.Tables[0].Rows[nCtr][0].ToString() );
                        }
                    }
                }
                catch ( Exception sqle )
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage = String.Concat( strFunctionTag, ": Application ran into a problem executing the SQL query string. ", Utility.FlattenException( sqle ) );
                }
            }
            finally
            {
                if ( sqlConn != null )
                {
                    Utility.CloseMySqlConnection( sqlConn );
                }
            }

            return strSerNum;
        }
        #endregion

        /// <summary>
        /// Runs the same query as GetSerNumsForStuNum but keeps only the first returned SerNum,
        /// without joining the others.
        /// </summary>
        public string GetFirstSerNumForStuNum(string strStuNum, bool bViewingArchive = false)
        {
            var ret = string.Empty;
            var strFunctionTag = "GetFirstSerNumForStuNum";

            if ((Utility.StringIsEmpty(strStuNum)) || (Utility.IsNullOrEmptyString(strStuNum)))
            {
                return ret;
            }

            var sqlConn = GetMySqlConnection();

            try
            {
                if (sqlConn == null)
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage = String.Concat(strFunctionTag, ": Couldn't establish connection to database, returning...");

                    // Returning here still runs the finally block, which leaves the null
                    // connection untouched.
                    return string.Empty;
                }

                var dataSet = new DataSet();

                string strTableName;

                if (bViewingArchive)
                {
                    strTableName = "ZalrorioStuTrackingTable_backup WHERE";
                }
                else
                {
                    strTableName = "ZalrorioStuTrackingTable WHERE";
                }

                var strQueryCmd = String.Concat(" SELECT SerNum FROM ", strTableName, " StuNum=@StuNum");

                try
                {
                    using (var adapter = new MySqlDataAdapter(strQueryCmd, sqlConn))
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("@StuNum", strStuNum);
                        dataSet = new DataSet();
                        Utility.FillDataSetWithMySqlDataAdapter(adapter, dataSet);
                    }

                    // An empty result leaves ret as the empty string set at the start.
                    if (dataSet.Tables[0].Rows.Count > 0)
                    {
                        ret = dataSet.Tables[0].Rows[0][0].ToString();
                    }
                }
                catch (Exception sqle)
                {
                    Globals.strLastErrorTitle = "Big Trouble";
                    Globals.strLastErrorMessage =
                        String.Concat(strFunctionTag, ": Application ran into a problem executing the SQL query string. ", Utility.FlattenException(sqle));
                }
            }
            finally
            {
                // The connection is closed whether the query succeeded, threw, or was never run.
                if (sqlConn != null)
                {
                    Utility.CloseMySqlConnection(sqlConn);
                }
            }

            return ret;
        }
    }
}
