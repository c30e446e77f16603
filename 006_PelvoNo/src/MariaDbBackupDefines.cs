using System;
using System.IO;
using System.Linq;

namespace PelvoNo
{
    /// <summary>
    /// The MariaDB backup rotation of MomentumTools.CreateMariaDbBackup: the folders of a backup
    /// set (Backup001/full, Backup001/inc001, ...), the limits of the rotation and the options of
    /// the mariabackup tool.
    /// </summary>
    public static class PelvoNoConstants
    {
        public const string PRODUCT_NAME = "Momentum", ERROR_TAG = "Error", MARIA_SERVICE_NAME = Constants.Globals.conMariaDBServiceName;
        public const string BACKUP_DIR_PREFIX = "Backup";
        public static readonly string INCREMENTAL_IDX_PREFIX = Path.DirectorySeparatorChar + "full";
        public static readonly string INC_BACKUP_DIR_PREFIX = Path.DirectorySeparatorChar + "inc";
        public static readonly string MYSQL_DIR_NAME = Path.DirectorySeparatorChar + "mysql";
        public static readonly string MB_BACKUP_EXE_FILE_NAME = Path.DirectorySeparatorChar == '\\' ? "mariabackup.exe" : "mariabackup";
        public const uint BACKUP_MIN = 1, BACKUP_MAX = 99, INCREMENTAL_MIN = 1, INCREMENTAL_MAX = 99;
        public const uint INCREMENTAL_START_IDX = 0, INCREMENTAL_START_DEF = 0, INCREMENTAL_INC = 1;
        public const string DEF_BACK_OPTION = "--backup --target-dir=", INC_BACK_OPTION = "--backup --target-dir=", BACK_TO = " --incremental-basedir=";
        public const string BACK_USER = " --user=", BACK_PASSWORD = " --password=", BACK_PORT = " --port=";
        public const string CREATING_BACKUP_DIR_MSG = "MariaDB backup", FULL_BACK_MSG = ": full backup", INCREMENTAL_MSG = ": incremental backup ", DOT_STRING_0 = ".";
        public const string COULDNT_FIND_BACKUP_DIR = " MariaDB backup could not find the previous incremental backup: ";
    }

    public static class DirectoryFolderName
    {
        public const string NAME_PADDING_0 = "000";

        /// <summary>
        /// True for a folder that holds nothing, or that does not exist.
        /// </summary>
        public static bool IsDirectoryEmpty(string strDir)
        {
            return !Directory.Exists(strDir) || !Directory.EnumerateFileSystemEntries(strDir).Any();
        }
    }

    public static class DiskUtil
    {
        public const uint MIN_BACK_INCREMENTALS = 1, MAX_BACK_INCREMENTALS = 99;

        /// <summary>
        /// Deletes the folder and all it holds; false when it can't.
        /// </summary>
        public static bool DeleteExactDir(string strDir)
        {
            try
            {
                Directory.Delete(strDir, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
