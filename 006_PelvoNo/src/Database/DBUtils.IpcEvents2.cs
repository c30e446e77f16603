/*
 * Writes a batch of log lines as rows through a database command, but only when the process is the
 * IPC host. A short list is first padded with generated lines stamped with the current time. A
 * forward scan then finds a parsable timestamp to use as a fallback. Each line is classified into
 * an IPC event type and an HL7 service event type, split into description, message and detail
 * text, and inserted with a running counter, all while holding a lock on the shared database
 * helper. The clientTermination flag picks both the padding text and the query.
 */
using PelvoNo;
using MomentumGuardianLib;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Linq;
using System.Net.Mail;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Globalization;
using Renci.SshNet.Common;
using MomentumIPC;
using Support;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Padding inserts into logEntries itself, so the caller's list gains the generated lines.
        /// If a command throws, the lines after it are not saved, and the lock is released as the
        /// exception leaves the lock block.
        /// </summary>
        private void SaveIpcEvents2(List<string> logEntries, bool clientTermination = false)
        {
            if (!IsHostIPC)
                return;

            // The same flag later selects the query, so the padding text and the query follow the
            // same mode.
            string eventStr;
            if (clientTermination)
                eventStr = StringResources.ReadString(51564);
            else
                eventStr = StringResources.ReadString(51647);

            // Pad a short list with milestone entries stamped with the current time
            if (logEntries.Count < EmbeddedData.ReadInt32(17600))
            {
                // The loop runs no times when this count does not exceed the loop's start value.
                int missingEntries = EmbeddedData.ReadInt32(17604) - logEntries.Count;
                for (int padFill = EmbeddedData.ReadInt32(17608); padFill < missingEntries; padFill += EmbeddedData.ReadInt32(17616))
                {
                    int insertIndex = EmbeddedData.ReadInt32(17612);
                    // Now is read on each pass, so the generated lines can carry slightly
                    // different times.
                    DateTime now = DateTime.Now;
                    // Every insert goes to the same index, so each new line pushes earlier inserts
                    // and the original lines behind it.
                    logEntries.Insert(insertIndex,
                                      string.Concat(now.ToString(StringResources.ReadString(51728)),
                                                    StringResources.ReadString(688),
                                                    eventStr));
                }
            }

            // Scan the log list for the first entry with a readable timestamp
            int entriesScanned = EmbeddedData.ReadInt32(17620);
            // This stays MinValue when no scanned entry parses, and the main loop then falls back
            // to DateTime.Now instead.
            DateTime recentTS = DateTime.MinValue;
            for (int forwardScan = EmbeddedData.ReadInt32(17624); forwardScan < logEntries.Count; forwardScan += EmbeddedData.ReadInt32(17644))
            {
                string scanEntry = logEntries[forwardScan];
                // The timestamp is cut from fixed positions, and its separators are swapped for
                // the current culture's so that DateTime.TryParse, which reads with that culture,
                // can parse it. An entry shorter than this field yields a partial field that does
                // not parse.
                string dateFirstChars = MomentumTools.SafeSubstring(scanEntry, EmbeddedData.ReadInt32(17628), EmbeddedData.ReadInt32(17632))
                                                 .Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                string dateSecondChars = MomentumTools.SafeSubstring(scanEntry, EmbeddedData.ReadInt32(17636), EmbeddedData.ReadInt32(17640))
                                                  .Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
                DateTime entryDate = DateTime.MinValue;
                if (DateTime.TryParse(string.Concat(dateFirstChars, StringResources.ReadString(688), dateSecondChars), out entryDate))
                {
                    // Only the first parsable entry is kept, and every entry is parsed again in
                    // the main loop.
                    recentTS = entryDate;
                    break;
                }
            }

            // All commands for the batch run while this lock is held, so other code locking the
            // same helper cannot interleave its commands with these.
            lock (dbHelper)
            {
                foreach (string logEntry in logEntries)
                {
                    string lowerEntry = logEntry.ToLower();
                    DateTime entryTS = DateTime.MinValue;
                    // These defaults stay in place when no later rule assigns a type.
                    IPCEventType evt = (IPCEventType)EmbeddedData.ReadInt32(17652);
                    HL7ServiceEventType hl7evt = (HL7ServiceEventType)EmbeddedData.ReadInt32(17656);
                    string evtDesc = string.Empty;
                    string evtMessage = string.Empty;
                    string evtDesc2 = string.Empty;
                    string dtFirst = MomentumTools.SafeSubstring(logEntry, EmbeddedData.ReadInt32(17660), EmbeddedData.ReadInt32(17664))
                                             .Replace(StringResources.ReadString(680), CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
                    string dtSecond = MomentumTools.SafeSubstring(logEntry, EmbeddedData.ReadInt32(17668), EmbeddedData.ReadInt32(17672))
                                              .Replace(StringResources.ReadString(677), CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

                    // The tests run in order and the first match wins. The first two compare
                    // against the lowercased line and the third against the original text, so the
                    // third is case sensitive.
                    if (lowerEntry.Contains(StringResources.ReadString(51475)))
                    {
                        evt = (IPCEventType)EmbeddedData.ReadInt32(17676);
                    }
                    else if (lowerEntry.Contains(StringResources.ReadString(51488)))
                    {
                        evt = (IPCEventType)EmbeddedData.ReadInt32(17680);
                    }
                    else if (logEntry.Contains(StringResources.ReadString(51775)))
                    {
                        evt = (IPCEventType)EmbeddedData.ReadInt32(17684);
                    }
                    else
                    {
                        evt = (IPCEventType)EmbeddedData.ReadInt32(17688);
                    }

                    // The message is cut from a fixed offset, capped at the long buffer size and
                    // trimmed.
                    evtMessage = MomentumTools.SafeSubstring(logEntry, EmbeddedData.ReadInt32(17692), MomentumTools.MaxLogBufferMsgLong).Trim();

                    if (!DateTime.TryParse(string.Concat(dtFirst, StringResources.ReadString(688), dtSecond), out entryTS))
                    {
                        // No readable timestamp: fall back to the last known one
                        entryTS = (recentTS != DateTime.MinValue) ? recentTS : DateTime.Now;

                        // An unparsed line overrides the type chosen above, so the keyword
                        // classification only holds for lines with a readable timestamp.
                        hl7evt = (HL7ServiceEventType)EmbeddedData.ReadInt32(17696);
                        evt = (IPCEventType)EmbeddedData.ReadInt32(17700);

                        // A line whose fixed slice equals a known marker gets a fixed description.
                        // Any other line gets a prefix followed by a slice of its own text, capped
                        // at the short buffer size.
                        if (MomentumTools.SafeSubstring(logEntry, EmbeddedData.ReadInt32(17704), EmbeddedData.ReadInt32(17708)) == StringResources.ReadString(51822))
                        {
                            evtDesc = StringResources.ReadString(51829);
                        }
                        else
                        {
                            evtDesc = String.Concat(StringResources.ReadString(51876),
                                                    MomentumTools.SafeSubstring(logEntry, EmbeddedData.ReadInt32(17712), MomentumTools.MaxLogBufferMsgShort));
                        }

                        evtDesc2 = string.Empty;
                    }
                    else
                    {
                        // Later lines without a readable timestamp inherit this one, so they are
                        // stamped in step with their neighbours.
                        recentTS = entryTS;

                        // The description is taken before the first delimiter if one is found past
                        // the threshold. Failing that, it is taken before the first separator.
                        // Otherwise it is a trimmed slice of the message capped at the short
                        // buffer size.
                        int delimIndex = evtMessage.IndexOf(StringResources.ReadString(677));
                        if (delimIndex > EmbeddedData.ReadInt32(17716))
                        {
                            evtDesc = evtMessage.Substring(EmbeddedData.ReadInt32(17720), delimIndex).Trim();
                        }
                        else
                        {
                            int sepIndex = evtMessage.IndexOf(StringResources.ReadString(688));
                            if (sepIndex > EmbeddedData.ReadInt32(17724))
                            {
                                evtDesc = evtMessage.Substring(EmbeddedData.ReadInt32(17728), sepIndex).Trim();
                            }
                            else
                            {
                                evtDesc = MomentumTools.SafeSubstring(evtMessage, EmbeddedData.ReadInt32(17732), MomentumTools.MaxLogBufferMsgShort).Trim();
                            }
                        }

                        // The detail field is the text after a marker, starting a fixed number of
                        // characters past it. Without the marker it stays empty.
                        int detailIndex = evtMessage.IndexOf(StringResources.ReadString(1722));
                        if (detailIndex > EmbeddedData.ReadInt32(17736))
                        {
                            evtDesc2 = MomentumTools.SafeSubstring(evtMessage, detailIndex + EmbeddedData.ReadInt32(17740), MomentumTools.MaxLogBufferMsgLong);
                        }

                        // The first key found in the line, in the map's enumeration order, sets
                        // the HL7 type. If no key matches, the default stays.
                        foreach (KeyValuePair<string, HL7ServiceEventType> serviceDesc in IPCGlobals.HL7ServiceDescToEventMap)
                        {
                            if (logEntry.Contains(serviceDesc.Key))
                            {
                                hl7evt = serviceDesc.Value;
                                break;
                            }
                        }
                    }

                    string adminLogQuery;
                    DbCommand cmd;
                    if (clientTermination)
                        adminLogQuery = StringResources.ReadString(56164);
                    else
                        adminLogQuery = StringResources.ReadString(56568);

                    cmd = dbHelper.CreateCommand(adminLogQuery);
                    // The cast follows DatabaseType, so the helper must create a command of the
                    // matching provider type or the cast throws InvalidCastException. Both
                    // branches add the same named parameters with the same values.
                    if (dbHelper.DatabaseType == DBHelper.DBType.MySQL)
                    {
                        MySqlCommand sqlCmd = (MySqlCommand)cmd;
                        // entriesScanned serves as a running sequence number for the rows written
                        // by this call.
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52713), entriesScanned);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), entryTS);
                        // Enum values are stored as their ToString text, which is the member name
                        // for defined values.
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), evt.ToString());
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(56962), hl7evt.ToString());
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), evtDesc);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), evtMessage);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), evtDesc2);
                    }
                    else
                    {
                        // SQL Server
                        SqlCommand sqlCmd = (SqlCommand)cmd;
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52713), entriesScanned);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52732), entryTS);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52753), evt.ToString());
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(56962), hl7evt.ToString());
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52805), evtDesc);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52832), evtMessage);
                        sqlCmd.Parameters.AddWithValue(StringResources.ReadString(52857), evtDesc2);
                    }

                    // Each line runs its own command, and an exception here leaves the loop.
                    int updateCount = cmd.ExecuteNonQuery();
                    // The counter advances only after the command returns, so a failed line does
                    // not consume a number.
                    entriesScanned += EmbeddedData.ReadInt32(17748);
                }
            }
        }
    }
}
