using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PelvoNo.Cloud;
using PelvoNo.Logging;
using PelvoNo.Utils;
using Support;

namespace PelvoNo
{
    /// <summary>
    /// The work of the background service (MomentumService) that no other part does: the HL7
    /// result message for a watched file, the restore beside CreateMariaDbBackup, and its small
    /// file and time helpers.
    /// </summary>
    public partial class MomentumTools
    {
        /// <summary>
        /// The marks UploadFilesViaSFTP appends to a file's entry: a bad HL7 file name, a missing
        /// file, an uploaded file.
        /// </summary>
        public static string SFTP_PATTERN_FILTER_MESSAGE => StringResources.ReadString(10630);
        public static string SFTP_FAILED_MESSAGE => StringResources.ReadString(10649);
        public static string SFTP_UPLOADED_MESSAGE => StringResources.ReadString(11498);

        public static void DeleteFile(string strPath)
        {
            if (File.Exists(strPath))
                File.Delete(strPath);
        }

        public static void Copy(string strSource, string strTarget)
        {
            File.Copy(strSource, strTarget, true);
        }

        /// <summary>
        /// True when the exception or one inside it is a failed pipe, file or socket operation.
        /// </summary>
        public static bool EnumerateExceptions(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
            {
                if (ex is IOException || ex is SocketException)
                    return true;
            }
            return false;
        }

        public static long DateTimeToUnixSec(DateTime dt)
        {
            return new DateTimeOffset(dt).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Fills PS with the study that has this accession number. bMergedPatInfoFound stays false:
        /// there is no merged-tests table.
        /// </summary>
        public bool BuildPatInfoFromTests(ref PatientStudyData PS, string strAccessionNum, out bool bMergedPatInfoFound, bool bViewingArchive = false)
        {
            bMergedPatInfoFound = false;
            string strStuNum = m_DBUtils.QueryField("SELECT stuNum FROM " + Database.DBUtils.StudyTable(bViewingArchive) + " WHERE accessionNum = @p0", strAccessionNum);
            return !string.IsNullOrEmpty(strStuNum) && FillPatientStudyData(ref PS, strStuNum, out _, bViewingArchive);
        }

        /// <summary>
        /// Takes the token, its expiry, the practice and the department that the agent's server
        /// returned into these settings: true when it returned a token. The level and text report
        /// the outcome either way.
        /// </summary>
        public bool ProcessServerReturn(ObmelorMDPAgentConnection conn, ref LogLevel logLevel, ref string strMsg)
        {
            if (string.IsNullOrEmpty(conn.GetToken()))
            {
                logLevel = LogLevel.Error;
                strMsg = " No token from the agent: " + conn.LastErrorMessage;
                return false;
            }
            m_ObmelorMDPAgentToken = conn.GetToken();
            m_ObmelorMDPAgentTokenExpiration = conn.GetTokenExpiration();
            m_ObmelorMDPPracticeId = conn.PracticeId;
            m_ObmelorMDPDepartmentId = conn.DepartmentId;
            logLevel = LogLevel.Info;
            strMsg = " Agent token valid until " + m_ObmelorMDPAgentTokenExpiration.ToString("s");
            return true;
        }

        /// <summary>
        /// Writes the HL7 result message (MDM^T02 when m_HL7ResultMsgMDM, else ORU^R01) of a
        /// document for an order into strFolder (under the message folder when relative): the
        /// document goes in base64 when m_HL7Embedded, else as its path. The file is named after
        /// the order, or a new GUID when m_HL7GloballyUniqueMessageFilenames; an existing one is
        /// kept unless bOverwrite. strExtension defaults to m_HL7Extension, then ".hl7".
        /// </summary>
        public CreateHL7Ret CreateHL7Message(string strOrderID, string strFolder, string strFile, bool bOverwrite, bool bPreliminary, string strExtension)
        {
            var ret = new CreateHL7Ret(false);
            try
            {
                string strDir = Path.Combine(m_HL7MsgDir ?? string.Empty, strFolder ?? string.Empty);
                Directory.CreateDirectory(strDir);
                string strExt = !string.IsNullOrEmpty(strExtension) ? strExtension : !string.IsNullOrEmpty(m_HL7Extension) ? m_HL7Extension : ".hl7";
                string strName = m_HL7GloballyUniqueMessageFilenames ? Guid.NewGuid().ToString("N") : strOrderID + "_" + Path.GetFileNameWithoutExtension(strFile);
                string strTarget = Path.Combine(strDir, strName + (strExt.StartsWith(".") ? strExt : "." + strExt));
                if (File.Exists(strTarget) && !bOverwrite)
                {
                    ret.ErrorMsg = "HL7 message exists: " + strTarget;
                    ret.HL7Log.Add(new MomLogLine(LogLevel.Warning, ret.ErrorMsg, ret.ErrorMsg, string.Empty));
                    return ret;
                }
                string strNow = DateTime.Now.ToString("yyyyMMddHHmmss");
                string strType = m_HL7ResultMsgMDM ? "MDM^T02" : "ORU^R01";
                string strStatus = bPreliminary ? "P" : "F";
                string strValue = m_HL7Embedded
                    ? "^application^" + Path.GetExtension(strFile).TrimStart('.').ToLowerInvariant() + "^Base64^" + Convert.ToBase64String(File.ReadAllBytes(strFile))
                    : strFile;
                var sb = new StringBuilder();
                sb.Append("MSH|^~\\&|").Append(m_HL7AppTitle).Append('|').Append(m_HL7SendingFacility).Append('|').Append(m_HL7ReceivingAppTitle).Append('|')
                  .Append(m_HL7ReceivingFacility).Append('|').Append(strNow).Append("||").Append(strType).Append('|').Append(strNow).Append(strOrderID).Append("|P|2.3\r");
                sb.Append("ORC|RE|").Append(strOrderID).Append("|||").Append(strStatus).Append('\r');
                sb.Append("OBR|1|").Append(strOrderID).Append("|||||").Append(strNow).Append("||||||||||||||||||").Append(strStatus).Append('\r');
                sb.Append("OBX|1|").Append(m_HL7Embedded ? "ED" : "RP").Append('|').Append(Path.GetFileName(strFile)).Append("||").Append(strValue).Append("||||||").Append(strStatus).Append('\r');
                File.WriteAllText(strTarget, sb.ToString());
                ret.Success = true;
                ret.CreatedHL7FileName = strTarget;
                ret.HL7Log.Add(new MomLogLine(LogLevel.Info, "HL7 message written: " + strTarget, "HL7 message written.", string.Empty));
            }
            catch (Exception ex)
            {
                ret.Ex = ex;
                ret.ErrorMsg = ex.Message;
                ret.HL7Log.Add(new MomLogLine(LogLevel.Error, "HL7 message failed for " + strFile + ": " + ex.Message, "HL7 message failed.", ex));
            }
            return ret;
        }

        /// <summary>
        /// Restores the newest backup set that CreateMariaDbBackup made under backupRootPath (same
        /// parameters): its full backup is prepared, each incremental of the set applied in order,
        /// and the result copied back into the data folder while the server is stopped. Gen is
        /// the number of incrementals applied; Log holds each step.
        /// </summary>
        public MariaDbRestoreRet RestoreMariaDbBackup(string backupRootPath, string dbUser, string dbPass, string dbPort, uint maxBackups = 5, uint maxIncrementals = 10, CancellationToken token = default)
        {
            var ret = new MariaDbRestoreRet(false);
            ScanLogOffsets(backupRootPath, maxBackups, out uint currBackIdx, out _, out _);
            string setDir = backupRootPath + PelvoNoConstants.BACKUP_DIR_PREFIX + currBackIdx.ToString(DirectoryFolderName.NAME_PADDING_0);
            string fullDir = setDir + PelvoNoConstants.INCREMENTAL_IDX_PREFIX;
            if (!Directory.Exists(fullDir))
            {
                ret.Log.Add(new MomLogLine(LogLevel.Error, "No backup to restore in " + setDir, "No backup to restore.", string.Empty));
                return ret;
            }
            var steps = new List<string> { "--prepare --target-dir=" + fullDir };
            for (uint inc = 1; inc <= maxIncrementals; inc++)
            {
                string incDir = setDir + PelvoNoConstants.INC_BACKUP_DIR_PREFIX + inc.ToString(DirectoryFolderName.NAME_PADDING_0);
                if (!Directory.Exists(incDir))
                    break;
                steps.Add("--prepare --target-dir=" + fullDir + " --incremental-dir=" + incDir);
            }
            steps.Add("--copy-back --force-non-empty-directories --target-dir=" + fullDir);
            if (!StopMariaDb())
            {
                ret.Log.Add(new MomLogLine(LogLevel.Error, "The database server did not stop; nothing restored.", "The database server did not stop.", string.Empty));
                return ret;
            }
            string exe = m_DBUtils.GetExePathDbTool() + PelvoNoConstants.MB_BACKUP_EXE_FILE_NAME;
            foreach (string step in steps)
            {
                ProcessUtil proc = m_DBUtils.RunExe(exe, step);
                proc?.Wait(token);
                if (proc == null || proc.ExitCode != 0)
                {
                    ret.Log.Add(new MomLogLine(LogLevel.Error, "Restore step failed: " + step, "Restore step failed.", string.Empty));
                    StartMariaDb();
                    return ret;
                }
                ret.Log.Add(new MomLogLine(LogLevel.Info, "Restore step done: " + step, "Restore step done.", string.Empty));
            }
            ret.Gen = (uint)(steps.Count - 2);
            ret.Success = StartMariaDb();
            return ret;
        }
    }
}
