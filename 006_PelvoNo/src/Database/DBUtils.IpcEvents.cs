/*
 * Stores a batch of IPC log lines as database rows, one insert per line, and only when this
 * instance is the IPC host. Short batches are first padded with filler lines that carry the
 * current Central time. Next, the first line whose leading date and time parse becomes the
 * fallback timestamp. Each line is then classified by keyword, its time and detail text are cut
 * out, and a parameterised insert is built for either MySQL or SQL Server. The entry id moves
 * forward by a fixed step after each insert. The connection is opened through EnsureOpen and
 * closed in a finally block only when the flag it sets calls for it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using MomentumIPC;
using MySql.Data.MySqlClient;
using Support;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// The caller's list is changed in place: filler lines are inserted into ipcMessages
        /// itself, so the caller sees them afterwards. hasTimestamps chooses both the filler text
        /// and which of two insert statements is run.
        /// </summary>
        private void SaveIpcEvents(List<string> ipcMessages, bool hasTimestamps = false)
        {
            // Instances that are not the IPC host return here, before the list or the database is
            // touched.
            if (!IsHostIPC)
            {
                return;
            }

            // The filler text depends on hasTimestamps, the same flag that later picks the SQL
            // statement.
            string fillerEvent;
            if (hasTimestamps)
            {
                fillerEvent = StringResources.ReadString(51564);
            }
            else
            {
                fillerEvent = StringResources.ReadString(51647);
            }

            int entryIdAvailable;

            // Padding happens only when the list is below a threshold. Each filler line is the
            // current Central time formatted as a string, then a separator string, then the filler
            // text, so it starts with a timestamp like the other lines.
            if (ipcMessages.Count < EmbeddedData.ReadInt32(17228))
            {
                // The limit is computed once from the count before any insertion, so the lines
                // inserted inside the loop do not extend it.
                for (int i = EmbeddedData.ReadInt32(17236), limit = EmbeddedData.ReadInt32(17232) - ipcMessages.Count;
                    i < limit;
                    i += EmbeddedData.ReadInt32(17244))
                {
                    DateTime fillerTime = TimeUtilities.GetCurrentTimeInCentral();
                    // Every filler goes to the same index, so each new filler pushes the earlier
                    // ones one place further down the list.
                    ipcMessages.Insert(EmbeddedData.ReadInt32(17240), string.Concat(fillerTime.ToString(StringResources.ReadString(51728)), StringResources.ReadString(688), fillerEvent));
                }
            }
            // The starting entry id is a fixed value, not read from the table.
            entryIdAvailable = EmbeddedData.ReadInt32(17248);
            DateTime lastMomentumActiveCentral = DateTime.MinValue;
            // If no line parses, lastMomentumActiveCentral stays at MinValue, which the main loop
            // treats as having no fallback and uses the current Central time instead.
            for (int i = EmbeddedData.ReadInt32(17252); i < ipcMessages.Count; i += EmbeddedData.ReadInt32(17272))
            {
                // find the first message with a readable timestamp,
                // it is used for the messages whose own timestamp can't be read
                string message = ipcMessages[i];
                // The separator strings in the log text are replaced with the current culture's
                // date and time separators, because DateTime.TryParse reads with the current
                // culture. A line shorter than the fixed substring range makes Substring throw,
                // which ends the whole call before any insert.
                string datePart = message.Substring(EmbeddedData.ReadInt32(17256), EmbeddedData.ReadInt32(17260)).Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                string timePart = message.Substring(EmbeddedData.ReadInt32(17264), EmbeddedData.ReadInt32(17268)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                DateTime centralTime = DateTime.MinValue;
                if (DateTime.TryParse(string.Concat(datePart, StringResources.ReadString(688), timePart), out centralTime))
                {
                    lastMomentumActiveCentral = centralTime;
                    break;
                }
            }

            DBHelper connection = dbHelper;
            // dbHelperClose starts from a stored value and is passed by ref to EnsureOpen, which
            // may change it; the finally block reads it to decide whether this method disconnects.
            bool dbHelperClose = EmbeddedData.ReadInt32(17276) != 0;
            try
            {
                EnsureOpen(connection, ref dbHelperClose);
                // Each line becomes exactly one row. No transaction appears here, so if
                // ExecuteNonQuery throws, earlier rows stay written, the remaining lines are
                // skipped, and the finally block still runs.
                foreach (var ipcMessage in ipcMessages)
                {
                    string messUpper = ipcMessage.ToUpper();

                    DateTime finalTime = DateTime.MinValue;

                    IPCEventType eventType = IPCEventType.Unknown;
                    MomentumServiceEventType momentumEventType = MomentumServiceEventType.Unknown;

                    string parsedMessage = string.Empty;
                    string eventDetails = string.Empty;
                    string originalMessage = string.Empty;

                    string messageDate = ipcMessage.Substring(EmbeddedData.ReadInt32(17288), EmbeddedData.ReadInt32(17292)).Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                    string messageTime = ipcMessage.Substring(EmbeddedData.ReadInt32(17296), EmbeddedData.ReadInt32(17300)).Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

                    // The order of these checks matters. The first two keywords are matched
                    // against the upper-cased text and the third against the original case, and
                    // the first match wins.
                    if (messUpper.Contains(StringResources.ReadString(51475)))
                    {
                        eventType = IPCEventType.EventEndApplication;
                    }
                    else if (messUpper.Contains(StringResources.ReadString(51488)))
                    {
                        eventType = IPCEventType.EventStartApplication;
                    }
                    else if (ipcMessage.Contains(StringResources.ReadString(51775)))
                    {
                        eventType = IPCEventType.EventStopGuardianCommand;
                    }
                    else
                    {
                        eventType = IPCEventType.Unknown;
                    }

                    // eventDetails is taken with SafeSubstring from a fixed offset, using
                    // MaxLogBufferMsgLong as the length argument, and then trimmed.
                    eventDetails = MomentumTools.SafeSubstring(ipcMessage, EmbeddedData.ReadInt32(17320), MomentumTools.MaxLogBufferMsgLong).Trim();

                    // A line whose timestamp does not parse becomes a skipped-events record. It
                    // takes the last good time, or the current Central time if there was none, and
                    // is marked MomentumNotRunning. Its keyword classification from above is
                    // overwritten.
                    if (!DateTime.TryParse(string.Concat(messageDate, StringResources.ReadString(688), messageTime), out finalTime))
                    {
                        if (lastMomentumActiveCentral != DateTime.MinValue)
                        {
                            finalTime = lastMomentumActiveCentral;
                        }
                        else
                        {
                            finalTime = TimeUtilities.GetCurrentTimeInCentral();
                        }

                        momentumEventType = MomentumServiceEventType.MomentumNotRunning;
                        eventType = IPCEventType.EventSkippedEvents;

                        // A fixed slice of the line is compared with a marker string. On a match,
                        // a fixed message is stored; otherwise the message is a prefix plus the
                        // trimmed text from a fixed offset.
                        if (MomentumTools.SafeSubstring(ipcMessage, EmbeddedData.ReadInt32(17332), EmbeddedData.ReadInt32(17336)) == StringResources.ReadString(51822))
                        {
                            parsedMessage = StringResources.ReadString(51829);
                        }
                        else
                        {
                            parsedMessage = string.Concat(StringResources.ReadString(51876), MomentumTools.SafeSubstring(ipcMessage, EmbeddedData.ReadInt32(17340), MomentumTools.MaxLogBufferMsgShort).Trim());
                        }

                        originalMessage = string.Empty;
                    }
                    else
                    {
                        // A parsed time becomes the fallback for any later unreadable line.
                        // Fallbacks therefore follow the most recent good line, not only the first
                        // one found by the scan.
                        lastMomentumActiveCentral = finalTime;

                        // parsedMessage is cut at the first separator if that separator lies past
                        // a minimum index. Failing that, it is cut at the second separator, and
                        // failing that it is a short slice taken with MaxLogBufferMsgShort.
                        int firstSeparator = eventDetails.IndexOf(StringResources.ReadString(677));

                        if (firstSeparator > EmbeddedData.ReadInt32(17344))
                        {
                            parsedMessage = eventDetails.Substring(EmbeddedData.ReadInt32(17348), firstSeparator).Trim();
                        }
                        else
                        {
                            int secondSeparator = eventDetails.IndexOf(StringResources.ReadString(688));

                            if (secondSeparator > EmbeddedData.ReadInt32(17352))
                            {
                                parsedMessage = eventDetails.Substring(EmbeddedData.ReadInt32(17356), secondSeparator).Trim();
                            }
                            else
                            {
                                parsedMessage = MomentumTools.SafeSubstring(eventDetails, EmbeddedData.ReadInt32(17360), MomentumTools.MaxLogBufferMsgShort).Trim();
                            }
                        }

                        // originalMessage is filled only when its marker is found past the
                        // threshold. Otherwise it keeps the empty string set at the top of the
                        // loop.
                        int originIndex = eventDetails.IndexOf(StringResources.ReadString(1722));

                        if (originIndex > EmbeddedData.ReadInt32(17364))
                        {
                            originalMessage = MomentumTools.SafeSubstring(eventDetails, originIndex + EmbeddedData.ReadInt32(17368), MomentumTools.MaxLogBufferMsgLong);
                        }

                        // The first map entry whose key occurs in the line sets the service event
                        // type; with no match it stays Unknown. The map's enumeration order
                        // decides which entry wins when several keys occur.
                        foreach (var instructPair in MomentumIPC.IPCGlobals.MomentumServiceDescToEventMap)
                        {
                            if (ipcMessage.Contains(instructPair.Key))
                            {
                                momentumEventType = instructPair.Value;
                                break;
                            }
                        }
                    }

                    string echoSql;
                    if (hasTimestamps)
                    {
                        echoSql = StringResources.ReadString(54026);
                    }
                    else
                    {
                        echoSql = StringResources.ReadString(54454);
                    }

                    // Every database type other than MySQL takes the SQL Server branch, and the
                    // command is cast to that provider's class.
                    DbCommand insertCommand = dbHelper.CreateCommand(echoSql);
                    if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                    {
                        // Both branches bind the same seven named values. Enums are stored as
                        // their integer values through Convert.ToInt32.
                        MySqlCommand insertSqlCommand = (MySqlCommand)insertCommand;
                        var msqEchoPool1 = insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52713), entryIdAvailable);
                        var msqEchoPool2 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52732),
                            finalTime);
                        var msqEchoPool3 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52753),
                            Convert.ToInt32(eventType));
                        var msqEchoPool4 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(54872),
                            Convert.ToInt32(momentumEventType));
                        var msqEchoPool5 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52805),
                            parsedMessage);
                        var msqEchoPool6 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52832),
                            eventDetails);
                        var msqEchoPool7 =
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52857),
                            originalMessage);
                    }
                    else
                    {
                        System.Data.SqlClient.SqlCommand insertSqlCommand =
                            (System.Data.SqlClient.SqlCommand)insertCommand;
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52713), entryIdAvailable);
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52732),
                            finalTime);
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52753), Convert.ToInt32(eventType));
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(54872),
                            Convert.ToInt32(momentumEventType));
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52805), parsedMessage);
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52832), eventDetails);
                        insertSqlCommand.Parameters.AddWithValue(StringResources.ReadString(52857), originalMessage);
                    }

                    var results = insertCommand.ExecuteNonQuery();

                    // that's another event inserted successfully!
                    entryIdAvailable += EmbeddedData.ReadInt32(17376);
                }
            }
            finally
            {
                // The value EnsureOpen left in the flag decides whether Disconnect runs, and this
                // check also applies while an exception is propagating.
                if (dbHelperClose == true)
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
