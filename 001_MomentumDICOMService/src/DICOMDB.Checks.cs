using System;
using System.Data.Common;
using System.IO;
using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using DICOMSharp.Network.Connections;

namespace MomentumDICOMService
{
    /// <summary>
    /// The SQL of the remote entities (dicom_targets: title, address, port, target) that DICOMDB
    /// joins with SetString values, and of the sizes of the database and of its archive tables in KB.
    /// </summary>
    internal static class DB_PARAMS
    {
        public const string
            GTE_ENTITIES = "SELECT `title`, `address`, `port`, `target` FROM `dicom_targets`",
            GT_ENTITIES_COUNTER = "SELECT COUNT(*) FROM `dicom_targets`",
            C_ENTITY = "title", C_HOST = "address", C_PORT = "port", C_NOTE = "target",
            DEL_ENTITY = "DELETE FROM `dicom_targets` WHERE `title` = ", DEL_ENTITY_END = ";",
            ADD_AE = "INSERT INTO `dicom_targets` (`title`, `address`, `port`, `target`) VALUES (",
            P_HOST = ", ", P_PORT = ", ", P_NOTE = ", ", ADD_AE_END = ");",
            GT_DB_CURRENT_SIZE = "SELECT COALESCE(SUM(data_length + index_length), 0) DIV 1024 FROM information_schema.TABLES WHERE table_schema = DATABASE()",
            GT_DB_MAX_SIZE = "SELECT COALESCE(SUM(data_length + index_length), 0) DIV 1024 FROM information_schema.TABLES WHERE table_schema = DATABASE() AND table_name IN ('rev_patients', 'rev_studies', 'rev_series', 'images_archive')";
    }

    public partial class DICOMDB
    {
        /// <summary>
        /// Longest value a query may give for a matching key (a LO value).
        /// </summary>
        public const int DICOM_QUERY_VALUE_MAXLEN = 64;

        /// <summary>
        /// Whether verbose log lines go to the database rather than to IPC.
        /// </summary>
        public static bool LOG_VERBOSE_TO_DB;

        /// <summary>
        /// Whether an association is accepted only from a sender on the white list.
        /// </summary>
        public bool VerifyConnectionIncoming;

        public long maxDBPartitionSizeBytes;

        public string dbName => dbHelper.dbName;
        public bool IsConfigured => dbHelper.isConfigurationSet();
        public bool IsEnabled => dbHelper.isConfigurationSet();

        public bool IsConnectionValid()
        {
            return dbHelper.IsConnected;
        }

        /// <summary>
        /// Connects, and selects the database, when that has not been done yet.
        /// </summary>
        public bool CheckDB()
        {
            return dbHelper.IsConnected || dbHelper.Reconnect();
        }

        /// <summary>
        /// The archive tables live in the same database.
        /// </summary>
        public bool CheckArchiveDB()
        {
            return CheckDB();
        }

        /// <summary>
        /// Attaches to the database; when it is missing, creates it only if asked to.
        /// </summary>
        public bool attachToDatabase(bool bCreateIfMissing)
        {
            if (dbHelper.Reconnect())
            {
                return true;
            }
            return bCreateIfMissing && dbHelper.Connect() && EnsureDatabaseExists(dbName) && dbHelper.Reconnect();
        }

        private void SetUseSplitFolders(bool value) => IsSetup = value;
        private void SetIsArchiveDB(bool value) => IsArchiveSetup = value;
        private void SetSystemConfig(long sizeKB) => TotalSizeKB = sizeKB;
        private void SetArchiveSystemConfig(long sizeKB) => TotalArchiveSizeKB = sizeKB;
        private void SetDefaultSystemConfig() => TotalSizeKB = 0;
        private void SetDefaultArchiveSystemConfig() => TotalArchiveSizeKB = 0;

        /// <summary>
        /// The remote entity at this address, with its note; null when none is.
        /// </summary>
        public Tuple<ApplicationEntity, string> GetWhiteListEntry(string ipAddress)
        {
            lock (dbHelper)
            {
                using (DbDataReader reader = dbHelper.CreateCommand(DB_PARAMS.GTE_ENTITIES + " WHERE `address` = @p0", ipAddress).ExecuteReader())
                {
                    return reader.Read() ? new Tuple<ApplicationEntity, string>(new ApplicationEntity(PelvoNo.Database.DBUtils.GetDbString(reader[DB_PARAMS.C_ENTITY], true), PelvoNo.Database.DBUtils.GetDbString(reader[DB_PARAMS.C_HOST], true), (ushort)PelvoNo.Database.DBUtils.GetDbInt(reader[DB_PARAMS.C_PORT], 0)), PelvoNo.Database.DBUtils.GetDbString(reader[DB_PARAMS.C_NOTE], true)) : null;
                }
            }
        }

        /// <summary>
        /// Stores an instance: its file at its storage path under DBImagesPath (study, series and
        /// instance UID), copied there when asked, and its patient, study, series and image rows in
        /// the imaging tables (the archive's when asked), each found again by its ID or UID. An image
        /// already stored is replaced only when overwrite is set. An instance whose patient name or
        /// ID is blank is refused unless AcceptBlankPatientNameAndId is set.
        /// </summary>
        public bool StoreImage(DICOMData data, string filePath, out bool blankPatient, bool overwrite, bool copyToStorage, bool isArchive)
        {
            string patientId = ReadTagValue(data, DICOMTags.PatientID, string.Empty).Trim();
            string patientName = ReadTagValue(data, DICOMTags.PatientName, string.Empty).Trim();
            blankPatient = patientId.Length == 0 || patientName.Length == 0;
            if (blankPatient && !AcceptBlankPatientNameAndId)
            {
                return false;
            }
            string storagePath = data.GetStoragePath(logger);
            if (storagePath.Length == 0)
            {
                return false;
            }
            string storedFile = filePath;
            if (copyToStorage)
            {
                storedFile = Path.Combine(DBImagesPath, storagePath);
                if (!string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(storedFile), StringComparison.OrdinalIgnoreCase))
                {
                    if (File.Exists(storedFile) && !overwrite)
                    {
                        return false;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(storedFile));
                    File.Copy(filePath, storedFile, true);
                }
            }

            string patients = isArchive ? "rev_patients" : "patients", studies = isArchive ? "rev_studies" : "studies";
            string series = isArchive ? "rev_series" : "series", images = isArchive ? "images_archive" : "images";
            lock (dbHelper)
            {
                string studyUid = ReadTagValue(data, DICOMTags.StudyInstanceUID, string.Empty).Trim();
                string seriesUid = ReadTagValue(data, DICOMTags.SeriesInstanceUID, string.Empty).Trim();
                string instanceUid = ReadTagValue(data, DICOMTags.SOPInstanceUID, string.Empty).Trim();
                object patNum = FindOrInsert("SELECT patNum FROM " + patients + " WHERE patId = @p0 AND patName = @p1", new object[] { patientId, patientName },
                    "INSERT INTO " + patients + " (patId, patName, patBirthday) VALUES (@p0, @p1, @p2)", patientId, patientName, ReadTagValue(data, DICOMTags.PatientBirthDate, string.Empty).Trim());
                object stuNum = FindOrInsert("SELECT stuNum FROM " + studies + " WHERE stuInstId = @p0", new object[] { studyUid },
                    "INSERT INTO " + studies + " (patNum, stuInstId, stuDate, stuTime, accessionNum) VALUES (@p0, @p1, @p2, @p3, @p4)", patNum, studyUid,
                    ReadTagValue(data, DICOMTags.StudyDate, string.Empty).Trim(), ReadTagValue(data, DICOMTags.StudyTime, string.Empty).Trim(), ReadTagValue(data, DICOMTags.AccessionNumber, string.Empty).Trim());
                object serNum = FindOrInsert("SELECT serNum FROM " + series + " WHERE serInstId = @p0", new object[] { seriesUid },
                    "INSERT INTO " + series + " (stuNum, serInstId) VALUES (@p0, @p1)", stuNum, seriesUid);
                object imgNum = dbHelper.CreateCommand("SELECT ImgNum FROM " + images + " WHERE instUID = @p0", instanceUid).ExecuteScalar();
                if (imgNum == null)
                {
                    dbHelper.CreateCommand("INSERT INTO " + images + " (serNum, instUID, ImgPath) VALUES (@p0, @p1, @p2)", serNum, instanceUid, storedFile).ExecuteNonQuery();
                }
                else if (overwrite)
                {
                    dbHelper.CreateCommand("UPDATE " + images + " SET serNum = @p0, ImgPath = @p1 WHERE ImgNum = @p2", serNum, storedFile, imgNum).ExecuteNonQuery();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The key that the query finds; when it finds none, the row is inserted and found again.
        /// </summary>
        private object FindOrInsert(string select, object[] keys, string insert, params object[] values)
        {
            object found = dbHelper.CreateCommand(select, keys).ExecuteScalar();
            if (found == null)
            {
                dbHelper.CreateCommand(insert, values).ExecuteNonQuery();
                found = dbHelper.CreateCommand(select, keys).ExecuteScalar();
            }
            return found;
        }
    }
}
