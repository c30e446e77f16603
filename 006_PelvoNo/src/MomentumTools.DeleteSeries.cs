/*
 * Deletes one series completely, in a fixed order: its image files on disk, then its image rows,
 * then its series row, and finally its folder. The bViewingArchive flag picks the live or the
 * archive tables and base path throughout. A failure in any stage stops every later stage and
 * makes DeleteSeries return false, so a failed call can leave some files gone while all rows
 * remain, or rows gone while the folder remains. The two path helpers build directory paths by
 * joining a base path with study and series UIDs looked up through m_DBUtils.
 */
using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using System.ServiceModel;
using PelvoNo.Database;
using System.Net.Http;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region Public Functions
        /// <summary>
        /// Returns true only if every file, both row deletions and the folder removal succeed; a
        /// missing connection returns false before anything is touched.
        /// </summary>
        public bool DeleteSeries(string strSerNum, bool bViewingArchive = false)
        {
            string strCategory = "DeleteSeries";
            bool bSuccess = true;

            string strFile = string.Empty;
            string strThumbFile;

            // Resolved before any row is deleted, so the lookups inside GetPathToSeries run while
            // the series' records still exist; the folder itself is removed only at the very end.
            string strSeriesPath = GetPathToSeries(strSerNum, bViewingArchive);
            string[] files;

            // open connection
            MySqlConnection connection = m_DBUtils.GetMySqlConnection();
            // Nothing has been deleted yet at this point, so returning false here leaves disk and
            // database unchanged.
            if (connection == null)
            {
                Log(strCategory + ": Could not open a database connection.");
                return false;
            }

            // The table name is inserted with string.Format because identifiers cannot be bound as
            // parameters; only the two literals here can reach the query, while the series number
            // is bound as @SeriesNumber.
            string strTable = bViewingArchive ? "ImagesArchive" : "Images";
            // Get a list of all I-files in the series and delete them
            string strQuery = string.Format("SELECT ImgPath FROM {0} WHERE Series_Number = @SeriesNumber", strTable);
            DataSet ds = new DataSet();
            // These hold only the most recent file failure; each later failure overwrites them, so
            // at most one file error is logged per call.
            string failedKey = string.Empty, failedDetail = string.Empty;
            try
            {
                try
                {
                    MySqlDataAdapter da = new MySqlDataAdapter(strQuery, connection);
                    try
                    {
                        da.SelectCommand.Parameters.AddWithValue("@SeriesNumber", strSerNum);
                        ds = new DataSet();
                        // Fill creates the single result table read below as ds.Tables[0]; zero
                        // rows sends control to the folder-scan branch.
                        da.Fill(ds);
                    }
                    finally
                    {
                        if (da != null)
                        {
                            da.Dispose();
                        }
                    }
                    int iImagesToRemove = Convert.ToInt32(ds.Tables[0].Rows.Count);

                    if (iImagesToRemove > 0)
                    {
                        // The flag is checked only at the top of each pass, so after a failure the
                        // remaining companion files of that same image are still tried, but later
                        // images are not.
                        for (int iImageLoop = 0; iImageLoop < iImagesToRemove && bSuccess; ++iImageLoop)
                        {
                            // strFile is also what the outer catch logs, so an unexpected
                            // exception reports the path of the image being processed.
                            strFile = Convert.ToString(ds.Tables[0].Rows[iImageLoop]["ImgPath"]);
                            string strFileDir = Path.GetDirectoryName(strFile);
                            string strFileName = Path.GetFileName(strFile);
                            // if file exists, attempt to delete it
                            if (File.Exists(strFile))
                            {
                                try
                                {
                                    // A file that no longer exists is skipped silently rather than
                                    // counted as a failure.
                                    FileHelper.ForceDelete(strFile);
                                }
                                catch (Exception e)
                                {
                                    failedKey = strFile;
                                    failedDetail = e.ToString();
                                    bSuccess = false;
                                }
                            }

                            // XA files
                            string strFileXA;
                            // Companion names append a suffix to the full file name, extension
                            // included: an ImgPath of dir/img1.dcm gives dir, the separator,
                            // img1.dcm and the XA suffix.
                            strFileXA = strFileDir + FileHelper.pathSep + strFileName + FileHelper.eXAsuffix;
                            if (File.Exists(strFileXA))
                            {
                                try
                                {
                                    FileHelper.ForceDelete(strFileXA);
                                }
                                catch (Exception e)
                                {
                                    failedKey = strFileXA;
                                    failedDetail = e.ToString();
                                    bSuccess = false;
                                }
                            }

                            // XB files
                            strFileXA = strFileDir + FileHelper.pathSep + strFileName + FileHelper.eXBsuffix;
                            // strFileXA is reused for the XB and XC companions; only the suffix
                            // changes.
                            if (File.Exists(strFileXA))
                            {
                                try
                                {
                                    FileHelper.ForceDelete(strFileXA);
                                }
                                catch (Exception e)
                                {
                                    failedKey = strFileXA;
                                    failedDetail = e.ToString();
                                    bSuccess = false;
                                }
                            }

                            // XC files
                            strFileXA = strFileDir + FileHelper.pathSep + strFileName + FileHelper.eXCsuffix;
                            if (File.Exists(strFileXA))
                            {
                                try
                                {
                                    FileHelper.ForceDelete(strFileXA);
                                }
                                catch (Exception e)
                                {
                                    failedKey = strFileXA;
                                    failedDetail = e.ToString();
                                    bSuccess = false;
                                }
                            }

                            // unsrgb files
                            strThumbFile = strFile + FileHelper.umomsuffix;
                            // This companion is built by appending the suffix directly to the full
                            // stored path instead of rejoining directory and name.
                            if (File.Exists(strThumbFile))
                            {
                                try
                                {
                                    FileHelper.ForceDelete(strThumbFile);
                                }
                                catch (Exception e)
                                {
                                    failedKey = strThumbFile;
                                    failedDetail = e.ToString();
                                    bSuccess = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Remove jpgs with different image suffix since there is no i file to go by, existance of thm already checked.
                        //We do not delete pdf and mpeg files since they are the last images of the sed.
                        files = Directory.GetFiles(strSeriesPath, "*" + FileHelper.jpgSuffix);
                        // With no image rows there are no stored paths to follow, so the series
                        // folder is scanned by suffix instead; unlike the row branch, each loop
                        // here keeps going after a failure and tries every matching file.
                        for (int iFileLoop = 0; iFileLoop < files.Length; iFileLoop++)
                        {
                            string file = files[iFileLoop];
                            try
                            {
                                FileHelper.ForceDelete(file);
                            }
                            catch (Exception e)
                            {
                                failedKey = file;
                                failedDetail = e.ToString();
                                bSuccess = false;
                            }
                        }
                        files = Directory.GetFiles(strSeriesPath, "*" + FileHelper.eXAsuffix);
                        for (int iFileLoop = 0; iFileLoop < files.Length; iFileLoop++)
                        {
                            string file = files[iFileLoop];
                            try
                            {
                                FileHelper.ForceDelete(file);
                            }
                            catch (Exception e)
                            {
                                failedKey = file;
                                failedDetail = e.ToString();
                                bSuccess = false;
                            }
                        }
                        files = Directory.GetFiles(strSeriesPath, "*" + FileHelper.eXBsuffix);
                        for (int iFileLoop = 0; iFileLoop < files.Length; iFileLoop++)
                        {
                            string file = files[iFileLoop];
                            try
                            {
                                FileHelper.ForceDelete(file);
                            }
                            catch (Exception e)
                            {
                                failedKey = file;
                                failedDetail = e.ToString();
                                bSuccess = false;
                            }
                        }
                        files = Directory.GetFiles(strSeriesPath, "*" + FileHelper.eXDsuffix);
                        for (int iFileLoop = 0; iFileLoop < files.Length; iFileLoop++)
                        {
                            string file = files[iFileLoop];
                            try
                            {
                                FileHelper.ForceDelete(file);
                            }
                            catch (Exception e)
                            {
                                failedKey = file;
                                failedDetail = e.ToString();
                                bSuccess = false;
                            }
                        }
                        files = Directory.GetFiles(strSeriesPath, "*" + FileHelper.umomsuffix);
                        for (int iFileLoop = 0; iFileLoop < files.Length; iFileLoop++)
                        {
                            string file = files[iFileLoop];
                            try
                            {
                                FileHelper.ForceDelete(file);
                            }
                            catch (Exception e)
                            {
                                failedKey = file;
                                failedDetail = e.ToString();
                                bSuccess = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This also catches a failing query or Directory.GetFiles throwing because the
                    // series folder does not exist; the whole file stage then counts as failed.
                    bSuccess = false;
                    Log(string.Concat(new string[] { "Delete series error:", Environment.NewLine, Environment.NewLine, strFile, Environment.NewLine, Environment.NewLine, ex.ToString() }));
                }

                if (!string.IsNullOrEmpty(failedDetail))
                {
                    // Logged whether or not the outer catch also fired, so one call can write two
                    // error entries.
                    Log(string.Concat(new string[] { "Error deleting key", Environment.NewLine, Environment.NewLine, failedKey, Environment.NewLine, Environment.NewLine, failedDetail }));
                }

                if (!bSuccess)
                {
                    // Returning here skips both DELETE statements, so the rows still reference
                    // whatever files were not removed; the finally below still disposes the
                    // connection.
                    return false;
                }

                // Image rows go before the series row; if this statement fails, the series row is
                // kept so the series still exists in the database.
                strQuery = String.Format("DELETE FROM {0} WHERE Series_Number = @SeriesNumber", strTable);
                MySqlCommand cmd = new MySqlCommand(strQuery, connection);
                try
                {
                    cmd.Parameters.AddWithValue("@SeriesNumber", strSerNum);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    Log(string.Concat("Error deleting the image records of the series:", Environment.NewLine, Environment.NewLine, ex.ToString()));
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }

                // Stops before the series row is touched when the image rows could not be deleted.
                if (!bSuccess)
                {
                    return false;
                }

                // strTable is reassigned from the image table to the matching series table,
                // following the same archive flag.
                strTable = bViewingArchive ? "SeriesArchive" : "Series";
                strQuery = String.Format("DELETE FROM {0} WHERE Series_Number = @SeriesNumber", strTable);
                MySqlCommand cmdSeries = new MySqlCommand(strQuery, connection);
                try
                {
                    cmdSeries.Parameters.AddWithValue("@SeriesNumber", strSerNum);
                    cmdSeries.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    Log(string.Concat("Error deleting the series record:", Environment.NewLine, Environment.NewLine, ex.ToString()));
                }
                finally
                {
                    if (cmdSeries != null)
                    {
                        cmdSeries.Dispose();
                    }
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so the connection
                // is disposed before the folder step.
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            // The folder is kept whenever a database step failed, so disk contents are only fully
            // cleared after both rows are gone.
            if (!bSuccess)
            {
                return false;
            }

            // If the series went well, delete the folder (if any)
            if (Directory.Exists(strSeriesPath))
            {
                try
                {
                    // The recursive delete removes whatever the file stage left, including files
                    // with suffixes it never matched and any subfolders; if it fails, the rows are
                    // already gone and the call still returns false.
                    Directory.Delete(strSeriesPath, true);
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    Log(string.Concat(new string[] { "Error deleting directory", Environment.NewLine, Environment.NewLine, strSeriesPath, Environment.NewLine, Environment.NewLine, ex.ToString() }));
                }
            }

            // True here means every stage succeeded, or the folder did not exist after the
            // database deletions.
            return bSuccess;
        }

        /*****************************************************************************
        Return the full path to the directory of study strStuNum.
        *****************************************************************************/
        public string GetPathToStudy(string strStuNum, bool bViewingArchive = false)
        {
            // The result is the base path, the separator and the study UID: with base B and UID U
            // it is B, pathSep, U; the archive flag picks both the base path and the lookup's
            // table.
            return string.Concat(bViewingArchive ? m_PathToArchive : m_PathToImages, FileHelper.pathSep, m_DBUtils.GetStudyUIDForStudyNum(strStuNum, bViewingArchive));
        }

        /*****************************************************************************
        Return the full path to the directory of series strSerNum.
        *****************************************************************************/
        public string GetPathToSeries(string strSerNum, bool bViewingArchive = false)
        {
            // A series number maps to a study number first, which is then used to look up the
            // study UID for the middle path segment.
            string strStudy_Number = m_DBUtils.GetStuNumForSerNum(strSerNum, bViewingArchive);
            string strBasePath = bViewingArchive ? m_PathToArchive : m_PathToImages;

            // The path has three segments joined by FileHelper.pathSep: base path, study UID,
            // series UID. DeleteSeries relies on this being the folder that holds the series'
            // files.
            return string.Concat(strBasePath, FileHelper.pathSep, m_DBUtils.GetStudyUIDForStudyNum(strStudy_Number, bViewingArchive), FileHelper.pathSep,
                m_DBUtils.GetSeriesUIDForSerNum(strSerNum, bViewingArchive));
        }
        #endregion

    }
}
