/*
 * Writes a stream to a file, checks MariaDB log lines for an unclean shutdown or table corruption,
 * and manages log files numbered with a three-digit suffix such as ".007". File writes first go
 * through a WCF service reached over a local named pipe. That service's endpoint, channel factory
 * and wrapper are static fields that are built lazily and then reused. If the service call throws,
 * the write is done directly on disk instead. Failures are recorded through
 * Constants.Globals.SetLastError and reported as false results rather than thrown. The log-file
 * helpers probe numbered files on disk, delete the lowest-numbered extras and close up the gaps.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Net.Sockets;
using System.IO;
using DICOMSharp.Data;
using DICOMSharp;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;
using System.Data.Odbc;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Timers;
using System.ServiceProcess;
using System.Security.Claims;
using System.ServiceModel;
using EnterpriseServiceWrapper;
using EnterpriseServiceWrapper.Core;
using GemBox.Spreadsheet;
using System.IO.Compression;
using Amazon.S3;
using System.Security;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp;
using Renci.SshNet.Messages;
using PdfSharp.Pdf.AcroForms;
using PelvoNo.Database;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        static public bool WriteStreamToNewFile(Stream s, string strFile)
        {
            // bResult only matters when the service call finished without throwing; bServiceOk
            // decides whether the local fallback runs.
            bool bResult = false;
            bool bServiceOk = true;
            try
            {
                // Clear is called before the fields are set, so only the stream and file name
                // filled in here are passed to the service.
                MomentumGuardianLib.StreamToFileData h1 = new MomentumGuardianLib.StreamToFileData();
                h1.Clear();
                h1.DataStream = s;
                h1.FileName = strFile;
                // The wrapper is created inside the try, so a failure to build the endpoint or
                // channel also leads to the local write.
                CreateGuardianWrapper();
                // A false returned by the service is passed back to the caller as is; only an
                // exception triggers the local fallback.
                bResult = guardianService.Call<bool>(service => service.WriteStreamToNewFile(h1));
            } catch(Exception e)
            {
                bServiceOk = false;
                // The full exception text is kept, and the inner exception is appended when there
                // is one, so the last error shows the underlying cause.
                string strError = "Failed to write stream to file: " + $"{e.ToString()}";
                if(e.InnerException != null)
                {
                    strError += $": {e.InnerException.ToString()}";
                }
                Constants.Globals.SetLastError(strError);
            }
            if (bServiceOk)
            {
                return bResult;
            }
            // The same stream is used again here, which works because the local write seeks back
            // to the start first.
            return WriteStreamToNewFileLocal(s, strFile);
        }

        /// <summary>
        /// Returns true only if the whole stream was copied; any exception is recorded as the last
        /// error and gives false.
        /// </summary>
        static public bool WriteStreamToNewFileLocal(Stream s, string strFile)
        {
            bool bResult = true;
            try
            {
                // FileMode.Create replaces an existing file, and FileShare.None keeps other
                // handles off it while the copy runs.
                FileStream outputStream = File.Open(strFile, FileMode.Create, FileAccess.Write, FileShare.None);
                // Rewinding lets a stream that was already read, for example by the service path,
                // be copied from its start; a stream that cannot seek throws here and the method
                // returns false.
                s.Seek(0, SeekOrigin.Begin);
                s.CopyTo(outputStream);
                outputStream.Close();
            }
            catch (Exception e)
            {
                bResult = false;
                string strError = $"Failed to write stream to file {strFile}: " + $"{e.ToString()}";
                if(e.InnerException != null)
                {
                    strError += $": {e.InnerException.ToString()}";
                }
                Constants.Globals.SetLastError(strError);
            }
            return bResult;
        }

        private static void EnsureGuardianEndpoint()
        {
            if (guardianEndpoint == null)
            {
                guardianEndpoint = new EndpointAddress($"net.pipe://localhost/{GuardianControlPipeName}/{GuardianPipeServiceName}");
            }
        }

        public static void CreateGuardianWrapper()
        {
            EnsureGuardianEndpoint();
            // The factory and the wrapper are replaced together when either is missing, so the
            // wrapper never refers to a factory other than the one stored beside it.
            if(guardianChannelFactory == null || guardianService == null)
            {
                guardianChannelFactory = new ChannelFactoryProvider<MomentumGuardianLib.IGuardianWCFService>("ServicePipe", guardianEndpoint);
                guardianService = new ServiceWrapper<MomentumGuardianLib.IGuardianWCFService>(guardianChannelFactory);
            }
        }

        /// <summary>
        /// Returns true only when a "mysql.plugin" line with a following line is reached before a
        /// "Startup: ready for connections." line. Lines are taken in the order the log reader
        /// returns them.
        /// </summary>
        public bool IsMariaDbUncleanShutdown(out DateTime dtUnclean)
        {
            string strDb = string.Empty;
            // MinValue remains the result when the log cannot be read or neither marker is found.
            dtUnclean = DateTime.MinValue;

            if (m_DBUtils.ReverseReadMySqlLogFile(ref strDb, false, false, DateTime.MinValue
                , out List<string> listLogLines, out List<string> listTables, DBUtils.DbLogStopPoint.Startup))
            {
                for (int i = 0; i < listLogLines.Count; ++i)
                {
                    string strLine = listLogLines[i];
                    if (strLine.Contains("Startup: ready for connections."))
                    {
                        // A ready-for-connections line ends the search: the shutdown is treated as
                        // clean, and its timestamp is still reported.
                        dtUnclean = DBUtils.ParseDateTimeFromMySqlLogEntry(strLine, false, true);
                        return false;
                    }
                    else if (strLine.Contains("mysql.plugin"))
                    {
                        strLine = string.Empty;
                        // The timestamp is taken from the line after the plugin line. If there is
                        // no next line, scanning continues instead of returning.
                        if (i + 1 < listLogLines.Count)
                        {
                            strLine = listLogLines[i + 1];
                        }
                        if (!string.IsNullOrEmpty(strLine))
                        {
                            dtUnclean = DBUtils.ParseDateTimeFromMySqlLogEntry(strLine, false, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports, for each of the two kinds of corruption, whether any log line shows it and the
        /// timestamp of the first line that does.
        /// </summary>
        public void IsMariaDbCorrupt(out bool bDicomImagesCorrupt, out bool bSystemTableCorrupt
            , out DateTime dtDicomImages, out DateTime dtSystemTable)
        {
            bDicomImagesCorrupt = false;
            bSystemTableCorrupt = false;
            dtDicomImages = DateTime.MinValue;
            dtSystemTable = DateTime.MinValue;
            string strDb = string.Empty;
            if (m_DBUtils.ReverseReadMySqlLogFile(ref strDb, false, false, DateTime.MinValue
                , out List<string> listLogLines, out List<string> listTables, DBUtils.DbLogStopPoint.Startup))
            {
                foreach (string strLine in listLogLines)
                {
                    if (bDicomImagesCorrupt && bSystemTableCorrupt)
                    {
                        // Faster to bail when we're sure
                        return;
                    }
                    bool bDicomImages;
                    bool bSystemTable;
                    DBUtils.IsMariaDbLogCorruptionEvent(strLine, out bDicomImages, out bSystemTable);
                    // Only the first matching line sets each timestamp, so later events of the
                    // same kind do not overwrite it.
                    if((bDicomImagesCorrupt == false) && bDicomImages)
                    {
                        bDicomImagesCorrupt = true;
                        dtDicomImages = DBUtils.ParseDateTimeFromMySqlLogEntry(strLine, false, true);
                    }
                    if ((bSystemTableCorrupt == false) && bSystemTable)
                    {
                        bSystemTableCorrupt = true;
                        dtSystemTable = DBUtils.ParseDateTimeFromMySqlLogEntry(strLine, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Probes ".001" through ".(nMaxIndex+1)". For example, with nMaxIndex 5 it checks ".001"
        /// to ".006". When ".005" and ".006" both exist, it goes on to ".007" up to ".011".
        /// nLastIndex is the highest existing suffix found, and nFileCount is the number of
        /// existing files found.
        /// </summary>
        private void ScanLogOffsets(string strLogFile, uint nMaxIndex, out uint nHighestInRange, out uint nLastIndex, out uint nFileCount)
        {
            string strFormat = "000";
            uint nExtraLimit = 10u;
            nHighestInRange = 0u;
            nLastIndex = 0u;
            nFileCount = 0u;
            uint Index = 0u;
            bool flag;
            do
            {
                Index += 1u;
                flag = File.Exists(string.Concat(strLogFile, ".", Index.ToString(strFormat)));
                if (flag)
                {
                    if (Index <= nMaxIndex)
                    {
                        // Only suffixes up to nMaxIndex count toward nHighestInRange, while
                        // nLastIndex and nFileCount also include the one probe past the range.
                        nHighestInRange = Index;
                    }
                    nLastIndex = Index;
                    nFileCount = nFileCount + 1u;
                }
            }
            while (Index <= nMaxIndex);
            // After the loop, flag holds whether the file just past the range exists, so extra
            // probing happens only when both the last in-range file and the next one are present.
            if (nHighestInRange == nMaxIndex & flag)
            {
                do
                {
                    Index += 1u;
                    if (File.Exists(string.Concat(strLogFile, ".", Index.ToString(strFormat))))
                    {
                        nLastIndex = Index;
                        nFileCount = nFileCount + 1u;
                    }
                }
                while (Index <= nExtraLimit);
            }
            // When no numbered file exists in range, 1 is reported instead of 0.
            if (nHighestInRange == 0u)
            {
                nHighestInRange = 1u;
            }
        }

        /// <summary>
        /// Returns false after recording the last error when the file at nMaxCount is missing, or
        /// when a delete or rename fails; otherwise returns true.
        /// </summary>
        private bool ReplaceFileWithBackup(string strLogFile, uint nLastIndex, uint nFileCount, uint nMaxCount, uint nBackupNumber)
        {
            string strErrorPrefix = "Database start time: ";
            string strFormat = "000";
            string strFile;
            uint nExcess;
            // Unsigned subtraction is only done when it cannot go below zero. For example, 8 files
            // against a maximum of 5 gives an excess of 3.
            if (nFileCount >= nMaxCount)
            {
                nExcess = nFileCount - nMaxCount;
            }
            else
            {
                nExcess = 0u;
            }
            if (nExcess == 0u)
            {
                strFile = string.Concat(strLogFile, ".", nMaxCount.ToString(strFormat));
                uint nFoundBackup;
                uint nOtherNumber;
                if (!File.Exists(strFile))
                {
                    string strLastErrorMessage = string.Concat(strErrorPrefix, " missing file ", strFile);
                    Constants.Globals.SetLastError(strLastErrorMessage);
                    return false;
                }
                // The backup number found in the file at nMaxCount is compared with the expected
                // one, and a match keeps the excess at zero.
                FindBackupNumbers(strFile, nBackupNumber, out nFoundBackup, out nOtherNumber);
                if (nFoundBackup == nBackupNumber)
                {
                    nExcess = 0u;
                }
            }
            if (nExcess > 0u)
            {
                bool bDeleteOk = true;
                // Deletion starts at ".002", so ".001" is never removed. Because nDeleted starts
                // at 1, an excess of 3 removes the two lowest existing files from ".002" upward.
                uint nIndex = 1u;
                uint nDeleted = 1u;
                do
                {
                    nIndex += 1u;
                    string strOldFile = string.Concat(strLogFile, ".", nIndex.ToString(strFormat));
                    if (File.Exists(strOldFile))
                    {
                        try
                        {
                            File.Delete(strOldFile);
                            nDeleted += 1u;
                        }
                        catch (Exception ex)
                        {
                            bDeleteOk = false;
                            string strLastErrorMessage = "Exception while deleting old info, " + ex.ToString();
                            Constants.Globals.SetLastError(strLastErrorMessage);
                        }
                        // One failed delete stops the whole cleanup, so no renumbering happens on
                        // partly deleted files.
                        if (!bDeleteOk)
                        {
                            string[] args = new string[6]
                            {
                                strErrorPrefix,
                                " quit when deleting error log ",
                                strOldFile,
                                ": ",
                                Constants.Globals.strLastErrorMessage,
                                " cancelling Old-Error-Delete"
                            };
                            string strLastErrorMessage = string.Concat(args);
                            Constants.Globals.SetLastError(strLastErrorMessage);
                            return false;
                        }
                    }
                }
                while (nDeleted < nExcess);
                // Renumbering moves each surviving file from ".002" to ".(nLastIndex+1)" onto the
                // next free number from ".002". For example, ".004", ".005" and ".006" become
                // ".002", ".003" and ".004".
                nIndex = 1u;
                uint nTarget = 1u;
                do
                {
                    nIndex += 1u;
                    string strOldFile = string.Concat(strLogFile, ".", nIndex.ToString(strFormat));
                    if (File.Exists(strOldFile))
                    {
                        nTarget += 1u;
                        strFile = string.Concat(strLogFile, ".", nTarget.ToString(strFormat));
                        try
                        {
                            // Files are moved in rising order, so each target number is never
                            // higher than its source and cannot overwrite a file that has not been
                            // moved yet.
                            File.Move(strOldFile, strFile);
                        }
                        catch (Exception ex)
                        {
                            string[] args = new string[7]
                            {
                                strErrorPrefix,
                                "Exception while copying old log info from ",
                                strOldFile,
                                " to ",
                                strFile,
                                ": ",
                                ex.ToString()
                            };
                            string strLastErrorMessage = string.Concat(args);
                            Constants.Globals.SetLastError(strLastErrorMessage);
                            return false;
                        }
                    }
                }
                while (nIndex <= nLastIndex);
            }
            return true;
        }
    }
}
