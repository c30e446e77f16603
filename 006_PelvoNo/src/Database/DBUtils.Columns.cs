/*
 * Reads and changes column definitions of MySQL tables for the partial DBUtils class. The two
 * lookups query INFORMATION_SCHEMA.COLUMNS by table and column name. The three change methods run
 * ALTER TABLE statements. Each method except HasColumn gets its own connection from
 * GetMySqlConnection and closes it with CloseDBConnection in a finally block. HasColumn delegates
 * to GetSelectTableFromDB instead. The change methods report failure by returning false and
 * filling Globals.strLastErrorTitle and Globals.strLastErrorMessage, so callers read those after a
 * false result.
 */
using System;
using System.Data;
using PelvoNo.Constants;
using PelvoNo.Logging;
using PelvoNo.Utils;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {

        /// <summary>
        /// Returns true only when the first matching row's IS_NULLABLE text is exactly "YES". Every
        /// other case returns false and sets no Globals error text: no connection, a failed query,
        /// no row, or no such result column. So false cannot be told apart from a failure.
        /// </summary>
        public bool IsColumnNullable(string strTable, string strColumn)
        {
            bool blnIsNullable = false;
            bool blnSuccess = true;

            // The connection is taken before the try so the outer finally runs CloseDBConnection
            // on every path, including the early return on a null connection.
            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null) return blnIsNullable;

                // Null names become empty strings and are escaped so a quote inside them cannot
                // end the literal. The first argument is matched against TABLE_NAME and the
                // second against COLUMN_NAME.
                string[] strSQLVals =
                {
                        "SELECT IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=", "'", MySqlHelper.EscapeString(strTable ?? String.Empty),
                        "'", " AND COLUMN_NAME='", MySqlHelper.EscapeString(strColumn ?? String.Empty), "'"
                    };
                string strQuery = String.Concat(strSQLVals);

                // Assigned here so the variable has a value after the inner try even if the
                // adapter throws; Fill then uses the fresh set created inside.
                DataSet dsResult = new DataSet();
                try
                {
                    using (MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(strQuery, conn))
                    {
                        dsResult = new DataSet();
                        sqlAdapter.Fill(dsResult);
                    }
                }
                catch (Exception)
                {
                    // The exception is dropped; nothing is logged and the result stays false.
                    blnSuccess = false;
                }

                if (blnSuccess)
                {
                    // An unknown table or column gives zero rows, so a call like ("orders",
                    // "missing") ends here with false.
                    if (dsResult.Tables.Count > 0)
                    {
                        if (dsResult.Tables[0].Rows.Count > 0)
                        {
                            if (dsResult.Tables[0].Columns.Contains("IS_NULLABLE"))
                            {
                                int iColumn = dsResult.Tables[0].Columns.IndexOf("IS_NULLABLE");
                                // Only the first row is read, so if several schemas hold a table
                                // with this name, whichever row the server returns first decides
                                // the answer.
                                string strIsNullable = dsResult.Tables[0].Rows[0][iColumn].ToString();
                                blnIsNullable = (strIsNullable == "YES");
                            }
                        }
                    }
                }
            }
            finally
            {
                CloseDBConnection(conn);
            }

            return blnIsNullable;
        }

        /// <summary>
        /// Hands the escaped lookup to GetSelectTableFromDB and returns its integer unchanged; the
        /// filled DataSet is not used.
        /// </summary>
        public int HasColumn(string strTable, string strColumn)
        {
            string[] strSQLVals =
            {
                "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=", "'", MySqlHelper.EscapeString(strTable ?? String.Empty),
                "'", " AND COLUMN_NAME='", MySqlHelper.EscapeString(strColumn ?? String.Empty), "'"
            };
            string strQuery = string.Concat(strSQLVals);

            DataSet dsResult;
            int iResult = GetSelectTableFromDB(strQuery, out dsResult);

            // A result of -1 is logged together with the query text and the last error message
            // that GetSelectTableFromDB left in Globals.
            if (iResult == -1)
            {
                String strLogMessage = String.Concat("DBUtils.HasColumn() --> ",
                    strQuery, " Error = ", Globals.strLastErrorMessage);
                Log.Error(LogLevel.Error, strLogMessage, strLogMessage);
            }

            return iResult;
        }

        /// <summary>
        /// Builds the statement by plain concatenation, so table, column, type and anchor are
        /// inserted exactly as passed and must already be valid SQL text. For example ("users",
        /// "age", "INT", "name") gives "ALTER TABLE users ADD age INT AFTER name;".
        /// </summary>
        public bool AddColumn(string strTable, string strColumn,
            string strDataType, string strInsertAfterColumn)
        {
            bool blnResult = false;
            string strError = "DBUtils.AddColumn() --> Error";

            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = strError;
                    Globals.strLastErrorMessage = "Could not Connect To Database.";
                    return blnResult;
                }

                string[] strSQLVals =
                {
                    "ALTER TABLE ", strTable,
                    " ADD ", strColumn, " ", strDataType
                };
                String strAddColumnStmt = string.Concat(strSQLVals);

                // With a null or empty anchor the AFTER clause is left out and MySQL places the
                // new column last.
                if (!String.IsNullOrEmpty(strInsertAfterColumn))
                {
                    strAddColumnStmt = strAddColumnStmt + " AFTER " + strInsertAfterColumn;
                }

                strAddColumnStmt = strAddColumnStmt + ";";

                MySqlCommand addColumnCommand = new MySqlCommand(strAddColumnStmt, conn);

                try
                {
                    addColumnCommand.ExecuteNonQuery();
                    blnResult = true;
                }
                catch (Exception e)
                {
                    Globals.strLastErrorTitle = strError;
                    Globals.strLastErrorMessage = "" +
                        "UPDATE SQL Query: " + strColumn + " in DBUtils.AddColumn()" +
                        " raised an exception. Error: " + e.Message;
                }
                finally
                {
                    // The command is disposed here; the outer finally then closes the connection.
                    if (addColumnCommand != null) addColumnCommand.Dispose();
                }

            }
            finally
            {
                CloseDBConnection(conn);
            }

            return blnResult;
        }


        /// <summary>
        /// Runs "ALTER TABLE t MODIFY c type" with no trailing semicolon. strType is the whole new
        /// definition, so ("users", "age", "BIGINT NOT NULL") keeps the name and replaces the
        /// definition. MySQL drops any attribute the new definition does not restate.
        /// </summary>
        public bool ModifyColumn(string strTable, string strColumn, string strType)
        {
            bool blnResult = false;
            string strError = "DBUtils.ModifyColumn() --> Error";

            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = strError;
                    Globals.strLastErrorMessage = "Could not Connect To Database.";
                    return blnResult;
                }

                string[] strSQLVals =
                {
                        "ALTER TABLE ", strTable, " MODIFY ", strColumn, " ", strType
                    };
                String strAlterColumnStmt = String.Concat(strSQLVals);

                MySqlCommand alterColumnCommand = new MySqlCommand(strAlterColumnStmt, conn);

                try
                {
                    alterColumnCommand.ExecuteNonQuery();
                    blnResult = true;
                }
                catch (Exception e)
                {
                    Globals.strLastErrorTitle = strError;
                    // The message names the column and the requested type so a failed change can
                    // be traced from Globals alone.
                    Globals.strLastErrorMessage =
                        "" +
                        "ALTER TABLE SQL Query in DBUtils.ModifyColumn(): " + strColumn + " " + strType +
                        " raised an exception. Error: " + e.Message;
                }
                finally
                {
                    if (alterColumnCommand != null) alterColumnCommand.Dispose();

                }
            }
            finally
            {
                CloseDBConnection(conn);
            }

            return blnResult;
        }


        /// <summary>
        /// Uses CHANGE with the same old and new name, so nothing is renamed and only the type is
        /// reset. For example ("users", "name", 100) gives "ALTER TABLE users CHANGE name name
        /// NVARCHAR(100);".
        /// </summary>
        public bool AlterColumnSize(string strTable, string strColumn, int iNewSize)
        {
            bool blnResult = false;
            string strError = "DBUtils.AlterColumnSize() --> Error";

            MySqlConnection conn = GetMySqlConnection();
            try
            {
                if (conn == null)
                {
                    Globals.strLastErrorTitle = strError;
                    Globals.strLastErrorMessage = "Could not Connect To Database.";
                    return blnResult;
                }

                // The new type is always NVARCHAR of the given length, whatever the column held
                // before, and other column attributes are not restated.
                string[] strSQLVals =
                {
                    "ALTER TABLE ", strTable,
                    " CHANGE ", strColumn, " ", strColumn,
                    " NVARCHAR(",iNewSize.ToString(), ");"
                };

                string strAlterColumnStmt = String.Concat(strSQLVals);

                MySqlCommand alterColumnCommand = new MySqlCommand(strAlterColumnStmt, conn);

                try
                {
                    alterColumnCommand.ExecuteNonQuery();
                    blnResult = true;
                }
                catch (Exception e)
                {
                    Globals.strLastErrorTitle = strError;
                    Globals.strLastErrorMessage =
                        "" +
                        "ALTER TABLE SQL Query in DBUtils.AlterColumnSize(): " + strColumn + " " + iNewSize.ToString() +
                        " raised an exception. Error: " +
                        e.Message;
                }
                finally
                {
                    if (alterColumnCommand != null) alterColumnCommand.Dispose();
                }
            }
            finally
            {
                // Runs after the command has been disposed, on the success, failure and
                // early-return paths alike.
                CloseDBConnection(conn);
            }

            return blnResult;
        }
    }
}
