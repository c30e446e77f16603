using System;
using System.Data;
using System.Globalization;
using System.Resources;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        // The export columns that FillPatientStudyData puts in PatientStudyData.Fields, and how
        // it reads the dates and times of the database.
        private const string ExportColName_IntStuID = "IntStuID", ExportColName_IntPatID = "IntPatID", ExportColName_Modality = "Modality",
            ExportColName_StudyID = "StudyID", ExportColName_StudyDesc = "StudyDesc", ExportColName_StudyDate = "StudyDate",
            ExportColName_StudyTime = "StudyTime", ExportColName_AccessionNumber = "AccessionNumber",
            ExportColName_ReferringPhysician = "ReferringPhysician", ExportColName_PerformingPhysician = "PerformingPhysician",
            ExportColName_DepartmentName = "DepartmentName", ExportColName_PatientID = "PatientID", ExportColName_PatientName = "PatientName",
            ExportColName_PatientSex = "PatientSex", ExportColName_PatientBirthDate = "PatientBirthDate";
        private const string StudyDateFallbackColumn = "StuDate";
        private const string DicomDateSeparator = "-", DicomTimeSeparator = ":", ZeroPadString = "0";
        private const string LogMessageEnd = ".", LogMessageQuerySeparator = " Query: ", ExportSubFieldSeparator = "^";
    }

    /// <summary>
    /// The messages of the patient and study fill-in, read by name from the assembly's resource
    /// "PelvoNo.ResourceStrings.resources". That resource is not part of this source, so a read
    /// throws MissingManifestResourceException.
    /// </summary>
    public static class ResourceStrings
    {
        static readonly ResourceManager Resources = new ResourceManager(typeof(ResourceStrings).FullName, typeof(ResourceStrings).Assembly);

        public static string strIDErrorCaption_DB => Resources.GetString(nameof(strIDErrorCaption_DB));
        public static string strIDCaption_RowsFilled0 => Resources.GetString(nameof(strIDCaption_RowsFilled0));
        public static string strIDErrorMessageFillPatientStudy => Resources.GetString(nameof(strIDErrorMessageFillPatientStudy));
        public static string strIDErrorMessageFillPatientStudyDatabaseNotInitialized => Resources.GetString(nameof(strIDErrorMessageFillPatientStudyDatabaseNotInitialized));
        public static string strIDErrorMessageFillPatientStudyNullOrEmptyID => Resources.GetString(nameof(strIDErrorMessageFillPatientStudyNullOrEmptyID));
        public static string strIDErrorMessageFillPatientStudySeriesIDs => Resources.GetString(nameof(strIDErrorMessageFillPatientStudySeriesIDs));
        public static string strIDErrorMessageLeaveProgramToContinue => Resources.GetString(nameof(strIDErrorMessageLeaveProgramToContinue));
        public static string strIDErrorMessageLoadPatientData => Resources.GetString(nameof(strIDErrorMessageLoadPatientData));
        public static string strIDErrorMessageLoadPatientStudyData => Resources.GetString(nameof(strIDErrorMessageLoadPatientStudyData));
    }

    /// <summary>
    /// The number and text forms of the internal patient and study ids.
    /// </summary>
    public static class CryptUtils
    {
        /// <summary>
        /// The number written in the text; 0 when it is not a number.
        /// </summary>
        public static int GetInt(string strValue)
        {
            int iValue;
            return int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : 0;
        }

        public static string GetString(ref int iValue)
        {
            return iValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class WebDViewerUtils
    {
        /// <summary>
        /// A database text as shown: empty for null, trimmed unless bTrim is false.
        /// </summary>
        public static string GetString(string strValue, bool bTrim = true)
        {
            strValue = strValue ?? string.Empty;
            return bTrim ? strValue.Trim() : strValue;
        }
    }

    public static class DataRowExtensions
    {
        /// <summary>
        /// The text of a column of the row; empty for NULL or a column the row does not have.
        /// </summary>
        public static string GetString(this DataRow row, string strColumn)
        {
            return row.Table.Columns.Contains(strColumn) ? Database.DBUtils.GetDbString(row[strColumn], false) : string.Empty;
        }
    }

    /// <summary>
    /// The patient and series columns that FillPatientStudyData reads.
    /// </summary>
    public static class ConstantsDV
    {
        public const string strPatient_PatientID = "patId", strPatient_PatName = "patName", strPacs_StrSeriesID = "serInstId";
    }
}

namespace PelvoNo.Constants
{
    /// <summary>
    /// The study ("pacs"), patient and series tables that FillPatientStudyData reads, current and
    /// archived.
    /// </summary>
    public static class Tables
    {
        public const string Patients = "patients", ArchivePatients = "rev_patients", Pacs = "studies", ArchivePacs = "rev_studies",
            Series = "series", ArchiveSeries = "rev_series";
    }

    public static class ColumnNames
    {
        public static class Pacs
        {
            public const string IntStuID = "stuNum";
        }

        public static class Patient
        {
            public const string PatUID = "patNum";
        }
    }
}
