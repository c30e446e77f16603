using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    /// <summary>
    /// What the viewer (MomentumViewer) asks of the database and no other part does: a patient's
    /// status and category, the server's clock, a user's privilege, the archive merge check and
    /// the closing of pooled connections.
    /// </summary>
    public partial class DBUtils
    {
        /// <summary>
        /// The stored status and category of a patient (patId); both stay as they are when the
        /// patient is not found.
        /// </summary>
        public void GetPatientStatusCategory(string strPatId, ref string strStatus, ref string strCategory, bool bViewingArchive = false)
        {
            MySqlCommand cmd = new MySqlCommand("SELECT PatStatus, PatCategory FROM " + PatientTable(bViewingArchive) + " WHERE patId = @patId");
            cmd.Parameters.AddWithValue("@patId", strPatId);
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return;
                cmd.Connection = conn;
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        strStatus = GetDbString(reader[0]);
                        strCategory = GetDbString(reader[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the status, or the category, of a patient by its number (patNum), as the viewer
        /// knows the selected patient.
        /// </summary>
        public bool UpdatePatientStatus(string strPatNum, string strStatus, bool bViewingArchive = false)
        {
            return UpdatePatientField("PatStatus", strPatNum, strStatus, bViewingArchive);
        }

        public bool UpdatePatientCategory(string strPatNum, string strCategory, bool bViewingArchive = false)
        {
            return UpdatePatientField("PatCategory", strPatNum, strCategory, bViewingArchive);
        }

        private bool UpdatePatientField(string strColumn, string strPatNum, string strValue, bool bViewingArchive)
        {
            MySqlCommand cmd = new MySqlCommand("UPDATE " + PatientTable(bViewingArchive) + " SET " + strColumn + " = @value WHERE patNum = @patNum");
            cmd.Parameters.AddWithValue("@value", strValue);
            cmd.Parameters.AddWithValue("@patNum", strPatNum);
            return ExecuteSql(cmd);
        }

        internal static string PatientTable(bool bViewingArchive)
        {
            return bViewingArchive ? Tables.ArchiveDBTableInfos.strTableName : Tables.PatientDBTableInfos.strTableName;
        }

        internal static string StudyTable(bool bViewingArchive)
        {
            return bViewingArchive ? Tables.ArchiveStudyDBTableInfos.strTableName : Tables.StudyDBTableInfos.strTableName;
        }

        /// <summary>
        /// The database server's clock, local (NOW()) or UTC; DateTime.MinValue when it cannot be
        /// read.
        /// </summary>
        public DateTime getDatabaseTime(bool bLocalTime)
        {
            object objTime = GetSelectFieldFromDB(bLocalTime ? "SELECT NOW()" : "SELECT UTC_TIMESTAMP()", 0);
            return objTime is DateTime dtTime ? dtTime : DateTime.MinValue;
        }

        /// <summary>
        /// Whether the logged-in user's access level reaches the level a privilege asks
        /// (strRequiredLevel). iResult is PRIVILEGE_ENABLED or PRIVILEGE_DISABLED, or
        /// PRIVILEGE_NOT_FOUND when the level is not a number.
        /// </summary>
        public bool getUserPrivilegeValue(string strPrivilege, string strRequiredLevel, ref int iResult)
        {
            if (!int.TryParse(strRequiredLevel, out int iRequired))
            {
                iResult = Constants.Privileges.PRIVILEGE_NOT_FOUND;
                Constants.Globals.SetLastError(strPrivilege, "No access level is set for this privilege.");
                return false;
            }
            iResult = Constants.Globals.LoggedInAccessLevel >= iRequired ? Constants.Privileges.PRIVILEGE_ENABLED : Constants.Privileges.PRIVILEGE_DISABLED;
            return iResult == Constants.Privileges.PRIVILEGE_ENABLED;
        }

        /// <summary>
        /// True when the archive still holds patients to be moved back into the live tables.
        /// </summary>
        public static bool IsMergeNeeded(DBUtils db)
        {
            return db.GetTableRowCount(Tables.ArchiveDBTableInfos.strTableName) > 0;
        }

        /// <summary>
        /// Closes every pooled database connection of this process.
        /// </summary>
        public static void CloseAllDBConnections()
        {
            MySqlConnection.ClearAllPools();
        }
    }
}
