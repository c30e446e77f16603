/*
 * Recomputes the stored size, in kilobytes, of the files behind a set of instance rows and then
 * issues three further updates keyed by the values looked up along the way. The bArchive flag
 * picks one set of four table names, for the archive or the cache, and every query is assembled
 * from resource fragments plus those names and integer keys. Work runs only when the helper
 * reports a connection, under a lock on that helper, and any exception is logged and swallowed, so
 * callers never see a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelvoNo.Logging;
using Support;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// strSerID is either one integer or '+'-separated integers; with "12+34", parts is
        /// ["12","34"], iPrimaryKeyID becomes 34 and both parts are kept for the instance query,
        /// while a part that is not a number, such as the empty one in "5+", makes Convert.ToInt32
        /// throw and the catch logs it.
        /// </summary>
        public void UpdateDBFileSizes(string strSerID, bool bArchive = false)
        {
            // When the helper is not connected the method returns silently, with nothing logged.
            if (dbHelper.IsConnected)
            {
                try
                {
                    // Locking the shared helper keeps these lookups, reader and updates from
                    // interleaving with other code that locks the same instance.
                    lock (dbHelper)
                    {
                        if (dbHelper.Connect() && dbHelper.UseDatabase(databaseName))
                        {
                            int iPatientID = 0;
                            int iStudyID = 0;
                            int iPrimaryKeyID = 0;
                            int iInstanceID = 0;

                            // All four names switch together, so the lookups and updates below
                            // always stay within one family of tables.
                            string primaryLocation = bArchive ? "PrimaryArchiveLocation" : "PrimaryCacheLocation";
                            string secondaryLocation = bArchive ? "SecondaryArchiveLocation" : "SecondaryCacheLocation";
                            string deferredLocation = bArchive ? "DeferredArchiveLocation" : "DeferredCacheLocation";
                            string tableName = bArchive ? "Snapshot_Instances" : "CachedInstances";

                            var dicomDirs = new List<string>();

                            if (strSerID.Contains("+"))
                            {
                                var parts = strSerID.Split(new[] { "+" }, StringSplitOptions.None);
                                foreach (var item in parts)
                                    dicomDirs.Add(item);
                                iPrimaryKeyID = Convert.ToInt32(parts[1]);
                            }
                            else
                            {
                                iPrimaryKeyID = Convert.ToInt32(strSerID);
                            }

                            var studyID = dbHelper.CreateCommand(StringResources.ReadString(45597) + deferredLocation + StringResources.ReadString(4131) + iPrimaryKeyID).ExecuteScalar();
                            // A DBNull result ends the method before any size is touched; a null
                            // from an empty result is not matched here, and the unboxing cast then
                            // throws into the catch.
                            if (Convert.IsDBNull(studyID)) return;
                            iStudyID = (int)studyID;

                            // The second lookup is keyed by the first one's result, so the two run
                            // in this order.
                            var patientID = dbHelper.CreateCommand(StringResources.ReadString(45640) + secondaryLocation + StringResources.ReadString(2966) + iStudyID).ExecuteScalar();
                            if (Convert.IsDBNull(patientID)) return;
                            iPatientID = (int)patientID;

                            var iTotalSeriesFilesizePrimary = new List<int>();
                            var iTotalSeriesFilesizeSecondary = new List<string>();

                            string sQueryString = StringResources.ReadString(45683) + tableName + StringResources.ReadString(4131) + iPrimaryKeyID;
                            // Each part, including the one already used as iPrimaryKeyID, adds a
                            // fragment and its integer value; for "12+34" the base query ends in
                            // 34, then gains 12 and 34 again.
                            if (dicomDirs.Count > 1)
                                sQueryString = dicomDirs.Aggregate(sQueryString, (current, item) => current + StringResources.ReadString(45738) + Convert.ToInt32(item));

                            // Column 0 is read as an int instance id and column 1 as a path,
                            // filling two lists whose entries match by index.
                            var objReader = dbHelper.CreateCommand(sQueryString).ExecuteReader();
                            while (objReader.Read())
                            {
                                iTotalSeriesFilesizePrimary.Add((int)objReader[0]);
                                iTotalSeriesFilesizeSecondary.Add(Convert.ToString(objReader[1]));
                            }

                            // The reader is closed before the loop sends more commands through the
                            // same helper.
                            objReader.Close();

                            for (int i = 0; i < iTotalSeriesFilesizeSecondary.Count; i++)
                            {
                                iInstanceID = iTotalSeriesFilesizePrimary[i];
                                string objectPath = iTotalSeriesFilesizeSecondary[i];
                                int iTotalInstanceFilesize = 0;

                                // The three extra paths share the object's directory and base name
                                // and differ only in the resource suffix appended.
                                string objectFileBase = Path.GetDirectoryName(objectPath) + StringResources.ReadString(982) + Path.GetFileNameWithoutExtension(objectPath);
                                var objectFilePath1 = objectFileBase + StringResources.ReadString(876);
                                var objectFilePath2 = objectFileBase + StringResources.ReadString(865);
                                var objectFilePath3 = objectFileBase + StringResources.ReadString(835);

                                // Each file that exists adds its own length integer-divided by
                                // 1024, so rounding happens per file: two 1000-byte files add 0 +
                                // 0, not 1, and if none exist the total written is 0.
                                if (File.Exists(objectPath))
                                {
                                    var fileInfo = new FileInfo(objectPath);
                                    iTotalInstanceFilesize += (int) (fileInfo.Length / 1024);
                                }

                                if (File.Exists(objectFilePath1))
                                {
                                    var fileInfo = new FileInfo(objectFilePath1);
                                    iTotalInstanceFilesize += (int) (fileInfo.Length / 1024);
                                }

                                if (File.Exists(objectFilePath2))
                                {
                                    var fileInfo = new FileInfo(objectFilePath2);
                                    iTotalInstanceFilesize += (int) (fileInfo.Length / 1024);
                                }

                                if (File.Exists(objectFilePath3))
                                {
                                    var fileInfo = new FileInfo(objectFilePath3);
                                    iTotalInstanceFilesize += (int) (fileInfo.Length / 1024);
                                }

                                // One update per reader row stores the instance total under that
                                // row's id.
                                dbHelper.CreateCommand(StringResources.ReadString(41366) + tableName + StringResources.ReadString(45769) + iTotalInstanceFilesize
                                        + StringResources.ReadString(39710) + iInstanceID).ExecuteNonQuery();
                            }

                            // This update targets the deferred table for iPrimaryKeyID and names
                            // tableName twice, so it runs after every instance row has been
                            // rewritten.
                            dbHelper.CreateCommand(StringResources.ReadString(41366) + deferredLocation
                                    + StringResources.ReadString(45806) + tableName + StringResources.ReadString(4131) + iPrimaryKeyID
                                    + StringResources.ReadString(45923) + tableName + StringResources.ReadString(4131) + iPrimaryKeyID
                                    + StringResources.ReadString(46012) + iPrimaryKeyID).ExecuteNonQuery();

                            // The secondary-level update is keyed by iStudyID and names the
                            // deferred table three times, so it follows the update to that table.
                            dbHelper.CreateCommand(StringResources.ReadString(41366) + secondaryLocation
                                    + StringResources.ReadString(46051) + deferredLocation + StringResources.ReadString(2966) + iStudyID
                                    + StringResources.ReadString(46166) + deferredLocation + StringResources.ReadString(2966) + iStudyID
                                    + StringResources.ReadString(46277) + deferredLocation + StringResources.ReadString(2966) + iStudyID
                                    + StringResources.ReadString(46366) + iStudyID).ExecuteNonQuery();

                            // The last update is keyed by iPatientID and names the secondary table
                            // four times, completing the chain from instance rows up to the
                            // primary table.
                            dbHelper.CreateCommand(StringResources.ReadString(41366) + primaryLocation
                                    + StringResources.ReadString(46405) + secondaryLocation + StringResources.ReadString(2716) + iPatientID
                                    + StringResources.ReadString(46166) + secondaryLocation + StringResources.ReadString(2716) + iPatientID
                                    + StringResources.ReadString(46520) + secondaryLocation + StringResources.ReadString(2716) + iPatientID
                                    + StringResources.ReadString(46611) + secondaryLocation + StringResources.ReadString(2966) + iPatientID
                                    + StringResources.ReadString(46722) + iPatientID).ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged with their details and not rethrown; updates already
                    // executed before the failure stay in place.
                    Common.Log("Error updating database file sizes", StringResources.ReadString(1722) + StringHelpers.GetExceptionDetailsString(e));
                }
            }
        }
    }
}
