/*
 * Holds the service's file and database helpers. BuildHl7Message composes a path from a base
 * folder, a prefix, the current date and time and a random number, and retries until no file has
 * that path. The two age checks compare a file's last write time with the minimumAge and
 * heartbeatMs fields. RunDatabaseSync opens one connection and reads a list of sessions, then
 * reads each session's records. When a session has more records than a threshold, it hands them to
 * SendPendingRecords. SendPendingRecords builds one statement over the rows not marked as skipped
 * and runs it on a connection of its own. connectionMode picks SQL Server or MySQL types for
 * adapters and commands alike, so connections from GetDBConnection have to match it.
 */
using Helpers;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Text;

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        /// <summary>
        /// Each pass takes a fresh DateTime.Now and a fresh random number, so a name clash is
        /// resolved by trying again with new values. The parts are stored at array positions read
        /// from embedded data and joined with string.Concat. Their order in the result therefore
        /// comes from that data, not from the order of the assignments.
        /// </summary>
        private string BuildHl7Message(string basePath, string prefix, string suffix)
        {
            DateTime now;
            string timestamp;
            string randomPart;
            string result;
            bool exists;
            do
            {
                now = DateTime.Now;

                string[] timeParts = new string[EmbeddedData.ReadInt32(3880)];
                timeParts[EmbeddedData.ReadInt32(3884)] = now.Year.ToString();
                timeParts[EmbeddedData.ReadInt32(3888)] = now.Month.ToString();
                timeParts[EmbeddedData.ReadInt32(3892)] = now.Day.ToString();
                timeParts[EmbeddedData.ReadInt32(3896)] = EmbeddedStrings.ReadString(18836);
                timeParts[EmbeddedData.ReadInt32(3900)] = now.Hour.ToString();
                timeParts[EmbeddedData.ReadInt32(3904)] = now.Minute.ToString();
                timeParts[EmbeddedData.ReadInt32(3908)] = now.Second.ToString();
                // The parts are converted with plain ToString and no padding, so their width
                // varies: month 3 adds one digit and month 12 adds two.
                timeParts[EmbeddedData.ReadInt32(3912)] = now.Millisecond.ToString();
                timestamp = string.Concat(timeParts);

                // ParseNumberInRange draws the number between two embedded bounds. It creates a
                // new generator on every pass.
                int number = ParseNumberInRange(EmbeddedData.ReadInt32(3916), EmbeddedData.ReadInt32(3920));
                randomPart = number.ToString();

                string[] nameParts = new string[EmbeddedData.ReadInt32(3924)];
                nameParts[EmbeddedData.ReadInt32(3928)] = basePath;
                nameParts[EmbeddedData.ReadInt32(3932)] = EmbeddedStrings.ReadString(5573);
                nameParts[EmbeddedData.ReadInt32(3936)] = prefix;
                nameParts[EmbeddedData.ReadInt32(3940)] = EmbeddedStrings.ReadString(18836);
                nameParts[EmbeddedData.ReadInt32(3944)] = timestamp;
                nameParts[EmbeddedData.ReadInt32(3948)] = EmbeddedStrings.ReadString(18836);
                nameParts[EmbeddedData.ReadInt32(3952)] = randomPart;
                nameParts[EmbeddedData.ReadInt32(3956)] = EmbeddedStrings.ReadString(3017);
                nameParts[EmbeddedData.ReadInt32(3960)] = suffix;
                result = string.Concat(nameParts);

                // The path is free only at the moment of this check. Creating the file is left to
                // the caller as a separate step.
                exists = File.Exists(result);
            } while (exists);
            return result;
        }

        /// <summary>
        /// Every delimiter character is removed and the length of the remainder is compared with an
        /// embedded value. Only a longer remainder returns value unchanged; otherwise the result is
        /// string.Empty. Replace is called on value, so value must not be null.
        /// </summary>
        private string GetNonEmptyValue(string value)
        {
            string result = string.Empty;
            if (value.Replace(delimiter.ToString(), string.Empty).Length > EmbeddedData.ReadInt32(3964))
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// The starting result, read from embedded data, is returned when the file does not exist
        /// or when reading its time throws. Otherwise the result is whether the "age below
        /// minimumAge" test, taken as 1 or 0, equals another embedded value.
        /// </summary>
        private bool IsFileNewerThanLimit(string path)
        {
            bool result = EmbeddedData.ReadInt32(3968) != 0;
            try
            {
                if (File.Exists(path))
                {
                    DateTime written = File.GetLastWriteTime(path);
                    DateTime now = DateTime.Now;
                    // Both sides of the age are local times: DateTime.Now minus
                    // File.GetLastWriteTime.
                    TimeSpan age = now.Subtract(written);
                    result = (age.TotalMinutes < minimumAge ? 1 : 0) == EmbeddedData.ReadInt32(3972);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Has the same shape as IsFileNewerThanLimit, but compares the age in minutes with
        /// heartbeatMs. Its default and its expected flag come from embedded values of its own.
        /// </summary>
        private bool IsFileNewerThanSecondaryLimit(string path)
        {
            bool result = EmbeddedData.ReadInt32(3976) != 0;
            try
            {
                if (File.Exists(path))
                {
                    DateTime written = File.GetLastWriteTime(path);
                    DateTime now = DateTime.Now;
                    TimeSpan age = now.Subtract(written);
                    result = (age.TotalMinutes < heartbeatMs ? 1 : 0) == EmbeddedData.ReadInt32(3980);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// A new Guid supplies the seed. Its text is cut at an embedded start and length and parsed
        /// as hexadecimal. The result is at least minimum and below maximum, as Random.Next
        /// defines. int.Parse throws if the cut contains a hyphen or too many digits for an int.
        /// </summary>
        private int ParseNumberInRange(int minimum, int maximum)
        {
            string seedText = Guid.NewGuid().ToString().Substring(EmbeddedData.ReadInt32(3984), EmbeddedData.ReadInt32(3988));
            return new Random(int.Parse(seedText, NumberStyles.HexNumber)).Next(minimum, maximum);
        }

        /// <summary>
        /// The builder is passed by ref but only read.
        /// </summary>
        private void LogBuilderContents(ref StringBuilder builder)
        {
            logger.Debug(builder.ToString());
        }

        private void SendPendingRecords(ref DataSet records, string target, List<int> skippedRows)
        {
            // Returns before any connection is opened when there is no table or when the chosen
            // table has no rows.
            if (records.Tables.Count == 0)
            {
                return;
            }
            if (records.Tables[EmbeddedData.ReadInt32(3996)].Rows.Count == 0)
            {
                return;
            }
            DbConnection connection = GetDBConnection(EmbeddedData.ReadInt32(4000) != 0);
            // The statement starts as two embedded fragments around target. It then grows by one
            // fragment group for every row not listed in skippedRows.
            string sql = string.Concat(EmbeddedStrings.ReadString(18839), target, EmbeddedStrings.ReadString(18864));
            for (int row = EmbeddedData.ReadInt32(4004); row < records.Tables[EmbeddedData.ReadInt32(4056)].Rows.Count; row += EmbeddedData.ReadInt32(4052))
            {
                if (!skippedRows.Contains(row))
                {
                    // A separator fragment is added only when the row index is above an embedded
                    // value. The test is on row position, not on how many rows have already been
                    // appended.
                    if (row > EmbeddedData.ReadInt32(4008))
                    {
                        sql = string.Concat(sql, EmbeddedStrings.ReadString(18877));
                    }
                    string[] parts = new string[EmbeddedData.ReadInt32(4012)];
                    parts[EmbeddedData.ReadInt32(4016)] = sql;
                    parts[EmbeddedData.ReadInt32(4020)] = EmbeddedStrings.ReadString(18765);
                    parts[EmbeddedData.ReadInt32(4024)] = records.Tables[EmbeddedData.ReadInt32(4028)].Columns[EmbeddedData.ReadInt32(4032)].ColumnName;
                    parts[EmbeddedData.ReadInt32(4036)] = EmbeddedStrings.ReadString(18884);
                    // The cell value is inserted with ToString as it stands, so a DBNull becomes
                    // an empty string in the statement.
                    parts[EmbeddedData.ReadInt32(4040)] = records.Tables[EmbeddedData.ReadInt32(4044)].Rows[row][EmbeddedData.ReadInt32(4048)].ToString();
                    sql = string.Concat(parts);
                }
            }
            try
            {
                DbCommand command;
                // connectionMode 0 casts to SqlConnection and any other value to MySqlConnection.
                // A connection of the other type throws InvalidCastException, and the catch below
                // logs it.
                if (connectionMode == 0)
                {
                    command = ((SqlConnection)connection).CreateCommand();
                }
                else
                {
                    command = ((MySqlConnection)connection).CreateCommand();
                }
                command.CommandText = sql;
                // A failing statement is logged through HLog together with its full text and the
                // exception, not rethrown. The caller then carries on with the next session.
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string message = string.Concat(EmbeddedStrings.ReadString(18891), sql, EmbeddedStrings.ReadString(4831), ex.ToString());
                HLog(LogLevel.Error, message, message, EmbeddedStrings.ReadString(18954), HL7ServiceEventType.ServiceError, EmbeddedData.ReadInt32(4068) != 0, ex);
            }
            // The close comes after the try/catch, so it also follows a failed statement.
            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// The session query runs once, and each returned row drives a second query whose text
        /// embeds that row's value from an embedded column. sessionRecords and skippedRows are
        /// reused across rows, which is why both are reset before each use.
        /// </summary>
        private void RunDatabaseSync()
        {
            string sql = EmbeddedStrings.ReadString(19025);
            var sessions = new DataSet();
            var sessionRecords = new DataSet();
            var skippedRows = new List<int>();
            try
            {
                // This one connection serves the session list and every per-session query. The
                // finally disposes it even when a query throws.
                DbConnection connection = GetDBConnection(EmbeddedData.ReadInt32(4072) != 0);
                try
                {
                    if (connectionMode == 0)
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(sql, (SqlConnection)connection))
                        {
                            adapter.Fill(sessions);
                        }
                    }
                    else
                    {
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, (MySqlConnection)connection))
                        {
                            adapter.Fill(sessions);
                        }
                    }
                    for (int row = EmbeddedData.ReadInt32(4076); row < sessions.Tables[EmbeddedData.ReadInt32(4108)].Rows.Count; row += EmbeddedData.ReadInt32(4104))
                    {
                        sql = string.Concat(
                            EmbeddedStrings.ReadString(19106),
                            sessions.Tables[EmbeddedData.ReadInt32(4080)].Rows[row][EmbeddedData.ReadInt32(4084)].ToString(),
                            EmbeddedStrings.ReadString(19213));
                        // Reset drops the previous session's tables, so the table read below holds
                        // only this session's records.
                        sessionRecords.Reset();
                        if (connectionMode == 0)
                        {
                            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, (SqlConnection)connection))
                            {
                                adapter.Fill(sessionRecords);
                            }
                        }
                        else
                        {
                            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, (MySqlConnection)connection))
                            {
                                adapter.Fill(sessionRecords);
                            }
                        }
                        // Only sessions with more records than an embedded threshold are sent. For
                        // those, skippedRows is rebuilt to hold a single index, the row count
                        // minus an embedded offset, so that one row is left out of the statement.
                        if (sessionRecords.Tables[EmbeddedData.ReadInt32(4088)].Rows.Count > EmbeddedData.ReadInt32(4092))
                        {
                            skippedRows.Clear();
                            skippedRows.Add(sessionRecords.Tables[EmbeddedData.ReadInt32(4096)].Rows.Count - EmbeddedData.ReadInt32(4100));
                            // SendPendingRecords opens its own connection for the write, separate
                            // from the one used here for reading.
                            SendPendingRecords(ref sessionRecords, EmbeddedStrings.ReadString(1015), skippedRows);
                        }
                    }
                }
                finally
                {
                    if (connection != null)
                    {
                        connection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = string.Concat(EmbeddedStrings.ReadString(19258), ex.ToString());
                HLog(LogLevel.Error, message, message, EmbeddedStrings.ReadString(18954), HL7ServiceEventType.ServiceError, EmbeddedData.ReadInt32(4120) != 0, ex);
            }
        }
    }
}
