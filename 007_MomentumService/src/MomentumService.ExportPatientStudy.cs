/*
 * Records the outcome of one study export in the MySQL database over a connection the caller
 * opened and still owns. When the export succeeded, it runs up to four update statements in a
 * fixed order: one built from the study's series IDs, two keyed by the study ID, and one keyed by
 * the patient ID. Each later statement runs only while bExecuted still holds. When the export
 * failed, it writes the numeric fail code into study-level and patient-level rows instead.
 * Statement texts come from EmbeddedStrings, and flags, log levels and event types come from
 * EmbeddedBlob. Database errors are logged through WriteLog rather than thrown, and the method
 * returns bExecuted.
 */
using System;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.IO.Pipes;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Timers;
using PelvoNo;
using PelvoNo.Logging;
using MomentumIPC;
using System.Security.Principal;
using System.Diagnostics.Eventing.Reader;
using MySql.Data.MySqlClient;
using Holders;
namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// bSuccess picks the branch, and exportFailCode is read only on the failure path. sqlConn
        /// is never opened, closed or disposed here, so it must already be open and stays usable
        /// for every statement in turn.
        /// </summary>
        private bool ExportPatientStudy(bool bSuccess, MySqlConnection sqlConn, PatientStudyData psData, ExportFailCode exportFailCode)
        {
            string strAPPName = EmbeddedStrings.ReadInternedString(4139);
            string strMSG;
            string strSQL = string.Empty;

            // bExecuted starts from a stored flag. Each catch block below overwrites it from
            // another stored flag, and the success-path steps check it before running, so one
            // failure can stop the steps after it.
            bool bExecuted = EmbeddedBlob.ReadInt32(800) != 0;
            string strStuID = psData.IntStuID.ToString();
            string strPatID = psData.IntPatID.ToString();
            string strResult;

            if (bSuccess)
            {
                strResult = EmbeddedStrings.ReadInternedString(4172);
            }
            else
            {
                strResult = EmbeddedStrings.ReadInternedString(4277);
                // A failed export that carries ExportFailCode.None returns at once. Nothing is
                // logged and no statement runs.
                if (exportFailCode == ExportFailCode.None)
                {
                    return EmbeddedBlob.ReadInt32(804) != 0;
                }
            }

            // This study-ID check returns before any database write. It logs only while the
            // scheduler is running.
            if (string.IsNullOrEmpty(strStuID))
            {
                if (IsSchedulerRunning)
                {
                    strMSG = String.Concat(psData.ToString(), EmbeddedStrings.ReadInternedString(4413), strResult);
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(808), strMSG, strMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(812), EmbeddedBlob.ReadInt32(816) != 0, ErrorHolder.LastError);
                    return EmbeddedBlob.ReadInt32(820) != 0;
                }
                return EmbeddedBlob.ReadInt32(824) != 0;
            }

            // A missing patient ID is logged but does not stop the method. The patient-level
            // statements further down check strPatID again and are skipped.
            if (string.IsNullOrEmpty(strPatID))
            {
                strMSG = String.Concat(psData.ToString(), EmbeddedStrings.ReadInternedString(4448), strResult);
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(828), strMSG, strMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(832), EmbeddedBlob.ReadInt32(836) != 0, ErrorHolder.LastError);
            }

            // With no series IDs, the log level is chosen from the original bSuccess. Then
            // bSuccess and exportFailCode are replaced with stored values, so the branch taken
            // below no longer depends on what the caller passed.
            if (string.IsNullOrEmpty(psData.StrSeriesIDs))
            {
                strMSG = String.Concat(psData.ToString(), EmbeddedStrings.ReadInternedString(4483));
                if (bSuccess)
                {
                    strMSG = String.Concat(strMSG, EmbeddedStrings.ReadInternedString(4522));
                }
                WriteLog((LogLevel)(bSuccess ? EmbeddedBlob.ReadInt32(844) : EmbeddedBlob.ReadInt32(840)), strMSG, strMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(848), EmbeddedBlob.ReadInt32(852) != 0, ErrorHolder.LastError);
                bSuccess = EmbeddedBlob.ReadInt32(856) != 0;
                exportFailCode = (ExportFailCode)EmbeddedBlob.ReadInt32(860);
            }

            if (bSuccess)
            {
                if (IsSchedulerRunning)
                {
                    strMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(4623));
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(864), strMSG, strMSG, EmbeddedStrings.ReadInternedString(2890), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(868), EmbeddedBlob.ReadInt32(872) != 0, ErrorHolder.LastError);
                }

                try
                {
                    // The series statement is built by appending the series IDs to a base text.
                    strSQL = EmbeddedStrings.ReadInternedString(4706);
                    string strSeriesIDs = psData.StrSeriesIDs;
                    // When the list contains the marker text, it is split on a single character
                    // and each piece is appended. The first piece uses one joining text and the
                    // rest use another. For IDs 11, 12 and 13 the result is base + first-join +
                    // "11" + join + "12" + join + "13".
                    if (psData.StrSeriesIDs.Contains(EmbeddedStrings.ReadInternedString(4781)))
                    {
                        int iCount = 0;
                        foreach (string strSeriesID in psData.StrSeriesIDs.Split(new char[] { (char)EmbeddedBlob.ReadInt32(888) }))
                        {
                            if (iCount == 0)
                            {
                                strSQL = String.Concat(strSQL, EmbeddedStrings.ReadInternedString(4784), strSeriesID);
                            }
                            else
                            {
                                strSQL = String.Concat(strSQL, EmbeddedStrings.ReadInternedString(4807), strSeriesID);
                            }
                            iCount++;
                        }
                    }
                    else
                    {
                        // A list without the marker is appended whole, using the same first-join
                        // text as a one-element list.
                        strSQL = String.Concat(strSQL, EmbeddedStrings.ReadInternedString(4784), strSeriesIDs);
                    }
                    // The command is disposed after each statement, but the connection is left
                    // open for the next step.
                    using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                    {
                        MySqlcmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // The log entry carries the full statement text and the exception message, and
                    // the exception itself is passed to WriteLog.
                    bExecuted = EmbeddedBlob.ReadInt32(904) != 0;
                    string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(4838), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(936), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(940), EmbeddedBlob.ReadInt32(944) != 0, ex);
                }

                if (bExecuted)
                {
                    try
                    {
                        // This study-keyed statement is reached only if the series statement did
                        // not clear bExecuted.
                        strSQL = String.Concat(EmbeddedStrings.ReadInternedString(4919), strStuID);
                        using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                        {
                            int rowsAffected = MySqlcmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        bExecuted = EmbeddedBlob.ReadInt32(948) != 0;
                        string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(5057), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(980), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(984), EmbeddedBlob.ReadInt32(988) != 0, ex);
                    }
                }

                if (bExecuted)
                {
                    try
                    {
                        // Which of two study statements runs depends on IsHeartbeatRunning and
                        // IsFileReadable both being set. Otherwise the alternative text is used
                        // with the same study ID.
                        if (IsHeartbeatRunning && IsFileReadable)
                        {
                            strSQL = String.Concat(EmbeddedStrings.ReadInternedString(5138), strStuID);
                        }
                        else
                        {
                            strSQL = String.Concat(EmbeddedStrings.ReadInternedString(5324), strStuID);
                        }
                        using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                        {
                            int rowsAffected = MySqlcmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        bExecuted = EmbeddedBlob.ReadInt32(992) != 0;
                        string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(5464), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1024), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1028), EmbeddedBlob.ReadInt32(1032) != 0, ex);
                    }
                }

                if (bExecuted)
                {
                    // The patient-level update needs both a non-empty patient ID and bExecuted
                    // still set after the three earlier steps.
                    if (!string.IsNullOrEmpty(strPatID))
                    {
                        try
                        {
                            if (IsHeartbeatRunning && IsFileReadable)
                            {
                                strSQL = String.Concat(EmbeddedStrings.ReadInternedString(5547), strPatID);
                            }
                            else
                            {
                                strSQL = String.Concat(EmbeddedStrings.ReadInternedString(5735), strPatID);
                            }
                            using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                            {
                                int rowsAffected = MySqlcmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            bExecuted = EmbeddedBlob.ReadInt32(1036) != 0;
                            string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(5877), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1068), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1072), EmbeddedBlob.ReadInt32(1076) != 0, ex);
                        }
                    }
                }
            }
            else
            {
                // Failure path. It logs the failure, then writes the fail code into study and
                // patient rows.
                strMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(5964));
                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1080), strMSG, strMSG, EmbeddedStrings.ReadInternedString(2890), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1084), EmbeddedBlob.ReadInt32(1088) != 0, ErrorHolder.LastError);

                short iFailCode;
                try
                {
                    string strTemplate = EmbeddedStrings.ReadInternedString(6015);
                    // The enum value is converted to a short and written into the statement as
                    // text. For a fail code with value 3, the result is template + "3" + join +
                    // study ID. A value outside the short range throws, and the catch below
                    // handles it.
                    iFailCode = Convert.ToInt16(exportFailCode);
                    strSQL = String.Concat(strTemplate, iFailCode.ToString(), EmbeddedStrings.ReadInternedString(6086), strStuID);
                    using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                    {
                        int rowsAffected = MySqlcmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // A failure here sets bExecuted from a stored flag. The next statement still
                    // runs, because the failure-path steps do not check bExecuted.
                    bExecuted = EmbeddedBlob.ReadInt32(1092) != 0;
                    string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(6123), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1124), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1128), EmbeddedBlob.ReadInt32(1132) != 0, ex);
                }

                try
                {
                    // A second study-level statement uses a different template but the same fail
                    // code and the same joining text before the study ID.
                    string strTemplate = EmbeddedStrings.ReadInternedString(6210);
                    iFailCode = Convert.ToInt16(exportFailCode);
                    strSQL = String.Concat(strTemplate, iFailCode.ToString(), EmbeddedStrings.ReadInternedString(6086), strStuID);
                    using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                    {
                        int rowsAffected = MySqlcmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    bExecuted = EmbeddedBlob.ReadInt32(1136) != 0;
                    string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(6283), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1168), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1172), EmbeddedBlob.ReadInt32(1176) != 0, ex);
                }

                // The patient-level fail-code statement runs only when a patient ID is present,
                // and uses its own joining text.
                if (!string.IsNullOrEmpty(strPatID))
                {
                    try
                    {
                        string strTemplate = EmbeddedStrings.ReadInternedString(6372);
                        iFailCode = Convert.ToInt16(exportFailCode);
                        strSQL = String.Concat(strTemplate, iFailCode.ToString(), EmbeddedStrings.ReadInternedString(6447), strPatID);
                        using (MySqlCommand MySqlcmd = new MySqlCommand(strSQL, sqlConn))
                        {
                            int rowsAffected = MySqlcmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        bExecuted = EmbeddedBlob.ReadInt32(1180) != 0;
                        string strErrorMSG = String.Concat(strAPPName, psData.ToString(), EmbeddedStrings.ReadInternedString(6484), strSQL, EmbeddedStrings.ReadInternedString(270), ex.Message);
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(1212), strErrorMSG, strErrorMSG, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(1216), EmbeddedBlob.ReadInt32(1220) != 0, ex);
                    }
                }
            }
            // The result is the stored starting flag unless a catch block replaced it. Early
            // returns above give their own stored values instead.
            return (bExecuted);
        }
    }
}
