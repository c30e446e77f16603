/*
 * Reads rows from a MySQL database, screens each one by its recorded date and time against
 * TimeoutSeconds, and passes the rows that are not skipped to momentumTools.ProcessDICOMSeries.
 * One connection is opened per call and disposed at the end. It carries the main query, a series
 * query for each study and an update for each study whose processing reports Success. The per-row
 * state lives in shared variables: the skip flag, the parsed study data in PD and the result in
 * PDSR. Each stage runs only when the earlier stages left bSkipStudy false. IsPaused selects the
 * main query, and when it is still set at the end the flag is reassigned and ApplyConfiguration is
 * called.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.ServiceProcess;
using System.Data;
using System.Data.OleDb;
using System.Configuration.Install;
using System.Security.Permissions;
using MySql.Data.MySqlClient;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using LogicNP.CryptoLicensing;
using Holders;

namespace MomentumService {
    public partial class MomentumService : System.ServiceProcess.ServiceBase {
        /// <summary>
        /// Runs one pass over the rows from the main query and returns nothing. Database and
        /// processing calls each sit in their own try/catch, so one failure is logged through
        /// WriteLog and doesn't end the method.
        /// </summary>
        private void ProcessPendingStudies2() {
            PatientStudyData PD = default(PatientStudyData);
            DateTime dtStudyDate;
            DateTime dtStudyTime;
            DateTime dtNow;
            ProcessDICOMSeriesRet PDSR = default(ProcessDICOMSeriesRet);
            TimeSpan ts;
            // bWarning is set by FillPatientStudyData and only changes the wording of that call's
            // failure log.
            bool bWarning = false;
            string strErrAppend;

            // A stop request is checked only here, at entry. Once the pass starts, the loop runs
            // until the rows run out or bKeepProcessing is false.
            if (stopRequested) {
                return;
            }

            // strMethodName starts every log message built in this method.
            string strMethodName = EmbeddedStrings.ReadInternedString(8283);

            #region Determine current query.
            // IsPaused chooses which stored query text drives the pass. Both results are read
            // below with the same column names, so both queries have to return those columns.
            string strSQL;
            if (IsPaused)
                strSQL = EmbeddedStrings.ReadInternedString(6626);
            else
                strSQL = EmbeddedStrings.ReadInternedString(8342);
            #endregion

            #region Connect to the database.
            // The using block disposes the connection when the block ends, including on the early
            // return below. The flag passed to GetMySqlConnection is read from EmbeddedBlob.
            using (MySqlConnection conn = dbUtils.GetMySqlConnection(EmbeddedBlob.ReadInt32(2200) != 0)) {
                // A null connection ends the pass before the clean-up region, so the IsPaused
                // handling at the end is skipped. The failure is logged only when BackupEnabled is
                // set, and the message uses the shared Globals last-error text.
                if (conn == null) {
                    if (BackupEnabled) {
                        strErrAppend = strMethodName + EmbeddedStrings.ReadInternedString(6794) + PelvoNo.Constants.Globals.strLastErrorMessage;
                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2204), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2208), EmbeddedBlob.ReadInt32(2212) != 0, ErrorHolder.LastError);
                    }
                    return;
                }
                #endregion

                #region Get pending studies.
                DataSet ds = new DataSet();
                DataSet AuxDs = new DataSet();
                // The counts start from values read from EmbeddedBlob and change only when a Fill
                // call succeeds. A failed main query therefore leaves intNumRecs at its starting
                // value.
                int intNumRecs = EmbeddedBlob.ReadInt32(2216);
                int intAuxNumRecs = EmbeddedBlob.ReadInt32(2220);

                // PD and PDSR are created once per pass, not once per row. PD is refilled in place
                // for each study, and PDSR is replaced only when ProcessDICOMSeries returns
                // normally.
                PD = new PatientStudyData(EmbeddedBlob.ReadInt32(2224) != 0);
                bool bKeepProcessing = EmbeddedBlob.ReadInt32(2228) != 0;
                PDSR = new ProcessDICOMSeriesRet(EmbeddedBlob.ReadInt32(2232) != 0);
                bool bSkipStudy;

                // Fill returns the number of rows it added to ds. An exception is caught so the
                // SQL text and the exception can be logged, and bKeepProcessing is reassigned.
                try {
                    using (MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(strSQL, conn)) {
                        intNumRecs = mySqlDataAdapter.Fill(ds);
                    }
                } catch (Exception e) {
                    bKeepProcessing = EmbeddedBlob.ReadInt32(2236) != 0;
                    strErrAppend = strMethodName + EmbeddedStrings.ReadInternedString(6930) + strSQL + EmbeddedStrings.ReadInternedString(270) + e.ToString();
                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2264), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2268), EmbeddedBlob.ReadInt32(2272) != 0, e);
                }
                #endregion

                #region Enter study loop.
                // The loop is entered only when bKeepProcessing still holds after the query and
                // the row count is above a threshold read from EmbeddedBlob.
                if (bKeepProcessing && intNumRecs > EmbeddedBlob.ReadInt32(2276)) {
                    // These working strings are declared outside the loop and overwritten row by
                    // row. strStudyUID is refreshed only when a row passes the date and time
                    // screen.
                    string strStudyData = String.Empty;
                    string strStudyUID = String.Empty;
                    string strSeriesInfo = String.Empty;
                    string strAttVal = String.Empty;
                    string strDate = String.Empty;
                    string strTime = String.Empty;
                    // The loop condition re-reads bKeepProcessing on every pass. The value
                    // assigned when a status update fails can therefore end the loop before the
                    // remaining rows.
                    for (int i = EmbeddedBlob.ReadInt32(2280); i < ds.Tables[EmbeddedBlob.ReadInt32(3128)].Rows.Count && bKeepProcessing; i += EmbeddedBlob.ReadInt32(3124)) {
                        #region Check whether the study has timed out.
                        // The date column is accepted only at one exact length. It is then cut
                        // into three pieces joined by a separator so DateTime.TryParse can read
                        // it, and any other length gives an empty date.
                        strAttVal = ds.Tables[EmbeddedBlob.ReadInt32(2284)].Rows[i][EmbeddedStrings.ReadInternedString(6985)].ToString();
                        if (strAttVal.Length == EmbeddedBlob.ReadInt32(2288)) {
                            strDate = strAttVal.Substring(EmbeddedBlob.ReadInt32(2300), EmbeddedBlob.ReadInt32(2304)) + EmbeddedStrings.ReadInternedString(7006) +
                                strAttVal.Substring(EmbeddedBlob.ReadInt32(2316), EmbeddedBlob.ReadInt32(2320)) + EmbeddedStrings.ReadInternedString(7006) +
                                strAttVal.Substring(EmbeddedBlob.ReadInt32(2332), EmbeddedBlob.ReadInt32(2336));
                        } else {
                            strDate = string.Empty;
                        }
                        // Only rows whose date parses and equals DateTime.Today go on to the time
                        // check. A date-only string parses to midnight, the same time part that
                        // Today carries, so the equality test works.
                        if (strDate.Length > EmbeddedBlob.ReadInt32(2340) && DateTime.TryParse(strDate, out dtStudyDate)) {
                            if (dtStudyDate == DateTime.Today) {
                                // The time column is accepted at two exact lengths, each with its
                                // own slice positions. Any other length leaves strTime empty, so
                                // the combined text below holds only the date and the separator.
                                strAttVal = ds.Tables[EmbeddedBlob.ReadInt32(2344)].Rows[i][EmbeddedStrings.ReadInternedString(7009)].ToString();
                                if (strAttVal.Length == EmbeddedBlob.ReadInt32(2348)) {
                                    strTime = strAttVal.Substring(EmbeddedBlob.ReadInt32(2360), EmbeddedBlob.ReadInt32(2364)) + EmbeddedStrings.ReadInternedString(7030) +
                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2376), EmbeddedBlob.ReadInt32(2380)) + EmbeddedStrings.ReadInternedString(7030) +
                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2392), EmbeddedBlob.ReadInt32(2396));
                                } else if (strAttVal.Length == EmbeddedBlob.ReadInt32(2400)) {
                                    strTime = strAttVal.Substring(EmbeddedBlob.ReadInt32(2412), EmbeddedBlob.ReadInt32(2416)) + EmbeddedStrings.ReadInternedString(7030) +
                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2428), EmbeddedBlob.ReadInt32(2432)) + EmbeddedStrings.ReadInternedString(7030) +
                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2444), EmbeddedBlob.ReadInt32(2448));
                                } else {
                                    strTime = string.Empty;
                                }
                                // Elapsed time is measured against the local clock. If
                                // TimeoutSeconds is 300 and the study time was ten minutes ago,
                                // ts.TotalSeconds is 600, which takes the first branch.
                                if (DateTime.TryParse(strDate + EmbeddedStrings.ReadInternedString(7033) + strTime, out dtStudyTime)) {
                                    ts = DateTime.Now.Subtract(dtStudyTime);
                                    if (ts.TotalSeconds >= TimeoutSeconds) {
                                        // Each outcome of the screen assigns bSkipStudy from its
                                        // own EmbeddedBlob value: timed out, not yet timed out,
                                        // unparseable time, another day, or unparseable date.
                                        // Which rows go on therefore depends on those values as
                                        // much as on the branches.
                                        bSkipStudy = EmbeddedBlob.ReadInt32(2452) != 0;
                                    } else {
                                        bSkipStudy = EmbeddedBlob.ReadInt32(2456) != 0;
                                    }
                                } else {
                                    bSkipStudy = EmbeddedBlob.ReadInt32(2460) != 0;
                                }
                            } else {
                                bSkipStudy = EmbeddedBlob.ReadInt32(2464) != 0;
                            }
                        } else {
                            bSkipStudy = EmbeddedBlob.ReadInt32(2468) != 0;
                        }
                        #endregion

                        #region Set up the patient study.
                        // FillPatientStudyData fills PD in place from the row's study text. On
                        // failure the study is flagged and the UID is logged, with extra text when
                        // bWarning is set. DumpErrorLog is then called with LogHolder.Log.
                        if (!bSkipStudy) {
                            strStudyData = ds.Tables[EmbeddedBlob.ReadInt32(2472)].Rows[i][EmbeddedStrings.ReadInternedString(7036)].ToString();
                            strStudyUID = ds.Tables[EmbeddedBlob.ReadInt32(2476)].Rows[i][EmbeddedStrings.ReadInternedString(7053)].ToString();
                            if (!momentumTools.FillPatientStudyData(ref PD, strStudyData, out bWarning, EmbeddedBlob.ReadInt32(2480) != 0)) {
                                bSkipStudy = EmbeddedBlob.ReadInt32(2484) != 0;
                                strErrAppend = strMethodName + EmbeddedStrings.ReadInternedString(8490) + strStudyUID;
                                if (bWarning) {
                                    strErrAppend = strErrAppend + EmbeddedStrings.ReadInternedString(7141);
                                }
                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2488), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2492), EmbeddedBlob.ReadInt32(2496) != 0, ErrorHolder.LastError);
                                DumpErrorLog(EmbeddedBlob.ReadInt32(2500) != 0, EmbeddedBlob.ReadInt32(2504) != 0, EmbeddedBlob.ReadInt32(2508) != 0, LogHolder.Log);
                            }
                        }
                        #endregion

                        #region Check the study's series.
                        // The series are checked only for studies that passed both the time screen
                        // and FillPatientStudyData.
                        if (!bSkipStudy) {
                            // The study UID goes through MySqlHelper.EscapeString before it is
                            // placed between two stored fragments, so quote characters in the UID
                            // are escaped inside the literal.
                            string strSelectSQLString = EmbeddedStrings.ReadInternedString(7222) + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strStudyUID) + EmbeddedStrings.ReadInternedString(7362);
                            // AuxDs is one DataSet shared across the whole pass. Clearing it
                            // before each fill keeps the previous study's series rows out of this
                            // study's check.
                            AuxDs.Clear();
                            try {
                                using (MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(strSelectSQLString, conn)) {
                                    intAuxNumRecs = mySqlDataAdapter.Fill(AuxDs);
                                }
                            } catch (Exception e) {
                                // A failed series query leaves intAuxNumRecs as it was after the
                                // previous study, because only a successful Fill updates it. The
                                // skip flag assigned here decides whether that count is read
                                // below.
                                bSkipStudy = EmbeddedBlob.ReadInt32(2512) != 0;
                                strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(6930) + strSelectSQLString + EmbeddedStrings.ReadInternedString(270) + e.ToString();
                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2544), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2548), EmbeddedBlob.ReadInt32(2552) != 0, ErrorHolder.LastError);
                            }
                            if (!bSkipStudy) {
                                // When the series count is not above the threshold, the else
                                // branch at the bottom assigns the skip flag. It logs only when
                                // the scheduler is running.
                                if (intAuxNumRecs > EmbeddedBlob.ReadInt32(2556)) {
                                    // The series loop stops at the first series that sets
                                    // bSkipStudy. The study goes on only if every series checked
                                    // leaves the flag false, using the same date and time slicing
                                    // as the study row.
                                    for (int j = EmbeddedBlob.ReadInt32(2560); j < AuxDs.Tables[EmbeddedBlob.ReadInt32(2908)].Rows.Count && !bSkipStudy; j += EmbeddedBlob.ReadInt32(2904)) {
                                        // strSeriesInfo is used only in the message logged when a
                                        // series has not yet reached the timeout.
                                        strSeriesInfo = AuxDs.Tables[EmbeddedBlob.ReadInt32(2564)].Rows[j][EmbeddedStrings.ReadInternedString(7409)].ToString();
                                        strAttVal = AuxDs.Tables[EmbeddedBlob.ReadInt32(2568)].Rows[j][EmbeddedStrings.ReadInternedString(6985)].ToString();
                                        if (strAttVal.Length == EmbeddedBlob.ReadInt32(2572)) {
                                            strDate = strAttVal.Substring(EmbeddedBlob.ReadInt32(2584), EmbeddedBlob.ReadInt32(2588)) + EmbeddedStrings.ReadInternedString(7006) +
                                                strAttVal.Substring(EmbeddedBlob.ReadInt32(2600), EmbeddedBlob.ReadInt32(2604)) + EmbeddedStrings.ReadInternedString(7006) +
                                                strAttVal.Substring(EmbeddedBlob.ReadInt32(2616), EmbeddedBlob.ReadInt32(2620));
                                        } else {
                                            strDate = string.Empty;
                                        }
                                        if (strDate.Length > EmbeddedBlob.ReadInt32(2624) && DateTime.TryParse(strDate, out dtStudyDate)) {
                                            if (dtStudyDate == DateTime.Today) {
                                                strAttVal = AuxDs.Tables[EmbeddedBlob.ReadInt32(2628)].Rows[j][EmbeddedStrings.ReadInternedString(7009)].ToString();
                                                if (strAttVal.Length == EmbeddedBlob.ReadInt32(2632)) {
                                                    strTime = strAttVal.Substring(EmbeddedBlob.ReadInt32(2644), EmbeddedBlob.ReadInt32(2648)) + EmbeddedStrings.ReadInternedString(7030) +
                                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2660), EmbeddedBlob.ReadInt32(2664)) + EmbeddedStrings.ReadInternedString(7030) +
                                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2676), EmbeddedBlob.ReadInt32(2680));
                                                } else if (strAttVal.Length == EmbeddedBlob.ReadInt32(2684)) {
                                                    strTime = strAttVal.Substring(EmbeddedBlob.ReadInt32(2696), EmbeddedBlob.ReadInt32(2700)) + EmbeddedStrings.ReadInternedString(7030) +
                                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2712), EmbeddedBlob.ReadInt32(2716)) + EmbeddedStrings.ReadInternedString(7030) +
                                                        strAttVal.Substring(EmbeddedBlob.ReadInt32(2728), EmbeddedBlob.ReadInt32(2732));
                                                } else {
                                                    strTime = string.Empty;
                                                }
                                                // Unlike the study-level check, the combined date
                                                // and time text is trimmed of surrounding whitespace
                                                // before parsing.
                                                if (DateTime.TryParse((strDate + EmbeddedStrings.ReadInternedString(7033) + strTime).Trim(), out dtStudyTime)) {
                                                    // dtNow is taken once, so the current time in the
                                                    // log matches the one used for the comparison.
                                                    dtNow = DateTime.Now;
                                                    ts = dtNow.Subtract(dtStudyTime);
                                                    if (ts.TotalSeconds >= TimeoutSeconds) {
                                                        bSkipStudy = EmbeddedBlob.ReadInt32(2736) != 0;
                                                    } else {
                                                        bSkipStudy = EmbeddedBlob.ReadInt32(2740) != 0;
                                                        // Messages from the series check are written only
                                                        // while IsSchedulerRunning is true. They use a
                                                        // different source string from the connection and
                                                        // query errors.
                                                        if (IsSchedulerRunning) {
                                                            strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(7426) + strSeriesInfo + EmbeddedStrings.ReadInternedString(7447) +
                                                                dtNow.ToString() + EmbeddedStrings.ReadInternedString(7498) + dtStudyTime.ToString() + EmbeddedStrings.ReadInternedString(7533);
                                                            WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2784), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2788), EmbeddedBlob.ReadInt32(2792) != 0, ErrorHolder.LastError);
                                                        }
                                                    }
                                                } else {
                                                    // This branch covers a date that parsed while the
                                                    // date plus time did not. Both pieces and the raw
                                                    // time text are logged.
                                                    bSkipStudy = EmbeddedBlob.ReadInt32(2796) != 0;
                                                    if (IsSchedulerRunning) {
                                                        strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(7536) + strDate + EmbeddedStrings.ReadInternedString(7033) +
                                                            strTime + EmbeddedStrings.ReadInternedString(551) + strAttVal + EmbeddedStrings.ReadInternedString(556);
                                                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2840), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2844), EmbeddedBlob.ReadInt32(2848) != 0, ErrorHolder.LastError);
                                                    }
                                                }
                                            } else {
                                                // A series dated on another day assigns the skip
                                                // flag without logging.
                                                bSkipStudy = EmbeddedBlob.ReadInt32(2852) != 0;
                                            }
                                        } else {
                                            // This branch is reached when the series date had the
                                            // wrong length or did not parse. strDate may be empty
                                            // here, so the raw date column text in strAttVal is
                                            // logged with it.
                                            bSkipStudy = EmbeddedBlob.ReadInt32(2856) != 0;
                                            if (IsSchedulerRunning) {
                                                strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(7593) + strDate +
                                                    EmbeddedStrings.ReadInternedString(551) + strAttVal + EmbeddedStrings.ReadInternedString(556);
                                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2892), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2896), EmbeddedBlob.ReadInt32(2900) != 0, ErrorHolder.LastError);
                                            }
                                        }
                                    }
                                } else {
                                    bSkipStudy = EmbeddedBlob.ReadInt32(2912) != 0;
                                    if (IsSchedulerRunning) {
                                        strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(7650);
                                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2916), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2920), EmbeddedBlob.ReadInt32(2924) != 0, ErrorHolder.LastError);
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Process the study.
                        // Processing runs only for studies that cleared every screen above. Here
                        // PD is used only to prefix log messages through its ToString.
                        if (!bSkipStudy) {
                            try {
                                // ProcessDICOMSeries receives the system temp directory, a null
                                // argument, and a mode and options read from EmbeddedBlob. Its
                                // result replaces PDSR for this study.
                                PDSR = momentumTools.ProcessDICOMSeries(strStudyUID, (ImageProcessMode)EmbeddedBlob.ReadInt32(2928), Path.GetTempPath(), null, EmbeddedBlob.ReadInt32(2932) != 0, EmbeddedBlob.ReadInt32(2936) != 0, EmbeddedBlob.ReadInt32(2940));
                            } catch (Exception e) {
                                // When the call throws, PDSR still holds the object from before
                                // the call, and only its Success field is reassigned. The branch
                                // below then reads StudyPath and RetStr from that object.
                                PDSR.Success = EmbeddedBlob.ReadInt32(2944) != 0;
                                strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(7735) + e.ToString();
                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(2948), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(2952), EmbeddedBlob.ReadInt32(2956) != 0, e);
                            }
                            if (!PDSR.Success) {
                                strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(8571) + strStudyUID + EmbeddedStrings.ReadInternedString(7845) +
                                    PDSR.StudyPath + EmbeddedStrings.ReadInternedString(7984) + momentumTools.m_CloudClinicSubDir + EmbeddedStrings.ReadInternedString(270) +
                                    PelvoNo.Constants.Globals.strLastErrorTitle + EmbeddedStrings.ReadInternedString(270);
                                // The failure text prefers the shared Globals last-error message.
                                // When that is empty it falls back to PDSR.RetStr, and then to a
                                // stored fixed message.
                                if (string.IsNullOrEmpty(PelvoNo.Constants.Globals.strLastErrorMessage)) {
                                    if (!string.IsNullOrEmpty(PDSR.RetStr)) {
                                        strErrAppend = strErrAppend + PDSR.RetStr;
                                    } else {
                                        strErrAppend = strErrAppend + EmbeddedStrings.ReadInternedString(7891);
                                    }
                                } else {
                                    strErrAppend = strErrAppend + PelvoNo.Constants.Globals.strLastErrorMessage;
                                }
                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(3008), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(3012), EmbeddedBlob.ReadInt32(3016) != 0, ErrorHolder.LastError);
                            } else {
                                // The success message records the study UID, the StudyPath from
                                // PDSR and momentumTools.m_CloudClinicSubDir, under its own source
                                // string.
                                strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(8632) + strStudyUID + EmbeddedStrings.ReadInternedString(7955) +
                                    PDSR.StudyPath + EmbeddedStrings.ReadInternedString(7984) + momentumTools.m_CloudClinicSubDir;
                                WriteLog((LogLevel)EmbeddedBlob.ReadInt32(3056), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(8677), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(3060), EmbeddedBlob.ReadInt32(3064) != 0, ErrorHolder.LastError);
                                try {
                                    if (IsSchedulerRunning) {
                                        strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(8720);
                                        WriteLog((LogLevel)EmbeddedBlob.ReadInt32(3068), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(3072), EmbeddedBlob.ReadInt32(3076) != 0, ErrorHolder.LastError);
                                    }
                                    // The update is a stored prefix followed by the escaped UID,
                                    // run on the same connection. The outer loop walks ds, which
                                    // is already filled in memory, so the update doesn't change
                                    // which rows this pass visits.
                                    strSQL = EmbeddedStrings.ReadInternedString(8823) + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strStudyUID);
                                    using (MySqlCommand mySqlCmd = new MySqlCommand(strSQL, conn)) {
                                        int intRowsUpdated = mySqlCmd.ExecuteNonQuery();
                                    }
                                } catch (Exception e) {
                                    // Only an update failure reassigns bKeepProcessing. The outer
                                    // loop condition checks it before the next row.
                                    bKeepProcessing = EmbeddedBlob.ReadInt32(3080) != 0;
                                    strErrAppend = strMethodName + PD.ToString() + EmbeddedStrings.ReadInternedString(8930) + strSQL + EmbeddedStrings.ReadInternedString(270) + e.ToString();
                                    WriteLog((LogLevel)EmbeddedBlob.ReadInt32(3112), strErrAppend, strErrAppend, EmbeddedStrings.ReadInternedString(4059), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(3116), EmbeddedBlob.ReadInt32(3120) != 0, e);
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }

            #region Clean up and leave.
            // This region is reached after the connection block, but not after the early returns
            // for a stop request or a missing connection. ApplyConfiguration runs only when
            // IsPaused is true at this point.
            if (IsPaused) {
                IsPaused = EmbeddedBlob.ReadInt32(3132) != 0;
                ApplyConfiguration();
            }
            #endregion
        }
    }
}
