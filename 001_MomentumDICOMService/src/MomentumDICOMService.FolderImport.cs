/*
 * Imports DICOM images from a folder tree, either on a BackgroundWorker or by direct enumeration
 * when the database enables parallel import. AddImagesFromDirBW clears the shared cancelEvent and
 * completedEvent and starts the worker with the folder settings. CancelAddImagesFromDirBW signals
 * cancellation through cancelEvent or CancelAsync, depending on the import mode, then waits on
 * completedEvent. LogPathChange checks one folder, picks StoreReceivedImage or ReceiveImage as the
 * per-image handler, and runs EnumerateImagesInDir or the recursive parser over it.
 */
using CodeHelpers;
using CodeProject;
using DICOMSharp;
using DICOMSharp.Data;
using DICOMSharp.Network.Workers;
using DICOMSharp.Util;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Walks every file under the path and hands each file that parses as DICOM to the handler.
        /// It returns (files seen, files parsed), or null if cancelEvent is set during the walk.
        /// Filecount includes files skipped by date or extension: 10 files, with 3 older than
        /// startDT and 5 parsing, give (10, 5).
        /// </summary>
        Tuple<uint, uint> EnumerateImagesInDir(string newInboundPath, DateTime startDT, FileUtil.ImageAddedHandler imageAddedHandler)
        {
            // DateTime.MinValue means no date filter, so every file passes the age check.
            bool HasDirDT = startDT != DateTime.MinValue;
            uint Filecount = 0, HitCount = 0;
            bool bProcDerFile;
            foreach (FileData fd in FastDirectoryEnumerator.EnumerateFiles(newInboundPath, "*.*", SearchOption.AllDirectories))
            {
                Filecount++;
                // A zero timeout polls cancellation once per file without blocking.
                if (cancelEvent.WaitOne(0)) return null;
                bProcDerFile = true;
                if (HasDirDT && fd.LastWriteTime < startDT)
                {
                    bProcDerFile = false;
                    if (logVerbose && _DICOMListener.VerboseLogging)
                    {
                        string sMess = "Des: excluded file " + fd.Path +
                            " because it modified on " + fd.LastWriteTime +
                            " which is before " + startDT;
                        DLog(LogLevel.Info, sMess, sMess, "", DICOMEventType.ImagesImporting, true, null);
                    }
                }
                if (bProcDerFile)
                {
                    string sExt = Path.GetExtension(fd.Path).ToUpper();
                    // Files with no extension are also tried, because the parse result, not the
                    // file name, decides whether a file counts as a hit.
                    if (sExt == ".DCM" || string.IsNullOrEmpty(sExt) || sExt == StringResources.ReadString(5722))
                    {
                        DICOMData imageData = new DICOMData();
                        if (imageData.ParseFile(fd.Path, true, logListener))
                        {
                            HitCount++;
                            imageAddedHandler(imageData, fd.Path);
                        }
                    }
                }
            }
            return Tuple.Create(Filecount, HitCount);
        }

        /// <summary>
        /// Returns false without queuing anything if a run is already in progress.
        /// </summary>
        public bool AddImagesFromDirBW(string basePath, DateTime startDT, bool isArchive, bool addArchiveAfter)
        {
            if (!backgroundWorker.IsBusy)
            {
                // Both events are cleared before the start so that a signal left over from an
                // earlier run does not cancel or complete this run at once.
                bool _dbSetIdle = cancelEvent.Reset();
                bool _dbParaIdle = completedEvent.Reset();
                LogRecord args = new LogRecord(basePath, startDT, isArchive, addArchiveAfter);

                backgroundWorker.RunWorkerAsync(args);
                //true return is result of RunWorkerAsync attempt - not the job having been done
                return true;
            }
            else return false;
        }

        public void CancelAddImagesFromDirBW()
        {
            if (backgroundWorker.IsBusy)
            {
                // Parallel-import enumeration polls cancelEvent rather than the worker's
                // cancellation flag, so the signal has to match the mode.
                if (Database != null && Database.ParallelImport)
                {
                    bool __reset = cancelEvent.Set();
                }
                else backgroundWorker.CancelAsync();
                // Blocks the caller, with no timeout, until completedEvent is signalled.
                bool _reset = completedEvent.WaitOne();
            }
        }

        void LogPathChange(string newInboundPath, DateTime StartDT, bool isFromDSKs, ref BackgroundWorker bw)
        {
            string B4AftFolders = "", sMess = "";
            if (!isFromDSKs)
            {
                B4AftFolders = "Before";
            }
            else
            {
                B4AftFolders = "After";
            }
            sMess = StringResources.ReadString(29593) + B4AftFolders + StringResources.ReadString(29666) + newInboundPath;
            DLog(LogLevel.Info, sMess, sMess, isFromDSKs ? StringResources.ReadString(22118) : StringResources.ReadString(24494), DICOMEventType.ImagesImporting, true, null);
            DirectoryInfo di = new DirectoryInfo(newInboundPath);
            if (!di.Exists)
            {
                sMess = StringResources.ReadString(29701);
                DLog(LogLevel.Warning, sMess, sMess, isFromDSKs ? StringResources.ReadString(22118) : StringResources.ReadString(24494), DICOMEventType.ImagesImporting, true, null);
            }
            else
            {
                // The tuple returned by EnumerateImagesInDir is discarded here, so this method
                // treats a cancelled walk and a finished one alike.
                if (Database.ParallelImport)
                {
                    if (isFromDSKs)
                    {
                        EnumerateImagesInDir(newInboundPath, StartDT, StoreReceivedImage);
                    }
                    else EnumerateImagesInDir(newInboundPath, StartDT, ReceiveImage);
                }
                else if (isFromDSKs)
                {
                    // The recursive parser receives the worker by reference. StoreReceivedImage
                    // handles folders with isFromDSKs set, and ReceiveImage handles the others.
                    ParseAndLoadImagesFromDirectoryRecursively(di, StartDT, ref bw, StoreReceivedImage);
                }
                else ParseAndLoadImagesFromDirectoryRecursively(di, StartDT, ref bw, ReceiveImage);
                // Reached whether or not any file was imported.
                sMess = StringResources.ReadString(29742) + B4AftFolders + " new growth, directory available. ";
                DLog(LogLevel.Info, sMess, sMess, isFromDSKs ? StringResources.ReadString(21926) : StringResources.ReadString(21865), DICOMEventType.ImagesImporting, true, null);
            }
        }
    }
}
