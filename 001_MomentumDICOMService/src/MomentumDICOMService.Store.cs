/*
 * Handles incoming DICOM C-STORE requests and rescans stored .dcm files. For a request, it checks
 * for pixel data, saves the instance to a file under m_ImageStoragePath, records it through
 * Database.StoreImage, and answers the sender with SUCCESS, WARNING or ERROR depending on which
 * step failed. The sequential rescan reloads only files under directories whose relative path
 * begins with "Rejected", and it honours BackgroundWorker cancellation. The parallel rescan parses
 * every matching file concurrently. Both rescans hand each parsed instance and its path to the
 * caller's ImageAddedHandler.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;
using DICOMSharp.Data.Tags;
using DICOMSharp.Network.Connections;
using DICOMSharp.Network.Workers;
using DICOMSharp.Util;
using PelvoNo.Logging;
using MomentumIPC;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        private void HandleStoreRequest(DICOMConnection connection, DICOMData data)
        {
            // Receipt of every instance is logged at Warning level, before any validation.
            string msg = connection.GetAssociation().GetCallingAETitle() + " : Instance received";
            DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRQ, false);

            try
            {

                // An instance without pixel data is kept only when storeMetadata is set. Otherwise
                // it is answered with WARNING rather than ERROR.
                if (!data.ContainsElement(DICOMTags.PixelData) && !storeMetadata)
                {
                    string contents = "No pixel data";
                    msg = connection.GetAssociation().GetCallingAETitle() + " : Ignored image - " + contents;
                    DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRSPError, false);

                    connection.SendResponseMessage(CommandStatus.WARNING);
                    return;
                }

                // A backslash is appended only if it is missing, so "D:\Img" and "D:\Img\" both
                // give "D:\Img\<generated name>".
                string SavePath = m_ImageStoragePath;
                if (!m_ImageStoragePath.EndsWith("\\"))
                {
                    SavePath += "\\";
                }
                SavePath += FileUtil.GenerateFilenameFromImage(data, logListener);

                // The database is only touched after the file is written. If Save returns false,
                // no database record is attempted.
                if (data.Save(SavePath, logListener))
                {
                    // blankPatient is read in both branches below, so it matters for success and
                    // failure alike.
                    if (Database.StoreImage(data, SavePath, out bool blankPatient, false, false, false))
                    {
                        LogLevel level = LogLevel.Info;
                        msg = connection.GetAssociation().GetCallingAETitle() + " : Image Processed";
                        // Blank patient data on a stored image is only reported when verbose
                        // logging is on. Otherwise it logs as a plain Info success.
                        if (blankPatient && _DICOMListener.VerboseLogging)
                        {
                            level = LogLevel.Warning;
                            msg = msg + " with blank patient name or ID";
                        }
                        DLog(level, msg, msg, "", DICOMEventType.CStoreRQ, false);
                        connection.SendResponseMessage(CommandStatus.SUCCESS);
                    }
                    else
                    {
                        msg = connection.GetAssociation().GetCallingAETitle() + " : Failed to store image";
                        if (blankPatient && !Database.AcceptBlankPatientNameAndId)
                        {
                            msg = msg + " - blank patient name or ID not accepted";
                        }
                        DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRSPError, false);

                        // Only a rejection for blank patient name or ID returns ERROR. Every other
                        // database failure is answered with WARNING.
                        if (blankPatient && !Database.AcceptBlankPatientNameAndId)
                        {
                            connection.SendResponseMessage(CommandStatus.ERROR);
                        }
                        else
                        {
                            connection.SendResponseMessage(CommandStatus.WARNING);
                        }
                    }
                }
                else
                {
                    msg = connection.GetAssociation().GetCallingAETitle() + " : Failed to Save " + SavePath;
                    DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRSPError, false);

                    connection.SendResponseMessage(CommandStatus.WARNING);
                }
            }
            catch (Exception e)
            {
                // Any exception from naming, saving or storing is logged with its full text and
                // answered with WARNING.
                msg = connection.GetAssociation().GetCallingAETitle() + " : Failed to Save " + e.ToString();
                DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRSPError, false);
                connection.SendResponseMessage(CommandStatus.WARNING);
            }
        }

        public void ParseAndLoadImagesFromDirectoryRecursively(DirectoryInfo baseDir, DateTime startDT, ref BackgroundWorker bw, FileUtil.ImageAddedHandler dicomHandler)
        {
            // DateTime.MinValue turns the creation-time filter off.
            bool testDT = startDT != DateTime.MinValue;
            foreach (FileInfo fi in baseDir.EnumerateFiles("*.dcm", SearchOption.AllDirectories))
            {
                bool ok = true;
                if (testDT)
                {
                    // Only files created strictly before startDT are skipped; a file created
                    // exactly at startDT is loaded.
                    if (fi.CreationTime < startDT)
                    {
                        ok = false;
                        if (logVerbose && _DICOMListener.VerboseLogging)
                        {
                            string msg = "Skipped " + fi.FullName + " at " + fi.CreationTime.ToString() + " as prescan starts at " + startDT.ToString();
                            DLog(LogLevel.Warning, msg, msg, "", DICOMEventType.CStoreRSPError, false);
                        }
                    }
                }
                if (ok)
                {
                    // Stripping the root plus a backslash gives a relative path. For root
                    // "D:\Img", a file in "D:\Img\Rejected\2" gives "Rejected\2". A file directly
                    // in "D:\Img" has no trailing backslash to match, so its full path stays and
                    // it is skipped below.
                    string basePath = fi.DirectoryName.Replace(m_ImageStoragePath + "\\", "");
                    if (basePath.StartsWith(@"Rejected-Outdated") || basePath.StartsWith(@"Rejected") || basePath.StartsWith(@"Rejected-UnknownDepartment"))
                    {
                        DICOMData data = new DICOMData();
                        // The handler is called only when parsing succeeds. Unparseable files are
                        // passed over without a log entry.
                        if (FileUtil.ParseDICOMFile(data, fi.FullName, false, logListener))
                        {
                            dicomHandler(data, fi.FullName);
                        }
                    }
                }

                // Cancellation is checked after every file, skipped ones included. Any remaining
                // files are left unprocessed.
                if (bw.CancellationPending)
                {
                    return;
                }
            }
        }

        public void ParseAndLoadImagesFromDirectoryRecursivelyParallel(string baseDir, DateTime startDT, FileUtil.ImageAddedHandler dicomHandler)
        {
            var taskCount = 4U;

            // GetFiles builds the whole list before parsing starts. ForAll then calls dicomHandler
            // from several threads at once, so the handler must tolerate concurrent calls. There
            // is no Rejected-directory filter here.
            Directory.GetFiles(baseDir, "*.dcm", SearchOption.AllDirectories).AsParallel().ForAll(fileName =>
             {
                 if (startDT != DateTime.MinValue && File.GetCreationTime(fileName) < startDT)
                 {
                     return;
                 }
                 DICOMData data = new DICOMData();
                 if (FileUtil.ParseDICOMFile(data, fileName, false, logListener))
                 {
                         dicomHandler(data, fileName);
                 }
             });

            // The zero timeout makes this a non-blocking poll. It is only reached after every file
            // has been processed.
            if (cancelEvent.WaitOne(TimeSpan.FromMilliseconds(0)))
            {
                return;
            }
            if(taskCount == 0u)
            {
                var done = SendPrescanFinished(baseDir, startDT,dicomHandler);
            }
        }
    }
}
