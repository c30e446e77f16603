/*
 * Stores the connection settings for one MySQL or MariaDB server, builds connection strings from
 * them, opens connections, and records the server version and directories. SetConnectInfo has to
 * come first. It stores the settings, passes them to the helper and then runs version detection,
 * which is the only code that fills the version properties. GetMySqlConnection, IsDbExisting and
 * TestDBConn all read those stored settings. They report failures through a status code or a bool
 * and write the details to the global last-error title and message fields.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Helper that receives the same connection parameters in SetConnectInfo before any version
        /// query runs.
        /// </summary>
        private readonly DBHelper dbHelper = new DBHelper();

        /// <summary>
        /// Connection settings stay empty until SetConnectInfo runs, and both connection-string
        /// builders read them directly.
        /// </summary>
        private string host = string.Empty;
        private string databaseName = string.Empty;
        private string userId = string.Empty;
        private string password = string.Empty;
        private string port = Constants.Globals.DEFAULT_MYSQL_PORT;

        /// <summary>
        /// Public paths that only the two-argument constructor sets; nothing else in this class
        /// reads them.
        /// </summary>
        public string PathToImages = string.Empty;
        public string ActivityLogPath = string.Empty;

        #region Public Properties
        /// <summary>
        /// Version fields keep their defaults of empty, 0 and false until DetectServerVersion
        /// assigns them through the private setters.
        /// </summary>
        private string mySqlVersionString = string.Empty;
        public string MySqlVersionString
        {
            get { return mySqlVersionString; }
            private set { mySqlVersionString = value; }
        }

        private int mySqlVersionMajor = 0;
        public int MySqlVersionMajor
        {
            get { return mySqlVersionMajor; }
            private set { mySqlVersionMajor = value; }
        }

        private int mySqlVersionMinor = 0;
        public int MySqlVersionMinor
        {
            get { return mySqlVersionMinor; }
            private set { mySqlVersionMinor = value; }
        }

        private int mySqlVersionPatch = 0;
        public int MySqlVersionPatch
        {
            get { return mySqlVersionPatch; }
            private set { mySqlVersionPatch = value; }
        }

        /// <summary>
        /// These flags are only ever set to true here. A second detection run against an older
        /// server leaves an earlier true value in place.
        /// </summary>
        private bool isMySql56OrLater;
        public bool IsMySql56OrLater
        {
            get { return isMySql56OrLater; }
            private set { isMySql56OrLater = value; }
        }

        private bool isMySql57OrLater;
        public bool IsMySql57OrLater
        {
            get { return isMySql57OrLater; }
            private set { isMySql57OrLater = value; }
        }

        private bool isMariaDb10pt2OrLater;
        public bool IsMariaDb10pt2OrLater
        {
            get { return isMariaDb10pt2OrLater; }
            private set { isMariaDb10pt2OrLater = value; }
        }

        /// <summary>
        /// Filled only for servers with major version 10 or above; otherwise empty.
        /// </summary>
        private string mariaDbBaseDir = string.Empty;
        public string MariaDbBaseDir
        {
            get { return mariaDbBaseDir; }
            private set { mariaDbBaseDir = value; }
        }

        private string mariaDbDataDir = string.Empty;
        public string MariaDbDataDir
        {
            get { return mariaDbDataDir; }
            private set { mariaDbDataDir = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Relies on the field initializers, so both paths stay empty.
        /// </summary>
        public DBUtils() { }

        /// <summary>
        /// Repeats the field initializer values, then stores the two paths. The earlier empty
        /// assignments to the paths are overwritten by the last two lines.
        /// </summary>
        public DBUtils(string PathToImages, string ActivityLogPath)
        {
            dbHelper = new DBHelper();

            host = string.Empty;
            databaseName = string.Empty;
            userId = string.Empty;
            password = string.Empty;
            port = Constants.Globals.DEFAULT_MYSQL_PORT;

            this.PathToImages = string.Empty;
            this.ActivityLogPath = string.Empty;

            mySqlVersionString = string.Empty;
            mySqlVersionMajor = 0;
            mySqlVersionMinor = 0;
            mySqlVersionPatch = 0;

            mariaDbBaseDir = string.Empty;
            mariaDbDataDir = string.Empty;

            this.PathToImages = PathToImages;
            this.ActivityLogPath = ActivityLogPath;
        }
        #endregion

        #region DB connection check functions
        /// <summary>
        /// The order matters because detection queries the server, so the helper must hold the new
        /// parameters first. A false result means the version was unreadable or unsupported, but
        /// the settings and the global database name remain stored anyway.
        /// </summary>
        public bool SetConnectInfo(string inHost, string inName, string inUser, string inPass, string inPort)
        {
            host = inHost;
            databaseName = inName;
            userId = inUser;
            password = inPass;
            port = inPort;
            Constants.Globals.gMainDBName = inName;

            dbHelper.setDBConnectionParams(DBHelper.DBType.MySQL, host, userId, password, port, databaseName);

            return DetectServerVersion();
        }

        /// <summary>
        /// Key constants and values are joined with no separator added here, so the constants must
        /// supply any delimiters. The final element is the timeout key on its own, with no value
        /// from this class after it.
        /// </summary>
        public string GetDBConnString()
        {
            string[] KeyValues = new string[11];
            KeyValues[0] = Constants.MySQLTables.COL_SERVER;
            KeyValues[1] = host;

            KeyValues[2] = Constants.MySQLTables.COL_PORT;
            KeyValues[3] = port;

            KeyValues[4] = Constants.MySQLTables.COL_DATABASE;
            KeyValues[5] = databaseName;

            KeyValues[6] = Constants.MySQLTables.COL_UID;
            KeyValues[7] = userId;

            KeyValues[8] = Constants.MySQLTables.COL_PWD;
            KeyValues[9] = password;

            KeyValues[10] = Constants.MySQLTables.COL_DEFAULT_COMMAND_TIMEOUT;
            return string.Concat(KeyValues);
        }
        #endregion

        #region DB property getters
        /// <summary>
        /// Retrieves current connection string, without the database specified in config
        /// </summary>
        /// <returns>Connection string</returns>
        public string GetDbExistingConnString()
        {
            // Same layout as GetDBConnString but without the database pair, 9 elements instead of
            // 11, so a connection can open when the configured database does not exist.
            string[] KeyValues = new string[9];
            KeyValues[0] = Constants.MySQLTables.COL_SERVER;
            KeyValues[1] = host;

            KeyValues[2] = Constants.MySQLTables.COL_PORT;
            KeyValues[3] = port;

            KeyValues[4] = Constants.MySQLTables.COL_UID;
            KeyValues[5] = userId;

            KeyValues[6] = Constants.MySQLTables.COL_PWD;
            KeyValues[7] = password;

            KeyValues[8] = Constants.MySQLTables.COL_DEFAULT_COMMAND_TIMEOUT;
            return string.Concat(KeyValues);
        }

        /// <summary>
        /// Used to check for an existing database
        /// </summary>
        /// <param name="inp_strDBName">An arguement of a database name, if wanting to check for a db other than that in the config file. default is empty.</param>
        /// <returns>The result of the query, including an error code.</returns>
        public int IsDbExisting(string inp_strDBName = "")
        {
            // A null or empty argument falls back to the configured database name.
            string dbName = databaseName;

            if (!string.IsNullOrEmpty(inp_strDBName))
            {
                dbName = inp_strDBName;
            }

            // The name is escaped with MySqlHelper.EscapeString before it goes inside the single
            // quotes. The query returns one row whose dbExists column is 1 or 0.
            string sDbCheck = "SELECT EXISTS(SELECT 1 FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '" + MySqlHelper.EscapeString(dbName) + "')  AS dbExists";
            DataSet dbExists;
            int errorCode = GetSelectTableFromDB(sDbCheck, out dbExists);

            // The method returns the query status code, not the 0/1 existence value, which stays
            // unused in the DataSet. Only a failed query is logged.
            if (errorCode == Constants.Globals.intQuery_UNSUCCESSFUL)
            {
                var strMessage = StringHelpers.CreateMultiPartString("DBUtils.IsDbExisting", sDbCheck, "SELECT Error", Constants.Globals.strLastErrorMessage);
                Logging.Log.Error(Logging.LogLevel.Info, strMessage, strMessage);
            }

            return errorCode;
        }

        public string GetMySqlVersion()
        {
            // Tries the MySQL version query first and runs the MariaDB query only when that gives
            // null or DBNull. If both fail, strVer_UnknownDb is returned.
            string sVer = Constants.Globals.strVer_UnknownDb;
            string sqlString = Constants.MySQLTables.sVersionString;
            object objTempRow = GetSelectFieldFromDB(sqlString, Constants.MySQLTables.COL_DBVERSION);

            if (!((objTempRow is null) || (objTempRow is DBNull)))
            {
                sVer = Convert.ToString(objTempRow);
            }
            else
            {
                sqlString = Constants.MySQLTables.sMDBVersionString;
                objTempRow = GetSelectFieldFromDB(sqlString, Constants.MySQLTables.COL_MDBVERSION);

                if (!((objTempRow is null) || (objTempRow is DBNull)))
                {
                    sVer = Convert.ToString(objTempRow);
                }
            }
            return sVer;

        }
        #endregion

        /// <summary>
        /// Performs a check on database, and returns T/F
        /// </summary>
        /// <returns>Result of connection check - T/F</returns>
        public bool TestDBConn()
        {
            // Starts true, and every failure branch sets it false and writes a message to the
            // global last-error field.
            bool isConnected = true;
            try
            {
                // A positive result from CloseDB("") counts as the connection step succeeding;
                // zero or negative reports that the connection did not open.
                if (CloseDB("") > 0)
                {
                    // Check the DB exists
                    if (IsDbExisting("mysql") < 0)
                    {
                        isConnected = false;
                        Constants.Globals.strLastErrorMessage = Constants.DBStrings.strError_IncorrectCredentials;
                    }
                }
                else
                {
                    isConnected = false;
                    Constants.Globals.strLastErrorMessage = Constants.DBStrings.strError_ConnectionDidNotOpen;
                }
            }
            catch (Exception exSqlConn)
            {
                isConnected = false;
                Constants.Globals.strLastErrorMessage = StringHelpers.GetExceptionDetailsString(exSqlConn);
            }
            return isConnected;
        }

        /// <summary>
        /// Reads the server version and sets the version properties
        /// </summary>
        /// <returns>True if the server version is a supported one</returns>
        private bool DetectServerVersion()
        {
            // Traces: "10.4.12-MariaDB" splits into 10, 4 and "12-MariaDB", the patch is cut at
            // '-' to 12, and the MariaDB branch runs. "5.7.31" sets both MySQL flags, "8.0.21"
            // also sets both, while "4.1.22" and "5.7" return false.
            bool isKnownVersion = true;
            string sVer = GetMySqlVersion();

            if (string.IsNullOrEmpty(sVer))
            {
                isKnownVersion = false;
            }
            else if (sVer.Contains("."))
            {
                string[] strVersionParse = sVer.Split(new char[] { '.' });

                if (strVersionParse != null)
                {
                    if (strVersionParse.Length >= 3)
                    {
                        // Stored before the major-version check, so a rejected version such as 4.x
                        // still keeps its string while the numeric properties stay 0.
                        MySqlVersionString = sVer;
                        // Convert.ToInt32 throws FormatException on a non-numeric segment. Nothing
                        // here catches it, so it propagates out of SetConnectInfo.
                        int major = Convert.ToInt32(strVersionParse[0]);
                        int minor = Convert.ToInt32(strVersionParse[1]);
                        string strPatch = strVersionParse[2];
                        // Removes a suffix after '-' so that, for example, "31-log" parses as 31.
                        if (strPatch.Contains('-'))
                        {
                            strPatch = strPatch.Substring(0, strPatch.IndexOf('-'));
                        }
                        int patch = Convert.ToInt32(strPatch);

                        // Any major of 10 or more is handled as MariaDB, and the MySQL 5.6/5.7
                        // flags stay untouched in this branch.
                        if (major >= 10)
                        {
                            // MariaDB
                            MySqlVersionMajor = major;
                            MySqlVersionMinor = minor;
                            MySqlVersionPatch = patch;
                            IsMariaDb10pt2OrLater = true;
                            // The flag must be set before these calls, because both loaders return
                            // empty directories when it is false.
                            LoadMariaDbBaseDir();
                            LoadMariaDbDataDir();
                        }
                        else if (major >= 5)
                        {
                            MySqlVersionMajor = major;
                            MySqlVersionMinor = minor;
                            MySqlVersionPatch = patch;

                            // For major 5, the minor number decides: 5.5 sets neither flag, 5.6
                            // sets only the first, 5.7 and later set both. Majors 6 to 9 set both.
                            if (major == 5)
                            {
                                if (minor >= 6)
                                {
                                    IsMySql56OrLater = true;
                                }
                                if (minor >= 7)
                                {
                                    IsMySql57OrLater = true;
                                }
                            }
                            else
                            {
                                IsMySql56OrLater = true;
                                IsMySql57OrLater = true;
                            }
                        }
                        else
                        {
                            isKnownVersion = false;
                        }
                    }
                    else
                    {
                        isKnownVersion = false;
                    }
                }
                else
                {
                    isKnownVersion = false;
                }
            }
            else
            {
                isKnownVersion = false;
            }
            return isKnownVersion;
        }

        private void LoadMariaDbBaseDir()
        {
            if (IsMariaDb10pt2OrLater)
            {
                // SHOW VARIABLES yields a row with the variable name and its value. A null field
                // result becomes an empty string.
                string strBaseDirSql = "SHOW VARIABLES WHERE Variable_name = '" + Constants.MariaDBStrings.COL_BASEDIR + "';";
                object objBaseDir = ExecuteQuerySingleResult(strBaseDirSql, 1);
                MariaDbBaseDir = StringHelpers.GetStringFromDbField(objBaseDir, true) ?? string.Empty;
                return;
            }
            // Clears the directory when the server is not treated as MariaDB.
            MariaDbBaseDir = string.Empty;
        }

        private void LoadMariaDbDataDir()
        {
            if (IsMariaDb10pt2OrLater)
            {
                // Same query pattern as the base directory, using the data directory variable
                // name.
                string strDataDirSql = "SHOW VARIABLES WHERE Variable_name = '" + Constants.MariaDBStrings.COL_DATADIR + "';";
                object objDataDir = ExecuteQuerySingleResult(strDataDirSql, 1);
                MariaDbDataDir = StringHelpers.GetStringFromDbField(objDataDir, true) ?? string.Empty;
                return;
            }
            MariaDbDataDir = string.Empty;
        }

        /// <summary>
        /// Opens a connection to the server, falling back to a connection without a database name
        /// </summary>
        /// <param name="bDBExistingString">Use the connection string without the database name</param>
        /// <returns>The open connection, or null</returns>
        public MySqlConnection GetMySqlConnection(bool bDBExistingString = false)
        {
            // Stays null if construction throws, so the cleanup below checks for null first.
            MySqlConnection conn = null;
            string connString;
            if (bDBExistingString)
            {
                connString = GetDbExistingConnString();
            }
            else
            {
                connString = GetDBConnString();
            }

            bool isOpen = true;
            try
            {
                conn = new MySqlConnection(connString);
                conn.Open();
            }
            catch (Exception exConn)
            {
                isOpen = false;
                Constants.Globals.strLastErrorTitle = "Database Connection Error";
                Constants.Globals.strLastErrorMessage = "Could not open the database connection: " + StringHelpers.GetExceptionDetailsString(exConn);
            }

            // The fallback runs only when the full string was requested and failed. A caller
            // asking for the string without a database gets one attempt. A second failure
            // overwrites the first error message.
            if (!isOpen && !bDBExistingString)
            {
                isOpen = true;
                try
                {
                    connString = GetDbExistingConnString();
                    conn = new MySqlConnection(connString);
                    conn.Open();
                }
                catch (Exception exConn)
                {
                    isOpen = false;
                    Constants.Globals.strLastErrorTitle = "Database Connection Error";
                    Constants.Globals.strLastErrorMessage = "Could not open the database connection: " + StringHelpers.GetExceptionDetailsString(exConn);
                }
            }

            // On failure the object may exist but not be open, so it is closed and dropped. The
            // caller receives null and reads the global error fields.
            if (!isOpen)
            {
                if (conn != null)
                {
                    conn.Close();
                }
                conn = null;
            }
            return conn;
        }
    }
}
