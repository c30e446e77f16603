/*
 * Fills a patient study record from the first worklist row in the image database whose patient ID
 * matches, and reports whether appointment and order details came with it. It also checks a
 * configured folder and a second processing step. Control runs from GetWorklistDataForPatientStudy
 * into momentumTools.FillPatientStudyData, then the worklist query, then
 * CopyWorkOrderToPatientStudyData. The connection checks share the flags IsDownloadEnabled,
 * IsUploadEnabled and IsSftpEnabled. A check logs a failure only while its flag is false, then
 * sets the flag, so repeated failures are logged once.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using PelvoNo;
using PelvoNo.Model;
using PelvoNo.Logging;
using MomentumIPC;

namespace MomentumService
{
    public partial class MomentumService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Because PSD is passed by ref, the copied values land in the caller's variable, such as
        /// WD.PatientStudy. Null dates become DateTime.MinValue. If any assignment throws, the
        /// error is logged and false is returned, and fields assigned before the throw keep their
        /// new values.
        /// </summary>
        static public bool CopyWorkOrderToPatientStudyData(worklist foundWorkOrder, ref PatientStudyData PSD)
        {
            bool bRet = true;
            string strProc = "CopyWorkOrderToPatientStudyData";

            try
            {
                PSD.PatientName = foundWorkOrder.PATIENT_NAME;
                PSD.PatientBirthDate = foundWorkOrder.PATIENT_BIRTH_DATE ?? DateTime.MinValue;
                PSD.PatientSex = foundWorkOrder.PATIENT_SEX;
                PSD.AccessionNumber = foundWorkOrder.REQUESTED_PROCEDURE_ID;
                PSD.StudyDate = foundWorkOrder.SCHEDULED_PROCEDURE_STEP_START_DATE ?? DateTime.MinValue;
                // Takes the calendar day from the date column and the time of day from the time
                // column. A date of day D and a time holding 09:30 give D at 09:30. If either
                // column is null, the result is DateTime.MinValue.
                PSD.StudyDateTime = ((foundWorkOrder.SCHEDULED_PROCEDURE_STEP_START_DATE.HasValue && foundWorkOrder.SCHEDULED_PROCEDURE_STEP_START_TIME.HasValue) ? foundWorkOrder.SCHEDULED_PROCEDURE_STEP_START_DATE.Value.Date + foundWorkOrder.SCHEDULED_PROCEDURE_STEP_START_TIME.Value.TimeOfDay : DateTime.MinValue);
                PSD.Modality = foundWorkOrder.MODALITY;
                PSD.ReferringPhysician = foundWorkOrder.REQUESTING_PHYSICIAN;
                PSD.PerformingPhysician = foundWorkOrder.SCHEDULED_PERFORMING_PHYSICIAN_NAME;
                PSD.StudyDesc = foundWorkOrder.REQUESTED_PROCEDURE_DESCRIPTION;
            }
            catch (Exception exc)
            {
                bRet = false;
                string strLog = ErrorMsgStrFromEx(strProc, exc);
                LogEvent(LogLevel.Error, strLog, strLog, exc);
            }

            return bRet;
        }

        public WorklistPatientDataRet GetWorklistDataForPatientStudy(string strIntStuID, bool bViewingArchive = false)
        {
            WorklistPatientDataRet WD = new WorklistPatientDataRet(true);
            string strProc = "GetWorklistDataForPatientStudy";
            string strErrMsg = string.Empty;
            // The study must load first, because the worklist query matches on
            // PatientStudy.PatientID. If it fails, bHardError only changes the error text added
            // below.
            if (momentumTools.FillPatientStudyData(ref WD.PatientStudy, strIntStuID, out bool bHardError, bViewingArchive))
            {
                string strSubProc = "";
                try
                {
                    strSubProc = "Open BitmapDB";
                    string strCN = BuildConnectionString();
                    // An empty connection string ends the call early with Success false, before
                    // any context is opened.
                    if (string.IsNullOrEmpty(strCN))
                    {
                        WD.Success = false;
                        WD.ErrorMsg = ErrorMsgStr(strProc, "Failed To get Conex");
                        return WD;
                    }
                    using (var context = new dicomimagesEntities(strCN))
                    {
                        strSubProc = "Find In Worklist";

                        //Only return the first one found due to multiple appointments for a person
                        var foundWorkOrder = (from worklist in context.worklists
                                              where worklist.PATIENT_ID == WD.PatientStudy.PatientID
                                          select worklist).FirstOrDefault();

                        // No matching worklist row is reported as a failure. No ordering is
                        // applied, so when a patient has several rows the database decides which
                        // one FirstOrDefault returns.
                        if (foundWorkOrder != null)
                        {
                            WD.Success = CopyWorkOrderToPatientStudyData(foundWorkOrder, ref WD.PatientStudy);
                            if (WD.Success)
                            {
                                // Appointment data counts as found only if the birth date is not
                                // MinValue and both sex and referring physician are non-empty. A
                                // row with a birth date and sex but no referring physician gives
                                // false.
                                WD.FoundAppointmentData = (WD.PatientStudy.PatientBirthDate != DateTime.MinValue && !String.IsNullOrEmpty(WD.PatientStudy.PatientSex) && !String.IsNullOrEmpty(WD.PatientStudy.ReferringPhysician));
                                // Order data needs both the accession number, copied from
                                // REQUESTED_PROCEDURE_ID, and the study description to be
                                // non-empty.
                                WD.FoundOrderData = (!(String.IsNullOrEmpty(WD.PatientStudy.AccessionNumber)) && !(String.IsNullOrEmpty(WD.PatientStudy.StudyDesc)));
                            }
                            else
                                WD.ErrorMsg = strErrMsg + " Error found copying worklist data.";
                        }
                        else
                        {
                            WD.Success = false;
                            WD.ErrorMsg = strErrMsg + " Error: Work order data not found!";
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On an exception ErrorMsg stays as it was and only Success changes. The
                    // details go to the log: the study's ToString, the sub-step reached, and the
                    // outer and inner exception messages.
                    WD.Success = false;
                    string strErr = PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc);
                    if (exc.InnerException != null)
                    {
                        strErr += " " + PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc.InnerException);
                    }
                    String[] strMsgList = {
                        strProc,
                        WD.PatientStudy.ToString(),
                        strSubProc,
                        "EndProc",
                        strErr
                    };
                    string strMsg = ErrorMsgStr(strMsgList);
                    WriteLog(LogLevel.Error, strMsg, strMsg, "", MomentumServiceEventType.Error, false, exc);
                }
            }
            else
            {
                WD.Success = false;
                WD.ErrorMsg = ErrorMsgStr(strProc, "Error retrieving patient info. from Database.");
                if (bHardError)
                {
                    // Added when FillPatientStudyData reports a hard error, to point at the MySQL
                    // connection.
                    WD.ErrorMsg += "  (Possible MySQL Conn. Error!)";
                }
            }
            return WD;
        }

        /// <summary>
        /// Returns false on any exception from ValidateConnectionString. The error and the
        /// configured path are logged only while IsDownloadEnabled is false, and then the flag is
        /// set to true. HandleConnectionException also sets that flag, which likewise stops this
        /// method from logging.
        /// </summary>
        private bool CheckConnection()
        {
            try
            {
                ValidateConnectionString();
            }
            catch (Exception exc)
            {
                if (!IsDownloadEnabled)
                {
                    string strErrMsg = PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc);
                    if (exc.InnerException != null)
                    {
                        strErrMsg += " " + PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc.InnerException);
                    }
                    string strLog = ErrorMsgStr("Could not open DB using the connection string.", strErrMsg);
                    WriteLog(LogLevel.Error, strLog, strLog, "", MomentumServiceEventType.Error, false, null);
                    strLog = ErrorMsgStr("Connection String", ConnectionString);
                    WriteLog(LogLevel.Error, strLog, strLog, "", MomentumServiceEventType.Error, false, null);
                    IsDownloadEnabled = true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that the folder exists and can be written to
        /// </summary>
        private void ValidateConnectionString()
        {
            try
            {
                // ConnectionString is used here as a folder path, so it must be non-empty and must
                // name an existing directory.
                if (string.IsNullOrEmpty(ConnectionString) || !Directory.Exists(ConnectionString))
                {
                    throw new Exception("Folder not found: " + ConnectionString);
                }
                // The trailing empty segment leaves the path as the folder joined with test.tmp.
                string strTestFile = Path.Combine(ConnectionString, "test.tmp", "");
                // The folder counts as writable only if a test file can be created there. If
                // writing fails, the helper's last error message goes into the exception.
                if (!PelvoNo.Constants.Globals.WriteTestFile(strTestFile))
                {
                    throw new Exception("Could not write to folder: " + PelvoNo.Constants.Globals.strLastErrorMessage);
                }
                // Removes the test file once the write has succeeded.
                File.Delete(strTestFile);
            }
            catch (Exception exc)
            {
                // Every failure reaches CheckConnection as an exception.
                throw exc;
            }
        }

        private void HandleConnectionException(Exception exc)
        {
            // Acts only while uploads are enabled and the exception is non-null and recognised by
            // SQLErrorFound. A null exception, or one with no SQL error, changes nothing.
            if (IsUploadEnabled)
            {
                if (exc != null && SQLErrorFound(exc))
                {
                    IsUploadEnabled = false;
                    // Setting IsDownloadEnabled here also stops CheckConnection from logging its
                    // next failure.
                    IsDownloadEnabled = true;
                }
            }
        }

        /// <summary>
        /// Checks the connection and logs the first failure
        /// </summary>
        /// <returns></returns>
        private bool CheckSecondaryConnection()
        {
            try
            {
                // Any exception from ProcessFile makes this check return false.
                ProcessFile();
            }
            catch (Exception exc)
            {
                // IsSftpEnabled works here as a logged-once flag. While it is false, the error and
                // BasePath are written to the log, then it is set to true.
                if (!IsSftpEnabled)
                {
                    string strErrMsg = PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc);
                    if (exc.InnerException != null)
                    {
                        strErrMsg += " " + PelvoNo.Constants.Globals.ErrorMsgStrFromEx(exc.InnerException);
                    }
                    string strLog = "Error connecting database. \r\nReason: " + strErrMsg;
                    WriteLog(LogLevel.Error, strLog, strLog, "", MomentumServiceEventType.Error, false, null);
                    strLog = "Connection string: " + BasePath;
                    WriteLog(LogLevel.Error, strLog, strLog, "", MomentumServiceEventType.Error, false, null);
                    IsSftpEnabled = true;
                }
                return false;
            }
            return true;
        }
    }
}
