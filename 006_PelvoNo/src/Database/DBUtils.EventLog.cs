/*
 * Writes a batch of text log lines into the event-log table, one row per line, over whichever
 * database the shared dbHelper is connected to. SaveEventLog first pads short batches with
 * synthetic info lines. It then scans for the first line whose timestamp parses, to use as a
 * fallback time. Each line is split into timestamp, event type, DICOM event type and message
 * parts, then inserted with a parameterized command whose class matches the database, all under a
 * lock on dbHelper.
 */
using MomentumIPC;
using MySql.Data.MySqlClient;
using Support;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Lines come in one of two fixed-column layouts. pInfoLogsOnly selects both the text of
        /// the padding lines and which insert statement is used. The padding step modifies the
        /// caller's list in place. When dbHelper reports no connection, the method returns before
        /// padding or writing anything.
        /// </summary>
        private void SaveEventLog(List<string> pLogEntryLines, bool pInfoLogsOnly = false)
        {
            if (!dbHelper.IsConnected)
                return;

            string lInfoEvent;

            // The info text only feeds the padding lines built below.
            if (pInfoLogsOnly)
                lInfoEvent = StringResources.ReadString(51564);
            else
                lInfoEvent = StringResources.ReadString(51647);

            DateTime lLogLine1Time;

            // Short batches get synthetic lines stamped with the current local time and joined to
            // the info text. Each one is inserted at the same fixed index, so every new one pushes
            // the earlier ones back.
            if (pLogEntryLines.Count < EmbeddedData.ReadInt32(16892))
            {
                int lMissingLines = EmbeddedData.ReadInt32(16896) - pLogEntryLines.Count;
                for (int i = EmbeddedData.ReadInt32(16900); i < lMissingLines; i += EmbeddedData.ReadInt32(16908))
                {
                    pLogEntryLines.Insert(EmbeddedData.ReadInt32(16904),
                                          DateTime.Now.ToString(StringResources.ReadString(51728)) +
                                          StringResources.ReadString(688) +
                                          lInfoEvent);
                }
            }

            // Row ids start from the same base on every call and advance once per line at the end
            // of the loop.
            int lEventId = EmbeddedData.ReadInt32(16912);

            lLogLine1Time = DateTime.MinValue;

            // The first line, from the start index at the embedded step, whose date and time parse
            // becomes lLogLine1Time. If none parses it stays MinValue, and unparsable lines later
            // fall back to DateTime.Now.
            for (int i = EmbeddedData.ReadInt32(16916); i < pLogEntryLines.Count; i += EmbeddedData.ReadInt32(16960))
            {
                string lEventLine = pLogEntryLines[i];

                String lLogLine1, lLogLine2;
                // A character at a fixed position tells the two line layouts apart; they differ in
                // where date and time sit and in which date separator they use. Indexing throws on
                // a line too short to reach that position, and Substring likewise throws if the
                // line ends before the slice.
                if (lEventLine[EmbeddedData.ReadInt32(16920)] == EmbeddedData.ReadInt32(16924))
                {
                    // The layout's own separators are swapped for the current culture's, because
                    // DateTime.TryParse reads with the current culture.
                    lLogLine1 = lEventLine.Substring(EmbeddedData.ReadInt32(16928), EmbeddedData.ReadInt32(16932)).Replace(StringResources.ReadString(2853), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                    lLogLine2 = lEventLine.Substring(EmbeddedData.ReadInt32(16936), EmbeddedData.ReadInt32(16940)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                }
                else
                {
                    lLogLine1 = lEventLine.Substring(EmbeddedData.ReadInt32(16944), EmbeddedData.ReadInt32(16948)).Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                    lLogLine2 = lEventLine.Substring(EmbeddedData.ReadInt32(16952), EmbeddedData.ReadInt32(16956)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                }

                DateTime lDTTime = DateTime.MinValue;
                if (DateTime.TryParse(lLogLine1 + StringResources.ReadString(688) + lLogLine2, out lDTTime))
                {
                    lLogLine1Time = lDTTime;
                    break;
                }
            }

            // Locking dbHelper keeps this batch's inserts from interleaving with other code that
            // locks the same object.
            lock (dbHelper)
            {
                foreach (string lEventLine in pLogEntryLines)
                {
                    // The upper-cased copy makes the keyword tests case-insensitive. The third
                    // test in the other layout uses the original line and so is case-sensitive.
                    string lUpperEventLine = lEventLine.ToUpper();
                    DateTime lDTEventTime = DateTime.MinValue;
                    IPCEventType lEventType = (IPCEventType)EmbeddedData.ReadInt32(16968);
                    DICOMEventType lDICOMEventType = (DICOMEventType)EmbeddedData.ReadInt32(16972);
                    string lLogMessage1S = string.Empty;
                    string lEventMessage = string.Empty;
                    string lLogMessage2S = string.Empty;

                    string lLogLine1, lLogLine2;
                    if (lEventLine[EmbeddedData.ReadInt32(16976)] == EmbeddedData.ReadInt32(16980))
                    {
                        lLogLine1 = lEventLine.Substring(EmbeddedData.ReadInt32(16984), EmbeddedData.ReadInt32(16988)).Replace(StringResources.ReadString(2853), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                        lLogLine2 = lEventLine.Substring(EmbeddedData.ReadInt32(16992), EmbeddedData.ReadInt32(16996)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                        // Keyword checks run in order and the first match sets the event type; a
                        // line with no match gets this layout's default type.
                        if (lUpperEventLine.Contains(StringResources.ReadString(51445)))
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17000);
                        }
                        else if (lUpperEventLine.Contains(StringResources.ReadString(51462)))
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17004);
                        }
                        else
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17008);
                        }

                        // The message is the rest of the line from a fixed offset, capped at
                        // MaxLogBufferMsgLong characters and trimmed.
                        lEventMessage = MomentumTools.SafeSubstring(lEventLine, EmbeddedData.ReadInt32(17012), MomentumTools.MaxLogBufferMsgLong).Trim();
                    }
                    else
                    {
                        lLogLine1 = lEventLine.Substring(EmbeddedData.ReadInt32(17016), EmbeddedData.ReadInt32(17020)).Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                        lLogLine2 = lEventLine.Substring(EmbeddedData.ReadInt32(17024), EmbeddedData.ReadInt32(17028)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                        if (lUpperEventLine.Contains(StringResources.ReadString(51475)))
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17032);
                        }
                        else if (lUpperEventLine.Contains(StringResources.ReadString(51488)))
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17036);
                        }
                        else if (lEventLine.Contains(StringResources.ReadString(51775)))
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17040);
                        }
                        else
                        {
                            lEventType = (IPCEventType)EmbeddedData.ReadInt32(17044);
                        }

                        lEventMessage = MomentumTools.SafeSubstring(lEventLine, EmbeddedData.ReadInt32(17048), MomentumTools.MaxLogBufferMsgLong).Trim();
                    }

                    // An unparsable timestamp inherits the last good time, from the pre-scan or an
                    // earlier line in this loop, or DateTime.Now if there is none. Such a line
                    // also gets a fixed DICOM type and a summary built straight from the raw line.
                    if (!DateTime.TryParse(lLogLine1 + StringResources.ReadString(688) + lLogLine2, out lDTEventTime))
                    {
                        if (lLogLine1Time != DateTime.MinValue)
                            lDTEventTime = lLogLine1Time;
                        else
                            lDTEventTime = DateTime.Now;

                        lDICOMEventType = (DICOMEventType)EmbeddedData.ReadInt32(17052);
                        // A specific text at a fixed slice selects a fixed summary. Otherwise the
                        // summary is a prefix plus the slice from a fixed offset, capped at
                        // MaxLogBufferMsgShort.
                        if (MomentumTools.SafeSubstring(lEventLine, EmbeddedData.ReadInt32(17056), EmbeddedData.ReadInt32(17060)) == StringResources.ReadString(51822))
                        {
                            lLogMessage1S = StringResources.ReadString(51829);
                        }
                        else
                        {
                            lLogMessage1S = string.Concat(StringResources.ReadString(51876), MomentumTools.SafeSubstring(lEventLine, EmbeddedData.ReadInt32(17064), MomentumTools.MaxLogBufferMsgShort).Trim());
                        }

                        lLogMessage2S = string.Empty;
                    }
                    else
                    {
                        // Remembering this time means later unparsable lines take the most recent
                        // good timestamp, not the first one found by the pre-scan.
                        lLogLine1Time = lDTEventTime;

                        // The short summary is cut at the first separator when it lies past a
                        // threshold. Failing that, it is cut at the first joiner string, and
                        // failing both it is the first MaxLogBufferMsgShort characters. Substring
                        // here takes the found position as a length counted from the start offset.
                        int lSeparatorPos = lEventMessage.IndexOf(StringResources.ReadString(677));
                        if (lSeparatorPos > EmbeddedData.ReadInt32(17068))
                        {
                            lLogMessage1S = lEventMessage.Substring(EmbeddedData.ReadInt32(17072), lSeparatorPos).Trim();
                        }
                        else
                        {
                            int lSpacePos = lEventMessage.IndexOf(StringResources.ReadString(688));
                            if (lSpacePos > EmbeddedData.ReadInt32(17076))
                            {
                                lLogMessage1S = lEventMessage.Substring(EmbeddedData.ReadInt32(17080), lSpacePos).Trim();
                            }
                            else
                            {
                                lLogMessage1S = MomentumTools.SafeSubstring(lEventMessage, EmbeddedData.ReadInt32(17084), MomentumTools.MaxLogBufferMsgShort).Trim();
                            }
                        }

                        // The second summary starts a fixed distance past a marker and is capped
                        // at MaxLogBufferMsgShort. If the marker is absent or not past the
                        // threshold, it stays empty.
                        int lMessagePos = lEventMessage.IndexOf(StringResources.ReadString(1722));
                        if (lMessagePos > EmbeddedData.ReadInt32(17088))
                        {
                            lLogMessage2S = MomentumTools.SafeSubstring(lEventMessage, lMessagePos + EmbeddedData.ReadInt32(17092), MomentumTools.MaxLogBufferMsgShort).Trim();
                        }

                        //Assign the description... if found, the iteration will break.
                        foreach (KeyValuePair<string, DICOMEventType> kvp in IPCGlobals.DICOMDescToEventMap)
                        {
                            // The first key found in the raw line wins, so with overlapping keys
                            // the result follows the map's enumeration order. With no match, the
                            // DICOM type keeps its initial value.
                            if (lEventLine.Contains(kvp.Key))
                            {
                                lDICOMEventType = kvp.Value;
                                break;
                            }
                        }
                    }

                    string lInsertQuery;

                    // Both insert statements receive the same seven parameters built below.
                    if (pInfoLogsOnly)
                    {
                        lInsertQuery = StringResources.ReadString(51891);
                    }
                    else
                    {
                        lInsertQuery = StringResources.ReadString(52307);
                    }

                    DbCommand lCmd = dbHelper.CreateCommand(lInsertQuery);
                    {
                        // The command from CreateCommand is cast to the provider class matching
                        // DatabaseType. Any value other than the checked one takes the SqlCommand
                        // path, and the cast throws if the command is of another class.
                        if ((int)dbHelper.DatabaseType == EmbeddedData.ReadInt32(17096))
                        {
                            MySqlCommand mySqlCmd;
                            mySqlCmd = (MySqlCommand) lCmd;
                            {
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52713), lEventId);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), lDTEventTime);
                                // Enum values are stored as their integer values.
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), Convert.ToInt32(lEventType));
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52774), Convert.ToInt32(lDICOMEventType));
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), lLogMessage1S);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), lEventMessage);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), lLogMessage2S);
                            }
                        }
                        else
                        {
                            SqlCommand mySqlCmd;
                            mySqlCmd = (SqlCommand) lCmd;
                            {
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52713), lEventId);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), lDTEventTime);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), Convert.ToInt32(lEventType));
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52774), Convert.ToInt32(lDICOMEventType));
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), lLogMessage1S);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), lEventMessage);
                                mySqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), lLogMessage2S);
                            }
                        }

                        // Each line makes one round trip. A failing insert throws out of the loop,
                        // so earlier rows of the batch stay written and later ones are never sent.
                        lCmd.ExecuteNonQuery();
                    }

                    // Every line, padding lines included, consumes one id step.
                    lEventId += EmbeddedData.ReadInt32(17100);
                }
            }
        }
    }
}
