using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{    
    public partial class DBUtils
    {
        /// <summary>
        /// gets cine file names for serNum
        /// </summary>
        /// <param name="strSerNum"></param>
        /// <param name="bViewingArchive"> set true if running in viewing archive to get archived folder -white/yellow bar in viewer is the way to determine this </param>
        /// <returns></returns>
        public string[] GetCineFilesForSerNum(string strSerNum, bool bViewingArchive = false)
        {
            // Stays empty when no rows match, so callers never get null.
            string[] strCineList = new string[] { };

            string strColumnName = bViewingArchive ? "ArchivedCine" : "CineName";
            // SerNum sits inside a quoted SQL literal, so it is escaped; null is queried as empty.
            string strQuery = string.Concat(new string[]
            {
                "SELECT ",
                strColumnName,
                " FROM data WHERE SerNum = '",
                MySqlHelper.EscapeString(strSerNum ?? string.Empty),
                "'"
            });

            DataSet ds;
            int iCount = GetSelectTableFromDB(strQuery, out ds);
            if (iCount > 0)
            {
                strCineList = new string[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    // A NULL cell comes back as an empty string.
                    strCineList[i] = ds.Tables[0].Rows[i][0].ToString();
                }
            }

            return strCineList;
        }
    }
}
