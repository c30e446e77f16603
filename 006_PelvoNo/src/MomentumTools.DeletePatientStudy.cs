/*
 * Deletes a patient or one study from either the live tables or their archive counterparts, chosen
 * by the archive flag. DeletePatient looks up the patient's studies and passes each to
 * DeleteStudy, stopping at the first failure, and removes the patient row only when every study
 * was deleted. DeleteStudy calls DeleteSeries for each series number, deletes the files in the
 * study folder, then deletes the study row and finally the folder. Each method opens its own
 * connection and disposes it in a finally block, and reports any failure as false after logging
 * it.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;

using System.Data;
using System.Data.Common;

using PelvoNo.Database;
using Dicom.IO;
using Dicom;
using Dicom.IO.Buffer;
using MySql.Data.MySqlClient;

namespace PelvoNo
{
	public partial class MomentumTools
	{
        public bool DeletePatient(string strPatNum, bool bViewingArchive = false)
        {
			string strSqlLocation = "MomentumTools.DeleteStudy";
            bool success = true;

			MySqlConnection mysql = m_DBUtils.GetMySqlConnection();

			try
			{
				if (mysql == null)
				{
					LogError(strSqlLocation, "MySQL connection not created", true);
					return false;
				}

				// Browse all studies
				DataSet myDataset = new DataSet();

				// The archive flag picks the archive table for this lookup, and the patient delete
				// below uses the matching archive table.
				string strTable = bViewingArchive == true ? "study_archive" : "study";
				string strSql = "SELECT unique_study_num FROM " + strTable + " WHERE patid=@patid";

				try
				{
					using (MySqlDataAdapter mysqlAdapter = new MySqlDataAdapter(strSql, mysql))
					{
						mysqlAdapter.SelectCommand.Parameters.AddWithValue("@patid", strPatNum);
						mysqlAdapter.Fill(myDataset);
					}

					// The non-short-circuit & still ends the loop once success is false, so with
					// three studies where the second fails, the third is never tried.
					for (int row = 0; row < myDataset.Tables[0].Rows.Count & success; row++)
					{
						success = DeleteStudy(myDataset.Tables[0].Rows[row]["unique_study_num"].ToString(), bViewingArchive);
					}
				}
				catch (Exception e)
				{
					success = false;
					LogError(strSqlLocation, e.Message+" Sql="+strSql, true);
				}

				// If the study lookup threw, success is false here and the patient row is kept.
				if (success)
				{
					strTable = bViewingArchive == true ? "patient_archive" : "patient";
					strSql = "DELETE FROM " + strTable + " WHERE patid=@patid";

					MySqlCommand mysqlCommand = new MySqlCommand(strSql, mysql);
					mysqlCommand.Parameters.AddWithValue("@patid", strPatNum);

					try
					{
						mysqlCommand.ExecuteNonQuery();
						// Returns true even when no patient row matched.
						return true;

					}
					catch (Exception e)
					{
						success = false;
						LogError(strSqlLocation, e.Message + " Sql=" + strSql, true);
						return false;
					}
					finally
					{
						mysqlCommand.Dispose();
					}
				}
			}
			finally
			{
				if (mysql != null)
					mysql.Dispose();
			}

        	// Reached only when a study failed or the lookup threw, so this returns false.
        	return success;
		}


        public bool DeleteStudy(string strStuNum, bool bViewingArchive = false)
        {
			string strSqlLocation = "MomentumTools.DeleteStudy";
            bool success = true;

            // Find the disk location of the study
			string strPath = GetPathToStudy(strStuNum, bViewingArchive);

            MySqlConnection mysql = m_DBUtils.GetMySqlConnection();

			try
			{
				if (mysql == null)
				{
					LogError(strSqlLocation, "MySQL connection not created", true);
					return false;
				}

				// Browse all series
				DataSet myDataset = new DataSet();

				string strTable = bViewingArchive ? "study_archive" : "study";

				string strSql = "SELECT unique_series_num FROM " + strTable + " WHERE unique_study_num=@stunum";
				try
				{
					using (MySqlDataAdapter mysqlAdapter = new MySqlDataAdapter(strSql, mysql))
					{
						mysqlAdapter.SelectCommand.Parameters.AddWithValue("@stunum", strStuNum);
						mysqlAdapter.Fill(myDataset);
					}

					if (myDataset != null)
					{
						if (myDataset.Tables.Count > 0)
						{
							if (myDataset.Tables[0].Rows.Count > 0)
							{
								for (int row = 0; row < myDataset.Tables[0].Rows.Count & success; row++)
								{
									success = DeleteSeries(myDataset.Tables[0].Rows[row]["unique_series_num"].ToString(), bViewingArchive);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					success = false;
					LogError(strSqlLocation, e.Message + " Sql=" + strSql, true);
				}

				// A failed series or lookup returns before any file is touched.
				if (!success)
					return false;


				// Now delete the dicom files
				if (Directory.Exists(strPath))
				{
					// Only top-level files are listed, and each one is still attempted after an
					// earlier delete fails.
					string[] files = Directory.GetFiles(strPath, "*");
					for (int i = 0; i < files.Length; i++)
					{
						try
						{
							File.Delete(files[i]);
						}
						catch (Exception)
						{
							success = false;
						}
					}
				}

				if (!success)
					return false;

				// The study row goes only after every file was deleted.
				strTable = bViewingArchive == true ? "study_archive" : "study";
				strSql = "DELETE FROM " + strTable + " WHERE unique_study_num=@stunum";

				MySqlCommand mysqlCommand = new MySqlCommand(strSql, mysql);
				mysqlCommand.Parameters.AddWithValue("@stunum", strStuNum);

				try
				{
					mysqlCommand.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					success = false;
					LogError(strSqlLocation, e.Message + " Sql=" + strSql, true);
				}
				finally
				{
					mysqlCommand.Dispose();
				}
			}
			finally
			{
				if (mysql != null)
					mysql.Dispose();
			}

			// When the row delete failed, the folder is kept.
			if (!success)
				return false;

			// Now delete the study folder
			if (Directory.Exists(strPath))
			{
				try
				{
					// Non-recursive, so a folder still holding subdirectories throws; the study
					// row is already deleted by then and the method returns false.
					Directory.Delete(strPath, false);
				}
				catch (Exception e)
				{
					success = false;
					LogError(strSqlLocation, "Could not delete folder " + strPath + ": " + e.Message, true);
				}
			}

			return success;
		}
    }
}
