namespace PelvoNo.Constants
{
    /// <summary>
    /// The parts of a MySQL connection string, and the queries that read the server version.
    /// </summary>
    public static class MySQLTables
    {
        public const string
            COL_SERVER = "server=",
            COL_PORT = ";port=",
            COL_DATABASE = ";database=",
            COL_UID = ";uid=",
            COL_PWD = ";pwd=",
            COL_DEFAULT_COMMAND_TIMEOUT = ";default command timeout=120";

        public const string
            COL_DBVERSION = "DBVersion",
            sVersionString = "SELECT VERSION() AS DBVersion",
            COL_MDBVERSION = "MDBVersion",
            sMDBVersionString = "SELECT @@version AS MDBVersion";
    }

    /// <summary>
    /// The server variables of MariaDB's folders.
    /// </summary>
    public static class MariaDBStrings
    {
        public const string COL_BASEDIR = "basedir", COL_DATADIR = "datadir";
    }

    public static class DBStrings
    {
        public const string
            strError_IncorrectCredentials = "The database user name or password is incorrect.",
            strError_ConnectionDidNotOpen = "The connection to the database server did not open.";
    }
}

namespace PelvoNo.Database
{
    /// <summary>
    /// The timestamps that start the lines of a MySQL or MariaDB error log: "2024-02-13T18:43:15.723429"
    /// (MySQL 5.6 and later, MariaDB 10.2 and later) or "240213 18:43:15" (older servers).
    /// </summary>
    public static class MySqlLogFormats
    {
        public static class Ver56Plus
        {
            public const int ToDateMinLength = 19, ToDateLength = 26;
        }

        public static class Default
        {
            public const int ToDateMinLength = 15, ToDateLength = 15;
        }
    }
}
