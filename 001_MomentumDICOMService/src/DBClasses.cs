using System;
using System.Data.Common;
using System.Linq;

namespace MomentumDICOMService
{
    public class DBLogEntry
    {
        public DateTime date;
        public string entry;

        public DBLogEntry(DbDataReader reader)
        {
            this.date = (DateTime)reader["Date"];
            this.entry = string.Concat(Convert.ToString(reader[CodeHelpers.StringResources.ReadString(3146)]), CodeHelpers.StringResources.ReadString(1207), Convert.ToString(reader["Entry"]));
        }
    }
    public class DBUserInfo
    {
        public const string kDBTableName = "dicom_users";

        public string username;
        public string password;
        public string realname;
        public int access;
        public string lastIP;
        public DateTime lastAction;

        public DBUserInfo()
        {

        }

        public DBUserInfo(DbDataReader reader)
        {
            this.username = Util.DecodeBase64String((string)reader["Username"]);
            this.password = Util.DecodeBase64String((string)reader["Password"]);
            this.realname = Util.DecodeBase64String((string)reader["RealName"]);
            this.access = (int)reader["Access"];
            this.lastIP = Crypto.Decrypt((string)reader["IPAddress"]);
            this.lastAction = reader["LastActivity"] != DBNull.Value ? (DateTime)reader["LastActivity"] : DateTime.MinValue;
        }
    }
}
