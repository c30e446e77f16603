/*
 * Handles one incoming series-processing command. It loads study data for the given study number,
 * optionally deletes earlier processed or preview outputs for each file of the series, then runs
 * thumbnail series processing under the shared StateLock. Whatever the outcome, it builds a short
 * status message and a detailed message and writes them to the log. It then posts an IPC response
 * and pushes the same event to the event sender. CurrentIpcCommand is cleared on every exit path,
 * and the caller receives the processing result as the returned bool.
 */
using System;
using System.IO;
using System.ServiceProcess;
using log4net;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Constants;
using PelvoNo.Logging;
using Holders;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        #region Private Methods

        /// <summary>
        /// Common logic for processing incoming IPC commands for processing
        /// DICOM packages/series when required
        /// </summary>
        private bool ProcessSeries(string strPatientNumber, string strStudyNumber, string strSeriesNumber, bool bViewingArchive, bool bDoImageProcess)
        {
            // This is the initial result. If FillPatientStudyData returns false, nothing reassigns
            // it, and the reporting below works from this value.
            ProcessDICOMSeriesRet ret = new ProcessDICOMSeriesRet(false);
            bool bFolderWasMoved = false;

            try
            {
                PatientStudyData pat = new PatientStudyData(false);
                string strError;
                string strDetails;
                MomentumServiceEventType evtType;

                // The study lookup gates all file work and series processing. The same
                // bViewingArchive flag is passed to this lookup, to the file list and to the
                // series processing.
                if (momentumTools.FillPatientStudyData(ref pat, strStudyNumber, out bFolderWasMoved, bViewingArchive))
                {
                    // Stays true unless a delete of old output throws. It only affects the outcome
                    // when bDoImageProcess is set.
                    bool bPostProcessArchiveSucceeded = true;

                    if (bDoImageProcess)
                    {
                        // Each listed path that no longer exists on disk is skipped, so missing
                        // source files neither fail the command nor stop the loop.
                        string[] files = dbUtils.GetSeriesFiles(strSeriesNumber, bViewingArchive);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string file = files[i];
                            if (!File.Exists(file))
                            {
                                continue;
                            }

                            // Both output paths are derived from the source path. For each file
                            // only one of them is deleted: the processed file when it exists,
                            // otherwise the preview file.
                            string strProcessedFile = Tools.GetProcessedFilePath(file);
                            string strPreviewFile = Tools.GetPreviewFilePath(file);

                            if (File.Exists(strProcessedFile))
                            {
                                try
                                {
                                    File.Delete(strProcessedFile);
                                }
                                catch (Exception ex)
                                {
                                    string strTitle = "Failed to delete previously processed file.";
                                    string msg = string.Concat(strTitle, Environment.NewLine, strProcessedFile, Environment.NewLine, Tools.BuildMessage(ex));
                                    // The failure is logged and remembered, but the loop carries
                                    // on, so the remaining files still have their outputs cleared.
                                    WriteLog(LogLevel.Error, msg, msg, strTitle, MomentumServiceEventType.EvtGeneralError, false, ex);
                                    bPostProcessArchiveSucceeded = false;
                                }
                            }
                            else if (File.Exists(strPreviewFile))
                            {
                                try
                                {
                                    File.Delete(strPreviewFile);
                                }
                                catch (Exception ex)
                                {
                                    string strTitle = "Failed to delete previously processed file.";
                                    string msg = string.Concat(strTitle, Environment.NewLine, strPreviewFile, Environment.NewLine, Tools.BuildMessage(ex));
                                    WriteLog(LogLevel.Error, msg, msg, strTitle, MomentumServiceEventType.EvtGeneralError, false, ex);
                                    bPostProcessArchiveSucceeded = false;
                                }
                            }
                        }
                    }

                    // Non-short-circuit AND; both operands are plain bools, so the result is the
                    // same as with &&. When image processing is requested and a delete
                    // failed, the result counts as a failure without running the series
                    // processing.
                    if (bDoImageProcess & !bPostProcessArchiveSucceeded)
                    {
                        // A single failed delete is enough to skip ProcessDICOMSeries entirely.
                        // The failure text reported below then comes from ret as it stood before
                        // and from the Globals error fields.
                        ret.Success = false;
                    }
                    else
                    {
                        lock (StateLock)
                        {
                            // Runs in Thumbnails mode with an empty string and null arguments,
                            // whatever bDoImageProcess is. Holding StateLock serializes this call
                            // against other code taking the same lock. The returned value replaces
                            // ret wholesale.
                            ret = momentumTools.ProcessDICOMSeries(strSeriesNumber, ImageProcessMode.Thumbnails, string.Empty, null, bViewingArchive, false, 0);
                        }
                    }
                }

                if (ret.Success)
                {
                    // The status is a base constant with an archive or PACS suffix appended. For
                    // example, bDoImageProcess true and bViewingArchive false give
                    // ORDER_STATUS_IN_PROCESS_PREVIEW followed by ORDER_STATUS_PACS.
                    string strStatus = bDoImageProcess ? Constants.ORDER_STATUS_IN_PROCESS_PREVIEW : Constants.ORDER_STATUS_IN_PROCESS_COMPLETE;

                    if (bViewingArchive)
                    {
                        strStatus = string.Concat(strStatus, Constants.ORDER_STATUS_ARCHIVE);
                    }
                    else
                    {
                        strStatus = string.Concat(strStatus, Constants.ORDER_STATUS_PACS);
                    }

                    // The short message is the status, a newline, the friendly name, then RetStr
                    // appended with no separator. The detailed message always ends with RetStr,
                    // which string.Concat treats as empty when it is null.
                    strError = string.Concat(strStatus, Environment.NewLine, Tools.GetPatientStudyFriendlyName(ref pat));
                    if (!string.IsNullOrEmpty(ret.RetStr))
                    {
                        strError = string.Concat(strError, ret.RetStr);
                    }
                    strDetails = string.Concat(strStatus, Environment.NewLine, "Patient Number: ", strPatientNumber, Environment.NewLine, "Study Number: ", strStudyNumber, Environment.NewLine, "Series Number: ", strSeriesNumber, Environment.NewLine, ret.RetStr);

                    WriteLog(LogLevel.Info, strError, strDetails, Constants.STR_MEDGEOMETRY, MomentumServiceEventType.EvtCompletedPreviewDataProcessing, false, null);
                }
                else
                {
                    // The reason is built from up to three parts, and empty parts are left out.
                    // For example, RetStr "A", title "T" and message "M" give "A", newline, "T",
                    // newline, "M".
                    string strReason = ret.RetStr;

                    if (!string.IsNullOrEmpty(strReason))
                    {
                        strReason = string.Concat(strReason, Environment.NewLine);
                    }

                    if (!string.IsNullOrEmpty(Globals.strLastErrorTitle))
                    {
                        strReason = string.Concat(strReason, Globals.strLastErrorTitle, Environment.NewLine);
                    }

                    if (!string.IsNullOrEmpty(Globals.strLastErrorMessage))
                    {
                        strReason = string.Concat(strReason, Globals.strLastErrorMessage);
                    }

                    // Uses the same archive/PACS suffixing as the success branch, but starts from
                    // the error status constants.
                    string strStatus = bDoImageProcess ? Constants.ORDER_STATUS_ERROR_POST_PROCESSING : Constants.ORDER_STATUS_ERROR_IN_PROCESS;

                    if (bViewingArchive)
                        strStatus = string.Concat(strStatus, Constants.ORDER_STATUS_ARCHIVE);
                    else
                        strStatus = string.Concat(strStatus, Constants.ORDER_STATUS_PACS);

                    // The reason follows the friendly name directly. The detailed message opens
                    // with the hospital-data command constant instead of the status.
                    strError = string.Concat(strStatus, Environment.NewLine, Tools.GetPatientStudyFriendlyName(ref pat), strReason);
                    strDetails = string.Concat(Constants.INCOMING_COMMAND_PROCESS_HOSPITAL_DATA, Environment.NewLine, "Patient Number: ", strPatientNumber, Environment.NewLine, "Study Number: ", strStudyNumber, Environment.NewLine, "Series Number: ", strSeriesNumber, Environment.NewLine, strReason);
                    WriteLog(LogLevel.Error, strError, strDetails, Constants.CONST_ERROR_TITLE, MomentumServiceEventType.EvtGeneralError, false, null);
                }

                // Both branches have assigned strError and strDetails by this point, so the event
                // and the IPC response carry exactly the text that was logged.
                evtType = ret.Success ? MomentumServiceEventType.EvtCompletedPreviewDataProcessing : MomentumServiceEventType.EvtGeneralError;
                string title = ret.Success ? Constants.STR_MEDGEOMETRY : Constants.CONST_ERROR_TITLE;
                MomentumServiceIPCEvent<IPCCommandResponse> evt = MomentumServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(new DateTime?(CurrentTime.Now()), IPCEventType.EV_IPC_SERVICE, evtType, title, strError, strDetails, null, null);

                // Echoes the identifiers and archive flag from the arguments. ErrorMsg is set to
                // the short message even on success.
                IPCCommandResponse ipcResponse = new IPCCommandResponse()
                {
                    CommandType = IPCCommandType.IPC_SERVICE_COMMAND_PROCESS_HOSPITAL_DATA,
                    Success = ret.Success,
                    ErrorMsg = strError,
                    PatNum = strPatientNumber,
                    StuNum = strStudyNumber,
                    SerNum = strSeriesNumber,
                    ViewingArchive = bViewingArchive,
                };

                // Posts the event with the response over IPC before it is pushed to the event
                // sender. The two deliveries are independent, and a push problem is only logged.
                MomentumIPCUtils.SendMomentumIPCPost(evt, ipcResponse);

                // When PushEvent returns true, a broadcast-failure entry is logged. It includes
                // the sender's pipe name and last exception message when one is recorded.
                if (eventSender.PushEvent(evt))
                {
                    string strLogErrMsg = Constants.STR_SENT_UI_BROADCAST_FAILURE;

                    if (string.IsNullOrEmpty(eventSender.LastExceptionMessage))
                        strLogErrMsg = string.Concat(strLogErrMsg, " No error details available.");
                    else
                        strLogErrMsg = string.Concat(strLogErrMsg, " Sender: ", eventSender.PipeName, Environment.NewLine, eventSender.LastExceptionMessage);

                    log.Error(strLogErrMsg);
                }
            }
            catch (Exception e)
            {
                // Any exception from the lookup, processing, message building or sends ends up
                // here and is only logged. The method then returns whatever ret.Success held at
                // that moment.
                log.Error(string.Concat(Constants.STR_SEND_ERROR, Tools.BuildMessage(e)));
            }
            finally
            {
                // Runs on every exit, including after an exception, so CurrentIpcCommand does not
                // remain set once this command has been handled.
                this.CurrentIpcCommand = null;
            }
            // Returns the processing flag from ret. After a failed delete it has been forced to
            // false; after a failed lookup it keeps its initial value.
            return ret.Success;
        }
        #endregion Private Methods
    }
}
