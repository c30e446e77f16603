/*
 * Maps database rows read through a DbDataReader into plain objects: a log entry with its date and
 * one combined text, and a user record. A user can be built two ways. The reader constructor
 * expects the columns Username, Password, RealName, Access, IPAddress and LastActivity, and passes
 * each text column through a decoding helper. CreateFromData reads lower-case columns as they are.
 * Both turn a null last-activity column into DateTime.MinValue.
 */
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
            // The text joins a column chosen by resource key, a resource separator, and the Entry
            // column. Convert.ToString turns a DBNull column into an empty part instead of
            // throwing.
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
            // An unboxing cast, so the column must hold exactly an int. CreateFromData uses
            // Convert.ToInt32 instead.
            this.access = (int)reader["Access"];
            this.lastIP = Crypto.Decrypt((string)reader["IPAddress"]);
            // DateTime.MinValue stands for "no activity recorded" when the column is null.
            this.lastAction = reader["LastActivity"] != DBNull.Value ? (DateTime)reader["LastActivity"] : DateTime.MinValue;
        }

        /// <summary>
        /// A user row as UserInsert and UserUpdate write it: the login, the password's hash, the
        /// roles (the user's name), the access level, and the last address and action, which stay
        /// empty until the user's first update.
        /// </summary>
        public static DBUserInfo CreateFromData(DbDataReader reader)
        {
            return new DBUserInfo
            {
                username = Convert.ToString(reader["login"]),
                password = Convert.ToString(reader["password"]),
                realname = Convert.ToString(reader["roles"]),
                access = Convert.ToInt32(reader["access"]),
                lastIP = reader["last_ip"] as string,
                lastAction = reader["last_action"] != DBNull.Value ? Convert.ToDateTime(reader["last_action"]) : DateTime.MinValue
            };
        }
    }
}
