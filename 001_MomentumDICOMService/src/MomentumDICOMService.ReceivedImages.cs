/*
 * Checks each received DICOM file by its extension, stores it through Database.StoreImage and
 * reports every outcome through DLog. ReceiveImage and StoreReceivedImage both call
 * ProcessReceivedImage, with overwrite set to false or true. When not overwriting, a file with the
 * partial extension is moved to the same name with the DICOM extension, parsed again from disk,
 * stored from that parsed copy, and the moved file is then deleted. Every other accepted file is
 * stored from the data passed in, under its own path. Data without PixelData is skipped with a
 * warning unless storeMetadata is set.
 */
using System;
using System.IO;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using LogicNP.CryptoLicensing;
using DICOMSharp.Logging;
using DICOMSharp.Network;
using DICOMSharp.Network.Workers;
using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using PelvoNo;
using PelvoNo.Logging;
using MomentumIPC;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using DICOMSharp;
using System.Xml.Serialization;
using MomentumDICOMService;
using LogLevel = PelvoNo.Logging.LogLevel;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        private void ProcessReceivedImage(DICOMData data, string absoluteFilename, bool overwrite)
        {
            // Prefix for every log message below; in overwrite mode the Overwrite text goes
            // between Unknown and FromAddress.
            string ipAddress = Resources.Unknown;

            if (overwrite)
            {
                ipAddress += Resources.Overwrite;
            }

            ipAddress += Resources.FromAddress;

            string message;
            // Path.GetExtension keeps the leading dot and returns an empty string for a name
            // without one, so files with no extension reach the empty-string checks below.
            string extension = Path.GetExtension(absoluteFilename).ToLower();

            // Overwrite mode accepts only the DICOM, alternate or empty extension; a partial file
            // is rejected here.
            if (overwrite)
            {
                if (!(extension == Resources.DicomExtension ||
                    String.IsNullOrEmpty(extension) ||
                    extension == Resources.AlternateDicomExtension))
                {
                    // Rejected files return without any log entry.
                    return;
                }
            }
            else
            {
                // Receive mode also accepts the partial extension, which leads to the rename path
                // below.
                if (!(extension == Resources.DicomExtension ||
                    extension == Resources.PartialExtension ||
                    String.IsNullOrEmpty(extension) ||
                    extension == Resources.AlternateDicomExtension))
                {
                    return;
                }
            }

            // setFilename is the path given to StoreImage and to the log; it changes only after a
            // successful move.
            string setFilename = absoluteFilename;
            string renamedFilename = string.Empty;
            // Filled only by ParseFile on the rename path; elsewhere the caller's data is used.
            DICOMData renamedData = new DICOMData();

            //A partially named transfer is renamed and read back before it is stored
            if (!overwrite && extension == Resources.PartialExtension)
            {
                // For a partial file named name in directory D, this builds D, PathSeparator,
                // name, then DicomExtension.
                renamedFilename = Path.GetDirectoryName(absoluteFilename) + Resources.PathSeparator + Path.GetFileNameWithoutExtension(absoluteFilename) + Resources.DicomExtension;
                // If the move fails, the error is logged, nothing is stored and the original file
                // stays where it was.
                if (FileSystem.TryMoveFile(absoluteFilename, renamedFilename))
                {
                    setFilename = renamedFilename;
                    // The caller's data is ignored on this path; the stored content comes from
                    // parsing the moved file.
                    if (!renamedData.ParseFile(renamedFilename, true, logListener))
                    {
                        message = String.Concat(ipAddress, Resources.UnableToParseFile, renamedFilename);
                        DLog(LogLevel.Error,
                            message,
                            message,
                            Resources.ProgressType,
                            DICOMEventType.PersistImage,
                            false,
                            null);
                        // Returning here skips the delete at the end, so the moved file is left on
                        // disk.
                        return;
                    }
                }
                else
                {
                    message = String.Concat(ipAddress, Resources.UnableToRenameFile, absoluteFilename);
                    DLog(LogLevel.Error,
                        message,
                        message,
                        Resources.ProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        null);
                    return;
                }
            }

            string noPixelDataMessage = Resources.NoPixelData + setFilename;

            // Only true after a successful move, because setFilename is reassigned just then.
            if (!overwrite && setFilename == renamedFilename)
            {
                // Unlike the branch for other files, this warning does not return, so the moved
                // file is still deleted below.
                if (!renamedData.Elements.ContainsKey(DICOMTags.PixelData) && !storeMetadata)
                {
                    message = ipAddress + noPixelDataMessage;
                    DLog(LogLevel.Warning,
                        message,
                        message,
                        Resources.ProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        null);
                }
                else
                {
                    bool blankPatientInfo;
                    // blankPatientInfo reports a blank patient name and ID, which feeds both the
                    // failure and the success messages.
                    if (!Database.StoreImage(renamedData, setFilename, out blankPatientInfo, overwrite, true, false))
                    {
                        message = String.Concat(ipAddress, Resources.UnableToStoreImage, setFilename);
                        // The suffix is added only when blank patient data was found and the
                        // database does not accept it.
                        if (blankPatientInfo && !Database.AcceptBlankPatientNameAndId)
                        {
                            message += Resources.BlankPatientNameAndId;
                        }
                        DLog(LogLevel.Error,
                            message,
                            message,
                            Resources.ProgressType,
                            DICOMEventType.PersistImage,
                            false,
                            null);
                    }
                    else if (_DICOMListener.VerboseLogging)
                    {
                        // Success is logged only with verbose logging; accepted blank patient data
                        // raises the level to Warning.
                        LogLevel level = LogLevel.Info;
                        message = String.Concat(ipAddress, Resources.StoredImage, setFilename);
                        if (blankPatientInfo)
                        {
                            level = LogLevel.Warning;
                            message += Resources.BlankPatientNameAndIdAccepted;
                        }
                        DLog(level,
                            message,
                            message,
                            overwrite ? Resources.OverwriteProgressType : Resources.StoreProgressType,
                            DICOMEventType.PersistImage,
                            false,
                            null);
                    }
                }

                // The delete runs whether the store succeeded, failed or was skipped for missing
                // pixel data.
                try
                {
                    File.Delete(renamedFilename);
                }
                catch (Exception ex)
                {
                    // The exception message is included, and the exception is passed to DLog as
                    // well.
                    message = String.Concat(ipAddress, Resources.UnableToDeleteFile, renamedFilename, Resources.FromAddress, ex.Message);
                    DLog(LogLevel.Error,
                        message,
                        message,
                        Resources.ProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        ex);
                }
            }
            else
            {
                // Reached in overwrite mode and for received files that did not need renaming;
                // these files are never deleted here.
                if (!data.Elements.ContainsKey(DICOMTags.PixelData) && !storeMetadata)
                {
                    message = ipAddress + noPixelDataMessage;
                    DLog(LogLevel.Warning,
                        message,
                        message,
                        Resources.ProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        null);
                    return;
                }

                bool blankPatientInfo;
                // Stored from the caller's data under the original path, with the overwrite flag
                // passed through.
                if (!Database.StoreImage(data, setFilename, out blankPatientInfo, overwrite, true, false))
                {
                    message = String.Concat(ipAddress, Resources.UnableToStoreImage, setFilename);
                    if (blankPatientInfo && !Database.AcceptBlankPatientNameAndId)
                    {
                        message += Resources.BlankPatientNameAndId;
                    }
                    DLog(LogLevel.Error,
                        message,
                        message,
                        Resources.ProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        null);
                    return;
                }

                // Both progress types reach this point, and verbose logging alone decides whether
                // success is reported.
                if (_DICOMListener.VerboseLogging)
                {
                    LogLevel level = LogLevel.Info;
                    message = String.Concat(ipAddress, Resources.StoredImage, setFilename);
                    if (blankPatientInfo)
                    {
                        level = LogLevel.Warning;
                        message += Resources.BlankPatientNameAndIdAccepted;
                    }
                    DLog(level,
                        message,
                        message,
                        overwrite ? Resources.OverwriteProgressType : Resources.StoreProgressType,
                        DICOMEventType.PersistImage,
                        false,
                        null);
                }
            }
        }
        /// <summary>
        /// Receive entry point: partial files are accepted and renamed, and existing records are
        /// not overwritten.
        /// </summary>
        private void ReceiveImage(DICOMData data, string originalFilename)
        {
            ProcessReceivedImage(data, originalFilename, false);
        }
        /// <summary>
        /// Overwrite entry point: partial files are rejected, and StoreImage is called with
        /// overwrite set.
        /// </summary>
        private void StoreReceivedImage(DICOMData data, string originalFilename)
        {
            ProcessReceivedImage(data, originalFilename, true);
        }
    }
}
