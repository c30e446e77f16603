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
        /// A date and time as MySQL returns them; DateTime.MinValue when they don't parse.
        /// </summary>
        public static DateTime MySQLGlobalDateFormatNothrow(string strDate, string strTime)
        {
            DateTime dtResult;
            return DateTime.TryParse((strDate + " " + strTime).Trim(), out dtResult) ? dtResult : DateTime.MinValue;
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
