/*
 * Inspects and changes MySQL table and index metadata for the DBUtils class: it reads a column's
 * declared size, checks for a table or an index, and drops or creates indexes. Each query or
 * statement is assembled by concatenating SQLText pieces with the caller's table, column and index
 * names placed between quote pieces. The lookups either parse the result themselves or pass the
 * SQL to GetSelectTableFromDB and return its position value. The two index-changing methods report
 * failure through a false return plus Globals.strLastErrorTitle and Globals.strLastErrorMessage,
 * which callers read afterwards.
 */
using PelvoNo.Constants;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns the length declared inside the parentheses of a column's type, or
        /// DatabaseDefines.GENERIC_NAME_LENGTH when there is no connection, the query fails, no row
        /// matches or the type has no parenthesis.
        /// </summary>
        public int GetColumnSize(string strTable, string strColumn)
        {
            bool bRetVal = true;
            int iColumnLength = DatabaseDefines.GENERIC_NAME_LENGTH;

            MySqlConnection conn = GetMySqlConnection();
            if (conn == null)
                return iColumnLength;

            // The finally releases the connection on every path after it was obtained, including
            // when the size parse below throws.
            try
            {
                string[] strField = new string[] { SQLText.SELECT_STAR_FROM, SQLText.MYSQL_TABLE_COLUMNS, SQLText.SQL_WHERE_LEFT_PAREN, SQLText.SQL_COLUMN_TABLE_NAME, SQLText.EQUALS_SIGN, SQLText.QUOT, strTable, SQLText.QUOT
                                                                                , SQLText.SQL_AND, SQLText.SQL_COLUMN_FIELD, SQLText.EQUALS_SIGN, SQLText.QUOT, strColumn, SQLText.QUOT, SQLText.RIGHT_PAREN};

                string sqlCols = string.Concat(strField);
                DataSet ds = new DataSet();
                try
                {
                    using (MySqlDataAdapter dataAdapter = new MySqlDataAdapter(sqlCols, conn))
                    {
                        ds = new DataSet();
                        int status = dataAdapter.Fill(ds);
                    }
                }
                catch (Exception)
                {
                    // A failed fill is swallowed, and the method falls back to the default length.
                    bRetVal = false;
                }

                if (bRetVal)
                    if ((ds.Tables[0].Rows.Count > 0) && ds.Tables[0].Columns.Contains(SQLText.SQL_COLUMN_AWS_TYPE))
                    {
                        // Only the first matching row is read.
                        string strColumnInfo = Convert.ToString(ds.Tables[0].Rows[0][SQLText.SQL_COLUMN_AWS_TYPE]);
                        if (!string.IsNullOrEmpty(strColumnInfo))
                        {
                            int iLeftParenPos = strColumnInfo.IndexOf(SQLText.LEFT_PAREN_CHR);
                            if (iLeftParenPos >= 0)
                            {
                                ++iLeftParenPos;
                                // The opening parenthesis is skipped and the final character is
                                // dropped. For "varchar(45)", the parenthesis is at 7, the start
                                // becomes 8, and the length is 11 - 8 - 1 = 2, giving "45". A
                                // value such as "decimal(10,2)" yields "10,2", so Convert.ToInt32
                                // throws out of this method.
                                iColumnLength = Convert.ToInt32(strColumnInfo.Substring(iLeftParenPos, strColumnInfo.Length - iLeftParenPos - 1));
                            }
                        }
                    }
            }
            finally
            {
                conn.Dispose();
            }

            return iColumnLength;
        }

        /// <summary>
        /// Drops the named index from the table. It returns true only if the statement ran without
        /// an exception.
        /// </summary>
        public bool DeleteTableIndex(string strTable, string strIndexName)
        {
            bool bRetVal = false;
            string ERROR_TITLE = SQLText.ERROR_INDEX_EDIT_FAILED;

            MySqlConnection conn = GetMySqlConnection();
            if (conn == null)
            {
                // The error title and message are set before returning, so callers see why no
                // statement ran.
                Globals.strLastErrorTitle = ERROR_TITLE;
                Globals.strLastErrorMessage = StringUtils.MYSQL_CONNECT_FAILED;
                return bRetVal;
            }

            string[] strField = new string[] { SQLText.ALTER_TABLE, strTable, SQLText.DROP_INDEX, strIndexName, SQLText.SINGLE_SEMI_COLON};

            MySqlCommand cmd = new MySqlCommand(string.Concat(strField), conn);
            try
            {
                cmd.ExecuteNonQuery();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                Globals.strLastErrorTitle = ERROR_TITLE;
                // The index name and the driver's exception text are folded into the stored
                // message.
                Globals.strLastErrorMessage = string.Format(StringUtils.SQL_INDEX_DROP_FAILED, strIndexName, SQLText.SPACE_DASH, ex.Message);
            }
            finally
            {
                // The command is disposed before the connection that it uses.
                cmd.Dispose();
                conn.Dispose();
            }
            return bRetVal;
        }

        /// <summary>
        /// Searches for the table within the schema held in databaseName. It returns
        /// GetSelectTableFromDB's position unchanged and discards the returned DataSet.
        /// </summary>
        public int HasTable(string strTable)
        {
            string[] strField = new string[] {SQLText.SELECT_STAR_FROM, SQLText.MYSQL_TABLE_COLUMNS, SQLText.SQL_WHERE_LEFT_PAREN, SQLText.SQL_COLUMN_SCHEMA, SQLText.EQUALS_SIGN, SQLText.QUOT, 
                                            databaseName, 
                                            SQLText.QUOT, SQLText.SQL_AND, SQLText.SQL_COLUMN_TABLE_NAME, SQLText.EQUALS_SIGN, SQLText.QUOT, strTable, SQLText.QUOT, SQLText.RIGHT_PAREN
                                          };

            string strSql = string.Concat(strField);

            DataSet tblDs = null;
            int iPosition = GetSelectTableFromDB(strSql, out tblDs);
            if (iPosition < 0)
            {
                // The log entry combines the SQL with whatever Globals.strLastErrorMessage holds
                // at this point.
                string strMessage = string.Concat(SQLText.MYSQL_CMD_TITLE, strSql, SQLText.NODATA__MESSAGE, Globals.strLastErrorMessage);
                Log.Error(LogLevel.Error, strMessage, strMessage);
            }
            return iPosition;
        }

        /// <summary>
        /// Matches on table name and index name only. Like HasTable, it returns
        /// GetSelectTableFromDB's position and logs only when that position is negative.
        /// </summary>
        public int HasIndex(string strTable, string strIndexName)
        {
            string[] strField = new string[] { SQLText.SELECT_STAR_FROM, SQLText.MYSQL_STATISTICS, SQLText.SQL_WHERE_LEFT_PAREN, SQLText.SQL_COLUMN_TABLE_NAME, SQLText.EQUALS_SIGN, SQLText.QUOT, 
                                                    strTable, 
                                                    SQLText.QUOT, SQLText.SQL_AND, SQLText.SQL_COLUMN_INDEXNAME, SQLText.EQUALS_SIGN, SQLText.QUOT, strIndexName, SQLText.QUOT, SQLText.RIGHT_PAREN
                                                  };

            string strSql = string.Concat(strField);

            DataSet tblDs = null;
            int iPosition = GetSelectTableFromDB(strSql, out tblDs);
            if (iPosition < 0)
            {
                string strMessage = string.Concat(SQLText.MYSQL_CMD_TITLE, strSql, SQLText.NODATA__MESSAGE, Globals.strLastErrorMessage);
                Log.Error(LogLevel.Error, strMessage, strMessage);
            }
            return iPosition;
        }

        /// <summary>
        /// Creates an index named strIndexName on strTable. The result and error reporting follow
        /// the same pattern as DeleteTableIndex.
        /// </summary>
        public bool AddIndex(string strTable, string strIndexName, string strIndexCols)
        {
            bool bRetVal = false;
            string ERROR_TITLE = SQLText.ERROR_INDEX_ADD_FAILED;

            MySqlConnection conn = GetMySqlConnection();
            if (conn == null)
            {
                Globals.strLastErrorTitle = ERROR_TITLE;
                Globals.strLastErrorMessage = StringUtils.MYSQL_CONNECT_FAILED;
                return bRetVal;
            }

            // strIndexCols is inserted verbatim inside the parentheses, so it may hold one column
            // or a comma-separated list.
            string[] strField = new string[] { SQLText.CREATE_INDEX, strIndexName, SQLText.ON, strTable, SQLText.LEFT_PAREN_SPACE, strIndexCols, SQLText.SPACE_RIGHT_PAREN_SEMI_COLON};

            MySqlCommand cmd = new MySqlCommand(string.Concat(strField), conn);
            try
            {
                cmd.ExecuteNonQuery();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                Globals.strLastErrorTitle = ERROR_TITLE;
                Globals.strLastErrorMessage = string.Format(StringUtils.SQL_INDEX_ADD_FAILED, strIndexName, SQLText.SPACE_DASH, ex.Message);
            }
            finally
            {
                cmd.Dispose();
                conn.Dispose();
            }
            return bRetVal;
        }
    }
}
