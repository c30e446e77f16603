using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PelvoNo.Licensing;
using PelvoNo.Logging;

namespace PelvoNo.Utils
{
    public static class Utils
    {
        public static LicenseProgressEventArgs FormatForDebugLogging(string strMessage, string strDetail, LogLevel logLevel, bool bWithLevel, bool bModal)
        {
            return new LicenseProgressEventArgs(strMessage, strDetail, logLevel, bWithLevel, bModal);
        }

        /// <summary>
        /// The name of the program that runs this library.
        /// </summary>
        public static string GetApplicationName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
        }

        public static string GetApplicationVersion()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return entry.GetName().Version.ToString();
        }

        /// <summary>
        /// Writes a trigger file (its content is the time it was written) that another program
        /// watches for; false when it can't be written.
        /// </summary>
        public static bool WriteTriggerFile(string strFile)
        {
            try
            {
                File.WriteAllText(strFile, DateTime.Now.ToString("o"));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsNothing(object obj)
        {
            return obj == null;
        }

        public static bool IsValidDate(string strDate, out DateTime dtDate)
        {
            return DateTime.TryParse(strDate, out dtDate);
        }

        /// <summary>
        /// The parts of a birth date as the patient table stores it: MMddyyyy.
        /// </summary>
        public static string GetBirthdateMonthStrFromMonthNumber(ref int iMonth)
        {
            return iMonth.ToString("00");
        }

        public static string GetBirthdateDayStrFromDayNumber(ref int iDay)
        {
            return iDay.ToString("00");
        }

        public static string GetBirthdateYearStrFromYearNumber(ref int iYear)
        {
            return iYear.ToString("0000");
        }

        /// <summary>
        /// A date and time as MySQL returns them, or as DICOM writes them (yyyyMMdd, HHmmss);
        /// DateTime.MinValue when they don't parse.
        /// </summary>
        public static DateTime MySQLGlobalDateFormatNothrow(string strDate, string strTime)
        {
            DateTime dtResult;
            return DateTime.TryParse((strDate + " " + strTime).Trim(), out dtResult) ? dtResult : (strDate ?? string.Empty).FormatDateTime(strTime);
        }

        /// <summary>
        /// The series numbers of a study, joined by Constants.DELIM.
        /// </summary>
        public static string GetCoreFilePaths(Database.DBUtils db, string strStuNum, bool bViewingArchive)
        {
            return string.Join(Constants.Constants.DELIM.ToString(), QueryColumn(db, "SELECT serNum FROM " + (bViewingArchive ? "rev_series" : "series") + " WHERE stuNum = @key", strStuNum));
        }

        /// <summary>
        /// The details of each image of a series (its type and overlay file, joined by
        /// Constants.DELIM); null when the series can't be read.
        /// </summary>
        public static string[] GetCoreSerDetails(Database.DBUtils db, string strSerNum, bool bViewingArchive)
        {
            string[] details = QueryColumn(db, "SELECT CONCAT(imgType, '|', overlayFile) FROM " + (bViewingArchive ? "images_archive" : "images") + " WHERE serNum = @key", strSerNum);
            return details.Length == 0 ? null : details;
        }

        private static string[] QueryColumn(Database.DBUtils db, string strSql, string strKey)
        {
            using (MySql.Data.MySqlClient.MySqlConnection conn = db.GetMySqlConnection())
            {
                if (conn == null)
                {
                    return new string[0];
                }
                var cmd = new MySql.Data.MySqlClient.MySqlCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@key", strKey);
                var values = new System.Collections.Generic.List<string>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(Convert.ToString(reader[0]));
                    }
                }
                return values.ToArray();
            }
        }

        /// <summary>
        /// The MP4 (or WMV) that a cine clip was converted to, beside it under its name; empty when
        /// there is none.
        /// </summary>
        public static string GetCineMp4FilePath(string strCineFile)
        {
            string strFile = Path.ChangeExtension(strCineFile, ".mp4");
            return File.Exists(strFile) ? strFile : string.Empty;
        }

        public static string GetCineWmvFilePath(string strCineFile)
        {
            string strFile = Path.ChangeExtension(strCineFile, ".wmv");
            return File.Exists(strFile) ? strFile : string.Empty;
        }

        public static string GetDirectory_CommonApplicationData()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
    }

    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Same length and the same bytes; false when either is null.
        /// </summary>
        public static bool IsEqualTo(this byte[] bytes, byte[] other)
        {
            return bytes != null && other != null && bytes.SequenceEqual(other);
        }
    }
}
