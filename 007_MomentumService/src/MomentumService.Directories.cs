/*
 * Creates the local working folders and hands pending upload records to a background worker.
 * EnsureOutputDirectory makes a DICOMPath folder under the base directory, and
 * EnsureBackupDirectory calls it and then adds an HL7Folder inside it. EnsureImageDirectory does
 * the same for the configured image folder. RunUpload reads database rows not yet marked uploaded,
 * copies up to a capped number into a list, and passes them to StartUploadWorker.
 * StartUploadWorker fills the shared UploadThreadData object with key material, connection values,
 * the queue and flags, then starts UploadWorker asynchronously. StopUploadWorker cancels that
 * worker and waits for workerSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Data.Entity;

using MomentumIPC;
using PelvoNo;
using PelvoNo.Model;
using PelvoNo.Logging;
using log4net;
using System.Reflection;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Ensure the Output Path exists
        /// </summary>
        private string EnsureOutputDirectory()
        {
            // The base directory and "DICOMPath" are joined with no separator added, so the base
            // value must already end with one for the folder to sit inside it.
            String dicomPath = AppSettings.GetBaseDirectory() + "DICOMPath";

            // Creation is tried only when the folder is missing. Directory.CreateDirectory also
            // creates any missing parent folders.
            if(!Directory.Exists(dicomPath)) {

                // Create the Path
                try {
                    var di = Directory.CreateDirectory(dicomPath);
                } catch(Exception e) {
                    String strLogMsg = "MomentumService: Invalid DICOM Image Path(" + dicomPath + ") -> ERROR(" + e.ToString();
                    this.WriteLog(LogLevel.Error, strLogMsg, strLogMsg, "Errors", MomentumServiceEventType.PacsBadLocalPath, true, null);

                    // After logging, an empty string is returned as the failure signal for
                    // callers.
                    dicomPath = string.Empty;
                }
            }

            return dicomPath;
        }

        /// <summary>
        /// Ensure the Backup Path exists
        /// </summary>
        private string EnsureBackupDirectory()
        {
            // Calling this also makes sure the output folder exists, because it goes through
            // EnsureOutputDirectory first.
            String dicomPath = EnsureOutputDirectory();
            // If the output path is "C:\base\DICOMPath", this becomes
            // "C:\base\DICOMPath\HL7Folder".
            String hl7Path = dicomPath + "\\HL7Folder";

            // When the output folder could not be created, dicomPath is empty and this check
            // fails. The combined string "\HL7Folder" is then returned without any attempt to
            // create it.
            if(Directory.Exists(dicomPath)) {

                if(!Directory.Exists(hl7Path)) {

                    // Create the Path
                    try {
                        Directory.CreateDirectory(hl7Path);
                    } catch(Exception e) {
                        String strLogMsg = "MomentumService: Invalid HL7 Folder Path(" + hl7Path + ") -> ERROR(" + e.ToString();
                        this.WriteLog(LogLevel.Error, strLogMsg, strLogMsg, "Errors", MomentumServiceEventType.PacsBadLocalPath, true, null);

                        // An empty string marks the failure here, as in EnsureOutputDirectory.
                        hl7Path = string.Empty;
                    }
                }
            }

            return hl7Path;
        }

        /// <summary>
        /// Ensure the Image Path exists
        /// </summary>
        private string EnsureImageDirectory()
        {
            // Unlike the DICOM path, this path is taken whole from AppSettings, with nothing
            // appended.
            String imagePath = AppSettings.GetImageDirectory();

            if(!Directory.Exists(imagePath)) {

                // Create the Path
                try {
                    var di = Directory.CreateDirectory(imagePath);
                } catch(Exception e) {
                    String strLogMsg = "MomentumService: Invalid Image Path(" + imagePath + ") -> ERROR(" + e.ToString();
                    this.WriteLog(LogLevel.Error, strLogMsg, strLogMsg, "Errors", MomentumServiceEventType.PacsBadLocalPath, true, null);

                    // An empty return tells the caller that the image folder is unusable.
                    imagePath = string.Empty;
                }
            }

            return imagePath;
        }

        /// <summary>
        /// File Upload Stub
        /// </summary>
        private void RunUpload()
        {
            string LogString = "MomentumService: ";

            // Returns before any database work once a stop has been requested.
            if (stopRequested)
                return;

            if (!IsLicenseValid)
            {
                // With an invalid license, the method continues only when CurrentUserName and
                // ServerVersion are both set and at least one of ClientVersion or ProductCode is
                // set. For example, an empty ClientVersion with a set ProductCode still goes on.
                if (String.IsNullOrEmpty(CurrentUserName) || String.IsNullOrEmpty(ServerVersion) || (String.IsNullOrEmpty(ClientVersion) && String.IsNullOrEmpty(ProductCode)))
                    return;
            }

            string idc3dDSN;
            List<SFTPUploadLogRecord> uploadFiles;
            // No new query is run while the worker is busy, so batches never overlap. The
            // collision is logged only while the scheduler is running.
            if (UploadWorker.IsBusy)
            {
                if (IsSchedulerRunning)
                {
                    String strLogMsg = LogString + "Upload already in progress";
                    this.WriteLog(LogLevel.FATAL, strLogMsg, strLogMsg, "Status", MomentumServiceEventType.MultiAccessCollision, false, null);
                }
                return;
            }

            //
            // Get the files from the database
            //
            idc3dDSN = BuildConnectionString();

            // An empty connection string is logged as a SQL connection failure, and the method
            // stops here.
            if (String.IsNullOrEmpty(idc3dDSN))
            {
                string ConnString = LogString + "Connection String is Blank";
                this.WriteLog(LogLevel.Error, ConnString, ConnString, "Status", MomentumServiceEventType.SqlConnectionFail, true, null);
                return;
            }

            uploadFiles = new List<SFTPUploadLogRecord>();
            // The using block disposes the context before the worker starts. The rows are copied
            // into SFTPUploadLogRecord objects so the worker does not need the context.
            using (dicomimagesEntities db = new dicomimagesEntities(idc3dDSN))
            {
                // The query is lazy and runs against the database only when the foreach below
                // starts enumerating it.
                IQueryable<sftpuploadlog> _uploadfiles =
                        from x in db.sftpuploadlogs
                        where x.Uploaded == false
                        select x;

                if (_uploadfiles != null)
                {
                    foreach (var record in _uploadfiles)
                    {
                        // The batch size is capped by PollIntervalSeconds. With a value of 30, at
                        // most 30 records are queued. With 0, the loop breaks at once and nothing
                        // is queued.
                        if (uploadFiles.Count() >= PollIntervalSeconds)
                            break;

                        // HL7FileWasPresent records whether the HL7 file existed at the moment of
                        // queueing, not at upload time.
                        SFTPUploadLogRecord log = new SFTPUploadLogRecord
                        {
                            IntLogID = record.IntLogID,
                            IntPatID = record.IntPatID,
                            IntStuID = record.IntStuID,
                            HL7File = record.HL7File,
                            HL7FileWasPresent = File.Exists(record.HL7File),
                            InsertDate = record.InsertDate
                        };
                        uploadFiles.Add(log);
                    }
                }
            }

            // The batch is sent as a non-HL7 upload, with overwrite and delete-after-upload both
            // turned on.
            if (uploadFiles.Count() > 0)
            {
                if (IsSchedulerRunning)
                {
                    string LogString1 = LogString + uploadFiles.Count() + " To be downloaded";
                    this.WriteLog(LogLevel.FATAL, LogString1, LogString1, "Status", MomentumServiceEventType.RawResult, false, null);
                }

                // Upload the data
                StartUploadWorker(uploadFiles, false, true, true);
                return;
            }

            else
            {
                // An empty batch is logged only when IsStopRequested is true; otherwise it is
                // silent.
                if (IsStopRequested)
                {
                    String strLogMsg = LogString + "Nothing to upload";
                    this.WriteLog(LogLevel.FATAL, strLogMsg, strLogMsg, "Status", MomentumServiceEventType.WarnMismatch, false, null);
                }
            }
        }

        /// <summary>
        /// Upload the Files
        /// </summary>
        private void StartUploadWorker(List<SFTPUploadLogRecord> uploadQueue, bool bHL7, bool bOverwrite, bool bDeleteFiles)
        {
            string logString = "MomentumService: ";

            // This is checked again here because callers other than RunUpload may reach this
            // method. A busy worker means the given queue is dropped, and nothing is kept for a
            // later call.
            if (UploadWorker.IsBusy)
            {
                if (IsStopRequested)
                {

                    string LogString = logString + uploadQueue.Count();

                    // The label shows which branch the queue would have used: HL7 or the other
                    // transfer.
                    LogString = LogString + (bHL7 == true ? " SubS-SFTP" : " SCP");
                    LogString = LogString + " looking at []";

                    WriteLog(LogLevel.FATAL, LogString, LogString, "Status", MomentumServiceEventType.MatchingWorkList, false, null);
                }
                return;
            }

            // Control for which upload
            if (bHL7)
            {
                // Key File
                if (IsLicenseValid || File.Exists(ServiceVersion))
                {
                    // Are we using the Private Key
                    UploadThreadData.Params.UsingPrivateKey = true;

                    // A valid license takes its key from an embedded resource. Otherwise a key
                    // file at ServiceVersion is used.
                    if (IsLicenseValid)
                    {
                        try
                        {
                            // Get the Resources
                            Assembly asm = Assembly.GetExecutingAssembly();
                            // A key structure is obtained first, and LoadAKeyNIV then fills it
                            // from the stream.
                            UploadThreadData.Params.PrivateKey = AppSettings.GetEncodingKey64();
                            System.IO.Stream s = asm.GetManifestResourceStream("MomentumService.Resources.PrivateKey");
                            // GetManifestResourceStream returns null when no resource has that
                            // name. The key is then released and cleared rather than left half
                            // set.
                            if (s != null)
                            {
                                // Load the File
                                AppSettings.LoadAKeyNIV(s, UploadThreadData.Params.PrivateKey);
                            }
                            else
                            {
                                // Clear
                                AppSettings.DeleteKeyStruct(UploadThreadData.Params.PrivateKey);
                                UploadThreadData.Params.PrivateKey = null;
                            }
                        }
                        catch
                        {
                            // Any failure while loading releases the key structure and nulls it,
                            // so the worker does not get a partial key.
                            AppSettings.DeleteKeyStruct(UploadThreadData.Params.PrivateKey);
                            UploadThreadData.Params.PrivateKey = null;
                        }
                    }
                    else if (File.Exists(ServiceVersion))
                    {
                        UploadThreadData.Params.PrivateKey = AppSettings.GetEncodingKey64();
                        try
                        {
                            // The key file is opened read-write and passed straight to
                            // LoadAKeyNIV. A missing or locked file lands in the catch below.
                            AppSettings.LoadAKeyNIV(File.Open(ServiceVersion, FileMode.Open, FileAccess.ReadWrite), UploadThreadData.Params.PrivateKey);
                        }
                        catch
                        {
                            // Clear
                            AppSettings.DeleteKeyStruct(UploadThreadData.Params.PrivateKey);
                            UploadThreadData.Params.PrivateKey = null;
                        }
                    }
                }
                // w/o Key File
                else
                {
                    // UploadThreadData is reused across calls, so a key left by an earlier HL7 run
                    // is released here.
                    UploadThreadData.Params.UsingPrivateKey = false;

                    if (UploadThreadData.Params.PrivateKey != null)
                    {
                        // Clear the Key NIV
                        AppSettings.DeleteKeyStruct(UploadThreadData.Params.PrivateKey);
                        UploadThreadData.Params.PrivateKey = null;
                    }
                }
            }
            else if (File.Exists(ImportFolder))
            {
                // Are we using the Private Key
                UploadThreadData.Params.UsingPrivateKey = false;
                // In the non-HL7 branch, a key is loaded from the ImportFolder file, but
                // UsingPrivateKey stays false. When that file is missing, the key fields keep
                // whatever an earlier call left.
                UploadThreadData.Params.PrivateKey = AppSettings.GetEncodingKey64();

                try
                {
                    // Load the File
                    AppSettings.LoadAKeyNIV(File.Open(ImportFolder, FileMode.Open, FileAccess.ReadWrite), UploadThreadData.Params.PrivateKey);
                }
                catch
                {
                    // Clear
                    AppSettings.DeleteKeyStruct(UploadThreadData.Params.PrivateKey);
                    UploadThreadData.Params.PrivateKey = null;
                }
            }

            if (bHL7)
            {
                // HL7 uploads take host, port, credentials and paths from these members.
                UploadThreadData.Params.Host = this.CurrentUserName;
                UploadThreadData.Params.Port = this.FailureCount;
                UploadThreadData.Params.User = this.ServerVersion;
                UploadThreadData.Params.Pass = this.ProductCode;
                UploadThreadData.DestPath = this.MachineName;
                UploadThreadData.IntermediaryPath = this.DomainName;
            }
            else
            {
                // Non-HL7 uploads take the same six settings from a different set of members.
                UploadThreadData.Params.Host = this.ArchiveFolder;
                UploadThreadData.Params.Port = this.RetryCount;
                UploadThreadData.Params.User = this.ErrorFolder;
                UploadThreadData.Params.Pass = this.ProcessedFolder;
                UploadThreadData.DestPath = this.ExportFolder;
                UploadThreadData.IntermediaryPath = this.TempFolder;
            }
            
            // The queue and flags are set last, right before the worker starts, so the worker sees
            // a complete parameter object.
            UploadThreadData.UploadQueue = uploadQueue;
            UploadThreadData.bHL7 = bHL7;
            UploadThreadData.bOverwrite = bOverwrite;
            UploadThreadData.bDeleteFiles = bDeleteFiles;

            // Send it off to work
            UploadWorker.RunWorkerAsync(UploadThreadData);
        }

        /// <summary>
        /// Notify of Closing
        /// </summary>
        private void StopUploadWorker()
        {
            // Nothing to do when the worker is idle.
            if (UploadWorker.IsBusy)
            {
                // CancelAsync only sets a cancellation request, and the worker must notice it
                // itself.
                UploadWorker.CancelAsync();

                // Wait for it to close
                bool Successor = workerSignal.WaitOne();
            }
        }
    }
}
