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
        /// Sets the statement that the command runs. A bare routine name (such as
        /// "GLB_INS_SVCLOGBUFFER1;", which SQL Server runs as a procedure) calls that stored
        /// procedure with the command's parameters.
        /// </summary>
        public static void AddCommandParameter(DbCommand command, string strSql)
        {
            string strRoutine = strSql.Trim().TrimEnd(';');
            bool bRoutine = System.Text.RegularExpressions.Regex.IsMatch(strRoutine, @"^[A-Za-z]\w*_\w*$");
            command.CommandType = bRoutine ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            command.CommandText = bRoutine ? strRoutine : strSql;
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
