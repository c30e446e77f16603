using System.Data.Common;

namespace PelvoNo.Database
{
    /// <summary>
    /// The command operations of DBHelper, for either database type.
    /// </summary>
    public static class Database
    {
        public static DbCommand CreateCommand(DbConnection connection)
        {
            return connection.CreateCommand();
        }

        /// <summary>
        /// Sets the statement that the command runs.
        /// </summary>
        public static void AddCommandParameter(DbCommand command, string strSql)
        {
            command.CommandText = strSql;
        }

        /// <summary>
        /// Runs a statement: the number of rows it changed (-1 for one that changes none).
        /// </summary>
        public static int ExecuteQuery(DbCommand command)
        {
            return command.ExecuteNonQuery();
        }

        public static object ExecuteScalar(DbCommand command)
        {
            return command.ExecuteScalar();
        }

        /// <summary>
        /// Makes the database the helper's current one.
        /// </summary>
        public static bool SetDatabase(DBHelper helper, string strDBName)
        {
            return helper.UseDatabase(strDBName);
        }
    }
}
