using System;
using System.Drawing;
using Dicom;
using MySql.Data.MySqlClient;

namespace PelvoNo
{
    /// <summary>
    /// What the viewer (MomentumViewer) asks of the tools and no other part does.
    /// </summary>
    public partial class MomentumTools
    {
        /// <summary>
        /// Opens a DICOM file for redaction: its template rectangles, its image and its maker,
        /// model and software version. A missing file comes back with no image and
        /// DicomFileIsNull.
        /// </summary>
        public RedactRectsRet OpenDicom(string strDICOMImage)
        {
            GetRedactRectsForFromString(strDICOMImage, out _, out RedactRectsRet rret, out Image bmp, out DicomFile dicomFile, out bool bFileExists);
            if (!bFileExists)
            {
                rret.DicomBlacklist = Media.BlacklistedDicom.DicomFileIsNull;
                return rret;
            }
            rret.Image = (Bitmap)bmp;
            Media.MediaUtilsFoDICOM.GetMakeModelVersion(dicomFile, out rret.Manufacturer, out rret.Model, out rret.Revision);
            return rret;
        }

        /// <summary>
        /// Counts the cine files of every series of a study; true when there is at least one.
        /// </summary>
        public bool GetCineFiles(string strStuNum, ref int iCineCount, bool bViewingArchive = false)
        {
            iCineCount = 0;
            foreach (string strSerNum in m_DBUtils.GetSerNumsForStuNum(strStuNum, bViewingArchive).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                iCineCount += m_DBUtils.GetCineFilesForSerNum(strSerNum, bViewingArchive)?.Length ?? 0;
            return iCineCount > 0;
        }

        /// <summary>
        /// Clears the export result of the patient that holds the series, so that the background
        /// service sends it again; false when the series or its patient is not found or the
        /// update fails.
        /// </summary>
        public bool ExportRetries(string strSerNum, bool bViewingArchive = false)
        {
            string strPatNum = m_DBUtils.GetPatNumForStuNum(m_DBUtils.GetStuNumForSerNum(strSerNum, bViewingArchive), bViewingArchive);
            if (string.IsNullOrEmpty(strPatNum))
                return false;
            string strTable = Database.DBUtils.PatientTable(bViewingArchive);
            MySqlCommand cmd = new MySqlCommand("UPDATE " + strTable + " SET Exported = 0, ExportFailCode = 0 WHERE patNum = @patNum");
            cmd.Parameters.AddWithValue("@patNum", strPatNum);
            return m_DBUtils.ExecuteSql(cmd);
        }
    }
}
