using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.ServiceProcess;
using MomentumIPC;
using MySql.Data.MySqlClient;
using PelvoNo;
using PelvoNo.Database;
using PelvoNo.Logging;
using PelvoNo.Model;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// The connection string of the entity model on the service's database.
        /// </summary>
        private string BuildConnectionString()
        {
            return new EntityConnectionStringBuilder
            {
                Metadata = PelvoNo.Constants.Globals.MomentumModelMetadata,
                Provider = DBUtils.GetDBProviderName(dbUtils),
                ProviderConnectionString = dbUtils.GetDBConnString()
            }.ToString();
        }

        private string ErrorMsgStr(params string[] parts)
        {
            return string.Join(": ", parts);
        }

        private static string ErrorMsgStrFromEx(string strProc, Exception ex)
        {
            return string.Concat(strProc, ": ", PelvoNo.Constants.Globals.ErrorMsgStrFromEx(ex));
        }

        /// <summary>
        /// Writes to the log file alone (the text without PHI while patient details are hidden).
        /// </summary>
        private static void LogEvent(LogLevel level, string strText, string strTextNoPHI, Exception ex)
        {
            string s = IsGlobalLockHeld ? strTextNoPHI : strText;
            if (level == LogLevel.Error)
                log.Error(s, ex);
            else if (level == LogLevel.Warning)
                log.Warn(s, ex);
            else
                log.Info(s, ex);
        }

        /// <summary>
        /// True when the exception or one inside it comes from the database server.
        /// </summary>
        private bool SQLErrorFound(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
            {
                if (ex is MySqlException)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Resumes queue processing after an upload pass: the next tick runs at once. The flags
        /// ask for no other work in this service.
        /// </summary>
        private void ProcessQueues(bool _bGenerateFilterResult, bool _bPerformAutoBackups, bool _bWorkGenerateQC, object _currClient)
        {
            SchedulerTimer?.Change(0, BatchSize);
        }

        /// <summary>
        /// Marks the upload log rows of the records that the upload flagged as uploaded; false when
        /// the log could not be written.
        /// </summary>
        private bool UploadPendingRecords(List<SFTPUploadLogRecord> uploadQueue)
        {
            try
            {
                using (dicomimagesEntities context = new dicomimagesEntities(BuildConnectionString()))
                {
                    foreach (SFTPUploadLogRecord record in uploadQueue.Where(r => r.Uploaded))
                    {
                        sftpuploadlog row = context.sftpuploadlogs.Find(record.IntLogID);
                        if (row != null)
                            row.Uploaded = true;
                    }
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                string strLog = ErrorMsgStrFromEx("UploadPendingRecords", ex);
                WriteLog(LogLevel.Error, strLog, strLog, "DB", MomentumServiceEventType.DB, true, ex);
                return false;
            }
        }

        /// <summary>
        /// As ValidateStudy for the patient record: each non-empty field of output that differs is
        /// copied, and existingPatientNeedsUpdate tells whether any was. False only on an exception.
        /// </summary>
        private bool ValidateAndCopyPatient(PatientStudyData output, ref patient existingPatientRecord, out bool existingPatientNeedsUpdate)
        {
            bool changed = false;
            string Pick(string stored, string incoming)
            {
                if (stored == incoming || string.IsNullOrEmpty(incoming))
                    return stored;
                changed = true;
                return incoming;
            }
            try
            {
                existingPatientRecord.PatID = Pick(existingPatientRecord.PatID, output.PatientID);
                existingPatientRecord.PatName = Pick(existingPatientRecord.PatName, output.PatientName);
                existingPatientRecord.PatSex = Pick(existingPatientRecord.PatSex, output.PatientSex);
                existingPatientRecord.PhoneNum = Pick(existingPatientRecord.PhoneNum, output.PhoneNum);
                existingPatientRecord.EmailAddr = Pick(existingPatientRecord.EmailAddr, output.EmailAddr);
                if (output.PatientBirthDate != DateTime.MinValue)
                {
                    int birthDate = int.Parse(output.PatientBirthDate.ToString("yyyyMMdd"));
                    if (existingPatientRecord.PatBirthDate != birthDate)
                    {
                        existingPatientRecord.PatBirthDate = birthDate;
                        changed = true;
                    }
                }
                existingPatientNeedsUpdate = changed;
                return true;
            }
            catch (Exception exc)
            {
                existingPatientNeedsUpdate = changed;
                string strLog = util.concatenateWith4_allTrimmed(Resources.Strings_misc.MethodEntry_logMessageBeginning, output.ToString(), Resources.Strings_misc.MethodEntry_StudyUpdateGeneralError, exc.Message);
                WriteLog(LogLevel.Warning, strLog, strLog, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseInfo, true, exc);
                return false;
            }
        }

        /// <summary>
        /// Records the archived copy of a watched document on its study, and whether it was
        /// exported.
        /// </summary>
        private void SaveStudy(PatientStudyData studyData, string strArchiveFile, bool bExported)
        {
            using (dicomimagesEntities context = new dicomimagesEntities(BuildConnectionString()))
            {
                study record = context.studies.Find(studyData.IntStuID);
                if (record == null)
                    return;
                record.ReportExportFilePath = strArchiveFile;
                record.Exported = bExported;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The cine job: every study with a cine clip not yet converted (006's
        /// MomentumTools.StudyHasUnconvertedCine) has the clips of its series converted to video.
        /// </summary>
        private void HandlePausedUploads()
        {
            DataSet ds;
            if (dbUtils.GetQueryResults("SELECT DISTINCT stuNum FROM series", out ds) == 0)
                return;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string strStuNum = row[0].ToString();
                if (!momentumTools.StudyHasUnconvertedCine(strStuNum, out _))
                    continue;
                foreach (string strSerNum in PelvoNo.Utils.Utils.GetCoreFilePaths(dbUtils, strStuNum, false).Split(PelvoNo.Constants.Constants.DELIM))
                {
                    ProcessDICOMSeriesRet ret = momentumTools.ProcessDICOMSeries(strSerNum, ImageProcessMode.ConvertCine, string.Empty, null);
                    if (!ret.Success && !string.IsNullOrEmpty(ret.RetStr))
                    {
                        string strLog = string.Concat("HandlePausedUploads: series ", strSerNum, ": ", ret.RetStr);
                        WriteLog(LogLevel.Warning, strLog, strLog, "Cine", MomentumServiceEventType.Warning, false, null);
                    }
                }
            }
        }
    }
}
