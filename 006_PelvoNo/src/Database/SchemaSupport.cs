using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        // The tables of each group that CreateDBSchema creates, as its .ddl resources define them.
        private static readonly string[] UserMgtTables = { "user_accounts", "activity_log" };
        private static readonly string[] ImagingTables = { "patients", "studies", "series", "images", "rev_patients", "rev_studies", "rev_series", "images_archive" };
        private static readonly string[] DeviceMgtTables = { "detector_types" };

        private static readonly int ExpectedNumUserMgtTables = UserMgtTables.Length, ExpectedImagingTables = ImagingTables.Length, ExpectedDeviceMgtTables = DeviceMgtTables.Length;

        /// <summary>
        /// The last database error of a schema operation; null when there was none.
        /// </summary>
        public Exception LastDBException;

        /// <summary>
        /// How many tables of a group stand in the database; the group is the one of that many
        /// tables (ExpectedNumUserMgtTables, ExpectedImagingTables or ExpectedDeviceMgtTables).
        /// </summary>
        public static int GetNumAppTables(DBUtils db, int iGroupSize = -1)
        {
            string[] group = new[] { UserMgtTables, ImagingTables, DeviceMgtTables }.FirstOrDefault(g => g.Length == iGroupSize) ?? UserMgtTables;
            DataSet tables;
            if (db.GetTables(db.databaseName, out tables) <= 0)
            {
                return 0;
            }
            return tables.Tables[0].Rows.Cast<DataRow>().Count(row => group.Contains(Convert.ToString(row[0]), StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The names of the tables of a schema, one row each: their number, or
        /// Globals.intQuery_UNSUCCESSFUL.
        /// </summary>
        public int GetTables(string strSchema, out DataSet tables)
        {
            tables = new DataSet();
            using (MySqlConnection conn = GetMySqlConnection(true))
            {
                if (conn == null)
                {
                    return Constants.Globals.intQuery_UNSUCCESSFUL;
                }
                var adapter = new MySqlDataAdapter("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @schema", conn);
                adapter.SelectCommand.Parameters.AddWithValue("@schema", strSchema);
                return adapter.Fill(tables);
            }
        }

        /// <summary>
        /// Calls a stored procedure (strSql is "CALL name").
        /// </summary>
        public bool ExecuteSP(string strSql)
        {
            return ExecuteSql(strSql);
        }
    }

    public static class ConstantsLib
    {
        public const string SCHEMA_PATH = "PelvoNo.Database.Schema", ERROR_CAPTION = "Error", SQL_PARAM = "CALL ";
        public const string USER_MGMT_DB_SCHEMA = "user_management";
    }

    public static class LogManager
    {
        /// <summary>
        /// The file of this library, whose resources hold the schema scripts.
        /// </summary>
        public static string AssemblyPathName => typeof(DBUtils).Assembly.Location;
    }

    public static class LANMEZAUtils
    {
        /// <summary>
        /// The text of an embedded resource of the assembly at that path; a missing resource
        /// throws FileNotFoundException.
        /// </summary>
        public static string GetTextFromTextResource(string strAssemblyPath, string strResourceName)
        {
            Assembly assembly = string.Equals(strAssemblyPath, typeof(DBUtils).Assembly.Location) ? typeof(DBUtils).Assembly : Assembly.LoadFrom(strAssemblyPath);
            using (Stream stream = assembly.GetManifestResourceStream(strResourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("The resource is not in the assembly.", strResourceName);
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The script without any of the given statements.
        /// </summary>
        public static string RemoveStatements(string strScript, string[] statements)
        {
            return statements.Aggregate(strScript, (script, statement) => script.Replace(statement, string.Empty));
        }
    }

    public static class CommonLANMEZA
    {
        /// <summary>
        /// The schema a DBUtils works in: its database.
        /// </summary>
        public static string GetDefaultSchema(DBUtils db)
        {
            return Constants.Globals.gMainDBName;
        }

        /// <summary>
        /// The first line of an exception's text, its type and message split by " : ".
        /// </summary>
        public static string CleanSQLExceptionStr(string strException)
        {
            string strFirstLine = strException.Split(new[] { '\r', '\n' }, 2)[0];
            int iColon = strFirstLine.IndexOf(": ", StringComparison.Ordinal);
            return iColon < 0 ? strFirstLine : strFirstLine.Substring(0, iColon) + " : " + strFirstLine.Substring(iColon + 2);
        }

        public static void Trace(string strCaption, string strMessage)
        {
            System.Diagnostics.Trace.WriteLine(strMessage, strCaption);
        }
    }
}
