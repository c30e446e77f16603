using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using MomentumIPC;
using MySql.Data.MySqlClient;
using PelvoNo;

namespace MomentumService
{
    /// <summary>
    /// The IPC events that HandleIpcCommand drops, compared with a command's type as numbers.
    /// </summary>
    internal enum IPCServiceEventType
    {
        // Outside IPCCommandType's values, so that no command is taken for them.
        Ping = -2,
        Pong = -1
    }

    /// <summary>
    /// The settings table of the service's database (wlmanagerconfig: a name and a value per row)
    /// and the rows that keep the backup and restore times; the texts of the backup log lines.
    /// </summary>
    internal static class Defines
    {
        internal const string STR_MOMENTUM_CONFIG = "wlmanagerconfig", STR_LAST_BACKUP = "LastBackup", STR_LAST_RESTORE = "LastRestore",
            STR_DO_UPDATE_LIC_TIMESTAMP = "DoUpdateLicTimestamp", SpContextInfo = "MomentumService database backup: ";

        /// <summary>
        /// The command that sets a setting's value in a settings table (the table is one of the
        /// names above; the setting and value go as parameters), adding its row when the table
        /// has none yet.
        /// </summary>
        internal static MySqlCommand UpdateData(string strTable, string strSetting, long value)
        {
            var cmd = new MySqlCommand("UPDATE `" + strTable + "` SET SettingValue = @value WHERE SettingName = @name; " +
                "INSERT INTO `" + strTable + "` (SettingName, SettingValue) SELECT @name, @value FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM `" + strTable + "` WHERE SettingName = @name)");
            cmd.Parameters.AddWithValue("@value", value.ToString());
            cmd.Parameters.AddWithValue("@name", strSetting);
            return cmd;
        }

        internal static string CommonLogMessage(string strContext, Exception ex) => strContext + (ex == null ? string.Empty : ex.Message);

        internal static string SvcLogMessage(string strContext, string strBackupPath) => strContext + "backup written to " + strBackupPath;

        internal static string VerboseLogMessage(string strContext, string strDetail) => strContext + strDetail;
    }

    /// <summary>
    /// The sources and texts of the backup and restore log lines and notifications.
    /// </summary>
    internal static class LoggingLookupStrings
    {
        internal const string SvcLogName = "MomentumService", BackupResultLogger = "Backup", RestoreResultLogger = "Restore", NotificationTitleSeparator = " - ",
            UpdateLastBackupTimeFail = "Could not store the last backup time: ", UpdateLastRestoreTimeFail = "Could not store the last restore time: ",
            DoUpdateLicTimestampFail = "Could not store the licence time stamp flag: ", BackupFailedStr = "the backup failed.",
            RestoreSuccess = "the restore succeeded.", RestoreFailure = "the restore failed.",
            RestoreSuccessTitle = "Database restored", RestoreFailureTitle = "Database restore failed",
            AutoRestoreErrorMsg = "the automatic restore could not run.", AutoRestoreErrorTitle = "Automatic database restore error",
            AutoRestoreErrorBody = "The automatic restore of the database could not run. Please check the service log.",
            AutoRestoreSuccessMsg = "the automatic restore succeeded.", AutoRestoreSuccessBody = "The database was restored automatically from its latest backup.",
            AutoRestoreFailureMsg = "the automatic restore failed.", AutoRestoreFailureBody = "The automatic restore of the database failed. Please check the service log.",
            ManualRestoreSuccessMsg = "the requested restore succeeded.", ManualRestoreSuccessBody = "The database was restored from its latest backup as requested.",
            ManualRestoreFailureMsg = "the requested restore failed.", ManualRestoreFailureBody = "The requested restore of the database failed. Please check the service log.";
    }

    /// <summary>
    /// The texts of the upload worker's log lines.
    /// </summary>
    internal static class AppResources
    {
        internal const string Momentum_Cancelled = "The SFTP upload was cancelled.", MomentumServiceWorkerThreads = "MomentumService worker threads",
            SFTP_Upload_Thread_Data = "SFTP upload: ", SFTP_Upload_Thread_Errors = "SFTP upload errors: ", Momentum_Couldnt_Sftp_Result = "Could not read the SFTP upload result: ";
    }

    namespace Resources
    {
        /// <summary>
        /// The texts of the study record update's log lines.
        /// </summary>
        internal static class Strings_misc
        {
            internal const string MethodEntry_logMessageBeginning = "MatchStudyRecord: ", MethodEntry_processingFunction = "processing the record",
                MethodEntry_SpecificFindRecordByID_uiCheck = "finding the study by its ID", MethodEntry_attemptingToSaveChanges = "saving the changes",
                MethodEntry_StudyIDEntryNotFound = "No study with IntStuID ", MethodEntry_PatientIDEntryNotFound = "No patient with IntPatID ",
                MethodEntry_StudyUpdateGeneralError = "The record update failed: ", Log_METHODSTRING = "DB",
                Entity_entityValidationFailTable = "Entity of type \"{0}\" in state \"{1}\" has validation errors:", Entity_entityValidationFailField = "- Property: \"{0}\", Error: \"{1}\"";
        }
    }

    /// <summary>
    /// Text helpers of the study record update.
    /// </summary>
    internal static class util
    {
        internal static string ObjectToString(object value) => value == null ? string.Empty : value.ToString();

        internal static string appendToString(string text, string separator, string addition) => string.Concat(text, separator, addition);

        internal static string concatenateWith4_allTrimmed(string a, string b, string c, string d) => concatenateWith9_allTrimmed(new[] { a, b, c, d });

        /// <summary>
        /// The non-empty parts, trimmed, joined with single spaces.
        /// </summary>
        internal static string concatenateWith9_allTrimmed(string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
    }

    /// <summary>
    /// Paths and texts of a series processed on an IPC command.
    /// </summary>
    internal static class Tools
    {
        /// <summary>
        /// The processed copy of an image: its name with "_processed" before the extension.
        /// </summary>
        internal static string GetProcessedFilePath(string strFile) => System.IO.Path.ChangeExtension(strFile, null) + "_processed" + System.IO.Path.GetExtension(strFile);

        /// <summary>
        /// The preview of an image: its name with ".jpg" added.
        /// </summary>
        internal static string GetPreviewFilePath(string strFile) => strFile + ".jpg";

        internal static string GetPatientStudyFriendlyName(ref PatientStudyData pat) => pat.GetStudyLabel();

        internal static string BuildMessage(Exception e) => e.InnerException == null ? e.Message : e.Message + " " + e.InnerException.Message;
    }

    /// <summary>
    /// The service's event log source (app setting "EventLogSource", else the service's name).
    /// </summary>
    internal sealed class Settings
    {
        internal static readonly Settings Default = new Settings();

        internal string EventLogSource => ConfigurationManager.AppSettings["EventLogSource"] ?? "MomentumService";
    }

    /// <summary>
    /// Texts of the IPC channel's log lines.
    /// </summary>
    internal static class MomentumLogger
    {
        internal const string ScriptAdapterWriterName = "MomentumService IPC";

        internal static string GetExceptionString(Exception ex) => ex == null ? string.Empty : PelvoNo.Constants.Globals.ErrorMsgStrFromEx(ex);
    }

    /// <summary>
    /// Writes to the system event log under a source; a failure to write is dropped.
    /// </summary>
    internal static class MomentumLog
    {
        internal static void WriteLog(string strSource, string strMessage, EventLogEntryType type = EventLogEntryType.Information, int iEventID = 0)
        {
            try
            {
                EventLog.WriteEntry(strSource, strMessage, type, iEventID);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The IPC post of a command's answer: the answer goes with the event, which the caller then
    /// broadcasts to the peer (the viewer).
    /// </summary>
    internal static class MomentumIPCUtils
    {
        internal static void SendMomentumIPCPost(MomentumServiceIPCEvent<IPCCommandResponse> evt, IPCCommandResponse response)
        {
            evt.CommandResponse = response;
        }
    }

    /// <summary>
    /// Reads the patient and study of an HL7 order file.
    /// </summary>
    internal static class FileExtractor
    {
        /// <summary>
        /// The three patient IDs, the name split at "^" into last and first, the birth date and the
        /// study date and time of the file's PID and OBR segments.
        /// </summary>
        internal static bool ExtractDemographics(string strFile, out string strPID, out string strPID2, out string strPID3, out string strLastName, out string strFirstName, out string strDOB, out string strStudyDateTime)
        {
            bool bOk = MomentumTools.ParseHL7File(strFile, out strPID, out strPID2, out strPID3, out string strName, out strDOB, out _, out strStudyDateTime);
            string[] names = (strName ?? string.Empty).Split('^');
            strLastName = names[0];
            strFirstName = names.Length > 1 ? names[1] : string.Empty;
            return bOk;
        }
    }

    internal static class Helper
    {
        internal const string ASSEMBLY_NAME = "MomentumService: ";
    }

    internal static class StringExtensions
    {
        /// <summary>
        /// The number the text holds, 0 when it holds none.
        /// </summary>
        internal static int StringToInt(this string text) => int.TryParse(text, out int value) ? value : 0;
    }
}
