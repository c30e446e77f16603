/*
 * Reads the MySQL or MariaDB server log from its end and turns raw log lines into timestamped,
 * typed events. ReverseReadMySqlLogFile finds the log file, walks it newest line first and gathers
 * lines newer than a time the caller gives, keeping a capped list of all lines and a separate
 * capped list of error and warning lines. ParseMySqlLogLines converts a list of lines into (time,
 * event type, message) tuples, reading date and time from fixed columns. In both methods the two
 * version flags choose the format: the timestamp layout, and for the reader also the log file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using DICOMSharp;
using Dicom;
using MomentumIPC;
using PelvoNo.Logging;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /*****************
          EventLog FUNCTIONS
        ******************/

        public bool ReverseReadMySqlLogFile(ref String strMySqlLogFile, bool bIsMySql56OrLater, bool bIsMariaDb10pt2OrLater, DateTime dtMostRecentLineInBuffer, out List<string> recentLogLines, out List<string> recentErrorLogLines, PelvoNo.Database.DBUtils.DbLogStopPoint stopPoint = DBUtils.DbLogStopPoint.None)
        {
            // Returns false only when no server install is found or an exception is caught;
            // finding no log file still returns true with empty lists. The ref path is written
            // back so later calls can reuse the resolved file name.
            bool bSuccess = true;
            recentLogLines = new List<string>();
            recentErrorLogLines = new List<string>();

            try
            {
                String strThisLogFile = strMySqlLogFile;
                if (String.IsNullOrEmpty(strThisLogFile) || !File.Exists(strThisLogFile))
                {
                    // Check if Mysql is even installed before trying to get the log
                    string mySqlPath = PelvoNo.Database.DBUtils.GetMySqlInstallPath();
                    if (string.IsNullOrEmpty(mySqlPath) && string.IsNullOrEmpty(PelvoNo.Database.DBUtils.GetMariaDBInstallPath()))
                    {
                        return false;
                    }

                    // The resolved name replaces the caller's path only when non-empty, so a
                    // failed lookup leaves the caller's value as it was.
                    strThisLogFile = GetDbLogFilename(bIsMySql56OrLater, bIsMariaDb10pt2OrLater);
                    if(!string.IsNullOrEmpty(strThisLogFile))
                        strMySqlLogFile = strThisLogFile;
                }

                if (!String.IsNullOrEmpty(strThisLogFile) && File.Exists(strThisLogFile))
                {
                    // Reverse has to buffer the whole file before yielding its last line first, so
                    // memory grows with log size even though reading stops early.
                    IEnumerator<string> enumMysqlLog = File.ReadLines(strThisLogFile).Reverse().GetEnumerator();
                    String lastLine;
                    DateTime lastEntryDate = DateTime.MinValue;
                    // The body runs once before the first MoveNext; that pass reads Current before
                    // the enumerator has moved and treats a null as an empty line.
                    do
                    {
                        String strThisLogLine = String.Empty;
                        if (enumMysqlLog.Current != null)
                            lastLine = enumMysqlLog.Current;
                        else
                            lastLine = String.Empty;

                        if (!String.IsNullOrEmpty(lastLine))
                        {
                            // A line with no readable timestamp, such as a continuation of a
                            // multi-line entry, takes the date of the last dated line seen, which
                            // is the next newer entry in the file. Undated lines met before any
                            // dated one stay empty.
                            DateTime dtNow = ParseDateTimeFromMySqlLogEntry(lastLine, bIsMySql56OrLater, bIsMariaDb10pt2OrLater);
                            if (dtNow == DateTime.MinValue)
                                dtNow = lastEntryDate;

                            if (dtNow != DateTime.MinValue)
                            {
                                // Walking backwards, the first line at or before the buffered time
                                // means everything older is already held, so reading stops.
                                // Example: buffer time 10:00 and lines at 10:05, 10:03 and 09:59
                                // collect the first two and stop at 09:59.
                                if (dtNow <= dtMostRecentLineInBuffer)
                                {
                                    break;
                                }

                                strThisLogLine = lastLine;
                            }
                            lastEntryDate = dtNow;
                        }
                        else
                            strThisLogLine = String.Empty;


                        // FirstMatch ends the read at the first line that resolved to empty,
                        // recording an empty marker; the Current check keeps the initial
                        // pre-MoveNext pass from stopping it.
                        if (stopPoint == DBUtils.DbLogStopPoint.FirstMatch && enumMysqlLog.Current != null)
                        {
                            if (String.IsNullOrEmpty(strThisLogLine))
                            {
                                recentLogLines.Add(string.Empty);
                                break;
                            }
                        }

                        // Immediate returns just the newest non-empty line that is newer than the
                        // buffered time.
                        if (stopPoint == DBUtils.DbLogStopPoint.Immediate && !String.IsNullOrEmpty(strThisLogLine))
                        {
                            recentLogLines.Add(strThisLogLine);
                            break;
                        }

                        // Lines are added newest first, so recentLogLines ends up in reverse file
                        // order.
                        if (recentLogLines.Count < MaxRecentEverythingLogLines)
                            recentLogLines.Add(strThisLogLine);

                        bool bIsError = false;

                        // Matching is case-insensitive, and warnings are counted in the error list
                        // too.
                        string UCstrThisLogLine = strThisLogLine.ToUpper();
                        if (UCstrThisLogLine.Contains("[ERROR]"))
                        {
                            bIsError = true;
                        }
                        else if (UCstrThisLogLine.Contains("[WARNING]"))
                        {
                            bIsError = true;
                        }

                        if (bIsError)
                        {
                            if (recentErrorLogLines.Count < MaxRecentErrorLogLines)
                                recentErrorLogLines.Add(strThisLogLine);
                        }

                        // Reading continues past the general cap while error slots remain, so
                        // older errors can still be found; it stops only when both lists are full.
                        if (recentLogLines.Count >= MaxRecentEverythingLogLines)
                        {
                            if (recentErrorLogLines.Count >= MaxRecentErrorLogLines)
                                break;
                        }


                    } while (enumMysqlLog.MoveNext());
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file, yields false with whatever lines were
                // gathered so far left in the out lists.
                bSuccess = false;
                string strMessage = String.Format("{0}{1}", "ReadMysqlErrorLog - ", StringHelpers.GetExceptionDetailsString(ex));
                Log.Error(LogLevel.Error, strMessage, strMessage);
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds one tuple per dated line and per start or stop line, folding short continuation
        /// lines into the entry before them. Any exception inside a line, for instance a Substring
        /// past the end of a line too short for the column layout, is swallowed and that line is
        /// dropped without becoming the previous line.
        /// </summary>
        public static void ParseMySqlLogLines(List<string> logLines, bool bIsMySql56OrLater, bool bIsMariaDb10pt2OrLater, out List<Tuple<DateTime, IPCEventType, string>> parsedLines)
        {
            parsedLines = new List<Tuple<DateTime, IPCEventType, string>>();
            string prevLine = String.Empty;

            // These three values carry the last accepted line into the next pass so continuation
            // lines can be merged into it.
            DateTime prevLineTime = DateTime.MinValue;
            string prevLineCompileData = String.Empty;
            foreach (var curLine in logLines)
            {
                if (String.IsNullOrEmpty(curLine) || String.IsNullOrWhiteSpace(curLine))
                    continue;

                IPCEventType myEventType = IPCEventType.DBEvent;

                try
                {
                    // Lines shorter than the minimum length are treated as continuations: their
                    // text is appended after a CRLF to the running message, and the last tuple is
                    // rebuilt with the previous line's time.
                    if (curLine.Length < (int)(MySqlLogFileLineConsts.MinLineLength))
                    {
                        prevLineCompileData += "\r\n" + curLine;
                        // The type comes from the previous full line, which a continuation never
                        // replaces, so several continuation lines in a row all keep the header's
                        // type while the message keeps growing.
                        String strThisEventLogLine = prevLine.ToUpper();

                        if (strThisEventLogLine.Contains("[ERROR]"))
                        {
                            myEventType = IPCEventType.Error;
                        }
                        else if (strThisEventLogLine.Contains("[WARNING]"))
                        {
                            myEventType = IPCEventType.Warning;
                        }
                        else
                        {
                            myEventType = IPCEventType.DBEvent;
                        }

                        // With nothing parsed yet, the index is -1, so the assignment throws and the
                        // line is dropped.
                        parsedLines[parsedLines.Count - 1] = new Tuple<DateTime, IPCEventType, string>(prevLineTime, myEventType, prevLineCompileData);
                        continue;
                    }

                    String UCcurLine = curLine.ToUpper();
                    DateTime curLineTime = DateTime.MinValue;
                    String curLineMessage = String.Empty;

                    String date = String.Empty;
                    String time = String.Empty;
                    String localTime = String.Empty;


                    // Start and stop lines are recognised by a fixed-position marker, "-mysql-" or
                    // "--- ", rather than by a timestamp; they keep the whole line as their
                    // message.
                    if (curLine.Length > (int)(MySqlLogFileLineConsts.StartEventMinLineLength)
                        && curLine.Substring((int)(MySqlLogFileLineConsts.StartEventStartChar), (int)(MySqlLogFileLineConsts.StartEventLength)) == string.Format("{0}mysql{0}", "-")) //Look for StartEvent
                    {
                        myEventType = IPCEventType.StartEvent;
                        curLineMessage = curLine;
                    }
                    else if (curLine.Length > (int)(MySqlLogFileLineConsts.StopEventMinLineLength)
                        && curLine.Substring((int)(MySqlLogFileLineConsts.StopEventStartChar), (int)(MySqlLogFileLineConsts.StopEventLength)) == string.Format("{0}{0}{0} ", "-")) //Look for StopEvent
                    {
                        myEventType = IPCEventType.StopEvent;
                        curLineMessage = curLine;
                    }
                    else
                    {
                        String year;
                        String month;
                        String day;

                        // Newer servers use one column layout for the date; older ones use
                        // another, whose year is run through OldMySqlLogYearFormat.
                        if (bIsMySql56OrLater || bIsMariaDb10pt2OrLater)
                        {
                            year = curLine.Substring((int)(MySqlLogFileLineConsts.YearStartChar), (int)(MySqlLogFileLineConsts.YearLength));
                            month = curLine.Substring((int)(MySqlLogFileLineConsts.MonthStartChar), (int)(MySqlLogFileLineConsts.MonthLength));
                            day = curLine.Substring((int)(MySqlLogFileLineConsts.DayStartChar), (int)(MySqlLogFileLineConsts.DayLength));
                            time = curLine.Substring((int)(MySqlLogFileLineConsts.TimeStartChar), (int)(MySqlLogFileLineConsts.TimeLength));
                        }
                        else
                        {
                            year = String.Format(OldMySqlLogYearFormat, curLine.Substring((int)(MySqlLogFileLineConsts.OldYearStartChar), (int)(MySqlLogFileLineConsts.OldYearLength)));
                            month = curLine.Substring((int)(MySqlLogFileLineConsts.OldMonthStartChar), (int)(MySqlLogFileLineConsts.OldMonthLength));
                            day = curLine.Substring((int)(MySqlLogFileLineConsts.OldDayStartChar), (int)(MySqlLogFileLineConsts.OldDayLength));
                            time = curLine.Substring((int)(MySqlLogFileLineConsts.OldTimeStartChar), (int)(MySqlLogFileLineConsts.OldTimeLength));
                        }

                        // The parts are rejoined with the current culture's separators so the
                        // later TryParse, which uses the current culture, can read them.
                        date = year + CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator + month + CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator + day;
                        localTime = time.Replace(MySqlLogTimeSeparator, CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

                        int messageStart;
                        // The tags are compared against the upper-cased line, so a line holding
                        // more than one is classed by the first match in this order: warning, then
                        // error, then note, then code.
                        if (UCcurLine.Contains(MySqlLogWarningTag))
                        {
                            myEventType = IPCEventType.Warning;
                            messageStart = UCcurLine.IndexOf(MySqlLogWarningTag) + MySqlLogWarningTag.Length;
                        }
                        else if (UCcurLine.Contains(MySqlLogErrorTag))
                        {
                            myEventType = IPCEventType.Error;
                            messageStart = UCcurLine.IndexOf(MySqlLogErrorTag) + MySqlLogErrorTag.Length;
                        }
                        else if (UCcurLine.Contains(MySqlLogNoteTag))
                        {
                            myEventType = IPCEventType.DBEvent;
                            messageStart = UCcurLine.IndexOf(MySqlLogNoteTag) + MySqlLogNoteTag.Length;
                        }
                        else if (UCcurLine.Contains(MySqlLogCodeTag))
                        {
                            myEventType = IPCEventType.DBEvent;
                            // Unlike the other tags, the skip length here comes from CodeTagLength
                            // rather than the tag string's own length.
                            messageStart = UCcurLine.IndexOf(MySqlLogCodeTag) + (int)(MySqlLogFileLineConsts.CodeTagLength);
                        }
                        else
                        {
                            // With no tag, the message is taken from a fixed column, or from a
                            // fallback column when the line is shorter than that column.
                            myEventType = IPCEventType.DBEvent;
                            messageStart = (int)(MySqlLogFileLineConsts.LogMessageStartChar);
                            if (messageStart > curLine.Length)
                                messageStart = (int)(MySqlLogFileLineConsts.FallbackLogMessageStartChar);
                        }

                        curLineMessage = curLine.Substring(messageStart).Trim();
                    }

                    // Lines whose date and time do not parse are not added, except a start or stop
                    // line, which carries no date and takes the time of the line before it. They
                    // still become the previous line below, so continuations attach to them.
                    if (DateTime.TryParse(date + "\r\n" + localTime, out curLineTime))
                        parsedLines.Add(new Tuple<DateTime, IPCEventType, string>(curLineTime, myEventType, curLineMessage));
                    else if (myEventType == IPCEventType.StartEvent || myEventType == IPCEventType.StopEvent)
                    {
                        curLineTime = prevLineTime;
                        parsedLines.Add(new Tuple<DateTime, IPCEventType, string>(curLineTime, myEventType, curLineMessage));
                    }

                    // Updated even when the line was not added, so a continuation after an
                    // unparsed line still rebuilds the last tuple in the list.
                    prevLine = curLine;
                    prevLineTime = curLineTime;
                    prevLineCompileData = curLineMessage;
                }
                catch { }

            }


        }
    }
}
