/*
 * Polls for pending studies and archives each one once its data has gone quiet. It opens a MySQL
 * connection, makes sure PathToArchive exists, and fills a DataSet from one of two queries chosen
 * by IsTraceEnabled. It then walks the rows while ok holds. For each study it rebuilds date and
 * time strings from the raw column text and compares the age against TimeoutSeconds to set
 * skipStudy. It loads PatientStudyData through momentumTools, then checks every series of the
 * study the same way. Only then does it call ProcessDICOMSeries and run an update keyed by the
 * escaped study UID. Errors are logged rather than thrown. After a completed pass, trace mode is
 * switched off and the configuration is reapplied.
 */
using System;
using System.Data;
using System.IO;
using System.ServiceProcess;
using MySql.Data.MySqlClient;

using PelvoNo;
using MomentumIPC;
using PelvoNo.Constants;
using PelvoNo.Logging;
using Holders;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {

        private void ProcessPendingStudies()
        {
            // These locals are declared before the connection block and reused across rows. study
            // is passed by ref to FillPatientStudyData for each row, and seriesResult is replaced
            // on each archive call.
            PatientStudyData study = default;
            DateTime parsedDate = default, studyTime = default;
            ProcessDICOMSeriesRet seriesResult = default;
            bool partialMatch = false;

            // stopRequested is checked only here. A stop requested during the pass does not
            // interrupt the loop.
            if (stopRequested)
            {
                return;
            }

            string logPrefix = EmbeddedStrings.ReadInternedString(6575);
            string logMessage, query;
            // Trace mode selects a different study query. Trace mode is turned off at the end of a
            // completed pass, so it affects a single run.
            if (IsTraceEnabled)
            {
                query = EmbeddedStrings.ReadInternedString(6626);
            }
            else
            {
                query = EmbeddedStrings.ReadInternedString(6667);
            }

            // The using block disposes the connection at the end of the pass. A null connection is
            // tolerated by using and handled just below.
            using (MySqlConnection dbConn = dbUtils.GetMySqlConnection(EmbeddedBlob.ReadInt32(1224) != 0))
            {
                if (dbConn == null)
                {
                    // With no connection, the last global error message is logged only when
                    // BackupEnabled is set. The method then returns, skipping the trace reset at
                    // the end.
                    if (BackupEnabled)
                    {
                        logMessage = string.Concat(logPrefix, EmbeddedStrings.ReadInternedString(6794), Globals.strLastErrorMessage);
                        WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(1599),
                            MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(1236) != 0, ErrorHolder.LastError);
                    }
                    return;
                }

                // seriesSet is shared by every study and cleared before each series query.
                // studiesSet is filled once per pass.
                DataSet studiesSet = new DataSet();
                DataSet seriesSet = new DataSet();
                int studyCount = 0;
                int seriesCount = 0;
                study = new PatientStudyData(EmbeddedBlob.ReadInt32(1248) != 0);
                bool ok = true;
                seriesResult = new ProcessDICOMSeriesRet(EmbeddedBlob.ReadInt32(1256) != 0);
                bool skipStudy;

                // make sure the working folder exists
                try
                {
                    // If the archive folder cannot be created, ok is cleared, so the study query
                    // never runs and nothing is archived this pass.
                    if (!Directory.Exists(PathToArchive))
                    {
                        Directory.CreateDirectory(PathToArchive);
                    }
                }
                catch (Exception ex)
                {
                    ok = false;
                    logMessage = string.Concat(logPrefix, EmbeddedStrings.ReadInternedString(6859), PathToArchive,
                        EmbeddedStrings.ReadInternedString(270), ex.Message);
                    WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                        MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(1296) != 0, ex);
                }

                if (ok)
                {
                    try
                    {
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(query, dbConn))
                        {
                            // Fill returns the number of rows loaded. Only Tables[0] is read
                            // afterwards, and a zero count skips the whole loop.
                            studyCount = adapter.Fill(studiesSet);
                        }
                    }
                    catch (Exception ex)
                    {
                        ok = false;
                        logMessage = string.Concat(logPrefix, EmbeddedStrings.ReadInternedString(6930), query,
                            EmbeddedStrings.ReadInternedString(270), ex.Message);
                        WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(1599),
                            MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(1336) != 0, ex);
                    }
                }

                if (ok && studyCount > 0)
                {
                    string studyKey = string.Empty;
                    string studyUid = string.Empty;
                    string seriesId = string.Empty;
                    string rawValue = string.Empty;
                    string datePart = string.Empty;
                    string timePart = string.Empty;
                    TimeSpan elapsed;

                    // ok is part of the loop condition. A failed mark-handled update clears it,
                    // which ends the pass after the current study.
                    for (int row = 0; row < studiesSet.Tables[0].Rows.Count && ok; row++)
                    {
                        // study date, reformatted so it can be parsed
                        rawValue = studiesSet.Tables[0].Rows[row][EmbeddedStrings.ReadInternedString(6985)].ToString();
                        // The raw date is split into three substrings joined by a separator, but
                        // only when its length matches the expected length exactly. Any other
                        // length leaves datePart empty, and the length test below then fails.
                        if (rawValue.Length == EmbeddedBlob.ReadInt32(1352))
                        {
                            datePart = string.Concat(
                                rawValue.Substring(EmbeddedBlob.ReadInt32(1364), EmbeddedBlob.ReadInt32(1368)),
                                EmbeddedStrings.ReadInternedString(7006),
                                rawValue.Substring(EmbeddedBlob.ReadInt32(1380), EmbeddedBlob.ReadInt32(1384)),
                                EmbeddedStrings.ReadInternedString(7006),
                                rawValue.Substring(EmbeddedBlob.ReadInt32(1396), EmbeddedBlob.ReadInt32(1400)));
                        }
                        else
                        {
                            datePart = string.Empty;
                        }

                        // Both the length check and DateTime.TryParse must pass. TryParse uses the
                        // current culture, so the rebuilt text must be in a form that culture
                        // accepts.
                        if (datePart.Length > EmbeddedBlob.ReadInt32(1404) && DateTime.TryParse(datePart, out parsedDate))
                        {
                            // A date after today chooses a stored skip flag without reading the
                            // time column.
                            if (parsedDate <= DateTime.Today)
                            {
                                // study time, reformatted so it can be parsed
                                rawValue = studiesSet.Tables[0].Rows[row][EmbeddedStrings.ReadInternedString(7009)].ToString();
                                // Two raw time lengths are accepted, each cut into three pieces
                                // with its own offsets and joined by the same separator. Any other
                                // length leaves timePart empty before the combined parse.
                                if (rawValue.Length == EmbeddedBlob.ReadInt32(1412))
                                {
                                    timePart = string.Concat(
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1424), EmbeddedBlob.ReadInt32(1428)),
                                        EmbeddedStrings.ReadInternedString(7030),
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1440), EmbeddedBlob.ReadInt32(1444)),
                                        EmbeddedStrings.ReadInternedString(7030),
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1456), EmbeddedBlob.ReadInt32(1460)));
                                }
                                else if (rawValue.Length == EmbeddedBlob.ReadInt32(1464))
                                {
                                    timePart = string.Concat(
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1476), EmbeddedBlob.ReadInt32(1480)),
                                        EmbeddedStrings.ReadInternedString(7030),
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1492), EmbeddedBlob.ReadInt32(1496)),
                                        EmbeddedStrings.ReadInternedString(7030),
                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1508), EmbeddedBlob.ReadInt32(1512)));
                                }
                                else
                                {
                                    timePart = string.Empty;
                                }

                                // The date and time are joined with a separator and parsed
                                // together. Unlike the series check below, this string is not
                                // trimmed.
                                if (DateTime.TryParse(string.Concat(datePart, EmbeddedStrings.ReadInternedString(7033), timePart), out studyTime))
                                {
                                    // The age is measured against local DateTime.Now. For example,
                                    // a study stamped 10:00:00 checked at 10:05:00 is 300 seconds
                                    // old. With TimeoutSeconds at 600 that takes the second
                                    // branch, and at 300 or less it takes the first.
                                    elapsed = DateTime.Now - studyTime;
                                    if (elapsed.TotalSeconds >= TimeoutSeconds)
                                    {
                                        skipStudy = EmbeddedBlob.ReadInt32(1516) != 0;
                                    }
                                    else
                                    {
                                        skipStudy = EmbeddedBlob.ReadInt32(1520) != 0;
                                    }
                                }
                                else
                                {
                                    skipStudy = EmbeddedBlob.ReadInt32(1524) != 0;
                                }
                            }
                            else
                            {
                                skipStudy = EmbeddedBlob.ReadInt32(1528) != 0;
                            }
                        }
                        else
                        {
                            skipStudy = EmbeddedBlob.ReadInt32(1532) != 0;
                        }

                        if (!skipStudy)
                        {
                            // The key and UID come from named columns of the study row. The key
                            // fills study, and the UID is used for the series query, the archive
                            // call and the final update.
                            studyKey = studiesSet.Tables[0].Rows[row][EmbeddedStrings.ReadInternedString(7036)].ToString();
                            studyUid = studiesSet.Tables[0].Rows[row][EmbeddedStrings.ReadInternedString(7053)].ToString();
                            // A failed fill marks the study skipped and logs the UID, with an
                            // extra note when partialMatch reports a partial match. A dialog is
                            // then shown through DialogPresenter, and the loop moves to the next
                            // row.
                            if (!momentumTools.FillPatientStudyData(ref study, studyKey, out partialMatch, EmbeddedBlob.ReadInt32(1544) != 0))
                            {
                                skipStudy = true;
                                logMessage = string.Concat(logPrefix, EmbeddedStrings.ReadInternedString(7070), studyUid);
                                if (partialMatch)
                                {
                                    logMessage = logMessage + EmbeddedStrings.ReadInternedString(7141);
                                }
                                WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(1599),
                                    MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(1560) != 0, ErrorHolder.LastError);
                                DialogPresenter.Show(this, EmbeddedBlob.ReadInt32(1564) != 0, EmbeddedBlob.ReadInt32(1568) != 0,
                                    EmbeddedBlob.ReadInt32(1572) != 0, LogHolder.Log);
                            }
                        }

                        // all series of the study must have been quiet long enough
                        if (!skipStudy)
                        {
                            // The UID is escaped with MySqlHelper.EscapeString before being placed
                            // between the two query fragments.
                            string seriesQuery = string.Concat(EmbeddedStrings.ReadInternedString(7222), MySqlHelper.EscapeString(studyUid), EmbeddedStrings.ReadInternedString(7362));
                            // Clear empties the rows of the previous study's series while keeping
                            // the table, so Fill loads only this study's series into Tables[0].
                            seriesSet.Clear();
                            try
                            {
                                using (MySqlDataAdapter adapter = new MySqlDataAdapter(seriesQuery, dbConn))
                                {
                                    seriesCount = adapter.Fill(seriesSet);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed series query skips only this study. ok is left
                                // unchanged, so the pass continues with the next row.
                                skipStudy = true;
                                logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(6930), seriesQuery,
                                    EmbeddedStrings.ReadInternedString(270), ex.Message);
                                WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(1599),
                                    MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(1616) != 0, ErrorHolder.LastError);
                            }

                            if (!skipStudy)
                            {
                                if (seriesCount > 0)
                                {
                                    // The loop stops at the first series that sets skipStudy. One
                                    // series that is too new, or whose date or time cannot be
                                    // parsed, is enough to hold back the whole study.
                                    for (int seriesRow = 0; seriesRow < seriesSet.Tables[0].Rows.Count && !skipStudy; seriesRow++)
                                    {
                                        seriesId = seriesSet.Tables[0].Rows[seriesRow][EmbeddedStrings.ReadInternedString(7409)].ToString();
                                        rawValue = seriesSet.Tables[0].Rows[seriesRow][EmbeddedStrings.ReadInternedString(6985)].ToString();
                                        // The series date uses the same column name and the same
                                        // rebuild-and-parse rules as the study date, with its own
                                        // stored lengths and offsets.
                                        if (rawValue.Length == EmbeddedBlob.ReadInt32(1636))
                                        {
                                            datePart = string.Concat(
                                                rawValue.Substring(EmbeddedBlob.ReadInt32(1648), EmbeddedBlob.ReadInt32(1652)),
                                                EmbeddedStrings.ReadInternedString(7006),
                                                rawValue.Substring(EmbeddedBlob.ReadInt32(1664), EmbeddedBlob.ReadInt32(1668)),
                                                EmbeddedStrings.ReadInternedString(7006),
                                                rawValue.Substring(EmbeddedBlob.ReadInt32(1680), EmbeddedBlob.ReadInt32(1684)));
                                        }
                                        else
                                        {
                                            datePart = string.Empty;
                                        }

                                        if (datePart.Length > EmbeddedBlob.ReadInt32(1688) && DateTime.TryParse(datePart, out parsedDate))
                                        {
                                            if (parsedDate <= DateTime.Today)
                                            {
                                                rawValue = seriesSet.Tables[0].Rows[seriesRow][EmbeddedStrings.ReadInternedString(7009)].ToString();
                                                if (rawValue.Length == EmbeddedBlob.ReadInt32(1696))
                                                {
                                                    timePart = string.Concat(
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1708), EmbeddedBlob.ReadInt32(1712)),
                                                        EmbeddedStrings.ReadInternedString(7030),
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1724), EmbeddedBlob.ReadInt32(1728)),
                                                        EmbeddedStrings.ReadInternedString(7030),
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1740), EmbeddedBlob.ReadInt32(1744)));
                                                }
                                                else if (rawValue.Length == EmbeddedBlob.ReadInt32(1748))
                                                {
                                                    timePart = string.Concat(
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1760), EmbeddedBlob.ReadInt32(1764)),
                                                        EmbeddedStrings.ReadInternedString(7030),
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1776), EmbeddedBlob.ReadInt32(1780)),
                                                        EmbeddedStrings.ReadInternedString(7030),
                                                        rawValue.Substring(EmbeddedBlob.ReadInt32(1792), EmbeddedBlob.ReadInt32(1796)));
                                                }
                                                else
                                                {
                                                    timePart = string.Empty;
                                                }

                                                // The combined series date and time is trimmed
                                                // before parsing. This matters when timePart is
                                                // empty and the string would otherwise end in the
                                                // separator.
                                                if (DateTime.TryParse(string.Concat(datePart, EmbeddedStrings.ReadInternedString(7033), timePart).Trim(), out studyTime))
                                                {
                                                    // now is captured once, so the time written to the
                                                    // log is the same one used in the comparison.
                                                    DateTime now = DateTime.Now;
                                                    elapsed = now - studyTime;
                                                    if (elapsed.TotalSeconds >= TimeoutSeconds)
                                                    {
                                                        skipStudy = EmbeddedBlob.ReadInt32(1800) != 0;
                                                    }
                                                    else
                                                    {
                                                        skipStudy = EmbeddedBlob.ReadInt32(1804) != 0;
                                                        if (IsSchedulerRunning)
                                                        {
                                                            // When the scheduler is running, the log names the
                                                            // series ID, the current time and the parsed series
                                                            // time, for the branch where the series is newer
                                                            // than TimeoutSeconds.
                                                            logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7426), seriesId,
                                                                EmbeddedStrings.ReadInternedString(7447), now.ToString(),
                                                                EmbeddedStrings.ReadInternedString(7498), studyTime.ToString(),
                                                                EmbeddedStrings.ReadInternedString(7533));
                                                            WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                                                MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(1856) != 0, ErrorHolder.LastError);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // An unparseable series time logs the rebuilt date,
                                                    // the rebuilt time and the raw time column, so the
                                                    // original value can be compared with what was
                                                    // parsed.
                                                    skipStudy = EmbeddedBlob.ReadInt32(1860) != 0;
                                                    if (IsSchedulerRunning)
                                                    {
                                                        logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7536), datePart,
                                                            EmbeddedStrings.ReadInternedString(7033), timePart,
                                                            EmbeddedStrings.ReadInternedString(551), rawValue,
                                                            EmbeddedStrings.ReadInternedString(556));
                                                        WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                                            MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(1912) != 0, ErrorHolder.LastError);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                skipStudy = EmbeddedBlob.ReadInt32(1916) != 0;
                                            }
                                        }
                                        else
                                        {
                                            // A series date that is missing, mis-sized or
                                            // unparseable logs the rebuilt date together with the
                                            // raw date column.
                                            skipStudy = EmbeddedBlob.ReadInt32(1920) != 0;
                                            if (IsSchedulerRunning)
                                            {
                                                logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7593), datePart,
                                                    EmbeddedStrings.ReadInternedString(551), rawValue,
                                                    EmbeddedStrings.ReadInternedString(556));
                                                WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                                    MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(1964) != 0, ErrorHolder.LastError);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A study whose series query returns no rows takes a stored
                                    // skip flag. That case is logged only while the scheduler is
                                    // running.
                                    skipStudy = EmbeddedBlob.ReadInt32(1976) != 0;
                                    if (IsSchedulerRunning)
                                    {
                                        logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7650));
                                        WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                            MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(1988) != 0, ErrorHolder.LastError);
                                    }
                                }
                            }
                        }

                        if (!skipStudy)
                        {
                            try
                            {
                                // The study is archived into PathToArchive in Archive mode. The
                                // remaining arguments come from SingletonHolder079 and stored
                                // values.
                                seriesResult = momentumTools.ProcessDICOMSeries(studyUid, ImageProcessMode.Archive, PathToArchive,
                                    SingletonHolder079.Get(), EmbeddedBlob.ReadInt32(1996) != 0, EmbeddedBlob.ReadInt32(2000) != 0,
                                    EmbeddedBlob.ReadInt32(2004));
                            }
                            catch (Exception ex)
                            {
                                // On an exception only Success is cleared. StudyPath and RetStr
                                // keep whatever the last successful assignment left, and they
                                // appear in the failure log below.
                                seriesResult.Success = false;
                                logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7735), ex.Message);
                                WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                    MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(2020) != 0, ex);
                            }

                            // The failure detail is chosen in order: Globals.strLastErrorMessage
                            // if it is set, otherwise the result's RetStr, otherwise a fixed text.
                            if (!seriesResult.Success)
                            {
                                logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7796), studyUid,
                                    EmbeddedStrings.ReadInternedString(7845), seriesResult.StudyPath,
                                    EmbeddedStrings.ReadInternedString(7870), PathToArchive,
                                    EmbeddedStrings.ReadInternedString(270), Globals.strLastErrorTitle,
                                    EmbeddedStrings.ReadInternedString(270));
                                if (string.IsNullOrEmpty(Globals.strLastErrorMessage))
                                {
                                    if (!string.IsNullOrEmpty(seriesResult.RetStr))
                                    {
                                        logMessage = logMessage + seriesResult.RetStr;
                                    }
                                    else
                                    {
                                        logMessage = logMessage + EmbeddedStrings.ReadInternedString(7891);
                                    }
                                }
                                else
                                {
                                    logMessage = logMessage + Globals.strLastErrorMessage;
                                }
                                WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                    MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(2080) != 0, ErrorHolder.LastError);
                            }
                            else
                            {
                                // Success is logged with the UID, the produced study path and the
                                // archive folder before the study is marked in the database.
                                logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(7922), studyUid,
                                    EmbeddedStrings.ReadInternedString(7955), seriesResult.StudyPath,
                                    EmbeddedStrings.ReadInternedString(7984), PathToArchive);
                                WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(8005),
                                    MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(2128) != 0, ErrorHolder.LastError);

                                // mark the study as handled
                                try
                                {
                                    if (IsSchedulerRunning)
                                    {
                                        logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(8036));
                                        WriteLog(LogLevel.Info, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                            MomentumServiceEventType.FunctionCalled, EmbeddedBlob.ReadInt32(2140) != 0, ErrorHolder.LastError);
                                    }
                                    // query is overwritten here with the update text, so the error
                                    // log below shows this statement and not the study query. The
                                    // UID is escaped in the same way as in the series query.
                                    query = EmbeddedStrings.ReadInternedString(8119) + MySqlHelper.EscapeString(studyUid);
                                    using (MySqlCommand command = new MySqlCommand(query, dbConn))
                                    {
                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed update clears ok. That stops the loop, so no
                                    // further studies are archived until the next call.
                                    ok = false;
                                    logMessage = string.Concat(logPrefix, study.ToString(), EmbeddedStrings.ReadInternedString(8216), query,
                                        EmbeddedStrings.ReadInternedString(270), ex.Message);
                                    WriteLog(LogLevel.Error, logMessage, logMessage, EmbeddedStrings.ReadInternedString(3945),
                                        MomentumServiceEventType.GeneralError, EmbeddedBlob.ReadInt32(2184) != 0, ex);
                                }
                            }
                        }
                    }
                }
            }

            // Trace mode is switched off and ApplyConfiguration is called only after a pass that
            // got past the early returns. A stop request or a missing connection leaves trace mode
            // on for the next run.
            if (IsTraceEnabled)
            {
                IsTraceEnabled = false;
                ApplyConfiguration();
            }
        }

    }
}
