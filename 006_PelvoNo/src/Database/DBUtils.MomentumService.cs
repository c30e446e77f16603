using System;
using System.Data;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using PelvoNo.Constants;

namespace PelvoNo.Database
{
    /// <summary>
    /// The look-ups and checks of the background service (MomentumService) on the imaging
    /// database: patients (patNum is the facility ID, patId the patient ID) and studies (stuNum is
    /// the study watch ID, accessionNum the order number).
    /// </summary>
    public partial class DBUtils
    {
        /// <summary>
        /// The ADO.NET provider that the service's connections and its entity model use.
        /// </summary>
        public static string GetDBProviderName(DBUtils dbUtils)
        {
            return typeof(MySqlConnection).Namespace;
        }

        /// <summary>
        /// Stores the connection details and opens the database with them.
        /// </summary>
        public bool LoginDB(string inHost, string inName, string inUser, string inPass, string inPort)
        {
            return SetConnectInfo(inHost, inName, inUser, inPass, inPort) && ConnectDBHelper();
        }

        public bool IsOpen()
        {
            return dbHelper.IsConnected;
        }

        /// <summary>
        /// True when the configured database holds the imaging tables.
        /// </summary>
        public bool IsDatabaseInitialized()
        {
            return VerifyDatabaseExists(databaseName) == 1 && GetNumAppTables(this, ExpectedImagingTables) == ExpectedImagingTables;
        }

        /// <summary>
        /// True while another session holds a table of the server locked.
        /// </summary>
        public bool IsJobDatabaseLocked()
        {
            DataSet ds;
            return GetSelectTableFromDB("SHOW OPEN TABLES WHERE In_use > 0", out ds) > 0;
        }

        /// <summary>
        /// Creates the tables of the service's entity model (Model/Momentum.sql: the upload log, the
        /// worklist and its settings, the logs) where the database lacks them; bCreatedTables tells
        /// whether they were made now. bForce runs the script even when they exist.
        /// </summary>
        public bool Tool_LoadHL7Config(string dbName, ref bool bCreatedTables, bool bForce)
        {
            bCreatedTables = false;
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return false;
                try
                {
                    var check = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db AND TABLE_NAME = 'sftpuploadlog'", conn);
                    check.Parameters.AddWithValue("@db", dbName);
                    if (!bForce && Convert.ToInt32(check.ExecuteScalar()) > 0)
                        return true;
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Momentum.sql"))
                    using (var reader = new StreamReader(stream))
                    {
                        new MySqlScript(conn, reader.ReadToEnd()).Execute();
                    }
                    bCreatedTables = true;
                    return true;
                }
                catch (Exception ex)
                {
                    Globals.SetLastError("Tool_LoadHL7Config", StringHelpers.GetExceptionDetailsString(ex));
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs a prepared command (parameters set) on a new connection: true when it ran.
        /// </summary>
        public bool ExecuteSql(MySqlCommand cmd)
        {
            using (cmd)
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return false;
                try
                {
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    Globals.SetLastError("Execute SQL", StringHelpers.GetExceptionDetailsString(ex));
                    return false;
                }
            }
        }

        /// <summary>
        /// The image files of a series.
        /// </summary>
        public string[] GetSeriesFiles(string strSerNum, bool bViewingArchive = false)
        {
            DataTable table = QueryTable("SELECT ImgPath FROM " + (bViewingArchive ? "images_archive" : "images") + " WHERE serNum = @p0 ORDER BY ImgNum", strSerNum);
            string[] files = new string[table == null ? 0 : table.Rows.Count];
            for (int i = 0; i < files.Length; i++)
                files[i] = table.Rows[i][0].ToString();
            return files;
        }

        /// <summary>
        /// The patient whose name reads "last^first" (DICOM) or "last, first".
        /// </summary>
        public string GetFacilityIDFromFullName(string strLastName, string strFirstName, bool bViewingArchive = false)
        {
            return QueryField("SELECT patNum FROM " + PatientTable(bViewingArchive) + " WHERE patName = @p0 OR patName = @p1", strLastName + "^" + strFirstName, strLastName + ", " + strFirstName);
        }

        /// <summary>
        /// The newest study of the patient (by patient ID) on the date of the match key (yyyyMMdd).
        /// </summary>
        public string GetStudyWatchIDFromMatchKey(string strMatchKey, string strPatId, bool bViewingArchive = false)
        {
            return QueryField("SELECT s.stuNum FROM " + StudyTable(bViewingArchive) + " s JOIN " + PatientTable(bViewingArchive) + " p ON p.patNum = s.patNum WHERE s.stuDate = @p0 AND p.patId = @p1 ORDER BY s.stuNum DESC", strMatchKey, strPatId);
        }

        /// <summary>
        /// The newest study of the patient (by facility ID).
        /// </summary>
        public string GetStudyWatchIDFromPID2(string strPatNum, bool bViewingArchive = false)
        {
            return QueryField("SELECT stuNum FROM " + StudyTable(bViewingArchive) + " WHERE patNum = @p0 ORDER BY stuNum DESC", strPatNum);
        }

        public string GetOrderNumber(string strStuNum, bool bViewingArchive = false)
        {
            return QueryField("SELECT accessionNum FROM " + StudyTable(bViewingArchive) + " WHERE stuNum = @p0", strStuNum);
        }

        /// <summary>
        /// The first column of the query's first row as text; empty when there is none.
        /// </summary>
        internal string QueryField(string strSql, params string[] values)
        {
            DataTable table = QueryTable(strSql + " LIMIT 1", values);
            return table == null || table.Rows.Count == 0 ? string.Empty : table.Rows[0][0].ToString();
        }

        /// <summary>
        /// The rows of a query whose values @p0, @p1… are given; null when it fails.
        /// </summary>
        private DataTable QueryTable(string strSql, params string[] values)
        {
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return null;
                try
                {
                    using (var adapter = new MySqlDataAdapter(strSql, conn))
                    {
                        for (int i = 0; i < values.Length; i++)
                            adapter.SelectCommand.Parameters.AddWithValue("@p" + i, values[i] ?? string.Empty);
                        var table = new DataTable();
                        adapter.Fill(table);
                        return table;
                    }
                }
                catch (Exception ex)
                {
                    Globals.SetLastError(strSql, StringHelpers.GetExceptionDetailsString(ex));
                    return null;
                }
            }
        }
    }
}
