using System;
using System.Data;
using MySql.Data.MySqlClient;
using PelvoNo.Constants;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Set by the program that hosts the IPC events: only its DBUtils records them.
        /// </summary>
        public bool IsHostIPC { get; set; }

        /// <summary>
        /// Runs a query on a new connection and returns its rows in ds: the number of rows, or
        /// Globals.intQuery_UNSUCCESSFUL (with strLastErrorMessage set) when it fails.
        /// </summary>
        public int GetSelectTableFromDB(string strSql, out DataSet ds)
        {
            ds = new DataSet();
            try
            {
                using (MySqlConnection conn = GetMySqlConnection())
                {
                    if (conn == null)
                    {
                        return Globals.intQuery_UNSUCCESSFUL;
                    }
                    using (var adapter = new MySqlDataAdapter(strSql, conn))
                    {
                        adapter.Fill(ds);
                    }
                }
                return ds.Tables.Count > 0 ? ds.Tables[0].Rows.Count : 0;
            }
            catch (Exception ex)
            {
                Globals.strLastErrorMessage = StringHelpers.GetExceptionDetailsString(ex);
                return Globals.intQuery_UNSUCCESSFUL;
            }
        }

        /// <summary>
        /// The named column of the query's first row; null when there is no row or the query fails.
        /// </summary>
        public object GetSelectFieldFromDB(string strSql, string strColumn)
        {
            DataSet ds;
            return GetSelectTableFromDB(strSql, out ds) > 0 ? ds.Tables[0].Rows[0][strColumn] : null;
        }

        /// <summary>
        /// Opens a connection (to the server alone when strDBName is empty) and closes it again:
        /// 1 when it opened, 0 when it did not.
        /// </summary>
        public int CloseDB(string strDBName)
        {
            using (MySqlConnection conn = GetMySqlConnection(string.IsNullOrEmpty(strDBName)))
            {
                return conn == null ? 0 : 1;
            }
        }
    
        /// <summary>
        /// Connects the helper when it is not connected; bClose then tells the caller to
        /// disconnect it again when done, and is cleared for a connection that was already open.
        /// </summary>
        private static void EnsureOpen(DBHelper helper, ref bool bClose)
        {
            if (helper.IsConnected)
            {
                bClose = false;
                return;
            }
            bClose = helper.Connect();
        }

        /// <summary>
        /// 1 when the database exists, 2 when it does not, -1 when that can't be checked.
        /// </summary>
        public int VerifyDatabaseExists(string strDBName)
        {
            using (MySqlConnection conn = GetMySqlConnection(true))
            {
                if (conn == null)
                {
                    return -1;
                }
                var cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name", conn);
                cmd.Parameters.AddWithValue("@name", strDBName);
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0 ? 1 : 2;
            }
        }

        /// <summary>
        /// A statement on a database name, as "VERB `name`".
        /// </summary>
        private static string CreateDBCmdEx(string strVerb, string strDBName)
        {
            return strVerb + " `" + strDBName.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Runs a statement on the server (no database selected); the rows it changed. Failures
        /// throw.
        /// </summary>
        private int ExecuteNonQuery(string strSql)
        {
            using (MySqlConnection conn = GetMySqlConnection(true))
            {
                if (conn == null)
                {
                    throw new InvalidOperationException(Globals.strLastErrorMessage);
                }
                return new MySqlCommand(strSql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds a statement from "@cmdType", "@cmdObject", "@cmdOption" and "@cmdData1" parts,
        /// each "@name&lt;sp&gt;value": "type object SET option = data WHERE instUID data data LIMIT data".
        /// </summary>
        private static string CreateDBCmd(string[] strParams)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (string strParam in strParams)
            {
                int iSep = strParam.IndexOf("<sp>", StringComparison.Ordinal);
                parts.Add(iSep < 0 ? strParam : strParam.Substring(iSep + 4));
            }
            return string.Format("{0} {1} SET {2} = {3} WHERE instUID {4} {5} LIMIT {6}", parts.ToArray());
        }

        /// <summary>
        /// The folder of the server's tools (basedir/bin), ending with a separator.
        /// </summary>
        public string GetExePathDbTool()
        {
            return System.IO.Path.Combine(MariaDbBaseDir, "bin") + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Starts a tool; null when it can't be started.
        /// </summary>
        public Utils.ProcessUtil RunExe(string strExe, string strArgs)
        {
            var proc = new Utils.ProcessUtil(strExe, strArgs);
            return proc.Start() ? proc : null;
        }

        public void CloseDBConnection(MySqlConnection conn)
        {
            if (conn != null)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// The number of rows of a table of the current database; Globals.intQuery_UNSUCCESSFUL
        /// when it can't be counted.
        /// </summary>
        public int GetTableRowCount(string strTable)
        {
            object count = ExecuteQuerySingleResult("SELECT COUNT(*) FROM `" + strTable.Replace("`", "``") + "`", 0);
            return count == null ? Globals.intQuery_UNSUCCESSFUL : Convert.ToInt32(count);
        }

        /// <summary>
        /// Whether the current database has the exceptions table, where patient data starts.
        /// </summary>
        public bool ExceptionsDataIsPresent()
        {
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                {
                    return false;
                }
                var cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table", conn);
                cmd.Parameters.AddWithValue("@table", "exceptions");
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }
    }
}
