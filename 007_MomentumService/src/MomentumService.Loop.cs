/*
 * Runs one pass over the PDF and TIF files in BasePath: each file is matched to a patient, study
 * and order through dbUtils, archived under LocalUser, and then uploaded through an agent
 * connection, turned into an HL7 message, or copied to an export folder, after which the source is
 * deleted. Before any file is read, the pass creates the export and Unmatched folders and runs
 * three cached checks, returning early if any step fails. Files with no record are moved to the
 * Unmatched folder once they are older than MaxConcurrentJobs minutes. The agent token in
 * LockFilePath, its expiry in LastHeartbeatTime, the check flags and IsReconnecting are class
 * members, so their values carry from one pass to the next. Any exception thrown during the file
 * pass is logged and handed to the Handle methods at the end.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using PelvoNo;
using PelvoNo.Logging;
using PelvoNo.Licensing;
using PelvoNo.Cloud;
using MomentumIPC;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Handles every file found in this pass, one after another. Any return ends the whole pass
        /// and leaves the remaining files in BasePath. A continue only skips the current file,
        /// which stays in place unless it was moved or deleted first.
        /// </summary>
        async Task LoopAsync(object pParam)
        {
            // Checked once at entry, before any folder is created or any file is listed. A stop
            // request made during the pass does not end the file loop.
            if (stopRequested)
            {
                return;
            }
            string sMsg;
            string sLogMsg;
            string sTargetFolder;
            // url is the fixed prefix of every log message. apiKey starts as that prefix plus " -
            // " and is rebuilt for each file to add the patient key, name and date, so messages
            // written before the loop carry only the bare prefix.
            string url = "ObmelorMDP";
            string apiKey = string.Concat(url, " - ");
            // Both patterns are passed to Directory.GetFiles. With a three-character extension,
            // Windows matching also returns files whose extension only starts with these letters,
            // so a ".pdfx" file is picked up too.
            string sFirstPattern = "*.pdf";
            string sSecondPattern = "*.tif";

            // One PatientStudyData is created per pass and passed by ref to every
            // FillPatientStudyData call, so every file in the pass fills the same variable.
            PatientStudyData studyData = new PatientStudyData(false);
            // Sets the folder that is created before the loop. Each matched file later computes
            // its own target folder from the study date or the file's creation time.
            sTargetFolder = ConnectionString;
            if (IsWorkerBusy)
            {
                // The test !m_HL7Embedded || m_HL7EmbeddedAlso is the opposite of the
                // embedded-only case tested before the HL7 branch below. A dated subfolder is
                // added only when files will be copied rather than turned into HL7 straight from
                // the source.
                if (!momentumTools.m_HL7Embedded || momentumTools.m_HL7EmbeddedAlso)
                {
                    // Uses the local clock, formatted as yyyyMMdd, so a pass run near midnight can
                    // create a folder for a day on which no file is copied.
                    sTargetFolder = string.Concat(sTargetFolder, @"\", DateTime.Now.ToString("yyyyMMdd"));
                }
            }
            // Despite its name, patientId holds the path of the Unmatched folder under BasePath.
            // Files that find no record are moved there.
            string patientId = string.Concat(BasePath, @"\Unmatched");

            // Both folders must exist before any file is handled. A failure is logged with the
            // folder path and ends the pass, so no file is touched.
            try
            {
                if (!Directory.Exists(ConnectionString))
                {
                    // ConnectionString is used as a folder path here, and it is the root of every
                    // target folder.
                    DirectoryInfo di = Directory.CreateDirectory(ConnectionString);
                }

                // The dated subfolder differs from the root only when the IsWorkerBusy branch
                // above appended a date.
                if (sTargetFolder != ConnectionString)
                {
                    if (!Directory.Exists(sTargetFolder))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(sTargetFolder);
                    }
                }
            }
            catch (Exception e)
            {
                string[] sParams = new string[5];
                sParams[0] = apiKey;
                sParams[1] = "Unable to create in process folder: ";
                sParams[2] = sTargetFolder;
                sParams[3] = " - ";
                sParams[4] = e.Message;
                sMsg = string.Concat(sParams);
                WriteLog(LogLevel.Error, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                return;
            }
            try
            {
                // The Unmatched folder is created only when MaxConcurrentJobs is above zero. This
                // matches the loop, which ends the pass instead of moving files when
                // MaxConcurrentJobs is below 1.
                if (MaxConcurrentJobs > 0)
                {
                    if (!Directory.Exists(patientId))
                    {
                        Directory.CreateDirectory(patientId);
                    }
                }
            }
            catch (Exception e)
            {
                string[] sParams = new string[5];
                sParams[0] = apiKey;
                sParams[1] = "Unable to create in process move folder: ";
                sParams[2] = patientId;
                sParams[3] = " - ";
                sParams[4] = e.Message;
                sMsg = string.Concat(sParams);
                WriteLog(LogLevel.Error, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                return;
            }

            // Each check result is kept in its flag. Once a check succeeds it is not run again
            // until something sets the flag back to false, such as the failed move of an unmatched
            // file below. A failed check ends the pass.
            if (!IsFtpEnabled)
            {
                IsFtpEnabled = CheckSecondaryConnection();
                if (!IsFtpEnabled)
                {
                    return;
                }
            }
            // Runs only after the secondary check has passed, so CheckConnection is never reached
            // while IsFtpEnabled is false.
            if (!IsUploadEnabled)
            {
                IsUploadEnabled = CheckConnection();
                if (!IsUploadEnabled)
                {
                    return;
                }
            }
            // TryProcessQueue runs only in HL7 mode (IsFileValid and IsArchiveQueued) and only
            // until it first succeeds. After that, IsCompleted stays true and the call is skipped.
            if (IsFileValid && IsArchiveQueued && !IsCompleted)
            {
                IsCompleted = TryProcessQueue();
                if (!IsCompleted)
                {
                    return;
                }
            }
            // This value is not an accession number: it is a folder name passed to
            // CreateHL7Message, either "HL7Out" when IsProxyEnabled is set or the configured
            // m_HL7MsgDir.
            string accessionNumber = IsProxyEnabled ? "HL7Out" : momentumTools.m_HL7MsgDir;

            try
            {
                bool isSuccess = true;
                // Only the top level of BasePath is searched. All PDF files come first in the
                // list, then all TIF files, and the files are handled in that order.
                List<string> messages = new List<string>(Directory.GetFiles(BasePath, sFirstPattern));
                List<string> extraFiles = new List<string>(Directory.GetFiles(BasePath, sSecondPattern));
                messages.AddRange(extraFiles);
                // The connection stays null unless the upload condition below holds. The upload
                // branch inside the loop is guarded by the same two flags, so it reads the
                // connection only when one was created.
                ObmelorMDPAgentConnection agentConnection = null;

                // The agent is contacted only when there is at least one file, so an empty folder
                // costs no network call.
                if (messages.Count > 0 && IsHeartbeatRunning && IsFileReadable)
                {
                    momentumTools.m_ObmelorMDPLicenseMissingIDs = false;
                    // LastHeartbeatTime holds the expiry of the token kept in LockFilePath, both
                    // set after a successful server reply below. Once the expiry is past, both
                    // token copies are cleared, so CreateConnectionAsync receives an empty token.
                    if (DateTime.UtcNow > LastHeartbeatTime)
                    {
                        LockFilePath = string.Empty;
                        momentumTools.m_ObmelorMDPAgentToken = string.Empty;
                    }
                    string sCompanyKey = CryptoLicenseTools.license.email;
                    string sLicenseId = CryptoLicenseTools.license.user_key;
                    // Passes the license email and user key together with the cached token, the
                    // values kept in ConnectionStatus and LastCommand, StatusFilePath and
                    // IsCommandPending. None of the calls use cancellation.
                    agentConnection = await ObmelorMDPAgentConnection.CreateConnectionAsync("https://agent.example/api", sCompanyKey, sLicenseId, LockFilePath, ConnectionStatus, LastCommand, StatusFilePath, IsCommandPending, CancellationToken.None);
                    // With no connection, the pass logs, waits five seconds on the current thread
                    // and returns before any file is handled.
                    if (agentConnection == null)
                    {
                        sMsg = string.Concat(apiKey, " No agent connection available.");
                        WriteLog(LogLevel.Error, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.Error, true, null);
                        Thread.Sleep(5000);
                        return;
                    }
                    // A connection object can come back with an error message set. The log then
                    // records the base URL, the practice and department ids and the token
                    // expiration, waits five seconds and ends the pass.
                    if (!string.IsNullOrEmpty(agentConnection.LastErrorMessage))
                    {
                        string[] errParams = new string[11];
                        errParams[0] = apiKey;
                        errParams[1] = " Unable to connect to agent: ";
                        errParams[2] = agentConnection.LastErrorMessage;
                        errParams[3] = " - ";
                        errParams[4] = agentConnection.GetBaseUrl();
                        errParams[5] = " - ";
                        errParams[6] = agentConnection.PracticeId;
                        errParams[7] = ", ";
                        errParams[8] = agentConnection.DepartmentId;
                        errParams[9] = " - ";
                        errParams[10] = agentConnection.GetTokenExpiration().ToString();
                        sMsg = string.Concat(errParams);
                        WriteLog(LogLevel.Error, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.Error, true, null);
                        Thread.Sleep(5000);
                        return;
                    }
                }

                foreach (string currentMessage in messages)
                {
                    bool bNotMatched = false;
                    string sFileName = Path.GetFileName(currentMessage);
                    string[] sParts;
                    // The underscore takes precedence. A hyphen is used as the separator only when
                    // the name contains no underscore, so "123_A-B.pdf" splits into "123" and
                    // "A-B.pdf".
                    if (sFileName.Contains("_"))
                    {
                        sParts = sFileName.Split(new char[] { '_' });
                    }
                    else
                    {
                        sParts = sFileName.Split(new char[] { '-' });
                    }
                    int nPos;
                    int nParts = sParts.Count();
                    // A name with neither separator yields one part. It is skipped, not moved, and
                    // stays in BasePath for every later pass.
                    if (nParts < 2)
                    {
                        continue;
                    }
                    string sPatientKey;
                    string sNamePart = string.Empty;
                    // A leading "PDF" part moves every field one place to the right. The name is
                    // read from sParts[2] only when that part exists, so a name such as
                    // "PDF_123.pdf", which has only two parts, gets an empty name.
                    if (sParts[0].ToUpper() == "PDF")
                    {
                        sPatientKey = sParts[1];
                        if (nParts > 2)
                        {
                            sNamePart = sParts[2];
                        }
                    }
                    else
                    {
                        // Without the PDF prefix, the first part is the patient key. With only two
                        // parts the name part keeps the extension, so "123-LAST,FIRST.pdf" gives
                        // the last name "LAST" and the first name "FIRST.pdf".
                        sPatientKey = sParts[0];
                        // "NONAME" anywhere in the file name, in upper case, leaves the name
                        // empty. The lookups then depend only on the key and the date.
                        if (!sFileName.Contains("NONAME"))
                        {
                            sNamePart = sParts[1];
                        }
                    }
                    string sLastName;
                    string sFirstName;
                    if (!sFileName.Contains("NONAME"))
                    {
                        // Splits at the first comma only: "LAST,FIRST,X" gives the last name
                        // "LAST" and the first name "FIRST,X". A part without a comma becomes the
                        // whole last name.
                        nPos = sNamePart.IndexOf(',');
                        if (nPos >= 0)
                        {
                            sLastName = sNamePart.Substring(0, nPos);
                            sFirstName = sNamePart.Substring(nPos + 1, sNamePart.Length - nPos - 1);
                        }
                        else
                        {
                            sLastName = sNamePart;
                            sFirstName = string.Empty;
                        }
                    }
                    else
                    {
                        sLastName = string.Empty;
                        sFirstName = string.Empty;
                    }

                    bool bDateFromName;
                    string sDatePart = string.Empty;
                    FileInfo fileInfo = new FileInfo(currentMessage);
                    // The date comes from the third part, cut at its first dot. For
                    // "123_LAST,FIRST_x.pdf" that leaves "x", which is shorter than 8 characters,
                    // so the file's last-write time is used as the date and bDateFromName becomes
                    // false.
                    if (nParts >= 3)
                    {
                        bDateFromName = true;
                        sDatePart = sParts[2];
                        nPos = sDatePart.IndexOf('.');
                        if (nPos >= 0)
                        {
                            sDatePart = sDatePart.Substring(0, nPos);
                        }
                        if (sDatePart.Length < 8)
                        {
                            bDateFromName = false;
                            // Convert.ToString formats the DateTime with the current culture. This
                            // text, not a yyyyMMdd value, is then passed to the study lookup.
                            sDatePart = Convert.ToString(fileInfo.LastWriteTime);
                        }
                    }
                    else
                    {
                        bDateFromName = false;
                        sDatePart = Convert.ToString(fileInfo.LastWriteTime);
                    }
                    // Path.GetFileName keeps only the text after the last path separator. An
                    // eight-digit date taken from the name passes through unchanged.
                    string sDateLabel = Path.GetFileName(sDatePart);

                    // Picks the per-file log prefix. With NONAME or IsGlobalLockHeld set, the name
                    // is left out; with a first name, it is written as "last, first"; otherwise
                    // the raw name part is used.
                    if (sFileName.Contains("NONAME") || IsGlobalLockHeld)
                    {
                        string[] sPrefix = new string[6];
                        sPrefix[0] = url;
                        sPrefix[1] = " - ";
                        sPrefix[2] = sPatientKey;
                        sPrefix[3] = " / ";
                        sPrefix[4] = sDateLabel;
                        sPrefix[5] = " - ";
                        apiKey = string.Concat(sPrefix);
                    }
                    else if (!string.IsNullOrEmpty(sFirstName))
                    {
                        string[] sPrefix = new string[10];
                        sPrefix[0] = url;
                        sPrefix[1] = " - ";
                        sPrefix[2] = sPatientKey;
                        sPrefix[3] = " / ";
                        sPrefix[4] = sLastName;
                        sPrefix[5] = ", ";
                        sPrefix[6] = sFirstName;
                        sPrefix[7] = " / ";
                        sPrefix[8] = sDateLabel;
                        sPrefix[9] = " - ";
                        apiKey = string.Concat(sPrefix);
                    }
                    else
                    {
                        string[] sPrefix = new string[8];
                        sPrefix[0] = url;
                        sPrefix[1] = " - ";
                        sPrefix[2] = sPatientKey;
                        sPrefix[3] = " / ";
                        sPrefix[4] = sNamePart;
                        sPrefix[5] = " / ";
                        sPrefix[6] = sDateLabel;
                        sPrefix[7] = " - ";
                        apiKey = string.Concat(sPrefix);
                    }

                    // The lookups run in a chain, patient, then study by date and patient key,
                    // then order. The first empty result marks the file unmatched, logs a warning
                    // and skips the later lookups, so sStudyId is set for an unmatched file only
                    // when the order is missing.
                    string sPatientDbId = dbUtils.GetPatNumForPatId(sPatientKey, false);
                    string sStudyId = string.Empty;
                    string sOrderId = string.Empty;
                    if (string.IsNullOrEmpty(sPatientDbId))
                    {
                        bNotMatched = true;
                        sMsg = string.Concat(apiKey, "Patient not found.");
                        WriteLog(LogLevel.Warning, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Warning, false, null);
                    }
                    if (!bNotMatched)
                    {
                        if (!string.IsNullOrEmpty(sPatientDbId))
                        {
                            sStudyId = dbUtils.GetStuNumForStuDateAndPatID(sDatePart, sPatientKey, false);
                        }
                        if (string.IsNullOrEmpty(sStudyId))
                        {
                            bNotMatched = true;
                            sMsg = string.Concat(apiKey, "Study not found.");
                            WriteLog(LogLevel.Warning, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Warning, false, null);
                        }
                        else
                        {
                            sOrderId = dbUtils.GetOrderNumber(sStudyId, false);
                            if (string.IsNullOrEmpty(sOrderId))
                            {
                                bNotMatched = true;
                                sMsg = string.Concat(apiKey, "Order not found.");
                                WriteLog(LogLevel.Warning, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Warning, false, null);
                            }
                        }
                    }

                    if (bNotMatched)
                    {
                        // A MaxConcurrentJobs value below 1 turns moving off: the first unmatched
                        // file ends the whole pass, and every file after it in the list waits for
                        // another pass.
                        if (MaxConcurrentJobs < 1)
                        {
                            return;
                        }
                        // The study is known here only when the order lookup failed. Its data is
                        // loaded so that studyData.StudyID can appear in the log if the move
                        // fails, and a failed load is logged and dumped but does not stop the
                        // move.
                        if (!string.IsNullOrEmpty(sStudyId))
                        {
                            bool bLocked = false;
                            if (!momentumTools.FillPatientStudyData(ref studyData, sStudyId, out bLocked, false))
                            {
                                sMsg = string.Concat(apiKey, " Unable to load study data for study id: ", sStudyId);
                                if (bLocked)
                                {
                                    sMsg = string.Concat(sMsg, " (locked)");
                                }
                                WriteLog(LogLevel.Warning, sMsg, sMsg, "LoadStudyData", MomentumServiceEventType.Warning, true, null);
                                DumpErrorLog(false, true, false, null);
                            }
                        }
                        TimeSpan age = DateTime.Now - fileInfo.LastWriteTime;
                        // MaxConcurrentJobs acts as an age limit in minutes here. With 10, a file
                        // last written 4 minutes ago is skipped and retried in a later pass, while
                        // one written 12 minutes ago is moved.
                        if (!(age.TotalMinutes > MaxConcurrentJobs))
                        {
                            continue;
                        }
                        string sUnmatchedFile = string.Concat(patientId, @"\", sFileName);
                        // If the name is already taken in Unmatched, "_" and
                        // Path.GetRandomFileName() are added before the extension. Because that
                        // random name contains a dot, "123_A.pdf" becomes something like
                        // "123_A_abcd1234.efg.pdf", and the extension stays last.
                        if (File.Exists(sUnmatchedFile))
                        {
                            string[] sNameParts = new string[6];
                            sNameParts[0] = patientId;
                            sNameParts[1] = @"\";
                            sNameParts[2] = Path.GetFileNameWithoutExtension(currentMessage);
                            sNameParts[3] = "_";
                            sNameParts[4] = Path.GetRandomFileName();
                            sNameParts[5] = Path.GetExtension(currentMessage);
                            sUnmatchedFile = string.Concat(sNameParts);
                        }
                        try
                        {
                            // After a successful move the file is gone from BasePath, so later
                            // passes do not see it.
                            File.Move(currentMessage, sUnmatchedFile);
                            string[] sParams = new string[5];
                            sParams[0] = apiKey;
                            sParams[1] = "Moved unmatched file from: ";
                            sParams[2] = currentMessage;
                            sParams[3] = " to: ";
                            sParams[4] = sUnmatchedFile;
                            sMsg = string.Concat(sParams);
                            sLogMsg = string.Concat(apiKey, "Moved unmatched file.");
                            WriteLog(LogLevel.Info, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.System, false, null);
                            continue;
                        }
                        catch (Exception e)
                        {
                            string[] sParams = new string[8];
                            sParams[0] = apiKey;
                            sParams[1] = studyData.StudyID;
                            sParams[2] = " Unable to move unmatched file from: ";
                            sParams[3] = currentMessage;
                            sParams[4] = " to folder: ";
                            sParams[5] = sUnmatchedFile;
                            sParams[6] = " Error msg: ";
                            sParams[7] = e.Message;
                            sMsg = string.Concat(sParams);
                            sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to move unmatched file.", e.Message);
                            WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                            // Clearing both flags makes the next pass run CheckSecondaryConnection
                            // again before it touches any file. The current pass ends here.
                            IsFtpEnabled = false;
                            IsSftpEnabled = false;
                            return;
                        }
                    }

                    string sTargetFile;
                    string sArchiveFolder;
                    bool bValid;
                    string sDocSuffix;
                    string sDateTime;
                    bool bStudyLocked = false;
                    // The study-data load is done again for matched files. On success, the target
                    // is named from the study date and the patient folder name, with ExportedFilesFieldDelimiter used
                    // as the separator.
                    if (momentumTools.FillPatientStudyData(ref studyData, sStudyId, out bStudyLocked, false))
                    {
                        // Recomputed for every matched file. Here the dated subfolder uses the
                        // study date from the loaded study data instead of today's date.
                        sTargetFolder = ConnectionString;
                        if (IsWorkerBusy)
                        {
                            if (!momentumTools.m_HL7Embedded || momentumTools.m_HL7EmbeddedAlso)
                            {
                                sTargetFolder = string.Concat(sTargetFolder, @"\", studyData.StudyDate.ToString("yyyyMMdd"));
                            }
                        }
                        sTargetFile = string.Concat(sTargetFolder, @"\");
                        sDocSuffix = "Document";
                        string[] sFileParts = new string[5];
                        sFileParts[0] = sTargetFile;
                        // The target is named "<patient folder
                        // name><delimiter>Document<extension>", so two files of the same study and
                        // type map to the same target. The copy step below then treats the second
                        // file as already copied.
                        sFileParts[1] = MomentumTools.GetNextGenGEExportPatientFolderName(studyData);
                        sFileParts[2] = ExportedFilesFieldDelimiter;
                        sFileParts[3] = sDocSuffix;
                        sFileParts[4] = Path.GetExtension(sFileName);
                        sTargetFile = string.Concat(sFileParts);
                    }
                    else
                    {
                        sMsg = string.Concat(apiKey, " Unable to load study data for study id: ", sStudyId);
                        if (bStudyLocked)
                        {
                            sMsg = string.Concat(sMsg, " (locked)");
                        }
                        WriteLog(LogLevel.Warning, sMsg, sMsg, "LoadStudyData", MomentumServiceEventType.Warning, true, null);
                        DumpErrorLog(false, true, false, null);
                        // When the study data cannot be loaded, the file's creation time takes the
                        // place of the study date for the dated subfolder.
                        sTargetFolder = ConnectionString;
                        if (IsWorkerBusy)
                        {
                            if (!momentumTools.m_HL7Embedded || momentumTools.m_HL7EmbeddedAlso)
                            {
                                sTargetFolder = string.Concat(sTargetFolder, @"\", fileInfo.CreationTime.ToString("yyyyMMdd"));
                            }
                        }
                        sTargetFile = string.Concat(sTargetFolder, @"\");
                        // When the date came from the file name, the target adds that date and a
                        // stamp of the creation time. The stamp is month, day and hour as two
                        // digits each, then the four-digit year, ten characters in all; hour 9
                        // becomes "09".
                        if (bDateFromName)
                        {
                            DateTime created = fileInfo.CreationTime;
                            string sMonth = created.Month.ToString("00");
                            string sDay = created.Day.ToString("00");
                            string sHour = created.Hour.ToString("00");
                            sDateTime = string.Concat(sMonth, sDay, sHour, created.Year.ToString("0000"));
                            string[] sFileParts = new string[7];
                            sFileParts[0] = sTargetFile;
                            sFileParts[1] = Path.GetFileNameWithoutExtension(sFileName);
                            sFileParts[2] = ExportedFilesFieldDelimiter;
                            sFileParts[3] = sDatePart;
                            sFileParts[4] = ExportedFilesFieldDelimiter;
                            sFileParts[5] = sDateTime;
                            sFileParts[6] = Path.GetExtension(sFileName);
                            sTargetFile = string.Concat(sFileParts);
                        }
                        else
                        {
                            // When the date was not taken from the name, the target keeps the
                            // source file name unchanged.
                            sTargetFile = string.Concat(sTargetFile, sFileName);
                        }
                    }
                    // The archive folder is LocalUser joined with the study path from
                    // GetPathToStudy. The code here does not create it, so a missing folder makes
                    // the archive copy below fail.
                    sArchiveFolder = string.Concat(LocalUser, @"\", momentumTools.GetPathToStudy(sStudyId, false));

                    // The folders are created again for each file because the dated subfolder can
                    // change from file to file. A failure sets isSuccess, which is never set back
                    // to true, and ends the pass.
                    try
                    {
                        if (!Directory.Exists(ConnectionString))
                        {
                            DirectoryInfo di = Directory.CreateDirectory(ConnectionString);
                        }
                        if (sTargetFolder != ConnectionString)
                        {
                            if (!Directory.Exists(sTargetFolder))
                            {
                                DirectoryInfo di = Directory.CreateDirectory(sTargetFolder);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        isSuccess = false;
                        string[] sParams = new string[5];
                        sParams[0] = apiKey;
                        sParams[1] = "Unable to create in process folder: ";
                        sParams[2] = sTargetFolder;
                        sParams[3] = " - ";
                        sParams[4] = e.Message;
                        sMsg = string.Concat(sParams);
                        WriteLog(LogLevel.Error, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                    }
                    if (!isSuccess)
                    {
                        return;
                    }

                    bValid = true;
                    // Validation runs only when m_bValidateDataFields is set and the file will be
                    // uploaded or turned into HL7. && binds tighter than ||, so either pair of
                    // flags is enough.
                    if (momentumTools.m_bValidateDataFields)
                    {
                        if (IsHeartbeatRunning && IsFileReadable || IsFileValid && IsArchiveQueued)
                        {
                            ExportFailCode failCode = default(ExportFailCode);
                            if (!momentumTools.ValidatePatientStudyData(studyData, out failCode))
                            {
                                bValid = false;
                                string[] sParams = new string[6];
                                sParams[0] = apiKey;
                                sParams[1] = studyData.StudyID;
                                sParams[2] = " Invalid data in file: ";
                                sParams[3] = currentMessage;
                                sParams[4] = " Fail code: ";
                                sParams[5] = failCode.ToString();
                                sMsg = string.Concat(sParams);
                                sLogMsg = string.Concat(apiKey, studyData.StudyID, " Invalid data fields. Fail code: ", failCode.ToString());
                                WriteLog(LogLevel.Warning, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Warning, true, null);
                                DumpErrorLog(false, true, false, null);
                            }
                        }
                    }
                    // A file with invalid data is skipped and left in BasePath, so it is validated
                    // and logged again in every pass.
                    if (!bValid)
                    {
                        continue;
                    }

                    // A fresh FileInfo reads the current length. The one made earlier was created
                    // before the move branch and is reused only for dates.
                    FileInfo sourceInfo = new FileInfo(currentMessage);
                    string[] sInfoParams = new string[7];
                    sInfoParams[0] = apiKey;
                    sInfoParams[1] = studyData.StudyID;
                    sInfoParams[2] = " Processing file: ";
                    sInfoParams[3] = currentMessage;
                    sInfoParams[4] = " (";
                    sInfoParams[5] = sourceInfo.Length.ToString();
                    sInfoParams[6] = " bytes)";
                    sMsg = string.Concat(sInfoParams);
                    string[] sShortParams = new string[5];
                    sShortParams[0] = apiKey;
                    sShortParams[1] = studyData.StudyID;
                    sShortParams[2] = " Processing file (";
                    sShortParams[3] = sourceInfo.Length.ToString();
                    sShortParams[4] = " bytes)";
                    sLogMsg = string.Concat(sShortParams);
                    WriteLog(LogLevel.Info, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.System, false, null);
                    string sArchiveFile = string.Concat(sArchiveFolder, @"\", sFileName);
                    try
                    {
                        // The archive copy overwrites any file of the same name. A failed copy or
                        // a failed SaveStudy is logged but does not skip the file, which still
                        // goes on to upload or export.
                        File.Copy(currentMessage, sArchiveFile, true);
                        SaveStudy(studyData, sArchiveFile, false);
                    }
                    catch (Exception e)
                    {
                        string[] sParams = new string[8];
                        sParams[0] = apiKey;
                        sParams[1] = studyData.StudyID;
                        sParams[2] = " Unable to copy file: ";
                        sParams[3] = currentMessage;
                        sParams[4] = " to: ";
                        sParams[5] = sArchiveFile;
                        sParams[6] = " - ";
                        sParams[7] = e.Message;
                        sMsg = string.Concat(sParams);
                        sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to copy file: ", e.Message);
                        WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                    }

                    if (IsHeartbeatRunning && IsFileReadable)
                    {
                        // The two trailing flags are true only when RemainingFiles or FailedItems
                        // equals exactly 1. On every failure path below the source file stays in
                        // BasePath and the loop moves on to the next file.
                        ObmelorMDPAgentRet obmelorRet = await momentumTools.UploadFileToObmelorMDP(agentConnection, currentMessage, studyData, true, ProxyUser, RemainingFiles == 1, FailedItems == 1, CancellationToken.None);
                        if (!obmelorRet.Success)
                        {
                            // Fail code 503 is logged only at Info level, and the file is skipped
                            // without the warning below.
                            if ((int)obmelorRet.m_FailCode == 503)
                            {
                                sMsg = string.Concat(apiKey, studyData.StudyID, obmelorRet.RetMessage);
                                WriteLog(LogLevel.Info, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.System, false, null);
                                continue;
                            }
                            // Code 460 adds an Info line and then falls through to the same
                            // warning as any other failure.
                            if ((int)obmelorRet.m_FailCode == 460)
                            {
                                sMsg = string.Concat(apiKey, studyData.StudyID, " Unable to connect.");
                                WriteLog(LogLevel.Info, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.System, false, null);
                            }
                            string[] errParams = new string[6];
                            errParams[0] = apiKey;
                            errParams[1] = studyData.StudyID;
                            errParams[2] = " Request failed with FailCode: ";
                            errParams[3] = obmelorRet.m_FailCode.ToString();
                            errParams[4] = " - ";
                            errParams[5] = obmelorRet.RetMessage;
                            sMsg = string.Concat(errParams);
                            WriteLog(LogLevel.Warning, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.Warning, true, null);
                            // The detailed agent status and response is logged at Trace level only
                            // while the scheduler is running. The file is skipped either way.
                            if (!IsSchedulerRunning)
                            {
                                continue;
                            }
                            string[] detailParams = new string[10];
                            detailParams[0] = apiKey;
                            detailParams[1] = studyData.StudyID;
                            detailParams[2] = " Agent error: ";
                            detailParams[3] = agentConnection.LastErrorMessage;
                            detailParams[4] = " - ";
                            detailParams[5] = agentConnection.GetBaseUrl();
                            detailParams[6] = " Status: ";
                            detailParams[7] = agentConnection.LastHttpStatus.ToString();
                            detailParams[8] = " - ";
                            detailParams[9] = agentConnection.LastHttpResponse;
                            sMsg = string.Concat(detailParams);
                            WriteLog(LogLevel.Trace, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.System, false, null);
                            continue;
                        }

                        LogLevel clLogLvl = LogLevel.Trace;
                        sMsg = string.Empty;
                        // On a successful reply, the new token and its expiry are kept for the
                        // next pass's expiry check. The practice and department ids replace the
                        // cached values only while no command is pending.
                        if (momentumTools.ProcessServerReturn(agentConnection, ref clLogLvl, ref sMsg))
                        {
                            LockFilePath = momentumTools.m_ObmelorMDPAgentToken;
                            LastHeartbeatTime = momentumTools.m_ObmelorMDPAgentTokenExpiration;
                            if (!IsCommandPending)
                            {
                                ConnectionStatus = momentumTools.m_ObmelorMDPPracticeId;
                                LastCommand = momentumTools.m_ObmelorMDPDepartmentId;
                            }
                            IsReconnecting = false;
                        }
                        // The server message is logged only while IsReconnecting is false, and
                        // logging sets it to true. A success clears the flag first, so its message
                        // is always logged, while a failure is logged only if the flag was already
                        // clear. An Error level ends the pass.
                        if (!IsReconnecting)
                        {
                            sMsg = string.Concat(apiKey, sMsg);
                            IsReconnecting = true;
                            WriteLog(clLogLvl, sMsg, sMsg, "ProcessServerReturn", MomentumServiceEventType.System, false, null);
                            if (clLogLvl == LogLevel.Error)
                            {
                                return;
                            }
                        }
                        sMsg = string.Concat(apiKey, studyData.StudyID, obmelorRet.RetMessage);
                        WriteLog(LogLevel.Info, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.System, false, null);
                        if (IsSchedulerRunning)
                        {
                            string[] statusParams = new string[6];
                            statusParams[0] = apiKey;
                            statusParams[1] = studyData.StudyID;
                            statusParams[2] = " Agent status: ";
                            statusParams[3] = agentConnection.LastHttpStatus.ToString();
                            statusParams[4] = " - ";
                            statusParams[5] = agentConnection.LastHttpResponse;
                            sMsg = string.Concat(statusParams);
                            WriteLog(LogLevel.Trace, sMsg, sMsg, "ProcessExtracts", MomentumServiceEventType.System, false, null);
                        }
                        // After an upload the source is deleted, and the loop continues whether or
                        // not the delete works. An uploaded file therefore never reaches the HL7
                        // or copy branches.
                        try
                        {
                            File.Delete(currentMessage);
                            continue;
                        }
                        catch (Exception e)
                        {
                            string[] sParams = new string[6];
                            sParams[0] = apiKey;
                            sParams[1] = studyData.StudyID;
                            sParams[2] = " Unable to delete file: ";
                            sParams[3] = currentMessage;
                            sParams[4] = " - ";
                            sParams[5] = e.Message;
                            sMsg = string.Concat(sParams);
                            sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to delete file: ", e.Message);
                            WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                            continue;
                        }
                    }

                    // Embedded-only HL7 mode builds the message straight from the source file, so
                    // sTargetFile is never written and no dated folder was added for it.
                    if (IsFileValid && IsArchiveQueued && momentumTools.m_HL7Embedded && !momentumTools.m_HL7EmbeddedAlso)
                    {
                        CreateHL7Ret hl7Ret = momentumTools.CreateHL7Message(sOrderId, accessionNumber, currentMessage, false, false, "");
                        if (hl7Ret.Success)
                        {
                            sMsg = string.Concat(apiKey, studyData.StudyID, " HL7 message created for file: ", currentMessage);
                            sLogMsg = string.Concat(apiKey, studyData.StudyID, " HL7 message created.");
                            WriteLog(LogLevel.Info, sMsg, sLogMsg, "CreateHL7", MomentumServiceEventType.System, false, null);
                            bool bRecorded = true;
                            if (IsMailSent && !string.IsNullOrEmpty(hl7Ret.CreatedHL7FileName))
                            {
                                // The database ids are converted with Convert.ToInt32. A
                                // non-numeric id throws, and the outer catch then ends the whole
                                // pass instead of skipping the file.
                                if (!RecordSftpUpload(Convert.ToInt32(sPatientDbId), Convert.ToInt32(sStudyId), hl7Ret.CreatedHL7FileName))
                                {
                                    bRecorded = false;
                                    sMsg = string.Concat(apiKey, studyData.StudyID, " Unable to record upload for HL7 file: ", hl7Ret.CreatedHL7FileName);
                                    WriteLog(LogLevel.Warning, sMsg, sMsg, "RecordSftpUpload", MomentumServiceEventType.Warning, true, null);
                                }
                                else
                                {
                                    sMsg = string.Concat(apiKey, studyData.StudyID, " Upload recorded for HL7 file: ", hl7Ret.CreatedHL7FileName);
                                    WriteLog(LogLevel.Trace, sMsg, sMsg, "RecordSftpUpload", MomentumServiceEventType.System, false, null);
                                }
                            }
                            sMsg = string.Concat(apiKey, studyData.StudyID, " HL7 processing complete.");
                            WriteLog(bRecorded ? LogLevel.Info : LogLevel.Warning, sMsg, sMsg, "RecordSftpUpload", MomentumServiceEventType.System, false, null);
                            DumpErrorLog(hl7Ret.HL7Log, bRecorded, false, false);
                            try
                            {
                                File.Delete(currentMessage);
                                continue;
                            }
                            catch (Exception e)
                            {
                                string[] sParams = new string[6];
                                sParams[0] = apiKey;
                                sParams[1] = studyData.StudyID;
                                sParams[2] = " Unable to delete file: ";
                                sParams[3] = currentMessage;
                                sParams[4] = " - ";
                                sParams[5] = e.Message;
                                sMsg = string.Concat(sParams);
                                sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to delete file: ", e.Message);
                                WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                                continue;
                            }
                        }
                        // Reached only when the HL7 message could not be created. The source is
                        // not deleted, so the file is tried again in a later pass.
                        sMsg = string.Concat(apiKey, studyData.StudyID, " Unable to create HL7 message for file: ", currentMessage);
                        sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to create HL7 message.");
                        WriteLog(LogLevel.Error, sMsg, sLogMsg, "HL7Result", MomentumServiceEventType.Error, true, null);
                        DumpErrorLog(hl7Ret.HL7Log, false, false, false);
                    }
                    else
                    {
                        // An existing target counts as already copied. File.Copy is called without
                        // overwrite, so a file that appears between the check and the copy makes
                        // it throw, which is logged here.
                        if (!File.Exists(sTargetFile))
                        {
                            try
                            {
                                File.Copy(currentMessage, sTargetFile, false);
                                string[] sParams = new string[6];
                                sParams[0] = apiKey;
                                sParams[1] = studyData.StudyID;
                                sParams[2] = " Copied file: ";
                                sParams[3] = currentMessage;
                                sParams[4] = " to: ";
                                sParams[5] = sTargetFile;
                                sMsg = string.Concat(sParams);
                                sLogMsg = string.Concat(apiKey, studyData.StudyID, " File copied.");
                                WriteLog(LogLevel.Info, sMsg, sLogMsg, "CopyFile", MomentumServiceEventType.System, false, null);
                            }
                            catch (Exception e)
                            {
                                string[] sParams = new string[8];
                                sParams[0] = apiKey;
                                sParams[1] = studyData.StudyID;
                                sParams[2] = " Unable to copy file: ";
                                sParams[3] = currentMessage;
                                sParams[4] = " to: ";
                                sParams[5] = sTargetFile;
                                sParams[6] = " - ";
                                sParams[7] = e.Message;
                                sMsg = string.Concat(sParams);
                                sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to copy file.", e.Message);
                                WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                            }
                        }
                        // Checked again because the copy above may have failed. In that case the
                        // source is kept and nothing else happens to this file in this pass.
                        if (File.Exists(sTargetFile))
                        {
                            if (IsFileValid && IsArchiveQueued)
                            {
                                // In this mode the HL7 message is built from the exported copy,
                                // not the source. If creation fails, the copy stays, so the next
                                // pass skips copying and retries the message from the existing
                                // target.
                                CreateHL7Ret hl7Ret = momentumTools.CreateHL7Message(sOrderId, accessionNumber, sTargetFile, false, false, "");
                                if (hl7Ret.Success)
                                {
                                    sMsg = string.Concat(apiKey, studyData.StudyID, " HL7 message created from copy: ", sTargetFile);
                                    sLogMsg = string.Concat(apiKey, studyData.StudyID, " HL7 message created.");
                                    WriteLog(LogLevel.Info, sMsg, sLogMsg, "CreateHL7", MomentumServiceEventType.System, false, null);
                                    bool bRecorded = true;
                                    if (IsMailSent)
                                    {
                                        if (!string.IsNullOrEmpty(hl7Ret.CreatedHL7FileName))
                                        {
                                            if (!RecordSftpUpload(Convert.ToInt32(sPatientDbId), Convert.ToInt32(sStudyId), hl7Ret.CreatedHL7FileName))
                                            {
                                                bRecorded = false;
                                                sMsg = string.Concat(apiKey, studyData.StudyID, " Unable to record upload for HL7 file: ", hl7Ret.CreatedHL7FileName);
                                                WriteLog(LogLevel.Warning, sMsg, sMsg, "RecordSftpUpload", MomentumServiceEventType.Warning, true, null);
                                            }
                                            else
                                            {
                                                sMsg = string.Concat(apiKey, studyData.StudyID, " Upload recorded for HL7 file: ", hl7Ret.CreatedHL7FileName);
                                                WriteLog(LogLevel.Trace, sMsg, sMsg, "RecordSftpUpload", MomentumServiceEventType.System, false, null);
                                            }
                                        }
                                    }
                                    sMsg = string.Concat(apiKey, studyData.StudyID, " HL7 processing complete.");
                                    WriteLog(bRecorded ? LogLevel.Info : LogLevel.Warning, sMsg, sMsg, "HL7Result", MomentumServiceEventType.System, false, null);
                                    DumpErrorLog(hl7Ret.HL7Log, bRecorded, false, false);
                                    try
                                    {
                                        File.Delete(currentMessage);
                                        continue;
                                    }
                                    catch (Exception e)
                                    {
                                        string[] sParams = new string[6];
                                        sParams[0] = apiKey;
                                        sParams[1] = studyData.StudyID;
                                        sParams[2] = " Unable to delete file: ";
                                        sParams[3] = currentMessage;
                                        sParams[4] = " - ";
                                        sParams[5] = e.Message;
                                        sMsg = string.Concat(sParams);
                                        sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to delete file: ", e.Message);
                                        WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, e);
                                        continue;
                                    }
                                }
                                sMsg = string.Concat(apiKey, studyData.StudyID, " Unable to create HL7 message for file: ", sTargetFile);
                                sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to create HL7 message.");
                                WriteLog(LogLevel.Error, sMsg, sLogMsg, "HL7Result", MomentumServiceEventType.Error, true, null);
                                DumpErrorLog(hl7Ret.HL7Log, false, false, false);
                            }
                            else
                            {
                                // In plain copy mode the source is deleted once the target exists.
                                // A failed delete is logged, and the file is seen again in the
                                // next pass, where its existing target counts as already copied.
                                try
                                {
                                    File.Delete(currentMessage);
                                }
                                catch (Exception e)
                                {
                                    string[] sParams = new string[6];
                                    sParams[0] = apiKey;
                                    sParams[1] = studyData.StudyID;
                                    sParams[2] = " Unable to delete file: ";
                                    sParams[3] = currentMessage;
                                    sParams[4] = " - ";
                                    sParams[5] = e.Message;
                                    sMsg = string.Concat(sParams);
                                    sLogMsg = string.Concat(apiKey, studyData.StudyID, " Unable to delete file: ", e.Message);
                                    WriteLog(LogLevel.Error, sMsg, sLogMsg, "LoopAsync", MomentumServiceEventType.Error, true, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception allError)
            {
                // The error is logged with studyData.StudyID, which may hold the study of an
                // earlier file or be empty if the exception came before any study load.
                sMsg = string.Concat(apiKey, studyData.StudyID, " Exception: ", allError.Message);
                WriteLog(LogLevel.Error, sMsg, sMsg, "LoopAsync", MomentumServiceEventType.Error, true, allError);
                // A database, folder or queue failure clears the check that passed at the start of
                // the pass, so that the next pass checks again.
                HandleConnectionException(allError);
                HandleSenderError(allError);
                HandleReceiverError(allError);
            }
        }
    }
}
