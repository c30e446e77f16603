/*
 * Names the patients and studies tables, their archived rev_ counterparts, and some of their
 * columns as constants.
 */
namespace PelvoNo
{
    /// <summary>
    /// The patient and study tables, current and archived, and their columns.
    /// </summary>
    public static class Tables
    {
        public static class PatientDBTableInfos
        {
            /// <summary>
            /// These are const, so their text is compiled into every caller, and renaming a column
            /// means rebuilding callers in other assemblies too. Patients have both a patNum and a
            /// patId column.
            /// </summary>
            public const string strTableName = "patients", strColName_PatNum = "patNum", strColName_PatientID = "patId",
                strColName_PatName = "patName", strColName_PatBirthday = "patBirthday",
                strColName_PatOtherName = "patOtherName", strColName_PatOtherBirthday = "patOtherBirthday",
                strColName_PatEmail = "email", strColName_PatCellPhone = "phone";
        }

        public static class ArchiveDBTableInfos
        {
            public const string strTableName = "rev_patients";
        }

        public static class StudyDBTableInfos
        {
            public const string strTableName = "studies", strColName_StuNum = "stuNum", strColName_StuDate = "stuDate",
                strColName_StuTime = "stuTime", strColName_StuAccessionNum = "accessionNum";
        }

        public static class ArchiveStudyDBTableInfos
        {
            public const string strTableName = "rev_studies";
        }
    }
}
