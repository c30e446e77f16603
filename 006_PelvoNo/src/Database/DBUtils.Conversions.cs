using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using PelvoNo.Logging;

namespace PelvoNo.Database
{
	/// <summary>
	/// This class contains various utility methods for accessing a MySql database
	/// </summary>
	public partial class DBUtils
	{
		/// <summary>
		/// Parses line from log and returns either DateTime.MinValue or the date/time of the entry
		/// </summary>
		/// <param name="strLogLine">the line of the log to process; it needs to start with a string in the form "2024-02-13T18:43:15.723429" as the actual datetime string</param>
		/// <param name="bIsMySql56OrLater">indicates if MySql 5.6 or later</param>
		/// <param name="bIsMariaDb10pt2OrLater">indicates if current db is MariaDb, and it is version 10.2 or later</param>
		/// <returns>the datetime, or DateTime.MinValue</returns>
		public static DateTime ParseDateTimeFromMySqlLogEntry(string strLogLine, bool bIsMySql56OrLater, bool bIsMariaDb10pt2OrLater)
		{
			DateTime dtRet = DateTime.MinValue;

			int iLength;
			int iMin;
			// MySQL 5.6+ and MariaDB 10.2+ share the longer ISO-style timestamp, so either flag
			// picks the same layout.
			if (bIsMySql56OrLater || bIsMariaDb10pt2OrLater)
			{
				iMin = MySqlLogFormats.Ver56Plus.ToDateMinLength;
				iLength = MySqlLogFormats.Ver56Plus.ToDateLength;
			}
			else
			{
				iMin = MySqlLogFormats.Default.ToDateMinLength;
				iLength = MySqlLogFormats.Default.ToDateLength;
			}

			// Lines shorter than the expected timestamp, such as blank lines, give
			// DateTime.MinValue.
			if (strLogLine.Length < iLength)
				return dtRet;

			string strToProcess = StringUtils.SubstringFrom(strLogLine, 0, iMin);
			try
			{
				if (strToProcess.Length <= 0)
					return dtRet;
			}
			catch
			{
				return dtRet;
			}

			string strYear;
			string strMonth;
			string strDay;
			string strTime;
			if (bIsMySql56OrLater || bIsMariaDb10pt2OrLater)
			{
				// Fixed offsets for "2024-02-13T18:43:15.723429": year "2024", month "02", day
				// "13", time "18:43:15.723429" (15 characters from index 11).
				strYear = StringUtils.SubstringFrom(strLogLine, 0, 4);
				strMonth = StringUtils.SubstringFrom(strLogLine, 5, 2);
				strDay = StringUtils.SubstringFrom(strLogLine, 8, 2);
				// MySQL writes "2024-02-13T18:43:15.723429Z", MariaDB "2024-01-15 10:23:45 0 [Note]".
				strTime = StringUtils.SubstringFrom(strLogLine, 11, bIsMariaDb10pt2OrLater ? 8 : 15);
			}
			else
			{
				// The older layout has a two-digit year, taken as 20xx: "240213 18:43:15" gives
				// year "2024", month "02", day "13", time "18:43:15".
				strYear = String.Concat("20", StringUtils.SubstringFrom(strLogLine, 0, 2));
				strMonth = StringUtils.SubstringFrom(strLogLine, 2, 2);
				strDay = StringUtils.SubstringFrom(strLogLine, 4, 2);
				strTime = StringUtils.SubstringFrom(strLogLine, 7, 8);
			}

			// Separators come from the current culture because TryParse below parses with the
			// current culture; any parse failure returns DateTime.MinValue.
			string[] arrDateParts = { strYear, CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, strMonth, CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, strDay };
			string strDate = String.Concat(arrDateParts);
			string strTimePart = strTime.Replace(":", CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

			return DateTime.TryParse(String.Concat(strDate, " ", strTimePart), out dtRet) ? dtRet : DateTime.MinValue;
		} // ParseDateTimeFromMySqlLogEntry

		/// <summary>
		/// Converts a double stored in a database to an Int32, or -1 if there was a problem
		/// </summary>
		/// <param name="objRes">the double from the database</param>
		/// <returns>an Int32 for the result</returns>
		public static int ConvertDoubleResultToInt(object objRes) {
			int iRet = -1;
			if (DBNull.Value != objRes) {
				// NaN is the starting value, so a failed conversion falls through to the -1
				// result.
				double dVal = double.NaN;
				try
				{
					dVal = Convert.ToDouble(objRes);
				}
				catch { }
				if (!(double.IsNaN(dVal) || Double.IsInfinity(dVal))) {
					// The cast truncates toward zero: 2.9 gives 2, -2.9 gives -2.
					iRet = (int)dVal;
				}
			}
			return iRet;
		} // ConvertDoubleResultToInt

		/// <summary>
		/// Converts a double stored in a database to an Int64, or -1 if there was a problem
		/// </summary>
		/// <param name="objRes">the double from the database</param>
		/// <returns>an Int64 for the result</returns>
		public static long ConvertDoubleResultToLong(object objRes) {
			long lRet = -1;
			if (DBNull.Value != objRes) {
				// NaN is the starting value, so a failed conversion falls through to the -1
				// result.
				double dVal = double.NaN;
				try{
					dVal = Convert.ToDouble(objRes);
				}
				catch { }
				if (!(double.IsNaN(dVal) || Double.IsInfinity(dVal))) {
					// the ConvertToInt64() or ConvertToLong() methods throw exceptions due to how we can do rounding
					lRet = (Int64)dVal;
				}
			}
			return lRet;
		} // ConvertDoubleResultToLong

		/// <summary>
		/// boxing / unboxing of db null from object handled, just need object in hand
		/// </summary>
		/// <param name="obj">object to check</param>
		/// <returns>boolean for if is a DB Null object</returns>
		public static bool IsDbNull(object obj) {
			// A plain null counts as a database null, so the getters below return their defaults
			// for it too.
			if (obj == null)
				return true;

			if (obj is DBNull)
				return true;

			if (obj == DBNull.Value)
				return true;

			return false;
		} // IsDbNull

		/// <summary>
		/// Clean and get string from database
		/// </summary>
		/// <param name="obj">db object</param>
		/// <returns>Trim(Convert.ToString(obj))</returns>
		public static string GetDbString(object obj, bool bTrim = true) {
			// Never returns null; null or DBNull gives an empty string.
			return !IsDbNull(obj)
				? bTrim
					? Convert.ToString(obj).Trim()
					: Convert.ToString(obj)
				: string.Empty;
		} // GetDbString

		/// <summary>
		/// Return Int from db value
		/// </summary>
		/// <param name="obj">db value</param>
		/// <returns>if DBNull returns iDefault, otherwise returns Convert.ToInt32</returns>
		public static int GetDbInt(object obj, int iDefault = -1)
		{
			// The default covers only null and DBNull; values that cannot convert throw. Doubles
			// round to even here (2.5 gives 2, 3.5 gives 4), unlike ConvertDoubleResultToInt,
			// which truncates.
			return !DBUtils.IsDbNull( obj ) ? Convert.ToInt32(obj) : iDefault;
		} // GetDbInt

		/// <summary>
		/// Return Long from db value
		/// </summary>
		/// <param name="obj">db value</param>
		/// <returns>if DBNull returns lDefault, otherwise returns Convert.ToInt64</returns>
		public static long GetDbLong(object obj, long lDefault = -1)
		{
			return !DBUtils.IsDbNull(obj) ? Convert.ToInt64(obj) : lDefault;
		} // GetDbLong

		/// <summary>
		/// Return Boolean from db value
		/// </summary>
		/// <param name="obj">db value</param>
		/// <returns>if DBNull returns bDefault, otherwise returns Convert.ToBoolean</returns>
		public static bool GetDbBool(object obj, bool bDefault = false)
		{
			return !DBUtils.IsDbNull(obj) ? Convert.ToBoolean(obj) : bDefault;
		} // GetDbBool

		/// <summary>
		/// Return Double from db value
		/// </summary>
		/// <param name="obj">db value</param>
		/// <returns>if DBNull returns dDefault, otherwise returns Convert.ToDouble</returns>
		public static double GetDbDouble(object obj, double dDefault = 0)
		{
			return !DBUtils.IsDbNull(obj) ? Convert.ToDouble(obj) : dDefault;
		} // GetDbDouble

		/// <summary>
		/// Return DateTime from db value
		/// </summary>
		/// <param name="obj">db value</param>
		/// <returns>if DBNull returns DateTime.MinValue, otherwise returns Convert.ToDateTime</returns>
		public static DateTime GetDbDateTime(object obj)
		{
			return !DBUtils.IsDbNull(obj) ? Convert.ToDateTime(obj) : DateTime.MinValue;
		} // GetDbDateTime

		/// <summary>
		/// Members have explicit numbers, so adding or reordering members does not change existing
		/// values.
		/// </summary>
		public enum ActivityAction
		{
			Login = 0,
			Logout = 1,
			ViewStudy = 2,
			ExportData = 3,
			EmailData = 4,
			CloudDataAnonymous = 5,
			CloudDataClinical = 6,
			DeletePatient = 7,
			DeleteStudy = 8,
			DeleteSeries = 9
		} // ActivityAction

		public enum CreateDBSchemaMode
		{
			Full = 0,
			ImagesOnly = 1,
			WorklistOnly = 2,
			UserManagement = 3,
			DeviceManagement = 4
		} // CreateDBSchemaMode

		public enum DbLogStopPoint
		{
			Startup = 0,
			Shutdown = 1,
			None = 2,
			FirstMatch = 3,
			Immediate = 4
		} // DbLogStopPoint
	} // class DBUtils
} // PelvoNo.Database
