using System;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace PelvoNo
{
    /// <summary>
    /// Small helpers of the study look-ups in DBUtils.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// True while the socket's peer is still connected (a read poll that reports data or a
        /// closed connection, with no data waiting, means it is gone).
        /// </summary>
        public static bool isConnected(System.Net.Sockets.Socket socket)
        {
            return socket != null && socket.Connected && !(socket.Poll(1000, System.Net.Sockets.SelectMode.SelectRead) && socket.Available == 0);
        }

        public static bool StringIsEmpty(string str)
        {
            return str == string.Empty;
        }

        public static bool IsNullOrEmptyString(string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// A DICOM study date (yyyyMMdd, or yyyy.MM.dd as older files write it).
        /// </summary>
        public static bool TryParseStudyDate(string strDate, ref DateTime dtDate)
        {
            return DateTime.TryParseExact(strDate, new[] { "yyyyMMdd", "yyyy.MM.dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate);
        }

        public static DateTime getCurrentServerTime()
        {
            return DateTime.Now;
        }

        public static int FillDataSetWithMySqlDataAdapter(MySqlDataAdapter adapter, DataSet dataSet)
        {
            return adapter.Fill(dataSet);
        }

        public static string FlattenException(Exception ex)
        {
            return StringHelpers.GetExceptionDetailsString(ex);
        }

        public static void CloseMySqlConnection(MySqlConnection conn)
        {
            if (conn != null)
            {
                conn.Close();
            }
        }
    }
}
