using System;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Gives the patient's study of the appointment's date (the newest one when no date is
        /// given) that has no accession number yet the encounter ID as its accession number; false
        /// when there is no encounter ID or no such study.
        /// </summary>
        public bool SetNewAccessionNumber(string strPatientID, string strEncounterID, string strApptDate, bool bViewingArchive = false)
        {
            if (string.IsNullOrEmpty(strPatientID) || string.IsNullOrEmpty(strEncounterID))
                return false;
            string strStuDate = DateTime.TryParse(strApptDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtAppt) ? dtAppt.ToString("yyyyMMdd") : string.Empty;
            string strPatients = PatientTable(bViewingArchive);
            string strStudies = StudyTable(bViewingArchive);
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return false;
                var find = new MySqlCommand("SELECT s.stuNum FROM " + strStudies + " s JOIN " + strPatients + " p ON s.patNum = p.patNum" +
                    " WHERE p.patId = @pat AND s.accessionNum = '' AND (@date = '' OR s.stuDate = @date) ORDER BY s.stuNum DESC LIMIT 1", conn);
                find.Parameters.AddWithValue("@pat", strPatientID);
                find.Parameters.AddWithValue("@date", strStuDate);
                object stuNum = find.ExecuteScalar();
                if (stuNum == null)
                    return false;
                var update = new MySqlCommand("UPDATE " + strStudies + " SET accessionNum = @acc WHERE stuNum = @stu", conn);
                update.Parameters.AddWithValue("@acc", strEncounterID);
                update.Parameters.AddWithValue("@stu", stuNum);
                return update.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// The date before which stored files belong to no study any more: the date of the oldest
        /// study left; DateTime.MinValue when there is none (nothing to delete).
        /// </summary>
        public DateTime deleteFilesOlderThanDate(bool bViewingArchive = false)
        {
            string strStudies = StudyTable(bViewingArchive);
            using (MySqlConnection conn = GetMySqlConnection())
            {
                if (conn == null)
                    return DateTime.MinValue;
                object oldest = new MySqlCommand("SELECT MIN(stuDate) FROM " + strStudies + " WHERE stuDate <> ''", conn).ExecuteScalar();
                return DateTime.TryParseExact(Convert.ToString(oldest), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtOldest) ? dtOldest : DateTime.MinValue;
            }
        }
    }
}
