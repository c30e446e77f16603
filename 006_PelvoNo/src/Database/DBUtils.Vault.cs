/*
 * Looks up single values that link a series to the vault tables, and supplies the SQL fragments
 * for building the vault's inserts. Every look-up passes its query and one value to VaultLookup.
 * VaultLookup runs the query on a fresh connection with the value as a parameter and returns the
 * first column of the first row as a string. The fragments are prefixes meant to have a value
 * appended, and those that end in an opening quote need SQL_QUOTE after that value.
 */
using System;
using MySql.Data.MySqlClient;
using PelvoNo.Constants;

namespace PelvoNo.Database
{
    /// <summary>
    /// The vault that ArchiveSeries fills: what a series' data sets (dsimg_datasets: the series'
    /// metadata JSON, its data set instance id, the job request JSON, the label number and key)
    /// put in the vault's labels, jobs, vals, images and their links. The statements are built by
    /// concatenation, as ArchiveSeries puts them together; the look-ups take parameters.
    /// </summary>
    public partial class DBUtils
    {
        /// <summary>
        /// A value appended after an opening quote lands inside a quoted MySQL string literal,
        /// where a single backslash starts an escape. PATH_SEPARATOR_ESCAPED is the form a path
        /// separator takes there, so each backslash in a path is written twice.
        /// </summary>
        private const string FIELD_DELIMITER = ",", SQL_QUOTE = "'", SQL_JOB_SEPARATOR = ", ", SQL_VAL_SEPARATOR = ", ",
            PATH_SEPARATOR = "\\", PATH_SEPARATOR_ESCAPED = "\\\\",
            COL_IMAGEPATH = "ImgPath", COL_IMAGEUID = "instUID", COL_IMAGEDATA = "ImgNum",
            SQL_SELECT_LABELID = "SELECT l.labelId FROM vault_labels l JOIN dsimg_datasets d ON d.label = l.label WHERE d.labelKey = '",
            SQL_INSERT_LABEL = "INSERT INTO vault_labels ", SQL_INSERT_LABEL_COLUMNS = "(label) ", SQL_INSERT_LABEL_VALUES = "SELECT ",
            SQL_SELECT_JOBID = "SELECT j.jobId FROM vault_jobs j JOIN dsimg_datasets d ON d.dsImgDataInstId = j.dsImgDataInstId WHERE d.jobJson = '",
            SQL_INSERT_JOB = "INSERT INTO vault_jobs ", SQL_INSERT_JOB_COLUMNS = "(archived, dsImgDataInstId) SELECT 1",
            SQL_INSERT_LABELJOB = "INSERT INTO vault_label_jobs (labelId, jobId) SELECT ",
            SQL_SELECT_VALID = "SELECT v.valId FROM vault_vals v JOIN dsimg_datasets d ON d.serNum = v.serNum WHERE d.valJson = '",
            SQL_INSERT_VAL = "INSERT INTO vault_vals ", SQL_INSERT_VAL_COLUMNS = "(archived, serNum) SELECT 1",
            SQL_INSERT_JOBVAL = "INSERT INTO vault_job_vals (jobId, valId) SELECT ",
            SQL_SELECT_NUMBEROPIMAGES = "SELECT ImgNum, instUID, ImgPath FROM Images WHERE Series_Number = ",
            SQL_SELECT_ARCHIVEDIMAGE = "SELECT instUID FROM vault_images WHERE instUID = '",
            SQL_INSERT_IMAGE = "INSERT INTO vault_images ", SQL_INSERT_IMAGE_COLUMNS = "(instUID, ImgPath) ",
            SQL_INSERT_IMAGE_VALUES = "SELECT instUID, ImgPath FROM Images WHERE ImgNum = ",
            SQL_INSERT_VALIMAGE = "INSERT INTO vault_val_images (valId, ImgPath, instUID) SELECT ", SQL_INSERT_VALIMAGE_PATH = ", '", SQL_INSERT_VALIMAGE_UID = "', '";

        /// <summary>
        /// static readonly rather than const because Environment.NewLine is read at run time; it
        /// puts "System error: " and the exception on the line after the failed SQL.
        /// </summary>
        private static readonly string SysErrString = Environment.NewLine + "System error: ";

        /// <summary>
        /// These five walk dsimg_datasets: a series number gives valJson and dsImgDataInstId, an
        /// instance id gives jobJson and label, and a label gives labelKey.
        /// </summary>
        private string VaultValJSONForSerNum(string strSerNum, bool bKeepError)
        {
            return VaultLookup("SELECT valJson FROM dsimg_datasets WHERE serNum = @value", strSerNum, bKeepError);
        }

        private string DSImgDataInstIDForSerNum(string strSerNum, bool bKeepError)
        {
            return VaultLookup("SELECT dsImgDataInstId FROM dsimg_datasets WHERE serNum = @value", strSerNum, bKeepError);
        }

        private string JobRequestJSONForDSImgDataInstID(string strDSImgDataInstID, bool bKeepError)
        {
            return VaultLookup("SELECT jobJson FROM dsimg_datasets WHERE dsImgDataInstId = @value", strDSImgDataInstID, bKeepError);
        }

        private string LabelForDSImgDataInstID(string strDSImgDataInstID, bool bKeepError)
        {
            return VaultLookup("SELECT label FROM dsimg_datasets WHERE dsImgDataInstId = @value", strDSImgDataInstID, bKeepError);
        }

        private string LabelKeyForLabel(string strLabel, bool bKeepError)
        {
            return VaultLookup("SELECT labelKey FROM dsimg_datasets WHERE label = @value", strLabel, bKeepError);
        }

        /// <summary>
        /// These three join to vault_labels, vault_jobs and vault_vals, so they stay empty until
        /// the vault table holds a row matching the data set.
        /// </summary>
        private string LabelIDForLabelKey(string strLabelKey, bool bKeepError)
        {
            return VaultLookup("SELECT l.labelId FROM vault_labels l JOIN dsimg_datasets d ON d.label = l.label WHERE d.labelKey = @value", strLabelKey, bKeepError);
        }

        private string JobIDForJobJSON(string strJobJSON, bool bKeepError)
        {
            return VaultLookup("SELECT j.jobId FROM vault_jobs j JOIN dsimg_datasets d ON d.dsImgDataInstId = j.dsImgDataInstId WHERE d.jobJson = @value", strJobJSON, bKeepError);
        }

        private string ValIDForValJSON(string strValJSON, bool bKeepError)
        {
            return VaultLookup("SELECT v.valId FROM vault_vals v JOIN dsimg_datasets d ON d.serNum = v.serNum WHERE d.valJson = @value", strValJSON, bKeepError);
        }

        /// <summary>
        /// The first column of the first row the query finds for the value; empty when there is
        /// none or the query fails (then, with bKeepError, left as the last error).
        /// </summary>
        private string VaultLookup(string strSQL, string strValue, bool bKeepError)
        {
            try
            {
                // Each call opens its own connection, and the using blocks dispose it and the
                // command even on exception. " LIMIT 1" is appended, so the SQL passed in must end
                // where a LIMIT clause may follow.
                using (MySqlConnection conn = GetMySqlConnection())
                using (var cmd = new MySqlCommand(strSQL + " LIMIT 1", conn))
                {
                    cmd.Parameters.AddWithValue("@value", strValue);
                    object result = cmd.ExecuteScalar();
                    // ExecuteScalar gives null for no row and DBNull for a null column. Both
                    // return empty, as does a stored empty string, so an empty result cannot tell
                    // these three apart.
                    return result == null || result is DBNull ? string.Empty : Convert.ToString(result);
                }
            }
            catch (Exception ex)
            {
                // Without bKeepError the globals stay as they were, so an earlier error message
                // survives; the title is the same whichever look-up failed.
                if (bKeepError)
                {
                    Globals.strLastErrorTitle = "DBUtils.ArchiveSeries";
                    Globals.strLastErrorMessage = strSQL + SysErrString + ex;
                }
                return string.Empty;
            }
        }
    }
}
