/*
 * Uploads a batch of queued HL7 files over SFTP on a background worker and reports the outcome.
 * UploadWork waits on workerSignal, sends every queued file in one call, and then reads each
 * returned entry's result marker. Depending on the marker, it marks the matching queue record as
 * uploaded, looks up a patient label, optionally deletes the local file, and gathers success and
 * error lines into the thread data. It sets workerSignal again at the end. OnUploadCompleted then
 * logs those lines, hands the queue to UploadPendingRecords and calls ProcessQueues.
 */
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Runs as a DoWork handler, and e.Argument must be an SFTPUpload_ThreadData. All messages
        /// are collected in two local lists and only written to the thread data at the end, so the
        /// completion handler has one success block and one error block to log.
        /// </summary>
        private void UploadWork(object sender, DoWorkEventArgs e)
        {
            SFTPUpload_ThreadData _ThreadData = (SFTPUpload_ThreadData)e.Argument;
            string strLogMessage = string.Empty;
            List<string> _listSuccessLog = new List<string>();
            List<string> _listErrorLog = new List<string>();
            PatientStudyData _MergedPatInfo = new PatientStudyData();
            _MergedPatInfo = new PatientStudyData(false);
            bool bPatSuccess = false;
            e.Result = null;

            // Blocks until workerSignal is signalled; it is set again only after the whole batch
            // has been handled.
            workerSignal.WaitOne();

            //Do the work....
            try
            {
                List<string> lsHL7Files = new List<string>();
                foreach (SFTPUploadLogRecord _Sftp in _ThreadData.UploadQueue)
                {
                    lsHL7Files.Add(_Sftp.HL7File);
                }
                // After the upload call, the loop reads this array expecting each entry to be a
                // file name followed by one of the MomentumTools result markers.
                string[] saHL7Files = lsHL7Files.ToArray();
                // If a private key is required but could not be extracted, nothing is uploaded. No
                // record is marked Uploaded and only this error is reported.
                if (_ThreadData.Params.UsingPrivateKey && _ThreadData.Params.PrivateKey == null)
                {
                    _listErrorLog.Add("Unable to extract the private key required from the PPK File!");
                }
                else
                {
                    string strCleanFilename = string.Empty;
                    // Use the same connection to upload all the files rather than reconnecting for each file - speeds things up a lot!
                    MomentumTools.UploadFilesViaSFTP(_ThreadData.Params, saHL7Files, out strLogMessage, out _ThreadData.iFailCount, _ThreadData.DestPath, _ThreadData.IntermediaryPath, _ThreadData.bHL7, _ThreadData.bOverwrite, e);
                    foreach (string strFilename in saHL7Files)
                    {
                        // Reset per file so that a label from an earlier file's lookup is not
                        // prefixed to this file's messages.
                        bPatSuccess = false;
                        int iIndexOfMessage = strFilename.IndexOf(MomentumTools.SFTP_UPLOADED_MESSAGE);
                        if (iIndexOfMessage >= 0)
                        {
                            // Cuts the marker off, so an entry of the form name plus
                            // SFTP_UPLOADED_MESSAGE gives back just the name, which must equal a
                            // queue record's HL7File exactly.
                            strCleanFilename = strFilename.Substring(0, iIndexOfMessage);
                            SFTPUploadLogRecord _LogRecord = _ThreadData.UploadQueue.Where(x => x.HL7File == strCleanFilename).FirstOrDefault();
                            // When no record matches, FirstOrDefault gives null, IndexOf returns
                            // -1 and the patient lookup is skipped.
                            int iIndex = _ThreadData.UploadQueue.IndexOf(_LogRecord);
                            if (iIndex != -1)
                            {
                                string strTestAccessionNumber = _ThreadData.UploadQueue[iIndex].IntStuID.ToString();
                                // The record's IntStuID is used as the accession number, and
                                // _MergedPatInfo is filled by reference and reused for every file.
                                // bMergedPatInfoFound only adds detail to the failure message.
                                bPatSuccess = momentumTools.BuildPatInfoFromTests(ref _MergedPatInfo, strTestAccessionNumber, out bool bMergedPatInfoFound, false);
                                if (!bPatSuccess)
                                {
                                    string strBuildPatInfoError = "Failed to build patient info for accession no " + strTestAccessionNumber;
                                    if (bMergedPatInfoFound)
                                    {
                                        strBuildPatInfoError += " (only found in tblMergedTests)";
                                    }
                                    _listErrorLog.Add(strBuildPatInfoError);
                                    // A failed patient lookup triggers queue processing with
                                    // filter results, backups, QC and client all turned off; the
                                    // upload itself is still recorded below.
                                    ProcessQueues(_bGenerateFilterResult: false, _bPerformAutoBackups: false, _bWorkGenerateQC: false, _currClient: null);
                                }
                            }
                        }

                        // The marker is checked again so that uploaded state, success logging and
                        // deletion do not depend on whether the patient lookup worked.
                        iIndexOfMessage = strFilename.IndexOf(MomentumTools.SFTP_UPLOADED_MESSAGE);
                        if (iIndexOfMessage >= 0)
                        {
                            strCleanFilename = strFilename.Substring(0, iIndexOfMessage);
                            SFTPUploadLogRecord _UploadedRecord = _ThreadData.UploadQueue.Where(x => x.HL7File == strCleanFilename).FirstOrDefault();
                            int iUploadedIndex = _ThreadData.UploadQueue.IndexOf(_UploadedRecord);
                            if (iUploadedIndex != -1)
                            {
                                // This Uploaded flag is what UploadPendingRecords receives through
                                // the thread data when the work completes.
                                _ThreadData.UploadQueue[iUploadedIndex].Uploaded = true;
                            }
                            else
                            {
                                // The study label is only prefixed when this file's lookup
                                // succeeded; otherwise the message starts with a space.
                                string strNotFoundError = bPatSuccess ? _MergedPatInfo.GetStudyLabel() : string.Empty;
                                strNotFoundError = strNotFoundError + " Uploaded file not found in the upload queue : " + strCleanFilename;
                                _listErrorLog.Add(strNotFoundError);
                            }
                            if (bPatSuccess)
                            {
                                _listSuccessLog.Add(_MergedPatInfo.GetStudyLabel() + " Uploaded : " + strCleanFilename);
                            }
                            else
                            {
                                _listSuccessLog.Add(" Uploaded : " + strCleanFilename);
                            }
                            // Only files that carry the uploaded marker are deleted. A delete
                            // failure is logged and does not stop the loop.
                            if (_ThreadData.bDeleteFiles)
                            {
                                if (File.Exists(strCleanFilename))
                                {
                                    try
                                    {
                                        File.Delete(strCleanFilename);
                                    }
                                    catch (Exception _exDelete)
                                    {
                                        string strDeleteError = bPatSuccess ? _MergedPatInfo.GetStudyLabel() : string.Empty;
                                        strDeleteError = strDeleteError + " Failed to delete file " + strCleanFilename + " : " + _exDelete.ToString();
                                        _listErrorLog.Add(strDeleteError);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string strUploadError = bPatSuccess ? _MergedPatInfo.GetStudyLabel() : string.Empty;
                            // Markers that are not uploads are checked in order: pattern filter,
                            // then failed. An entry with neither is logged in full as an unknown
                            // result.
                            iIndexOfMessage = strFilename.IndexOf(MomentumTools.SFTP_PATTERN_FILTER_MESSAGE);
                            if (iIndexOfMessage >= 0)
                            {
                                strCleanFilename = strFilename.Substring(0, iIndexOfMessage);
                                strUploadError = strUploadError + " Pattern filter error : " + strCleanFilename;
                                _listErrorLog.Add(strUploadError);
                            }
                            else
                            {
                                iIndexOfMessage = strFilename.IndexOf(MomentumTools.SFTP_FAILED_MESSAGE);
                                if (iIndexOfMessage >= 0)
                                {
                                    strCleanFilename = strFilename.Substring(0, iIndexOfMessage);
                                    strUploadError = strUploadError + " Upload failed : " + strCleanFilename;
                                    _listErrorLog.Add(strUploadError);
                                }
                                else
                                {
                                    strUploadError = strUploadError + " Unknown upload result : " + strFilename;
                                    _listErrorLog.Add(strUploadError);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // Any exception inside the try, including one from the patient lookup or
                // ProcessQueues, is reported as a connection failure. Files after the failing one
                // are not processed, and the label belongs to the most recent successful lookup.
                string strLogMessageError = bPatSuccess ? _MergedPatInfo.GetStudyLabel() : string.Empty;
                strLogMessageError = strLogMessageError + " Failed to connect : " + _e.ToString();
                _listErrorLog.Add(strLogMessageError);
            }

            // Text from the SFTP call always goes to the error list, one entry per non-empty line.
            if (!string.IsNullOrEmpty(strLogMessage))
            {
                if (strLogMessage.Contains(Environment.NewLine))
                {
                    _listErrorLog.AddRange(strLogMessage.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    _listErrorLog.Add(strLogMessage);
                }
            }
            // An empty string, rather than null, tells OnUploadCompleted that there is nothing to
            // log.
            if (_listSuccessLog.Count > 0)
            {
                _ThreadData.strSuccessLog = string.Join(Environment.NewLine, _listSuccessLog.ToArray());
            }
            else
            {
                _ThreadData.strSuccessLog = string.Empty;
            }

            if (_listErrorLog.Count > 0)
            {
                _ThreadData.strErrorLog = string.Join(Environment.NewLine, _listErrorLog.ToArray());
            }
            else
            {
                _ThreadData.strErrorLog = string.Empty;
            }
            // The result is set even after a caught exception, so the completion handler still
            // gets the queue and logs.
            e.Result = _ThreadData;

            // Releases workerSignal so the next waiting upload can start.
            bool bReady = workerSignal.Set();
        }

        /// <summary>
        /// Runs when UploadWork finishes. Reading e.Result on a cancelled or faulted
        /// BackgroundWorker run throws InvalidOperationException or TargetInvocationException,
        /// which ends up in the catch below after the cancellation warning.
        /// </summary>
        private void OnUploadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Work completed....
            if (e.Cancelled)
            {
                string sErrorMsg = AppResources.Momentum_Cancelled;
                WriteLog(LogLevel.Warning, sErrorMsg, sErrorMsg, AppResources.MomentumServiceWorkerThreads, MomentumServiceEventType.ThreadUpdate, false);
            }
            try
            {
                SFTPUpload_ThreadData _ThreadData = e.Result as SFTPUpload_ThreadData;
                if (_ThreadData != null)
                {
                    string strSuccessLog = _ThreadData.strSuccessLog;
                    if (!string.IsNullOrEmpty(strSuccessLog))
                    {
                        // Each log block is prefixed with a resource header and written as a
                        // single entry at its own level.
                        string sLogMsg = AppResources.SFTP_Upload_Thread_Data + strSuccessLog;
                        WriteLog(LogLevel.Info, sLogMsg, sLogMsg, AppResources.MomentumServiceWorkerThreads, MomentumServiceEventType.ThreadUpdate, false);
                    }
                    string strErrorLog = _ThreadData.strErrorLog;
                    if (!string.IsNullOrEmpty(strErrorLog))
                    {
                        string sLogMsg = AppResources.SFTP_Upload_Thread_Errors + strErrorLog;
                        WriteLog(LogLevel.Error, sLogMsg, sLogMsg, AppResources.MomentumServiceWorkerThreads, MomentumServiceEventType.ThreadUpdate, false);
                    }
                    // Passes the queue with the Uploaded flags set during UploadWork.
                    bool bRemoveFromQueueResult = UploadPendingRecords(_ThreadData.UploadQueue);
                }
            }
            catch (Exception _e)
            {
                string sLogMsg = AppResources.Momentum_Couldnt_Sftp_Result + _e.ToString();
                WriteLog(LogLevel.Error, sLogMsg, sLogMsg, AppResources.MomentumServiceWorkerThreads, MomentumServiceEventType.ThreadUpdate, false, ex: _e);
            }
            // Called whatever the outcome, including cancellation or a failure to read the result,
            // with all optional actions turned off.
            ProcessQueues(_bGenerateFilterResult: false, _bPerformAutoBackups: false, _bWorkGenerateQC: false, _currClient: null);
        }
    }
}
