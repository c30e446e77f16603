using System;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace MomentumDICOMService
{
    public partial class DBHelper
    {
        /// <summary>
        /// Whether setupMySQLConnection left a connection that holds the database.
        /// </summary>
        public bool islocked { get; private set; }

        /// <summary>
        /// The MySQL connection string of the current parameters, without a database.
        /// </summary>
        public string ConnectionString => string.Format("SERVER={0};PORT={1};UID={2};PASSWORD={3};", dbAddress, dbPort, dbUserName, dbPassword);

        /// <summary>
        /// Whether the connection has what it needs: an address and a database name.
        /// </summary>
        public bool isConfigurationSet()
        {
            return !string.IsNullOrWhiteSpace(dbAddress) && !string.IsNullOrWhiteSpace(dbName);
        }

        /// <summary>
        /// Connects with these parameters and selects the database.
        /// </summary>
        public void setupMySQLConnection(DBType type, string address, string username, string password, string port, string dbname)
        {
            SetDBConnectionParams(type, address, username, password, port, dbname);
            islocked = Reconnect();
        }

        /// <summary>
        /// Connects with the server, user and password of a MySQL connection string and selects the
        /// database.
        /// </summary>
        public void setupMySQLConnection(string connectionString, string dbname)
        {
            var builder = new MySqlConnectionStringBuilder(connectionString);
            setupMySQLConnection(DBType.MySQL, builder.Server, builder.UserID, builder.Password, builder.Port.ToString(), dbname);
        }

        /// <summary>
        /// A command whose values go as parameters @p0, @p1, … in their order.
        /// </summary>
        public DbCommand CreateCommand(string query, params object[] values)
        {
            DbCommand command = CreateCommand(query);
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// The text escaped for a quoted SQL literal, as MySQL escapes it.
        /// </summary>
        public string EscapeString(string value)
        {
            return MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// The text as a quoted, escaped SQL literal.
        /// </summary>
        public string EncodeString(string value)
        {
            return "'" + EscapeString(value) + "'";
        }

        public string SetString(string value)
        {
            return EncodeString(value);
        }

        /// <summary>
        /// True when the database exists; throws when it does not (or can't be checked).
        /// </summary>
        public bool DatabaseExists(string name)
        {
            if (Convert.ToInt32(CreateCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0", name).ExecuteScalar()) == 0)
            {
                throw new InvalidOperationException("The database " + name + " does not exist.");
            }
            return true;
        }

        /// <summary>
        /// The database server's time, through the service's connection.
        /// </summary>
        public static DateTime FetchServerTime()
        {
            return Convert.ToDateTime(DGlobals.service.dbBack.CreateCommand("SELECT NOW()").ExecuteScalar());
        }
    }
}
