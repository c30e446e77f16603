/*
 * Seeds a database-backed HL7 log buffer from a text log file. InitHL7LogBuffer needs a connected
 * dbHelper, opens it through EnsureOpen, and checks LogBufferTablesExist before doing anything
 * else. When the release procedure is reported present, it scans the file once, keeping the first
 * ten usable lines and the first thirty MSH or MCF segment lines, and hands each list, reversed,
 * to SaveIpcEvents2. Any exception is logged as a warning and makes the result false.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Renci.SshNet;
using System.IO;
using System.Text;
using Dicom;
using PelvoNo.Logging;
using System.Runtime.ExceptionServices;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns true once the table check passes; bNeededInit is set only when the release
        /// procedure exists, so a caller can get true with bNeededInit still false.
        /// </summary>
        public bool InitHL7LogBuffer(string strLogFilePath, out bool bNeededInit)
        {
            bool result = false;
            bNeededInit = false;

            if (!dbHelper.IsConnected)
            {
                return false;
            }

            try
            {
                DBHelper db = this.dbHelper;
                bool isNewDb = false;

                try
                {
                    // isNewDb is passed by ref; when it comes back true the finally block
                    // disconnects db, and that happens on the early return below as well.
                    EnsureOpen(db, ref isNewDb);
                    if (!LogBufferTablesExist(out bool procExistsInitHL7LogBuffer, out bool procExistsGetNextHL7LogBufferRow, out bool procExistsReleaseHL7LogBuffer))
                    {
                        return false;
                    }

                    result = true;

                    // Only the release-procedure flag decides whether to seed; the other two
                    // procedure flags are not read here.
                    if (procExistsReleaseHL7LogBuffer)
                    {
                        bNeededInit = true;

                        List<string> nextList = new List<string>();
                        List<string> first30List = new List<string>();

                        // A missing file is not an error: nothing is saved and the method still
                        // returns true with bNeededInit set.
                        if (File.Exists(strLogFilePath))
                        {
                            foreach (var line in File.ReadLines(strLogFilePath, Encoding.UTF8))
                            {
                                if (!string.IsNullOrEmpty(line))
                                {
                                    if (!string.IsNullOrWhiteSpace(line))
                                    {
                                        // Lines of three characters or fewer are skipped, which
                                        // also keeps Substring(0, 3) in range. Every kept line
                                        // counts toward nextList, whether or not it is an MSH or
                                        // MCF segment.
                                        if (line.Length >= 4)
                                        {
                                            if (nextList.Count < 10)
                                            {
                                                nextList.Add(line);
                                            }

                                            string firstThree = line.Substring(0, 3);

                                            bool foundFirst30 = false;

                                            // ToUpper makes the match case-insensitive, so a line
                                            // starting "msh|" counts as a segment line too.
                                            if (firstThree.ToUpper() == "MSH")
                                            {
                                                foundFirst30 = true;
                                            }
                                            else if (firstThree.ToUpper() == "MCF")
                                            {
                                                foundFirst30 = true;
                                            }


                                            if (foundFirst30)
                                            {
                                                if (first30List.Count < 30)
                                                {
                                                    first30List.Add(line);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The scan stops early only when both lists are full, for example
                                // 10 lines and 30 MSH or MCF lines; otherwise the whole file is
                                // read.
                                if (nextList.Count >= 10)
                                {
                                    if (first30List.Count >= 30)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (nextList.Count > 0)
                        {
                            // The order is reversed, so the last collected line is saved first.
                            nextList.Reverse();
                            SaveIpcEvents2(nextList, true);


                            // This check sits inside the nextList branch. Each MSH or MCF line
                            // also counts toward nextList, so first30List cannot hold lines while
                            // nextList is empty.
                            if (first30List.Count > 0)
                            {
                                first30List.Reverse();
                                SaveIpcEvents2(first30List, true);
                            }

                        }


                    }

                }
                finally
                {
                    if (isNewDb) { db.Disconnect(); }
                }
            }
            catch (Exception ex)
            {
                // A failure reports false even when the first SaveIpcEvents2 call has already run.
                result = false;

                string traceThings = ex.ToString();


                // The inner exception is appended to the full trace so that both end up in the
                // logged message.
                if (ex.InnerException != null)
                {
                    traceThings = traceThings + "\r\nInner:\r\n" + ex.InnerException.ToString();
                }

                string traceMessage = "Database.DBUtils.InitHL7LogBuffer: " + traceThings;


                Log.Error(Logging.LogLevel.Warning, traceMessage, traceMessage, ex);
            }

            return result;
        }
    }
}
