/*
 * Keeps one ADO.NET connection to a MySQL or SQL Server database and builds commands on it.
 * Callers store the address, credentials, port and database name with setDBConnectionParams and
 * then call Connect; Reconnect later reuses those stored fields. CreateCommand closes and reopens
 * the connection and issues a USE for the stored database name before it returns a command, while
 * CreateSessionCommand reuses the open connection so values tied to the session survive. IsAlive,
 * Reconnect and CheckConnection together form a probe-and-recover path, and many failures are
 * logged and returned as false rather than thrown.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
namespace PelvoNo.Database
{
	public partial class DBHelper
	{
		/// <summary>
		/// Connect switches on these values; a dbType that matches neither case builds no new
		/// connection, so Open runs on whatever object is already held, and a null one is logged as
		/// a failed connect.
		/// </summary>
		public enum DBType { MySQL = 1, MSSQL = 2 }

		/// <summary>
		/// Copied from the public dbType only inside Connect, so Escape, QuoteIdentifier and the
		/// identity query follow the type of the last connect, not a later change to dbType.
		/// </summary>
		DBType databaseType;
		DbConnection connection;

		/// <summary>
		/// Set by setDBConnectionParams and read by Connect and Reconnect; dbName is also changed
		/// by UseDatabase and is the name CreateCommand switches to.
		/// </summary>
		public DBType dbType;
		public string dbAddress;
		public string dbUserName;
		public string dbPassword;
		public string dbPort;
		public string dbName;

		public DBType DatabaseType
		{
			get { return databaseType; }
			private set { databaseType = value; }
		}

		public bool IsConnected
		{
			get
			{
				if (connection != null) {
					// Connecting, Broken and Closed all count as not connected.
					return connection.State == ConnectionState.Open;
				}

				return false;
			}
		}

		public DBHelper()
		{
		}

		/// <summary>
		/// True while the connection is still being opened.
		/// </summary>
		public bool IsConnecting
		{
			get { return connection != null && connection.State == ConnectionState.Connecting; }
		}

		/// <summary>
		/// Writes the server, database and state of the connection to the library's trace log.
		/// </summary>
		public void AddConnectionPoolDebugDataToLog()
		{
			string msg = String.Format("DBHelper connection to {0}:{1}/{2}: {3}", dbAddress, dbPort, dbName, connection == null ? "none" : connection.State.ToString());
			PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, msg, msg);
		}

		/// <summary>
		/// One SQL statement, run as it stands through ExecuteNonQuery.
		/// </summary>
		public class PreparedStatement
		{
			public readonly string Sql;

			public PreparedStatement(string sql)
			{
				Sql = sql;
			}
		}

		/// <summary>
		/// Runs the statement in the helper's database: the number of rows it changed. Errors are
		/// thrown to the caller.
		/// </summary>
		public int ExecuteNonQuery(PreparedStatement statement)
		{
			// CreateCommand reopens the connection and reissues USE first, so the statement
			// targets dbName unless that step failed and was only logged.
			return Database.ExecuteQuery(CreateCommand(statement.Sql));
		}

		public void setDBConnectionParams(DBType type, string address, string username, string password, string port, string dbname)
		{
			dbType = type;
			dbAddress = address;
			dbUserName = username;
			dbPassword = password;
			dbPort = port;
			dbName = dbname;
		}

		public bool Connect()
		{
			bool result = false;
			// The old connection is closed and dropped before a new object is built.
			if (IsConnected) {
				Disconnect();
			}

			try {
				DatabaseType = dbType;
				switch (DatabaseType) {
					case DBType.MySQL:
						// Neither connection string names a database, and the SQL Server one has
						// no port; the database is chosen later with USE.
						connection = new MySqlConnection(String.Format("server={0};port={1};user={2};password={3}", dbAddress, dbPort, dbUserName, dbPassword));
						break;
					case DBType.MSSQL:
						connection = new SqlConnection(String.Format("server={0};user={1};password={2}", dbAddress, dbUserName, dbPassword));
						break;
				}

				connection.Open();
				// Catches an Open that returns without error but leaves the state other than Open.
				result = connection.State == ConnectionState.Open;
				if (!result) {
					/* failed to connect to database for unknown reason */
					string msg = "Unable to connect to the database";
					PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg);
				}
			} catch (Exception e) {
				string exceptionMessage = e.Message;
				// Only one level of inner exception is added to the message.
				if (e.InnerException != null) {
					exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
				}
				string msg = String.Format("Unable to connect to the database\r\n{0}", exceptionMessage);
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
			}

			return result;
		}

		public void Disconnect()
		{
			try {
				if (IsConnected) {
					connection.Close();

					// Cleared only when it was open; a closed connection object is kept, so
					// CreateCommand can still reopen it.
					connection = null;
				}
			} catch (Exception e) {
				string exceptionMessage = e.Message;
				if (e.InnerException != null) {
					exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
				}
				string msg = String.Format("Database Exception while disconnecting from DB\r\n{0}", exceptionMessage);
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);

				// check that there is a null set for connection so the software can "clean" the connection
				try {
					connection = null;
				} catch {
				}
			}
		}

		public bool IsAlive()
		{
			bool alive = false;
			try { 
				// running query with no errors will determine that we are still connected
				Database.ExecuteQuery(CreateCommand(DatabaseType == DBType.MSSQL ? "SELECT 1" : "DO 0"));
				alive = true;
			} catch (Exception e) {
				// cannot run query will determine that we are no longer connected.
				// error will be handled by returning false.
				string exceptionMessage = e.Message;
				if (e.InnerException != null) {
					exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
				}
				string msg = String.Format("Database Exception determining whether dB is alive\r\n{0}", exceptionMessage);
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
			}
			return alive;
		}

		public bool Reconnect()
		{
			bool result = false;
			// Without an address and a database name, false is returned and the current connection
			// is left alone.
			if (!String.IsNullOrEmpty(dbAddress) && !String.IsNullOrEmpty(dbName)) {
				// connect
				Disconnect();
				try {
					// Writes the current fields back to themselves, so Connect uses dbType as it
					// stands.
					setDBConnectionParams(dbType, dbAddress, dbUserName, dbPassword, dbPort, dbName);
					Connect();
					// Connect logs its failures and returns false instead of throwing, so the
					// outcome is read from IsConnected.
					result = IsConnected;
				} catch (Exception e) {
					string exceptionMessage = e.Message;
					if (e.InnerException != null) {
						exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
					}
					string msg = String.Format("Unable to connect to the database\r\n{0}", exceptionMessage);
					PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
				}
				// connect to database
				if (result) {
					try {
						// If choosing the database throws, the new connection is dropped with
						// Disconnect so no half-ready connection remains.
						result = Database.SetDatabase(this, dbName);
					} catch (Exception e) {
						result = false;
						string exceptionMessage = e.Message;
						if (e.InnerException != null) {
							exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
						}
						string msg = String.Format("Unable to select new database\r\n{0}", exceptionMessage);
						PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
						Disconnect();
					}
				}
			}

			return result;
		}

		public bool CheckConnection()
		{
			// Starts true, so a reconnect is attempted only when the probe fails; success is also
			// logged at Error level.
			bool connectionValid = true;
			if (!IsAlive()) {
				string msg = "Connection to database is lost";
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg);

				// attempt to reconnect
				connectionValid = Reconnect();
				if (connectionValid) {
					msg = "Successfully reconnected to database";
					PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg);
				} else {
					msg = "Unable to reconnect to database";
					PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg);
				}
			}
			return connectionValid;
		}

		public bool UseDatabase(String dbname)
		{
			bool result = false;
			try {
				DbCommand command = Database.CreateCommand(connection);
				// The name is quoted, so a backtick or closing bracket inside it is doubled
				// instead of ending the identifier.
				Database.AddCommandParameter(command, String.Format("USE {0}", QuoteIdentifier(dbname)));
				int queryResult = Database.ExecuteQuery(command);
				// Stored as soon as ExecuteQuery returns, before its result is checked; later
				// CreateCommand calls switch to this name.
				dbName = dbname;
				result = queryResult >= 0;
			} catch (Exception e) {
				string exceptionMessage = e.Message;
				if (e.InnerException != null) {
					exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
				}
				string msg = String.Format("Failed to use non existent database {0}\r\n{1}", dbname, exceptionMessage);
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
			}

			return result;
		}

		#region DATABASE OPERATIONS
		public DbCommand CreateCommand(String query)
		{
			try {
				if (IsConnected) {
					// Close and reopen give a fresh session on each call, which loses session
					// values such as LAST_INSERT_ID; GetIdentityInsertID uses CreateSessionCommand
					// for that reason.
					connection.Close();
				}

				connection.Open();
				{
					DbCommand tempCommand = Database.CreateCommand(connection);
					Database.AddCommandParameter(tempCommand, String.Format("USE {0}", QuoteIdentifier(dbName)));
					Database.ExecuteQuery(tempCommand);
				}
			} catch (Exception e) {
				string exceptionMessage = e.Message;
				if (e.InnerException != null) {
					exceptionMessage = exceptionMessage + "\r\nInner Exception thrown: " + e.InnerException.Message;
				}
				string msg = String.Format("Db issue creating command\r\n{0}", exceptionMessage);
				PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Error, msg, msg, e);
			}

			// Returned even when the reopen or USE failed; any error then surfaces when the
			// command runs.
			return CreateSessionCommand(query);
		}

		public string Escape(string str)
		{
			if (DatabaseType == DBType.MySQL) {
				return MySqlHelper.EscapeString(str);
			} else if (DatabaseType == DBType.MSSQL) {
				// Single quotes are doubled, so it's becomes it''s; backslashes and double quotes
				// gain a leading backslash.
				return str.Replace(@"\", @"\\").Replace(@"""", @"\""").Replace("'", "''");
			}
			// Any other type falls back to MySQL escaping.
			return MySqlHelper.EscapeString(str);
		}

		public long GetIdentityInsertID()
		{
			/* https://support.microsoft.com/en-us/kb/288331 */
			object identity = -1L;

			if (DatabaseType == DBType.MySQL) {
				// Runs on the same session as the preceding insert, since it does not reopen the
				// connection.
				identity = Database.ExecuteScalar(CreateSessionCommand("SELECT LAST_INSERT_ID()"));

			} else if (DatabaseType == DBType.MSSQL) {
				identity = Database.ExecuteScalar(CreateSessionCommand("SELECT @@IDENTITY"));
			}

			// Converts whatever numeric type the provider returns; -1 remains only when the type
			// is neither MySQL nor MSSQL.
			return Convert.ToInt64(identity);
		}

		/// <summary>
		/// Builds a command on the current connection without reopening it, so session state is kept.
		/// </summary>
		private DbCommand CreateSessionCommand(String query)
		{
			DbCommand command = Database.CreateCommand(connection);
			Database.AddCommandParameter(command, query);
			return command;
		}

		string QuoteIdentifier(string name)
		{
			if (name == null) {
				// A null name stays null, so the USE text ends after the keyword.
				return name;
			}
			if (DatabaseType == DBType.MSSQL) {
				// For example my]db becomes [my]]db], and for MySQL a`b becomes `a``b`.
				return "[" + name.Replace("]", "]]") + "]";
			}
			return "`" + name.Replace("`", "``") + "`";
		}
		#endregion    
	}
}
