using System;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        // The rotated log files that InitDICOMLogBuffer reads: files shorter than this are
        // skipped, and at most this many go to each list.
        private const long MinDICOMBufferFileSize = 1;
        private const int MaxDICOMBuffersToKeep = 100;
        private const int MaxMySQLBuffersToKeep = 100;

        // The live log file of this program when it names one; InitDICOMLogBuffer then reads it
        // in place of the caller's path.
        private string liveLogFile = string.Empty;

        // Error-log reading: how many lines ReverseReadMySqlLogFile keeps, and the level tags
        // of a line as ParseMySqlLogLines finds them in the upper-cased line.
        private const int MaxRecentEverythingLogLines = 1000, MaxRecentErrorLogLines = 100;
        private const string MySqlLogWarningTag = "[WARNING]", MySqlLogErrorTag = "[ERROR]", MySqlLogNoteTag = "[NOTE]", MySqlLogCodeTag = "[MY-";
        private const string MySqlLogTimeSeparator = ":", OldMySqlLogYearFormat = "20{0}";
        private const int MaxMomentumConfigValueLength = 1900;

        /// <summary>
        /// Whether the DICOM, service and HL7 log buffer tables and their backlogs stand in the
        /// database; false when that can't be checked.
        /// </summary>
        private bool LogBufferTablesExist(out bool bDICOM, out bool bService, out bool bHL7)
        {
            int[] versions =
            {
                VendorDB.GetBufferTableVersion(this, VendorDB.DICOM_LOG_BUFFER_TABLE_NAME), VendorDB.GetBufferTableVersion(this, "dicom_log_backlog"),
                VendorDB.GetBufferTableVersion(this, VendorDB.SERVICE_LOG_BUFFER_TABLE_NAME), VendorDB.GetBufferTableVersion(this, "service_log_backlog"),
                VendorDB.GetBufferTableVersion(this, VendorDB.HL7_LOG_BUFFER_TABLE_NAME), VendorDB.GetBufferTableVersion(this, "hl7_log_backlog")
            };
            bDICOM = versions[0] > 0 && versions[1] > 0;
            bService = versions[2] > 0 && versions[3] > 0;
            bHL7 = versions[4] > 0 && versions[5] > 0;
            return Array.IndexOf(versions, VendorDB.INCOMPLETE_TABLE) < 0;
        }

        /// <summary>
        /// The folder of the MySQL server program, empty when it is not installed.
        /// </summary>
        public static string GetMySqlInstallPath()
        {
            return FindServerProgramFolder("mysqld");
        }

        /// <summary>
        /// The folder of the MariaDB server program, empty when it is not installed.
        /// </summary>
        public static string GetMariaDBInstallPath()
        {
            return FindServerProgramFolder("mariadbd");
        }

        private static string FindServerProgramFolder(string strProgram)
        {
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator).Concat(new[] { "/usr/sbin", "/usr/local/sbin" });
            return folders.FirstOrDefault(folder => folder.Length > 0 && (File.Exists(Path.Combine(folder, strProgram)) || File.Exists(Path.Combine(folder, strProgram + ".exe")))) ?? string.Empty;
        }
    }

    /// <summary>
    /// The log buffer tables that InitLogBufferTables creates.
    /// </summary>
    public static class VendorDB
    {
        public const string DICOM_LOG_BUFFER_TABLE_NAME = "dicom_log_buffer";
        public const string SERVICE_LOG_BUFFER_TABLE_NAME = "service_log_buffer";
        public const string HL7_LOG_BUFFER_TABLE_NAME = "hl7_log_buffer";
        public const string STATUS_DISPLAY_TABLE_NAME = "status_display";
        public const int INCOMPLETE_TABLE = -1;

        /// <summary>
        /// 0 when the table is not in the current database, 1 when it is, INCOMPLETE_TABLE when it
        /// lacks the transferring column that every buffer table ends with or can't be checked.
        /// </summary>
        public static int GetBufferTableVersion(DBUtils db, string strTable)
        {
            try
            {
                using (MySqlConnection conn = db.GetMySqlConnection())
                {
                    if (conn == null)
                    {
                        return INCOMPLETE_TABLE;
                    }
                    var cmd = new MySqlCommand("SELECT COUNT(*), COALESCE(SUM(COLUMN_NAME = 'transferring'), 0) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table", conn);
                    cmd.Parameters.AddWithValue("@table", strTable);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        return reader.GetInt64(0) == 0 ? 0 : reader.GetInt64(1) == 0 ? INCOMPLETE_TABLE : 1;
                    }
                }
            }
            catch (MySqlException)
            {
                return INCOMPLETE_TABLE;
            }
        }
    }
}
