using System;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    /// <summary>
    /// What the viewer (MomentumViewer) asks of the database and no other part does: the server's
    /// clock, a user's privilege, the archive merge check and the closing of pooled connections.
    /// </summary>
    public partial class DBUtils
    {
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
            object objTime = ExecuteQuerySingleResult(bLocalTime ? "SELECT NOW()" : "SELECT UTC_TIMESTAMP()", 0);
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
