/*
 * Manages one database connection for the service, to MySQL or SQL Server, and builds commands on
 * it. Callers store the parameters with SetDBConnectionParams. Connect then opens a connection
 * with no schema, and UseDatabase or Reconnect selects the schema with a USE statement quoted for
 * the connected type. CreateCommand closes and reopens the shared connection and reissues USE
 * before each query. CreateSessionCommand keeps the open session, so GetIdentityInsertID can read
 * the id of an earlier insert. The connect, reconnect, select and probe paths catch exceptions,
 * log them through DGlobals.service.DLog and return false.
 */
using System;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;

using System.Text.RegularExpressions;
using System.Data;

using PelvoNo.Logging;
using MomentumIPC;

namespace MomentumDICOMService
{
    public partial class DBHelper
    {
        /// <summary>
        /// Each value is set explicitly. Only MySQL and MSSQL have a case in Connect's switch.
        /// </summary>
        public enum DBType
        {
            MySQL = 1,
            MSSQL = 2,
            // The administration protocol's byte 0.
            SQLITE = 0,
        }

        /// <summary>
        /// Holds the type of the connection last attempted. Connect copies dbType into it, so later
        /// changes to dbType don't reach Escape, quoting or GetIdentityInsertID until the next
        /// Connect.
        /// </summary>
        private DBType _dbType;
        /// <summary>
        /// Shared by every method. Disconnect nulls it, and CreateCommand closes and reopens this
        /// same object.
        /// </summary>
        private DbConnection dbConn;

        /// <summary>
        /// Connect and Reconnect read these public fields, and SetDBConnectionParams writes them
        /// all at once. dbName is never put in a connection string; it is applied by a USE
        /// statement.
        /// </summary>
        public string dbAddress;
        public string dbUserName;
        public string dbPassword;
        public string dbPort;
        public string dbName;
        /// <summary>
        /// The requested type, as opposed to DatabaseType, which changes only when Connect runs.
        /// </summary>
        public DBType dbType;

        /// <summary>
        /// Gets the database type.
        /// </summary>
        /// <value>The type of the database.</value>
        public DBType DatabaseType
        {
            get => _dbType;

            // The setter is private, so only Connect updates the type.
            private set => _dbType = value;
        }

        public DBHelper()
        {
        }

        /// <summary>
        /// Sets the DB connection parameters.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="address">The address.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="port">The port.</param>
        /// <param name="dbname">The dbname.</param>
        public void SetDBConnectionParams(DBType type, string address, string username, string password, string port, string dbname)
        {
            // Only stores the values. Nothing opens until Connect, and an already open connection
            // keeps its old settings.
            dbType = type;
            dbAddress = address;
            dbUserName = username;
            dbPassword = password;
            dbPort = port;
            dbName = dbname;
        }

        /// <summary>
        /// Determines whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected => ((dbConn != null && (ConnectionState.Open == ((DbConnection)dbConn).State)) ? true : false);

        /// <summary>
        /// An open connection is closed first, so each call starts a new session. The result is
        /// true only if State reads Open after Open returns. An exception is logged and yields
        /// false.
        /// </summary>
        public bool Connect()
        {
            bool bRes = false;
            if (IsConnected)
            {
                Disconnect();
            }
            try
            {
                // Set before the switch, so quoting and escaping follow the type being connected
                // even if opening then fails.
                DatabaseType = dbType;
                switch (dbType)
                {
                    case DBType.MySQL:
                        // Neither connection string names a database; the schema is chosen
                        // afterwards by a USE statement. dbPort appears only in the MySQL string.
                        dbConn = new MySqlConnection(string.Format("SERVER={0};PORT={1};UID={2};PASSWORD={3};", dbAddress, dbPort, dbUserName, dbPassword));
                        break;
                    case DBType.MSSQL:
                        dbConn = new SqlConnection(string.Format("Data Source={0};User ID={1};Password={2};", dbAddress, dbUserName, dbPassword));

                        break;
                }

                dbConn.Open();
                bRes = (((dbConn != null && (((DbConnection)dbConn).State == ConnectionState.Open))) ? true : false);

                if (bRes)
                {
                    string dbDetail = string.Format("Successfully connected to Database {0}", dbAddress);
                    // Success is logged at Info level but still tagged DATABASE_ERROR, the event
                    // type that every log call in this class uses.
                    DGlobals.service.DLog(LogLevel.Info, dbDetail, dbDetail, "DBHelper::Connect", DICOMEventType.DATABASE_ERROR, true, null);
                }
                else
                {
                    string dbDetail = "Unable to connect to Database";
                    DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::Connect", DICOMEventType.DATABASE_ERROR, true, null);
                }
            }
            catch (Exception ex)
            {
                // The exception text and any inner exception are joined into one message. Each
                // catch block in the class builds its message the same way.
                string detailLog = Convert.ToString(ex);
                if ((ex.InnerException != null))
                {
                    detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                }
                string dbDetail = string.Format("Error while connecting to Database : {0}", detailLog);
                DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::Connect", DICOMEventType.DATABASE_ERROR, true, ex);
            }
            return bRes;
        }

        /// <summary>
        /// Closes and drops the connection only when it is open. A connection object that exists
        /// but isn't open stays in dbConn.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (IsConnected)
                {
                    dbConn.Close();
                    dbConn = null;
                }
            }
            catch (Exception ex)
            {
                string detailLog = Convert.ToString(ex);
                if (ex.InnerException != null)
                {
                    detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                }
                string dbDetail = string.Format("Error while disconnecting from Database : {0}", detailLog);
                DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::Disconnect", DICOMEventType.DATABASE_ERROR, true, ex);

                try
                {
                    // The reference is cleared even when Close throws, so the next Connect builds
                    // a new connection.
                    dbConn = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is alive.
        /// </summary>
        /// <returns><c>true</c> if this instance is alive; otherwise, <c>false</c>.</returns>
        public bool IsAlive()
        {
            // Any exception from the probe is logged and makes the result false.
            bool isAlive = false;
            try
            {
                // The result is discarded; only whether the statement runs matters. CreateCommand
                // reopens the connection, so the check also exercises reopening.
                int timeLimit = CreateCommand("SELECT 1").ExecuteNonQuery();
                // Reached only when the probe ran without throwing. A failure in CreateCommand's
                // reopen step is logged there, and the probe then runs on the connection as it was
                // left.
                isAlive = true;
            }
            catch (Exception ex)
            {
                string detailLog = Convert.ToString(ex);
                if (ex.InnerException != null)
                {
                    detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                }
                string dbDetail = string.Format("Error while checking alive Database : {0}", detailLog);
                DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::IsAlive", DICOMEventType.DATABASE_ERROR, true, ex);
            }

            return isAlive;
        }

        /// <summary>
        /// Tries nothing and returns false unless both the address and the database name are
        /// non-blank. Otherwise it disconnects, connects, and then selects the stored schema.
        /// </summary>
        public bool Reconnect()
        {
            bool bRes = false;
            if (!string.IsNullOrWhiteSpace(dbAddress) && !string.IsNullOrWhiteSpace(dbName))
            {
                Disconnect();
                try
                {
                    // Re-stores the current values unchanged, since Connect reads its settings
                    // from these fields.
                    SetDBConnectionParams(dbType, dbAddress, dbUserName, dbPassword, dbPort, dbName);
                    bRes = Connect();
                }
                catch (Exception ex)
                {
                    string detailLog = Convert.ToString(ex);
                    if (ex.InnerException != null)
                    {
                        detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                    }
                    string dbDetail = string.Format("Error while reconnecting Database : {0}", detailLog);
                    DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::Reconnect", DICOMEventType.DATABASE_ERROR, true, ex);
                }

                if (bRes)
                {
                    try
                    {
                        // Connect opens without a database, so the schema is selected here, and
                        // this result replaces the Connect result.
                        bRes = UseDatabase(dbName);
                    }
                    catch (Exception ex)
                    {
                        bRes = false;
                        string detailLog = Convert.ToString(ex);
                        if (ex.InnerException != null)
                        {
                            detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                        }
                        string dbDetail = string.Format("Error while reusing Database : {0}", detailLog);
                        DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::Reconnect", DICOMEventType.DATABASE_ERROR, true, ex);
                        // If selecting the schema throws out to this point, the connection is
                        // closed again, so the object isn't left connected without a schema.
                        Disconnect();
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Returns false without doing anything when the connection is already open. True means a
        /// reconnect was needed and succeeded.
        /// </summary>
        public bool CheckConnection()
        {
            bool bRes = false;
            if (!IsConnected)
            {
                string successLog = "No valid DB connection - Reconnecting...";
                DGlobals.service.DLog(LogLevel.Info, successLog, successLog, "DBHelper::CheckConnection", DICOMEventType.DATABASE_ERROR, true, null);
                bRes = Reconnect();
                if (bRes)
                {
                    successLog = "Successfully reconnected to DB";
                    DGlobals.service.DLog(LogLevel.Info, successLog, successLog, "DBHelper::CheckConnection", DICOMEventType.DATABASE_ERROR, true, null);
                }
                else
                {
                    successLog = "Cannot reconnect to DB - Please check DB Connection";
                    DGlobals.service.DLog(LogLevel.Error, successLog, successLog, "DBHelper::CheckConnection", DICOMEventType.DATABASE_ERROR, true, null);
                }
            }
            return bRes;
        }

        /// <summary>
        /// ExecuteNonQuery reports -1 or 0 for a statement that changes no rows, so any count below
        /// 1 counts as success. For example, -1 gives true. dbName is updated as soon as the
        /// statement runs.
        /// </summary>
        public bool UseDatabase(string dbname)
        {
            bool bRes = false;
            try
            {
                // Uses the existing dbConn directly. Any exception, including one from a missing
                // connection, is logged and gives false.
                var dbCom = dbConn.CreateCommand();
                dbCom.CommandText = "USE " + QuoteDatabaseName(dbname);
                int nRes = dbCom.ExecuteNonQuery();
                dbName = dbname;

                bRes = (nRes < 1 ? true : false);
            }
            catch (Exception ex)
            {
                string detailLog = Convert.ToString(ex);
                if (ex.InnerException != null)
                {
                    detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                }
                string dbDetail = string.Format("Error using Database : {0}", detailLog);
                DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::UseDatabase", DICOMEventType.DATABASE_ERROR, true, ex);
            }

            return bRes;
        }

        /// <summary>
        /// Each call closes and reopens the shared connection, then reissues USE for dbName. Every
        /// command therefore starts in a fresh session on the stored schema, and session values
        /// such as the last insert id are lost. Errors in this step are only logged, and the
        /// command is built anyway.
        /// </summary>
        public DbCommand CreateCommand(string query)
        {
            try
            {
                if (IsConnected)
                {
                    dbConn.Close();
                }

                dbConn.Open();
                var dbCom = dbConn.CreateCommand();
                dbCom.CommandText = "USE " + QuoteDatabaseName(dbName);
                int nRes = dbCom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string detailLog = Convert.ToString(ex);
                if (ex.InnerException != null)
                {
                    detailLog += "\nInner Exception: " + Convert.ToString(ex.InnerException);
                }
                string dbDetail = string.Format("Error creating Command with Database : {0}", detailLog);
                DGlobals.service.DLog(LogLevel.Error, dbDetail, dbDetail, "DBHelper::CreateCommand", DICOMEventType.DATABASE_ERROR, true, ex);
            }

            // Built on the connection as reopened above; the caller executes it.
            return CreateSessionCommand(query);
        }

        /// <summary>
        /// The branch is chosen by _dbType, the type last connected, not by dbType.
        /// </summary>
        public string Escape(string str)
        {
            if (_dbType == DBType.MSSQL)
            {
                // Single quotes are doubled for use inside a quoted literal. A null input throws.
                return str.Replace("'", "''");
            }
            else if (_dbType == DBType.MySQL)
            {
                // Quotes are doubled, so "50%_a'b" becomes "50%_a''b" before Regex.Escape runs.
                return Regex.Escape(str.Replace("'", "''"));
            }
            else
            {
                // Any other type, SQLITE included, gets Regex.Escape alone, with no quote
                // doubling.
                return Regex.Escape(str);
            }
        }

        /// <summary>
        /// Starts at 0, so a type other than MySQL or MSSQL returns 0 without running a query.
        /// </summary>
        public Int64 GetIdentityInsertID()
        {
            object result = Convert.ToInt64(0);
            if (_dbType == DBType.MySQL)
            {
                // Built on the open connection, not through CreateCommand, which would reopen it,
                // so this reads the last id of the session of an earlier insert.
                result = CreateSessionCommand("SELECT LAST_INSERT_ID()").ExecuteScalar();
            }
            else if (_dbType == DBType.MSSQL)
            {
                // The same holds for the last identity of the current session.
                result = CreateSessionCommand("SELECT @@IDENTITY").ExecuteScalar();
            }

            // The provider may return a different numeric type; SQL Server returns @@IDENTITY as a
            // decimal. This conversion brings it to Int64.
            return Convert.ToInt64(result);
        }

        /// <summary>
        /// Builds a command on the current connection without reopening it, so session state is kept.
        /// </summary>
        private DbCommand CreateSessionCommand(string query)
        {
            // It neither opens nor checks dbConn, so the caller relies on the session already
            // being open.
            var dbCommand = dbConn.CreateCommand();
            dbCommand.CommandText = query;
            return dbCommand;
        }

        /// <summary>
        /// Wraps the name as an identifier for USE: brackets for SQL Server, backticks for any
        /// other type. Each closing delimiter inside is doubled so the name can't end the quoting
        /// early. For example, my]db becomes [my]]db] on MSSQL, and a`b becomes `a``b` otherwise.
        /// </summary>
        private string QuoteDatabaseName(string name)
        {
            // A null name is treated as an empty name, so no exception is thrown here.
            string value = name ?? string.Empty;
            // Uses DatabaseType, which Connect sets, so the quoting style matches the connection
            // attempted last.
            if (DatabaseType == DBType.MSSQL)
            {
                return "[" + value.Replace("]", "]]") + "]";
            }
            return "`" + value.Replace("`", "``") + "`";
        }
    }
}
