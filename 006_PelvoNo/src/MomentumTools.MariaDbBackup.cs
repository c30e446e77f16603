/*
 * Runs MariaDB backups through an external backup tool and starts, stops and checks the MariaDB
 * service. CreateMariaDbBackup clamps its limits, asks ScanLogOffsets which numbered backup set to
 * use, and calls ReplaceFileWithBackup when that set is the last allowed slot. FindBackupNumbers
 * then finds the newest incremental folder inside the set. A full or incremental command line is
 * built, with each incremental based on the full backup or the previous incremental, and the tool
 * is run and awaited. The set folder is reported only on a zero exit code.
 */
using MomentumGuardianLib;

using PelvoNo.Database;
using PelvoNo.Utils;

using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Management;

namespace PelvoNo
{        
   public partial class MomentumTools
   {

      #region Db backup/restore      

      #region MariaDb backup  

      /// <summary>
      /// Finds which numbered incremental folders exist under one backup set. currInc gets the
      /// highest existing index not above maxInc. nextInc grows by INCREMENTAL_INC for every
      /// existing folder found, including the one just past maxInc.
      /// </summary>
      private void FindBackupNumbers(string myBackupDir, uint maxInc, out uint currInc, out uint nextInc)
      {

         string padding = DirectoryFolderName.NAME_PADDING_0;

         uint maxIncCount = DiskUtil.MAX_BACK_INCREMENTALS;

         // Keeps maxInc within the DiskUtil bounds, so the probe loop below always ends.
         if (maxInc > maxIncCount)
            maxInc = maxIncCount;
         if (maxInc < DiskUtil.MIN_BACK_INCREMENTALS)
            maxInc = DiskUtil.MIN_BACK_INCREMENTALS;

         // If no incremental folder exists, both outputs stay at the minimum.
         currInc = DiskUtil.MIN_BACK_INCREMENTALS;
         nextInc = DiskUtil.MIN_BACK_INCREMENTALS;

         uint incPtr = PelvoNoConstants.INCREMENTAL_START_IDX;

         // The index is raised before each probe and the loop tests it after, so folders from
         // start+1 through maxInc+1 are checked. Example: if folders start+1, start+2 and maxInc+1
         // exist, currInc ends at start+2 and nextInc grows by three steps.
         do
         {
            incPtr++;
            if (Directory.Exists(myBackupDir + PelvoNoConstants.INC_BACKUP_DIR_PREFIX + incPtr.ToString(padding)))
            {
               // Indices are probed in ascending order, so the last qualifying hit is the highest
               // index, even if lower folders are missing.
               if (incPtr <= maxInc)
                  currInc = incPtr;
               nextInc += PelvoNoConstants.INCREMENTAL_INC;
            }

         } while (incPtr <= maxInc);

      }

      /// <summary>
      /// Returns a result whose Success is false on every early exit. It is set true, with
      /// CreatedBackupPath, only after the tool exits with code zero.
      /// </summary>
      public MariaDbBackupRet CreateMariaDbBackup(string backupRootPath, string dbUser, string dbPass, string dbPort, uint maxBackups = 5, uint maxIncrementals = 10, CancellationToken token = default)
      {
         MariaDbBackupRet bkRet = new MariaDbBackupRet(false);

         string bkPrefix = PelvoNoConstants.BACKUP_DIR_PREFIX;

         uint maxBackupsMax = PelvoNoConstants.BACKUP_MAX;
         uint maxIncrementalsMax = PelvoNoConstants.INCREMENTAL_MAX;

         // Both limits are clamped to the PelvoNoConstants bounds before they are used for set
         // rotation and incremental counting.
         if (maxBackups > maxBackupsMax)
            maxBackups = maxBackupsMax;
         if (maxBackups < PelvoNoConstants.BACKUP_MIN)
            maxBackups = PelvoNoConstants.BACKUP_MIN;

         if (maxIncrementals > maxIncrementalsMax)
            maxIncrementals = maxIncrementalsMax;
         if (maxIncrementals < PelvoNoConstants.INCREMENTAL_MIN)
            maxIncrementals = PelvoNoConstants.INCREMENTAL_MIN;

         string mbExePath = m_DBUtils.GetExePathDbTool() + PelvoNoConstants.MB_BACKUP_EXE_FILE_NAME;

         uint currBackIdx = 0;
         uint nextBackIdx = 0;
         uint nextIncIdx = 0;

         // ScanLogOffsets picks the backup set index to use now and the next set and incremental
         // indices. These feed the rotation call below.
         ScanLogOffsets(backupRootPath, maxBackups, out currBackIdx, out nextBackIdx, out nextIncIdx);
         string myCurrBackupDir = backupRootPath + bkPrefix + currBackIdx.ToString(DirectoryFolderName.NAME_PADDING_0);

         // The full-backup folder inside the set. Incrementals are found and based relative to it.
         string incIdcDir = myCurrBackupDir + PelvoNoConstants.INCREMENTAL_IDX_PREFIX;

         // When the chosen set is the last allowed slot, ReplaceFileWithBackup must succeed first,
         // otherwise no backup is taken.
         if (currBackIdx == maxBackups)
         {
            if (!ReplaceFileWithBackup(backupRootPath, nextBackIdx, nextIncIdx, maxBackups, maxIncrementals))
               return bkRet;
         }

         uint currIncIdx = PelvoNoConstants.INCREMENTAL_START_IDX;
         uint prevIncIdx = 0;

         // A missing set folder is created, and currIncIdx stays at its start value. A set folder
         // without the full-backup folder also keeps the start value.
         if (!Directory.Exists(myCurrBackupDir))
         {
            try
            {
               DirectoryInfo dir = Directory.CreateDirectory(myCurrBackupDir);
            }
            catch (Exception ex)
            {
               // if backup directory does not exist and cannot be created - log and return
               string logMsg = String.Concat(PelvoNoConstants.PRODUCT_NAME,
                  " MariaDB backup failed to create backup directory: ",
                  myCurrBackupDir,
                  ". Backup will not be performed! Exception error: ",
                  ex.Message);

               Logging.Common.Log(PelvoNoConstants.ERROR_TAG, logMsg);

               return bkRet;
            }
         }
         else if (Directory.Exists(incIdcDir))
         {
            // calc for longest possible inc for decrease use case
            FindBackupNumbers(myCurrBackupDir, maxIncrementals, out currIncIdx, out prevIncIdx);

            // The set already holds its maximum number of incrementals, so the index resets to the
            // default start and the work moves to the next set folder. The folder stays the same
            // when the set index is already at maxBackups.
            if (currIncIdx == maxIncrementals)
            {
               currIncIdx = PelvoNoConstants.INCREMENTAL_START_DEF;
               if (currBackIdx < maxBackups)
                  currBackIdx += PelvoNoConstants.INCREMENTAL_START_IDX;
               myCurrBackupDir = backupRootPath + bkPrefix + currBackIdx.ToString(DirectoryFolderName.NAME_PADDING_0);
               incIdcDir = myCurrBackupDir + PelvoNoConstants.INCREMENTAL_IDX_PREFIX;
            }
            else // in progress
            {
               // Otherwise the next incremental goes one step past the newest existing one.
               currIncIdx += PelvoNoConstants.INCREMENTAL_START_IDX;
            }
         }         

         string mbBackArgs = string.Empty;
         // Only index zero produces a full backup into incIdcDir. Every other index writes an
         // incremental folder named from the padded index.
         if (currIncIdx == 0) // first full backup
         {
            string[] mbBackArgsArr = new string[] {
               PelvoNoConstants.DEF_BACK_OPTION,
               incIdcDir,
               PelvoNoConstants.BACK_USER,
               dbUser,
               PelvoNoConstants.BACK_PASSWORD,
               dbPass,
               PelvoNoConstants.BACK_PORT,
               dbPort
            };
            // The parts are joined with no separator, so any spacing between options and values
            // has to come from the option constants.
            mbBackArgs = string.Concat(mbBackArgsArr);
         }
         else
         {
            string backDir = myCurrBackupDir + PelvoNoConstants.INC_BACKUP_DIR_PREFIX + currIncIdx.ToString(DirectoryFolderName.NAME_PADDING_0);
            // The first incremental is based on the full backup folder. Later ones are based on
            // the incremental just before them.
            if (currIncIdx == 1)
            {
               string[] mbBackArgsArr = new string[] {
                  PelvoNoConstants.INC_BACK_OPTION,
                  backDir,
                  PelvoNoConstants.BACK_TO,
                  incIdcDir,
                  PelvoNoConstants.BACK_USER,
                  dbUser,
                  PelvoNoConstants.BACK_PASSWORD,
                  dbPass,
                  PelvoNoConstants.BACK_PORT,
                  dbPort
               };
               mbBackArgs = string.Concat(mbBackArgsArr);
            }
            else
            {
               prevIncIdx = currIncIdx - 1;
               string prevBackDir = myCurrBackupDir + PelvoNoConstants.INC_BACKUP_DIR_PREFIX + prevIncIdx.ToString(DirectoryFolderName.NAME_PADDING_0);
               // An incremental cannot be chained without its predecessor, so a gap in the
               // numbering fails the whole backup and is logged.
               if (!Directory.Exists(prevBackDir))
               {

                  string errorMsg =
                           PelvoNoConstants.PRODUCT_NAME +
                           PelvoNoConstants.COULDNT_FIND_BACKUP_DIR + prevBackDir;
                  Logging.Common.Log(PelvoNoConstants.ERROR_TAG, errorMsg);

                  return bkRet;
               }

               string[] mbBackArgsArr = new string[] {
                  PelvoNoConstants.INC_BACK_OPTION,
                  backDir,
                  PelvoNoConstants.BACK_TO,
                  prevBackDir,
                  PelvoNoConstants.BACK_USER,
                  dbUser,
                  PelvoNoConstants.BACK_PASSWORD,
                  dbPass,
                  PelvoNoConstants.BACK_PORT,
                  dbPort
               };
               mbBackArgs = string.Concat(mbBackArgsArr);
            }
         }

         if (!string.IsNullOrEmpty(mbBackArgs))
         {
            ProcessUtil proc = m_DBUtils.RunExe(mbExePath, mbBackArgs);

            // The wait is cancellable through token. The exit code is read right after this.
            if (proc != null && !proc.HasExited)
            {
               proc.Wait(token);
            }

            string creatingMsg = PelvoNoConstants.CREATING_BACKUP_DIR_MSG;
            if (currIncIdx == 0)
            {
               creatingMsg = creatingMsg + PelvoNoConstants.FULL_BACK_MSG;
            }
            else
            {
               creatingMsg = creatingMsg + PelvoNoConstants.INCREMENTAL_MSG + currIncIdx.ToString(DirectoryFolderName.NAME_PADDING_0);
            }

            creatingMsg = creatingMsg + PelvoNoConstants.DOT_STRING_0;

            // A null process, meaning the tool did not start, is treated like a failing exit code.
            if (proc == null || proc.ExitCode != 0)
            {
               // log on process exit code
               string logMsg = creatingMsg + " Process exit code: " + (proc == null ? "none" : proc.ExitCode.ToString());

               Logging.Common.Log(PelvoNoConstants.ERROR_TAG, logMsg);

               return bkRet;
            }


            // After a successful run, any non-empty folder named MYSQL_DIR_NAME in the set is
            // deleted. The result of the delete does not affect Success.
            string fileToCheck = myCurrBackupDir + PelvoNoConstants.MYSQL_DIR_NAME;
            if (!DirectoryFolderName.IsDirectoryEmpty(fileToCheck))
            {
               bool rmDirSucc = DiskUtil.DeleteExactDir(fileToCheck);
            }

            bkRet.CreatedBackupPath = myCurrBackupDir;
            bkRet.Success = true;
         }

         return bkRet;
      }

      /// <summary>
      /// Returns true at once if the service is already running. Otherwise it requests a start with
      /// 30000 passed to StartService and reports the state from a fresh check, not from the start
      /// call.
      /// </summary>
      public static bool StartMariaDb()
      {
         if (IsServiceRunning(PelvoNoConstants.MARIA_SERVICE_NAME, out _))
            return true;

         StartService(PelvoNoConstants.MARIA_SERVICE_NAME, 30000);

         return IsServiceRunning(PelvoNoConstants.MARIA_SERVICE_NAME, out _);
      }

      /// <summary>
      /// Mirror of StartMariaDb. It returns true at once if the service is not running, and
      /// otherwise it reports success only if a fresh check after the stop request finds the
      /// service no longer running.
      /// </summary>
      public static bool StopMariaDb()
      {
         if (!IsServiceRunning(PelvoNoConstants.MARIA_SERVICE_NAME, out _))
            return true;

         StopService(PelvoNoConstants.MARIA_SERVICE_NAME, 30000);

         return IsServiceRunning(PelvoNoConstants.MARIA_SERVICE_NAME, out _) == false;
      }

      #endregion

      /// <summary>
      /// Uses IsServiceRunningLocal rather than the IsServiceRunning check used by the start and
      /// stop methods.
      /// </summary>
      public static bool IsMariaDbRunning()
      {
         return IsServiceRunningLocal(PelvoNoConstants.MARIA_SERVICE_NAME, out var _);
      }
      #endregion // Db Backup / Restore
   }
}
