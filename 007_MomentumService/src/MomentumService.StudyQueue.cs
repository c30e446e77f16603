/*
 * Drains a queue of studies held in a MySQL database and hands each study that passes its checks
 * on for image processing. One connection, obtained through SingletonHolder022 from dbUtils,
 * serves three statements: the queue query, the series query for each study and the delete for
 * each study. The finally block disposes it. Each queue row passes a chain of checks: keys
 * present, study date and time parseable, elapsed time against TimeoutSeconds, TryProcess, then
 * the same date and time checks on each series row. These checks share the row flag blnSkip, while
 * blnContinue can stop the whole pass. A study that clears every check goes to SingletonHolder062
 * through momentumTools, and its queue entry is deleted unless the result is unsuccessful and both
 * global error strings are set.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;

using Holders;
using MomentumIPC;
using MySql.Data.MySqlClient;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Takes no arguments and returns nothing; its effects come through the database, WriteLog,
        /// the momentumTools and dbUtils calls, and the IsLoggingVerbose step at the end. An
        /// exception that none of the inner catch blocks handles leaves the method after the
        /// finally block has disposed the connection, and the verbose-logging step then does not
        /// run. Examples are exceptions from TryProcess, DateComparer or DbValueConverter.
        /// </summary>
        private void ProcessStudyQueue()
        {
            // These locals are declared once for the whole pass, so on a later queue row they
            // still hold what the previous row left in them. Each TryParse overwrites timStudyDate
            // or timStudyDateTime, and a failed TryParse sets its target to the default value.
            PelvoNo.PatientStudyData oPatientStudyData = default(PelvoNo.PatientStudyData);
            DateTime timStudyDate = default(DateTime), timStudyDateTime = default(DateTime);
            // oProcessDicomSeriesReturn is shared across rows as well: if SingletonHolder062
            // throws for a row, the catch block edits the value left by DicomSeriesLoader or by an
            // earlier row rather than a fresh result.
            PelvoNo.ProcessDICOMSeriesRet oProcessDicomSeriesReturn = default(PelvoNo.ProcessDICOMSeriesRet);
            // Passed by reference to TryProcess on every attempt and not reset between rows, so
            // unless TryProcess overwrites it, its value carries into the next row's failure
            // message.
            bool blnTryProcessFlag = false;

            // strModule prefixes each log message built below, except the one assembled from the
            // global error title and message.
            string strModule = EmbeddedStrings.ReadInternedString(9007);

            string strMessage;
            string strQuery;
            // The queue query text depends on IsLoggingVerbose at the moment of the call. The same
            // property is reassigned at the end of the method and ApplyConfiguration is called
            // after it, so a later pass may pick the other query.
            if (IsLoggingVerbose)
            {
                strQuery = EmbeddedStrings.ReadInternedString(6626);
            }
            else
            {
                strQuery = EmbeddedStrings.ReadInternedString(9044);
            }

            // Setup a MySQLConnection to the Momentum Database
            MySqlConnection oSqlConnection = SingletonHolder022.Call(dbUtils, EmbeddedBlob.ReadInt32(3140) != 0);
            // The try covers everything that uses the connection; its finally runs on the early
            // return, on normal completion and when an unhandled exception leaves the block.
            try
            {
                // A null connection means SingletonHolder022 did not supply one, so nothing can be
                // queried. The method returns at once and writes a log entry only when
                // BackupEnabled is set; that entry includes the global last error message.
                if (oSqlConnection == null)
                {
                    if (BackupEnabled)
                    {
                        strMessage = string.Concat(strModule, EmbeddedStrings.ReadInternedString(6794), PelvoNo.Constants.Globals.strLastErrorMessage);
                        WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3144), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3148), EmbeddedBlob.ReadInt32(3152) != 0, ErrorHolder.LastError);
                    }

                    // This return passes through the finally block, which has nothing to dispose,
                    // and skips the IsLoggingVerbose step at the end of the method.
                    return;
                }

                // Instantiate the Data Sets
                DataSet oStudyQueue = new DataSet();
                // One DataSet is reused for the series of every study; it is cleared before each
                // fill so that the rows of one study do not remain for the next.
                DataSet oSeriesData = new DataSet();

                // PatientStudyLoader prepares oPatientStudyData by reference before the loop.
                // TryProcess later receives the same value by reference, and InstanceHolder16
                // reads it for the log messages of the later stages.
                PatientStudyLoader.Invoke(ref oPatientStudyData, EmbeddedBlob.ReadInt32(3156));

                // blnContinue governs the whole pass: the row loop tests it before every row, and
                // it is reassigned from a stored flag when the queue query fails or when deleting
                // a processed entry fails.
                bool blnContinue = EmbeddedBlob.ReadInt32(3160) != 0;

                // Giving oProcessDicomSeriesReturn a value here matters for the catch block that
                // sets its Success field when SingletonHolder062 throws. That block may run before
                // any row has produced a result.
                DicomSeriesLoader.Invoke(ref oProcessDicomSeriesReturn, EmbeddedBlob.ReadInt32(3164) != 0);

                bool blnSkip;
                try
                {
                    // DataAdapter.Fill opens the connection if it is closed and restores its state
                    // afterwards; the using block disposes the adapter even when Fill throws.
                    using (MySqlDataAdapter oMySqlDataAdapter = new MySqlDataAdapter(strQuery, oSqlConnection))
                    {
                        oMySqlDataAdapter.Fill(oStudyQueue);
                    }
                }
                catch (Exception ex)
                {
                    // A failed queue query leaves oStudyQueue without data; blnContinue is taken
                    // from a stored flag, and the log carries the query text and the full
                    // exception.
                    blnContinue = EmbeddedBlob.ReadInt32(3168) != 0;
                    string[] strMessages = new string[EmbeddedBlob.ReadInt32(3172)];
                    strMessages[EmbeddedBlob.ReadInt32(3176)] = strModule;
                    strMessages[EmbeddedBlob.ReadInt32(3180)] = EmbeddedStrings.ReadInternedString(6930);
                    strMessages[EmbeddedBlob.ReadInt32(3184)] = strQuery;
                    strMessages[EmbeddedBlob.ReadInt32(3188)] = EmbeddedStrings.ReadInternedString(270);
                    strMessages[EmbeddedBlob.ReadInt32(3192)] = ex.ToString();
                    strMessage = string.Concat(strMessages);
                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3196), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3200), EmbeddedBlob.ReadInt32(3204) != 0, ErrorHolder.LastError);
                }

                if (blnContinue)
                {
                    // Guards the loop against indexing a table that the fill did not create.
                    if (oStudyQueue.Tables.Count > EmbeddedBlob.ReadInt32(3208))
                    {
                        int intLoop = EmbeddedBlob.ReadInt32(3212);
                        // The condition reads blnContinue before every row, so a failed delete in
                        // an earlier row can stop the walk before the remaining rows. The
                        // non-short-circuit & evaluates both sides, which is harmless here because
                        // both are plain reads. The counter starts at a stored value and advances
                        // by one, and the step at the bottom of the body is reached on every path
                        // through it.
                        while (intLoop < oStudyQueue.Tables[EmbeddedBlob.ReadInt32(4172)].Rows.Count & blnContinue)
                        {
                            DataRow oQueueRow = oStudyQueue.Tables[EmbeddedBlob.ReadInt32(3216)].Rows[intLoop];

                            // Process Data
                            string strPatientKey = DbValueConverter.Invoke(oQueueRow[EmbeddedStrings.ReadInternedString(7036)], EmbeddedBlob.ReadInt32(3220) != 0);
                            // DbValueConverter turns each column value, looked up by a stored
                            // column name, into a string. strStudyDate is later reused as scratch
                            // for the time text, so from the time step onward it no longer holds
                            // the date.
                            string strStudyUID = DbValueConverter.Invoke(oQueueRow[EmbeddedStrings.ReadInternedString(7053)], EmbeddedBlob.ReadInt32(3224) != 0);
                            string strStudyDate = DbValueConverter.Invoke(oQueueRow[EmbeddedStrings.ReadInternedString(6985)], EmbeddedBlob.ReadInt32(3228) != 0);
                            string strStudyTime = DbValueConverter.Invoke(oQueueRow[EmbeddedStrings.ReadInternedString(7009)], EmbeddedBlob.ReadInt32(3232) != 0);
                            string strFormattedDate;

                            // A row missing either the study UID or the patient key goes no
                            // further through the checks; blnSkip takes a stored flag. The
                            // warning, which shows all four raw values, is written only while
                            // IsSchedulerRunning is set. If that flag is set, the row stays in the
                            // queue, because the delete below runs only when blnSkip is false.
                            if (string.IsNullOrEmpty(strStudyUID) || string.IsNullOrEmpty(strPatientKey))
                            {
                                if (IsSchedulerRunning)
                                {
                                    string[] strMessages = new string[EmbeddedBlob.ReadInt32(3236)];
                                    strMessages[EmbeddedBlob.ReadInt32(3240)] = strModule;
                                    strMessages[EmbeddedBlob.ReadInt32(3244)] = EmbeddedStrings.ReadInternedString(9192);
                                    strMessages[EmbeddedBlob.ReadInt32(3248)] = strStudyUID;
                                    strMessages[EmbeddedBlob.ReadInt32(3252)] = EmbeddedStrings.ReadInternedString(9213);
                                    strMessages[EmbeddedBlob.ReadInt32(3256)] = strPatientKey;
                                    strMessages[EmbeddedBlob.ReadInt32(3260)] = EmbeddedStrings.ReadInternedString(9238);
                                    strMessages[EmbeddedBlob.ReadInt32(3264)] = strStudyDate;
                                    strMessages[EmbeddedBlob.ReadInt32(3268)] = EmbeddedStrings.ReadInternedString(9267);
                                    strMessages[EmbeddedBlob.ReadInt32(3272)] = strStudyTime;
                                    strMessage = string.Concat(strMessages);
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3276), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3280), EmbeddedBlob.ReadInt32(3284) != 0, ErrorHolder.LastError);
                                }

                                blnSkip = EmbeddedBlob.ReadInt32(3288) != 0;
                            }
                            else
                            {
                                // The date text is accepted only at one stored length. Three
                                // substrings cut at stored offsets are joined with a stored
                                // separator. Any other length yields an empty string, which fails
                                // the check below and leads to the unusable-date branch.
                                if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3292))
                                {
                                    string[] strDateParts = new string[EmbeddedBlob.ReadInt32(3296)];
                                    strDateParts[EmbeddedBlob.ReadInt32(3300)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3304), EmbeddedBlob.ReadInt32(3308));
                                    strDateParts[EmbeddedBlob.ReadInt32(3312)] = EmbeddedStrings.ReadInternedString(7006);
                                    strDateParts[EmbeddedBlob.ReadInt32(3316)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3320), EmbeddedBlob.ReadInt32(3324));
                                    strDateParts[EmbeddedBlob.ReadInt32(3328)] = EmbeddedStrings.ReadInternedString(7006);
                                    strDateParts[EmbeddedBlob.ReadInt32(3332)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3336), EmbeddedBlob.ReadInt32(3340));
                                    strFormattedDate = string.Concat(strDateParts);
                                }
                                else
                                {
                                    strFormattedDate = string.Empty;
                                }

                                // DateTime.TryParse without a format provider uses the current
                                // culture, so whether the rebuilt text parses depends on the
                                // culture of the machine running the service.
                                if (!string.IsNullOrEmpty(strFormattedDate) && DateTime.TryParse(strFormattedDate, out timStudyDate))
                                {
                                    // The time check runs only when DateComparer returns true for
                                    // the study date and the value from CurrentDateProvider. When
                                    // it returns false, blnSkip takes a stored flag and nothing is
                                    // logged.
                                    if (DateComparer.Invoke(timStudyDate, CurrentDateProvider.Invoke()))
                                    {
                                        // strStudyDate becomes scratch for the raw time text so
                                        // the length tests below can inspect it; strStudyTime is
                                        // then replaced by the rebuilt time.
                                        strStudyDate = strStudyTime;
                                        // Two time lengths are accepted, each cut at its own
                                        // stored offsets and joined with a stored separator. Any
                                        // other length leaves strStudyTime empty, and that empty
                                        // time is still joined to the date for the combined parse.
                                        if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3344))
                                        {
                                            string[] strTimeParts = new string[EmbeddedBlob.ReadInt32(3348)];
                                            strTimeParts[EmbeddedBlob.ReadInt32(3352)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3356), EmbeddedBlob.ReadInt32(3360));
                                            strTimeParts[EmbeddedBlob.ReadInt32(3364)] = EmbeddedStrings.ReadInternedString(7030);
                                            strTimeParts[EmbeddedBlob.ReadInt32(3368)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3372), EmbeddedBlob.ReadInt32(3376));
                                            strTimeParts[EmbeddedBlob.ReadInt32(3380)] = EmbeddedStrings.ReadInternedString(7030);
                                            strTimeParts[EmbeddedBlob.ReadInt32(3384)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3388), EmbeddedBlob.ReadInt32(3392));
                                            strStudyTime = string.Concat(strTimeParts);
                                        }
                                        else if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3396))
                                        {
                                            string[] strTimeParts = new string[EmbeddedBlob.ReadInt32(3400)];
                                            strTimeParts[EmbeddedBlob.ReadInt32(3404)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3408), EmbeddedBlob.ReadInt32(3412));
                                            strTimeParts[EmbeddedBlob.ReadInt32(3416)] = EmbeddedStrings.ReadInternedString(7030);
                                            strTimeParts[EmbeddedBlob.ReadInt32(3420)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3424), EmbeddedBlob.ReadInt32(3428));
                                            strTimeParts[EmbeddedBlob.ReadInt32(3432)] = EmbeddedStrings.ReadInternedString(7030);
                                            strTimeParts[EmbeddedBlob.ReadInt32(3436)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3440), EmbeddedBlob.ReadInt32(3444));
                                            strStudyTime = string.Concat(strTimeParts);
                                        }
                                        else
                                        {
                                            strStudyTime = string.Empty;
                                        }

                                        // The date and the rebuilt time are joined with a stored
                                        // separator and parsed in the current culture; unlike the
                                        // series path, this text does not pass through
                                        // StringNormalizer first.
                                        if (DateTime.TryParse(string.Concat(strFormattedDate, EmbeddedStrings.ReadInternedString(7033), strStudyTime), out timStudyDateTime))
                                        {
                                            // oElapsed is local now minus the study time: a study
                                            // at 10:00:00 checked at 10:02:30 gives 2 minutes 30
                                            // seconds, and a study time later than now gives a
                                            // negative span. SingletonHolder045 turns the span
                                            // into the value that is compared with TimeoutSeconds.
                                            DateTime timCurrentDTM = DateTime.Now;
                                            TimeSpan oElapsed = timCurrentDTM - timStudyDateTime;
                                            // The comparison is >=, so a value exactly equal to
                                            // TimeoutSeconds takes the first branch; each branch
                                            // sets blnSkip from its own stored flag.
                                            if (SingletonHolder045.Invoke(ref oElapsed) >= TimeoutSeconds)
                                            {
                                                blnSkip = EmbeddedBlob.ReadInt32(3448) != 0;
                                            }
                                            else
                                            {
                                                blnSkip = EmbeddedBlob.ReadInt32(3452) != 0;
                                                // Besides the study UID, the message records the
                                                // current time and the parsed study time, both
                                                // formatted by DateTime.ToString in the current
                                                // culture.
                                                if (IsSchedulerRunning)
                                                {
                                                    string[] strMessages = new string[EmbeddedBlob.ReadInt32(3456)];
                                                    strMessages[EmbeddedBlob.ReadInt32(3460)] = strModule;
                                                    strMessages[EmbeddedBlob.ReadInt32(3464)] = EmbeddedStrings.ReadInternedString(9192);
                                                    strMessages[EmbeddedBlob.ReadInt32(3468)] = strStudyUID;
                                                    strMessages[EmbeddedBlob.ReadInt32(3472)] = EmbeddedStrings.ReadInternedString(7447);
                                                    strMessages[EmbeddedBlob.ReadInt32(3476)] = timCurrentDTM.ToString();
                                                    strMessages[EmbeddedBlob.ReadInt32(3480)] = EmbeddedStrings.ReadInternedString(7498);
                                                    strMessages[EmbeddedBlob.ReadInt32(3484)] = timStudyDateTime.ToString();
                                                    strMessages[EmbeddedBlob.ReadInt32(3488)] = EmbeddedStrings.ReadInternedString(7533);
                                                    strMessage = string.Concat(strMessages);
                                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3492), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3496), EmbeddedBlob.ReadInt32(3500) != 0, ErrorHolder.LastError);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached when the joined date and time text does not
                                            // parse, including the case where the time was emptied
                                            // above; the log shows the rebuilt date and time
                                            // separately.
                                            blnSkip = EmbeddedBlob.ReadInt32(3504) != 0;
                                            if (IsSchedulerRunning)
                                            {
                                                string[] strMessages = new string[EmbeddedBlob.ReadInt32(3508)];
                                                strMessages[EmbeddedBlob.ReadInt32(3512)] = strModule;
                                                strMessages[EmbeddedBlob.ReadInt32(3516)] = EmbeddedStrings.ReadInternedString(9192);
                                                strMessages[EmbeddedBlob.ReadInt32(3520)] = strStudyUID;
                                                strMessages[EmbeddedBlob.ReadInt32(3524)] = EmbeddedStrings.ReadInternedString(9294);
                                                strMessages[EmbeddedBlob.ReadInt32(3528)] = strFormattedDate;
                                                strMessages[EmbeddedBlob.ReadInt32(3532)] = EmbeddedStrings.ReadInternedString(9365);
                                                strMessages[EmbeddedBlob.ReadInt32(3536)] = strStudyTime;
                                                strMessages[EmbeddedBlob.ReadInt32(3540)] = EmbeddedStrings.ReadInternedString(7533);
                                                strMessage = string.Concat(strMessages);
                                                WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3544), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3548), EmbeddedBlob.ReadInt32(3552) != 0, ErrorHolder.LastError);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // DateComparer returned false; blnSkip comes from a stored
                                        // flag without a log entry.
                                        blnSkip = EmbeddedBlob.ReadInt32(3556) != 0;
                                    }
                                }
                                else
                                {
                                    // Reached when the date had the wrong length or did not parse.
                                    // Only the rebuilt date, possibly empty, is logged, not the
                                    // raw column text.
                                    blnSkip = EmbeddedBlob.ReadInt32(3560) != 0;
                                    if (IsSchedulerRunning)
                                    {
                                        string[] strMessages = new string[EmbeddedBlob.ReadInt32(3564)];
                                        strMessages[EmbeddedBlob.ReadInt32(3568)] = strModule;
                                        strMessages[EmbeddedBlob.ReadInt32(3572)] = EmbeddedStrings.ReadInternedString(9192);
                                        strMessages[EmbeddedBlob.ReadInt32(3576)] = strStudyUID;
                                        strMessages[EmbeddedBlob.ReadInt32(3580)] = EmbeddedStrings.ReadInternedString(9294);
                                        strMessages[EmbeddedBlob.ReadInt32(3584)] = strFormattedDate;
                                        strMessages[EmbeddedBlob.ReadInt32(3588)] = EmbeddedStrings.ReadInternedString(7533);
                                        strMessage = string.Concat(strMessages);
                                        WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3592), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3596), EmbeddedBlob.ReadInt32(3600) != 0, ErrorHolder.LastError);
                                    }
                                }
                            }

                            // Runs only for rows whose checks above left blnSkip false. TryProcess
                            // receives oPatientStudyData and blnTryProcessFlag by reference, and a
                            // false return sets blnSkip from a stored flag.
                            if (!blnSkip)
                            {
                                if (!TryProcess.Call(momentumTools, ref oPatientStudyData, strPatientKey, ref blnTryProcessFlag, EmbeddedBlob.ReadInt32(3604) != 0))
                                {
                                    blnSkip = EmbeddedBlob.ReadInt32(3608) != 0;
                                    strMessage = string.Concat(strModule, EmbeddedStrings.ReadInternedString(9402), strStudyUID);
                                    // When TryProcess left blnTryProcessFlag set, a stored phrase
                                    // is appended to the failure message.
                                    if (blnTryProcessFlag)
                                    {
                                        strMessage = string.Concat(strMessage, EmbeddedStrings.ReadInternedString(7141));
                                    }
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3612), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3616), EmbeddedBlob.ReadInt32(3620) != 0, ErrorHolder.LastError);
                                    // After the failure is logged, DialogPresenter is called with
                                    // this service instance and LogHolder.Log.
                                    DialogPresenter.Invoke(this, EmbeddedBlob.ReadInt32(3624) != 0, EmbeddedBlob.ReadInt32(3628) != 0, EmbeddedBlob.ReadInt32(3632) != 0, LogHolder.Log);
                                }
                            }

                            // Tested again because TryProcess may have changed blnSkip; the series
                            // stage runs only for rows that are still not skipped.
                            if (!blnSkip)
                            {
                                // The study UID is escaped with MySqlHelper.EscapeString before it
                                // is placed between the two stored query fragments.
                                string strSeriesQuery = string.Concat(EmbeddedStrings.ReadInternedString(7222), MySqlHelper.EscapeString(strStudyUID), EmbeddedStrings.ReadInternedString(7362));
                                // DataSet.Clear removes the rows of every table but keeps the
                                // tables, so the next Fill reuses the existing table. Without this
                                // call the series rows of earlier studies would remain and be
                                // checked again.
                                oSeriesData.Clear();
                                try
                                {
                                    using (MySqlDataAdapter oMySqlDataAdapter = new MySqlDataAdapter(strSeriesQuery, oSqlConnection))
                                    {
                                        oMySqlDataAdapter.Fill(oSeriesData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed series query sets blnSkip from a stored flag. This
                                    // log passes the caught exception itself, where most other
                                    // logs here pass ErrorHolder.LastError.
                                    blnSkip = EmbeddedBlob.ReadInt32(3636) != 0;
                                    string[] strMessages = new string[EmbeddedBlob.ReadInt32(3640)];
                                    strMessages[EmbeddedBlob.ReadInt32(3644)] = strModule;
                                    strMessages[EmbeddedBlob.ReadInt32(3648)] = InstanceHolder16.Invoke(ref oPatientStudyData);
                                    strMessages[EmbeddedBlob.ReadInt32(3652)] = EmbeddedStrings.ReadInternedString(6930);
                                    strMessages[EmbeddedBlob.ReadInt32(3656)] = strSeriesQuery;
                                    strMessages[EmbeddedBlob.ReadInt32(3660)] = EmbeddedStrings.ReadInternedString(270);
                                    strMessages[EmbeddedBlob.ReadInt32(3664)] = ex.ToString();
                                    strMessage = string.Concat(strMessages);
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3668), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3672), EmbeddedBlob.ReadInt32(3676) != 0, ex);
                                }

                                if (!blnSkip)
                                {
                                    // The series table must exist and hold more rows than a stored
                                    // threshold; otherwise the matching else branch sets blnSkip
                                    // from a stored flag.
                                    if (oSeriesData.Tables.Count > EmbeddedBlob.ReadInt32(3680))
                                    {
                                        if (oSeriesData.Tables[EmbeddedBlob.ReadInt32(3684)].Rows.Count > EmbeddedBlob.ReadInt32(3688))
                                        {
                                            int intSeriesLoop = EmbeddedBlob.ReadInt32(3692);
                                            // The walk goes on only while blnSkip is false, so the
                                            // first series whose checks leave it true ends the
                                            // walk, and that study does not reach
                                            // SingletonHolder062.
                                            while (intSeriesLoop < oSeriesData.Tables[EmbeddedBlob.ReadInt32(4040)].Rows.Count && !blnSkip)
                                            {
                                                DataRow oSeriesRow = oSeriesData.Tables[EmbeddedBlob.ReadInt32(3696)].Rows[intSeriesLoop];
                                                // strSeriesUID is used only in log messages;
                                                // strStudyDate is overwritten with this series row's
                                                // date text, replacing the queue row's value.
                                                string strSeriesUID = DbValueConverter.Invoke(oSeriesRow[EmbeddedStrings.ReadInternedString(7409)], EmbeddedBlob.ReadInt32(3700) != 0);
                                                strStudyDate = DbValueConverter.Invoke(oSeriesRow[EmbeddedStrings.ReadInternedString(6985)], EmbeddedBlob.ReadInt32(3704) != 0);

                                                // Same date rebuild as for the queue row, with its
                                                // own stored length, offsets and separator.
                                                if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3708))
                                                {
                                                    string[] strDateParts = new string[EmbeddedBlob.ReadInt32(3712)];
                                                    strDateParts[EmbeddedBlob.ReadInt32(3716)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3720), EmbeddedBlob.ReadInt32(3724));
                                                    strDateParts[EmbeddedBlob.ReadInt32(3728)] = EmbeddedStrings.ReadInternedString(7006);
                                                    strDateParts[EmbeddedBlob.ReadInt32(3732)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3736), EmbeddedBlob.ReadInt32(3740));
                                                    strDateParts[EmbeddedBlob.ReadInt32(3744)] = EmbeddedStrings.ReadInternedString(7006);
                                                    strDateParts[EmbeddedBlob.ReadInt32(3748)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3752), EmbeddedBlob.ReadInt32(3756));
                                                    strFormattedDate = string.Concat(strDateParts);
                                                }
                                                else
                                                {
                                                    strFormattedDate = string.Empty;
                                                }

                                                if (!string.IsNullOrEmpty(strFormattedDate) && DateTime.TryParse(strFormattedDate, out timStudyDate))
                                                {
                                                    // Same gate as for the queue row: the series time is
                                                    // checked only when DateComparer returns true.
                                                    if (DateComparer.Invoke(timStudyDate, CurrentDateProvider.Invoke()))
                                                    {
                                                        // The series time is read from its own row into
                                                        // strStudyDate, which again serves as scratch for
                                                        // the length tests.
                                                        strStudyDate = DbValueConverter.Invoke(oSeriesRow[EmbeddedStrings.ReadInternedString(7009)], EmbeddedBlob.ReadInt32(3760) != 0);
                                                        if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3764))
                                                        {
                                                            string[] strTimeParts = new string[EmbeddedBlob.ReadInt32(3768)];
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3772)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3776), EmbeddedBlob.ReadInt32(3780));
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3784)] = EmbeddedStrings.ReadInternedString(7030);
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3788)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3792), EmbeddedBlob.ReadInt32(3796));
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3800)] = EmbeddedStrings.ReadInternedString(7030);
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3804)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3808), EmbeddedBlob.ReadInt32(3812));
                                                            strStudyTime = string.Concat(strTimeParts);
                                                        }
                                                        else if (strStudyDate.Length == EmbeddedBlob.ReadInt32(3816))
                                                        {
                                                            string[] strTimeParts = new string[EmbeddedBlob.ReadInt32(3820)];
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3824)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3828), EmbeddedBlob.ReadInt32(3832));
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3836)] = EmbeddedStrings.ReadInternedString(7030);
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3840)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3844), EmbeddedBlob.ReadInt32(3848));
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3852)] = EmbeddedStrings.ReadInternedString(7030);
                                                            strTimeParts[EmbeddedBlob.ReadInt32(3856)] = strStudyDate.Substring(EmbeddedBlob.ReadInt32(3860), EmbeddedBlob.ReadInt32(3864));
                                                            strStudyTime = string.Concat(strTimeParts);
                                                        }
                                                        else
                                                        {
                                                            strStudyTime = string.Empty;
                                                        }

                                                        // Here the joined date and time pass through
                                                        // StringNormalizer before the current-culture parse.
                                                        if (DateTime.TryParse(StringNormalizer.Call(string.Concat(strFormattedDate, EmbeddedStrings.ReadInternedString(7033), strStudyTime)), out timStudyDateTime))
                                                        {
                                                            DateTime timCurrentDTM = DateTime.Now;
                                                            TimeSpan oElapsed = timCurrentDTM - timStudyDateTime;
                                                            // The same >= comparison against TimeoutSeconds as
                                                            // for the queue row, now applied to each series.
                                                            if (SingletonHolder045.Invoke(ref oElapsed) >= TimeoutSeconds)
                                                            {
                                                                blnSkip = EmbeddedBlob.ReadInt32(3868) != 0;
                                                            }
                                                            else
                                                            {
                                                                blnSkip = EmbeddedBlob.ReadInt32(3872) != 0;
                                                                if (IsSchedulerRunning)
                                                                {
                                                                    string[] strMessages = new string[EmbeddedBlob.ReadInt32(3876)];
                                                                    strMessages[EmbeddedBlob.ReadInt32(3880)] = strModule;
                                                                    // Series messages name the patient study through
                                                                    // InstanceHolder16 and add the series UID.
                                                                    strMessages[EmbeddedBlob.ReadInt32(3884)] = InstanceHolder16.Invoke(ref oPatientStudyData);
                                                                    strMessages[EmbeddedBlob.ReadInt32(3888)] = EmbeddedStrings.ReadInternedString(7426);
                                                                    strMessages[EmbeddedBlob.ReadInt32(3892)] = strSeriesUID;
                                                                    strMessages[EmbeddedBlob.ReadInt32(3896)] = EmbeddedStrings.ReadInternedString(7447);
                                                                    strMessages[EmbeddedBlob.ReadInt32(3900)] = timCurrentDTM.ToString();
                                                                    strMessages[EmbeddedBlob.ReadInt32(3904)] = EmbeddedStrings.ReadInternedString(7498);
                                                                    strMessages[EmbeddedBlob.ReadInt32(3908)] = timStudyDateTime.ToString();
                                                                    strMessages[EmbeddedBlob.ReadInt32(3912)] = EmbeddedStrings.ReadInternedString(7533);
                                                                    strMessage = string.Concat(strMessages);
                                                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3916), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3920), EmbeddedBlob.ReadInt32(3924) != 0, ErrorHolder.LastError);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The joined text did not parse. At this point
                                                            // strStudyDate holds the raw series time text, so
                                                            // the log shows it after the rebuilt date and time.
                                                            blnSkip = EmbeddedBlob.ReadInt32(3928) != 0;
                                                            if (IsSchedulerRunning)
                                                            {
                                                                string[] strMessages = new string[EmbeddedBlob.ReadInt32(3932)];
                                                                strMessages[EmbeddedBlob.ReadInt32(3936)] = strModule;
                                                                strMessages[EmbeddedBlob.ReadInt32(3940)] = InstanceHolder16.Invoke(ref oPatientStudyData);
                                                                strMessages[EmbeddedBlob.ReadInt32(3944)] = EmbeddedStrings.ReadInternedString(7536);
                                                                strMessages[EmbeddedBlob.ReadInt32(3948)] = strFormattedDate;
                                                                strMessages[EmbeddedBlob.ReadInt32(3952)] = EmbeddedStrings.ReadInternedString(7033);
                                                                strMessages[EmbeddedBlob.ReadInt32(3956)] = strStudyTime;
                                                                strMessages[EmbeddedBlob.ReadInt32(3960)] = EmbeddedStrings.ReadInternedString(551);
                                                                strMessages[EmbeddedBlob.ReadInt32(3964)] = strStudyDate;
                                                                strMessages[EmbeddedBlob.ReadInt32(3968)] = EmbeddedStrings.ReadInternedString(556);
                                                                strMessage = string.Concat(strMessages);
                                                                WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(3972), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(3976), EmbeddedBlob.ReadInt32(3980) != 0, ErrorHolder.LastError);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        blnSkip = EmbeddedBlob.ReadInt32(3984) != 0;
                                                    }
                                                }
                                                else
                                                {
                                                    // The series date was unusable. strStudyDate still
                                                    // holds the raw series date text read above, and it
                                                    // is logged next to the empty or unparsed rebuilt
                                                    // date.
                                                    blnSkip = EmbeddedBlob.ReadInt32(3988) != 0;
                                                    if (IsSchedulerRunning)
                                                    {
                                                        string[] strMessages = new string[EmbeddedBlob.ReadInt32(3992)];
                                                        strMessages[EmbeddedBlob.ReadInt32(3996)] = strModule;
                                                        strMessages[EmbeddedBlob.ReadInt32(4000)] = InstanceHolder16.Invoke(ref oPatientStudyData);
                                                        strMessages[EmbeddedBlob.ReadInt32(4004)] = EmbeddedStrings.ReadInternedString(7593);
                                                        strMessages[EmbeddedBlob.ReadInt32(4008)] = strFormattedDate;
                                                        strMessages[EmbeddedBlob.ReadInt32(4012)] = EmbeddedStrings.ReadInternedString(551);
                                                        strMessages[EmbeddedBlob.ReadInt32(4016)] = strStudyDate;
                                                        strMessages[EmbeddedBlob.ReadInt32(4020)] = EmbeddedStrings.ReadInternedString(556);
                                                        strMessage = string.Concat(strMessages);
                                                        WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4024), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4028), EmbeddedBlob.ReadInt32(4032) != 0, ErrorHolder.LastError);
                                                    }
                                                }

                                                // Nothing else in the body changes intSeriesLoop, so
                                                // this step is the only thing that moves the walk
                                                // forward.
                                                intSeriesLoop += EmbeddedBlob.ReadInt32(4036);
                                            }
                                        }
                                        else
                                        {
                                            // The series table did not hold more rows than the
                                            // stored threshold; blnSkip comes from a stored flag.
                                            blnSkip = EmbeddedBlob.ReadInt32(4044) != 0;
                                        }
                                    }
                                    else
                                    {
                                        // The series fill produced no table beyond the stored
                                        // count; blnSkip comes from a stored flag.
                                        blnSkip = EmbeddedBlob.ReadInt32(4048) != 0;
                                    }
                                }
                            }

                            // Last gate: the study is handed on only when every earlier stage left
                            // blnSkip false.
                            if (!blnSkip)
                            {
                                try
                                {
                                    // SingletonHolder062 receives the study UID, a stored image
                                    // mode, an empty string and the value from
                                    // DefaultValueProvider; its result replaces the shared
                                    // oProcessDicomSeriesReturn.
                                    oProcessDicomSeriesReturn = SingletonHolder062.Call(momentumTools, strStudyUID, (PelvoNo.ImageProcessMode)EmbeddedBlob.ReadInt32(4052), string.Empty, DefaultValueProvider.Invoke(), EmbeddedBlob.ReadInt32(4056) != 0, EmbeddedBlob.ReadInt32(4060) != 0, EmbeddedBlob.ReadInt32(4064));
                                    // SeriesRecorder records the study through dbUtils only when
                                    // the returned file list has at least one entry. An empty list
                                    // skips the recording but still reaches the result check
                                    // below.
                                    if (oProcessDicomSeriesReturn.FileList.Any())
                                    {
                                        SeriesRecorder.Call(dbUtils, strStudyUID, EmbeddedBlob.ReadInt32(4068) != 0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On an exception, Success is set from a stored flag on
                                    // whatever oProcessDicomSeriesReturn held before, and the
                                    // exception is logged with the patient study text.
                                    oProcessDicomSeriesReturn.Success = EmbeddedBlob.ReadInt32(4072) != 0;
                                    strMessage = string.Concat(strModule, InstanceHolder16.Invoke(ref oPatientStudyData), EmbeddedStrings.ReadInternedString(7735), ex.ToString());
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4076), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4080), EmbeddedBlob.ReadInt32(4084) != 0, ex);
                                }

                                // The error branch needs all three conditions: Success false and
                                // both global error strings non-empty. A failure with either
                                // string empty falls to the else branch, which writes the success
                                // log and deletes the queue entry.
                                if (!oProcessDicomSeriesReturn.Success && !string.IsNullOrEmpty(PelvoNo.Constants.Globals.strLastErrorTitle) && !string.IsNullOrEmpty(PelvoNo.Constants.Globals.strLastErrorMessage))
                                {
                                    strMessage = string.Concat(strModule, InstanceHolder16.Invoke(ref oPatientStudyData), EmbeddedStrings.ReadInternedString(9479), strStudyUID);
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4088), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4092), EmbeddedBlob.ReadInt32(4096) != 0, ErrorHolder.LastError);
                                    // The title and message are copied into strMessage before
                                    // ErrorResetter is called with two empty strings, so the
                                    // second log still carries them. In this branch the queue
                                    // entry is kept.
                                    strMessage = string.Concat(PelvoNo.Constants.Globals.strLastErrorTitle, EmbeddedStrings.ReadInternedString(270), PelvoNo.Constants.Globals.strLastErrorMessage);
                                    ErrorResetter.Invoke(string.Empty, string.Empty);
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4100), strMessage, strMessage, EmbeddedStrings.ReadInternedString(2778), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4104), EmbeddedBlob.ReadInt32(4108) != 0, ErrorHolder.LastError);
                                }
                                else
                                {
                                    strMessage = string.Concat(strModule, InstanceHolder16.Invoke(ref oPatientStudyData), EmbeddedStrings.ReadInternedString(9530), strStudyUID);
                                    WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4112), strMessage, strMessage, EmbeddedStrings.ReadInternedString(9565), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4116), EmbeddedBlob.ReadInt32(4120) != 0, ErrorHolder.LastError);

                                    // Remove the processed entry from the queue
                                    try
                                    {
                                        // The delete text is built like the series query, with the
                                        // escaped UID between two stored fragments. It overwrites
                                        // strQuery, so the error log below shows the delete rather
                                        // than the queue query.
                                        strQuery = string.Concat(EmbeddedStrings.ReadInternedString(9602), MySqlHelper.EscapeString(strStudyUID), EmbeddedStrings.ReadInternedString(9709));
                                        using (MySqlCommand cmdDeleteQueueEntry = new MySqlCommand(strQuery, oSqlConnection))
                                        {
                                            cmdDeleteQueueEntry.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed delete sets blnContinue from a stored flag, and
                                        // the loop condition checks it before the next row.
                                        blnContinue = EmbeddedBlob.ReadInt32(4124) != 0;
                                        string[] strMessages = new string[EmbeddedBlob.ReadInt32(4128)];
                                        strMessages[EmbeddedBlob.ReadInt32(4132)] = strModule;
                                        strMessages[EmbeddedBlob.ReadInt32(4136)] = InstanceHolder16.Invoke(ref oPatientStudyData);
                                        strMessages[EmbeddedBlob.ReadInt32(4140)] = EmbeddedStrings.ReadInternedString(9808);
                                        strMessages[EmbeddedBlob.ReadInt32(4144)] = strQuery;
                                        strMessages[EmbeddedBlob.ReadInt32(4148)] = EmbeddedStrings.ReadInternedString(270);
                                        strMessages[EmbeddedBlob.ReadInt32(4152)] = ex.ToString();
                                        strMessage = string.Concat(strMessages);
                                        WriteLog((PelvoNo.Logging.LogLevel)EmbeddedBlob.ReadInt32(4156), strMessage, strMessage, EmbeddedStrings.ReadInternedString(1599), (MomentumIPC.MomentumServiceEventType)EmbeddedBlob.ReadInt32(4160), EmbeddedBlob.ReadInt32(4164) != 0, ErrorHolder.LastError);
                                    }
                                }
                            }

                            // Reached on every path through the row body, whichever stage set
                            // blnSkip.
                            intLoop += EmbeddedBlob.ReadInt32(4168);
                        }
                    }
                }
            }
            finally
            {
                if (oSqlConnection != null)
                {
                    // Disposing closes the connection for this pass; each call to this method asks
                    // SingletonHolder022 again.
                    oSqlConnection.Dispose();
                }
            }

            // Reached only when the try block finished without an early return or an unhandled
            // exception. IsLoggingVerbose is reassigned from a stored flag, and ApplyConfiguration
            // is called after the change.
            if (IsLoggingVerbose)
            {
                IsLoggingVerbose = EmbeddedBlob.ReadInt32(4176) != 0;
                ApplyConfiguration();
            }
        }
    }
}
