/*
 * Copies one series into a set of archive tables. It first checks the series number, then looks up
 * the metadata strings that belong to it. Next it finds or inserts the label, job and val rows in
 * that order, each new row linked to the one before it by ID. Last, it copies every image of the
 * series that has not been archived yet and links it to the val row. One connection serves all the
 * queries and is disposed in the finally block. Every failure returns false and leaves its reason
 * in Globals.strLastErrorTitle and Globals.strLastErrorMessage.
 */
using System;
using System.Web;
using System.Data;
using System.Web.SessionState;

using MySql.Data.MySqlClient;
using PelvoNo.Constants;
using System.Text;
using System.Linq;
using System.Data.SqlTypes;
using System.Net.Mail;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Numerics;
using System.Security.AccessControl;
using static PelvoNo.Constants.Globals;
using MySql.Data.Types;

namespace PelvoNo.Database
{
    /// <summary>
    /// DB Utilities
    /// </summary>
    public partial class DBUtils
    {
        public bool ArchiveSeries(string strSerNum, string strArchivePath)
        {

            string strErrTitle = "DBUtils.ArchiveSeries";
            // Carries success from one step to the next; every later step runs only while it is
            // still true.
            bool bRC = true;
            MySqlConnection conn = GetMySqlConnection();
            // Returns before the try block, so the finally block never sees a null connection.
            if (conn == null)
            {
                Globals.strLastErrorTitle = strErrTitle;
                Globals.strLastErrorMessage = "Could not connect the database.";
                return false;
            }

            try
            {
                DataSet dsResult = null;
                StringBuilder sbSQL = new StringBuilder();
                string strSQL;

                string strLabelID = string.Empty;
                string strJobID = string.Empty;
                string strValID = string.Empty;

                // Only a delimiter at index 2 or later cuts the string. For a delimiter at index
                // 5, Substring(0, 5) keeps the first five characters. A delimiter at index 0 or 1
                // leaves the string as it is, and it must then pass the digit check below.
                if (strSerNum.IndexOf(FIELD_DELIMITER, 0) > 1)
                {
                    strSerNum = strSerNum.Substring(0, strSerNum.IndexOf(FIELD_DELIMITER, 0));
                }

                // All() returns true for an empty string, so the IsNullOrEmpty test is what
                // rejects "". Allowing digits only matters because strSerNum is later concatenated
                // into SQL text without escaping.
                if (string.IsNullOrEmpty(strSerNum) || !strSerNum.All(c => c >= '0' && c <= '9'))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Invalid series number ", strSerNum);
                    return false;
                }


                // The lookups chain together: series to val JSON, series to DSImg instance ID,
                // that ID to job JSON and label, and label to label key. The first empty result
                // aborts, and the message names the key that failed.
                string strValJSON = VaultValJSONForSerNum(strSerNum, true);
                if (string.IsNullOrEmpty(strValJSON))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Could not find a metadata for ", strSerNum);
                    return false;
                }

                string strDSImgDataInstID = DSImgDataInstIDForSerNum(strSerNum, true);
                if (string.IsNullOrEmpty(strDSImgDataInstID))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Could not find a DSImg Data Set UUID for ", strSerNum);
                    return false;
                }

                string strJobJSON = JobRequestJSONForDSImgDataInstID(strDSImgDataInstID, true);
                if (string.IsNullOrEmpty(strJobJSON))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Could not find a job JSON for ", strDSImgDataInstID);
                    return false;
                }

                string strLabel = LabelForDSImgDataInstID(strDSImgDataInstID, true);
                if (string.IsNullOrEmpty(strLabel))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Could not find a label for ", strDSImgDataInstID);
                    return false;
                }

                string strLabelKey = LabelKeyForLabel(strLabel, true);
                if (string.IsNullOrEmpty(strLabelKey))
                {
                    Globals.strLastErrorTitle = strErrTitle;
                    Globals.strLastErrorMessage = string.Concat(strErrTitle, " Could not find a label key for ", strLabel);
                    return false;
                }

                // Label step: looks up an existing row by the escaped label key. Only one query
                // runs at a time on the shared connection.
                strSQL = string.Concat(SQL_SELECT_LABELID, MySqlHelper.EscapeString(strLabelKey), SQL_QUOTE);

                try
                {
                    using (MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(strSQL, conn))
                    {
                        dsResult = new DataSet();

                        int iRecords = mDataAdapter.Fill(dsResult);
                    }
                }

                catch (Exception ex)
                {
                    bRC = false;
                    Globals.strLastErrorTitle = strErrTitle;

                    // The message holds the title, a newline, the SQL that failed, SysErrString
                    // and the full exception text. The same layout is used for every query below.
                    string[] strLastError =
                    {
                       strErrTitle,
                       Environment.NewLine,
                       strSQL,
                       SysErrString,
                       ex.ToString()
                    };

                    Globals.strLastErrorMessage = string.Concat(strLastError);

                }

                // A failed query leaves dsResult without usable tables, so the method returns
                // before reading Tables[0].
                if (!bRC)
                {
                    return bRC;
                }

                // No row means the label is new. It is inserted, and its ID is then read back
                // through LabelIDForLabelKey. Otherwise the first column of the first row is taken
                // as the ID.
                if (dsResult.Tables[0].Rows.Count == 0)
                {
                    sbSQL.Clear();
                    sbSQL.Append(SQL_INSERT_LABEL);
                    sbSQL.Append(SQL_INSERT_LABEL_COLUMNS);
                    sbSQL.Append(string.Concat(SQL_INSERT_LABEL_VALUES, strLabel));
                    bRC = ExecuteSql(sbSQL.ToString());
                    if (bRC)
                    {
                        strLabelID = LabelIDForLabelKey(strLabelKey, true);
                    }
                }
                else
                {
                    strLabelID = dsResult.Tables[0].Rows[0][0].ToString();
                }

                // Also covers a failed label insert, so no job is created without a label ID.
                if (!bRC)
                {
                    return bRC;
                }

                // Job step: looks up an existing job row by the escaped job JSON.
                strSQL = string.Concat(SQL_SELECT_JOBID, MySqlHelper.EscapeString(strJobJSON), SQL_QUOTE);

                try
                {
                    using (MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(strSQL, conn))
                    {
                        dsResult = new DataSet();

                        int iRecords = mDataAdapter.Fill(dsResult);
                    }
                }

                catch (Exception ex)
                {
                    bRC = false;
                    Globals.strLastErrorTitle = strErrTitle;

                    string[] strLastError =
                    {
                       strErrTitle,
                       Environment.NewLine,
                       strSQL,
                       SysErrString,
                       ex.ToString()
                    };

                    Globals.strLastErrorMessage = string.Concat(strLastError);

                }

                if (!bRC)
                {
                    return bRC;
                }

                // A new job is inserted and then linked to the label through SQL_INSERT_LABELJOB.
                // When the job already exists, only its ID is reused and no link row is written.
                if (dsResult.Tables[0].Rows.Count == 0)
                {
                    sbSQL.Clear();
                    sbSQL.Append(SQL_INSERT_JOB);
                    sbSQL.Append(SQL_INSERT_JOB_COLUMNS);
                    sbSQL.Append(string.Concat(SQL_JOB_SEPARATOR, strDSImgDataInstID));
                    bRC = ExecuteSql(sbSQL.ToString());
                    if (bRC)
                    {
                        // The label-job link is built from strLabelID and this ID, so both must
                        // come from rows that already exist.
                        strJobID = JobIDForJobJSON(strJobJSON, true);
                        strSQL = string.Concat(SQL_INSERT_LABELJOB, strLabelID, SQL_JOB_SEPARATOR, strJobID);
                        bRC = ExecuteSql(strSQL);
                    }
                }
                else
                {
                    strJobID = dsResult.Tables[0].Rows[0][0].ToString();
                }

                if (!bRC)
                {
                    return bRC;
                }

                // Val step: the same find-or-insert pattern, keyed by the escaped val JSON.
                strSQL = string.Concat(SQL_SELECT_VALID, MySqlHelper.EscapeString(strValJSON), SQL_QUOTE);

                try
                {
                    using (MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(strSQL, conn))
                    {
                        dsResult = new DataSet();

                        int iRecords = mDataAdapter.Fill(dsResult);
                    }
                }

                catch (Exception ex)
                {
                    bRC = false;
                    Globals.strLastErrorTitle = strErrTitle;

                    string[] strLastError =
                    {
                       strErrTitle,
                       Environment.NewLine,
                       strSQL,
                       SysErrString,
                       ex.ToString()
                    };

                    Globals.strLastErrorMessage = string.Concat(strLastError);

                }

                if (!bRC)
                {
                    return bRC;
                }

                // A new val row is inserted with the series number appended and then linked to
                // strJobID through SQL_INSERT_JOBVAL. An existing val row only supplies its ID.
                if (dsResult.Tables[0].Rows.Count == 0)
                {
                    sbSQL.Clear();
                    sbSQL.Append(SQL_INSERT_VAL);
                    sbSQL.Append(SQL_INSERT_VAL_COLUMNS);
                    sbSQL.Append(string.Concat(SQL_VAL_SEPARATOR, strSerNum));
                    bRC = ExecuteSql(sbSQL.ToString());
                    if (bRC)
                    {
                        strValID = ValIDForValJSON(strValJSON, true);
                        strSQL = string.Concat(SQL_INSERT_JOBVAL, strJobID, SQL_VAL_SEPARATOR, strValID);
                        bRC = ExecuteSql(strSQL);
                    }
                }
                else
                {
                    strValID = dsResult.Tables[0].Rows[0][0].ToString();
                }

                if (!bRC)
                {
                    return bRC;
                }

                // Lists the images of the series. strSerNum is appended as it is, which relies on
                // the digits-only check above.
                strSQL = string.Concat(SQL_SELECT_NUMBEROPIMAGES, strSerNum);

                try
                {
                    using (MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(strSQL, conn))
                    {
                        dsResult = new DataSet();

                        int iRecords = mDataAdapter.Fill(dsResult);
                    }
                }

                catch (Exception ex)
                {
                    bRC = false;
                    Globals.strLastErrorTitle = strErrTitle;

                    string[] strLastError =
                    {
                       strErrTitle,
                       Environment.NewLine,
                       strSQL,
                       SysErrString,
                       ex.ToString()
                    };

                    Globals.strLastErrorMessage = string.Concat(strLastError);

                }

                if (!bRC)
                {
                    return bRC;
                }

                // dsImage holds the archive lookup for the current image, while dsResult keeps the
                // image list, so the two must stay separate. The loop also stops once bRC turns
                // false. Images inserted in earlier passes stay in place, since nothing here
                // removes them.
                DataSet dsImage = null;
                int iRow = 0;
                while (iRow < dsResult.Tables[0].Rows.Count && bRC)
                {
                    // Replace swaps every occurrence of PathToImages in the stored path, not just
                    // a leading one. For example, a path starting with PathToImages becomes the
                    // same path under strArchivePath.
                    string strImagePath = dsResult.Tables[0].Rows[iRow][COL_IMAGEPATH].ToString().Replace(PathToImages, strArchivePath);
                    // Checks by image UID whether this image is already in the archive. This keeps
                    // a repeated call for the same series from inserting it twice.
                    strSQL = string.Concat(SQL_SELECT_ARCHIVEDIMAGE, MySqlHelper.EscapeString(dsResult.Tables[0].Rows[iRow][COL_IMAGEUID].ToString()), SQL_QUOTE);

                    try
                    {
                        using (MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(strSQL, conn))
                        {
                            dsImage = new DataSet();

                            int iRecords = mDataAdapter.Fill(dsImage);
                        }
                    }

                    catch (Exception ex)
                    {
                        // A failed lookup skips the insert for this row. The loop then ends after
                        // iRow++ because bRC is false.
                        bRC = false;
                        Globals.strLastErrorTitle = strErrTitle;

                        string[] strLastError =
                        {
                           strErrTitle,
                           Environment.NewLine,
                           strSQL,
                           SysErrString,
                           ex.ToString()
                        };

                        Globals.strLastErrorMessage = string.Concat(strLastError);

                    }

                    if (bRC)
                    {
                        //only images not archived yet are inserted
                        if (dsImage.Tables[0].Rows.Count == 0)
                        {
                            sbSQL.Clear();
                            sbSQL.Append(SQL_INSERT_IMAGE);
                            sbSQL.Append(SQL_INSERT_IMAGE_COLUMNS);
                            // The image row's values come from the COL_IMAGEDATA column, read as a
                            // string and appended after the values prefix.
                            sbSQL.Append(string.Concat(SQL_INSERT_IMAGE_VALUES, dsResult.Tables[0].Rows[iRow][COL_IMAGEDATA].ToString()));
                            bRC = ExecuteSql(sbSQL.ToString());
                            if (bRC)
                            {
                                // The link row ties strValID to the archive path and the image
                                // UID. The path's separators are replaced with their escaped form,
                                // and the UID is escaped.
                                string[] strLinkSQL =
                                {
                                    SQL_INSERT_VALIMAGE,
                                    strValID,
                                    SQL_INSERT_VALIMAGE_PATH,
                                    strImagePath.Replace(PATH_SEPARATOR, PATH_SEPARATOR_ESCAPED),
                                    SQL_INSERT_VALIMAGE_UID,
                                    MySqlHelper.EscapeString(dsResult.Tables[0].Rows[iRow][COL_IMAGEUID].ToString()),
                                    SQL_QUOTE
                                };
                                strSQL = string.Concat(strLinkSQL);
                                bRC = ExecuteSql(strSQL);
                            }
                        }
                    }
                    // Moves to the next image whether or not this one was inserted.
                    iRow++;
                }
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns, so the
                // connection is always released.
                conn.Dispose();
            }
            // True only when every lookup and insert succeeded. Images that were already archived
            // count as success.
            return bRC;

        }
    }
}
