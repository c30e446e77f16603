/*
 * Copies buffered log entries for one log source into the form's in-memory event buffers, then
 * refreshes that source's log list. For the DICOM, background and HL7 sources, it opens a database
 * context and reads the main buffer table and the error buffer table in Position order. Each row
 * becomes an IPC event: main rows go to the front buffer and error rows to the back buffer. For
 * the database source, it reads the MySQL log file and publishes the result lines and the detail
 * lines. In every branch, the list's IsUsingDBLogBuffers flag is raised while rows are loaded and
 * cleared just before RefreshFilterList(0).
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using System.Security.Cryptography;
using WMPLib;
using PelvoNo;
using PelvoNo.Database;
using PelvoNo.Logging;
using PelvoNo.Constants;
using PelvoNo.Helpers;
using MomentumIPC;
using PelvoNo.Model;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Selects one branch by intSource. Any other value, or DatabaseServer with a null
        /// databaseLogBuffer, does nothing. Each branch also does nothing if its front buffer is
        /// null. All buffer and list work runs on the UI thread.
        /// </summary>
        void FlushLogBuffers(SvcLogType intSource)
        {
            // When called from a worker thread, the method re-enters itself through the form's
            // synchronous Invoke with the same source. The return then stops the worker-thread
            // pass from touching the buffers or the list controls.
            if (this.InvokeRequired)
            {
                this.Invoke(new LogTypeHandler(FlushLogBuffers), new object[] { intSource });
                return;
            }

            String strMsg;
            IQueryable<dicomlogbuffer> lstDBBuffer;
            dicomimagesEntities dbMomentum;
            IQueryable<dicomerrorlogbuffer> lstDBError;
            IQueryable<servicelogbuffer> lstDBServiceBuffer;
            dicomimagesEntities dbMomentumService;
            IQueryable<serviceerrorlogbuffer> lstDBServiceError;
            String strServiceExec;
            IQueryable<hl7logbuffer> lstDBHL7Buffer;
            dicomimagesEntities dbMomentumHL7;
            IQueryable<hl7errorlogbuffer> lstDBHL7Error;
            String strHL7ServiceExec;
            Exception logException;
            DateTime maxDateTime;
            // The two lists start as null and are only assigned in the database branch, through
            // out parameters.
            List<string> dxResults = null, dxDetails = null;

            if (intSource == SvcLogType.DICOMServer)
            {
                //Check Service Log DB Buffers
                if (dicomEventBuffer != null)
                {
                    try
                    {
                        // An empty connection string returns from the whole method before the flag
                        // is raised. The list is therefore left unrefreshed and unchanged.
                        strMsg = LoadConnectionString();
                        if (string.IsNullOrEmpty(strMsg))
                            return;

                        // A log level below Error returns here, before any row is read. The main
                        // rows are read from Debug on, the error rows from Error on.
                        if (Globals.MomentumServicesCfg.ServiceLogLevel < (int)DebugLevel.Error)
                            return;

                        // The using block disposes the context even when a query or an event
                        // conversion throws into the catch below.
                        using (dbMomentum = Globals.GetMomentumContext(strMsg))
                        {
                            // Main rows are loaded only at Debug level or higher, and only when
                            // the table has rows. A level between Error and Debug skips this block
                            // and reads only the error table.
                            if (Globals.MomentumServicesCfg.ServiceLogLevel >= (int)DebugLevel.Debug && dbMomentum.dicomlogbuffers.Any())
                            {
                                // Ordering by Position adds the events to the buffer in stored
                                // order. The query is enumerated again in the foreach, so it runs
                                // against the open context.
                                lstDBBuffer = dbMomentum.dicomlogbuffers.OrderBy(p => p.Position);
                                if (lstDBBuffer.Any())
                                {
                                    // Raising the flag here is what makes the refresh after the
                                    // using block run. If neither table yields rows, the flag
                                    // stays as it was and no refresh happens.
                                    dicomList.IsUsingDBLogBuffers = true;
                                    foreach (var item in lstDBBuffer)
                                    {
                                        logException = null;
                                        // Only the stored exception text survives. It becomes the
                                        // message of a plain Exception, so the original type and
                                        // stack are lost. A null or empty text gives a null
                                        // exception. The final CreateNewEvent argument is always
                                        // null here.
                                        if (!string.IsNullOrEmpty(item.Exception))
                                            logException = new Exception(item.Exception);
                                        dicomEventBuffer.Add(DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (DICOMEventType)item.DICOMEventType,
                                            item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                    }
                                }
                            }

                            // Error rows are read whenever the back buffer exists. The early
                            // return above has already ensured the level is at least Error.
                            if (dicomEventBackBuffer != null)
                            {
                                if (dbMomentum.dicomerrorlogbuffers.Any())
                                {
                                    lstDBError = dbMomentum.dicomerrorlogbuffers.OrderBy(p => p.Position);
                                    if (lstDBError.Any())
                                    {
                                        // This keeps the flag raised when the error table is the
                                        // only one with rows, so the refresh still runs.
                                        if (!dicomList.IsUsingDBLogBuffers) dicomList.IsUsingDBLogBuffers = true;
                                        foreach (var item in lstDBError)
                                        {
                                            logException = null;
                                            if (!string.IsNullOrEmpty(item.Exception))
                                                logException = new Exception(item.Exception);
                                            dicomEventBackBuffer.Add(DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (DICOMEventType)item.DICOMEventType,
                                                item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure is shown only when routine notifications are on; otherwise it
                        // is swallowed. Events added before the failure stay in the buffers.
                        // Control then falls through, so the refresh below still runs if the flag
                        // was raised.
                        if (Globals.bRoutineExceptionNotification)
                            MessageBox.Show("Database Buffer Log Read Error = " + exp);
                    }

                    // The flag is cleared before the refresh, so it is false while
                    // RefreshFilterList(0) runs. There is one refresh per flush, not one per row.
                    if (dicomList.IsUsingDBLogBuffers)
                    {
                        dicomList.IsUsingDBLogBuffers = false;
                        dicomList.RefreshFilterList(0);
                    }
                }
            }
            else if (intSource == SvcLogType.BackgroundService)
            {
                //Check Service Log DB Buffers
                if (momentumEventBuffer != null)
                {
                    try
                    {
                        strServiceExec = LoadConnectionString();
                        if (string.IsNullOrEmpty(strServiceExec))
                            return;

                        // This follows the same early-return rules as the DICOM branch: a level
                        // below Error skips both the service main rows and the service error rows.
                        if (Globals.MomentumServicesCfg.ServiceLogLevel < (int)DebugLevel.Error)
                            return;

                        // This mirrors the DICOM branch, but uses the service tables, the momentum
                        // buffers and backgroundLogList.
                        using (dbMomentumService = Globals.GetMomentumContext(strServiceExec))
                        {
                            if (Globals.MomentumServicesCfg.ServiceLogLevel >= (int)DebugLevel.Debug && dbMomentumService.servicelogbuffers.Any())
                            {
                                lstDBServiceBuffer = dbMomentumService.servicelogbuffers.OrderBy(p => p.Position);
                                if (lstDBServiceBuffer.Any())
                                {
                                    backgroundLogList.IsUsingDBLogBuffers = true;
                                    foreach (var item in lstDBServiceBuffer)
                                    {
                                        logException = null;
                                        if (!string.IsNullOrEmpty(item.Exception))
                                            logException = new Exception(item.Exception);
                                        // The event subtype comes from the ServiceEventType
                                        // column, cast to MomentumServiceEventType. The DICOM
                                        // branch reads DICOMEventType instead.
                                        momentumEventBuffer.Add(MomentumServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (MomentumServiceEventType)item.ServiceEventType,
                                            item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                    }
                                }
                            }

                            if (momentumEventBackBuffer != null)
                            {
                                if (dbMomentumService.serviceerrorlogbuffers.Any())
                                {
                                    lstDBServiceError = dbMomentumService.serviceerrorlogbuffers.OrderBy(p => p.Position);
                                    if (lstDBServiceError.Any())
                                    {
                                        // A non-empty service error table alone is enough to
                                        // trigger the refresh of backgroundLogList.
                                        if (!backgroundLogList.IsUsingDBLogBuffers) backgroundLogList.IsUsingDBLogBuffers = true;
                                        foreach (var item in lstDBServiceError)
                                        {
                                            logException = null;
                                            if (!string.IsNullOrEmpty(item.Exception))
                                                logException = new Exception(item.Exception);
                                            momentumEventBackBuffer.Add(MomentumServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (MomentumServiceEventType)item.ServiceEventType,
                                                item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure here behaves as in the DICOM branch: a message only when
                        // notifications are on, and then the refresh check still runs.
                        if (Globals.bRoutineExceptionNotification)
                            MessageBox.Show("Database Buffer Log Read Error = " + exp);
                    }

                    if (backgroundLogList.IsUsingDBLogBuffers)
                    {
                        backgroundLogList.IsUsingDBLogBuffers = false;
                        backgroundLogList.RefreshFilterList(0);
                    }
                }
            }
            else if (intSource == SvcLogType.HL7Service)
            {
                //Check Service Log DB Buffers
                if (eventBuffer != null && m_WorklistLicensed)
                {
                    // This branch runs only when eventBuffer exists and the worklist is licensed.
                    // Without the license, HL7 rows stay in the database untouched.
                    try
                    {
                        strHL7ServiceExec = LoadConnectionString();
                        if (string.IsNullOrEmpty(strHL7ServiceExec))
                            return;

                        // The same level rules as the other branches apply: below Error nothing is
                        // read, and between Error and Debug only hl7errorlogbuffer is read.
                        if (Globals.MomentumServicesCfg.ServiceLogLevel < (int)DebugLevel.Error)
                            return;

                        using (dbMomentumHL7 = Globals.GetMomentumContext(strHL7ServiceExec))
                        {
                            if (Globals.MomentumServicesCfg.ServiceLogLevel >= (int)DebugLevel.Debug && dbMomentumHL7.hl7logbuffer.Any())
                            {
                                lstDBHL7Buffer = dbMomentumHL7.hl7logbuffer.OrderBy(p => p.Position);
                                if (lstDBHL7Buffer.Any())
                                {
                                    hl7List.IsUsingDBLogBuffers = true;
                                    foreach (var item in lstDBHL7Buffer)
                                    {
                                        logException = null;
                                        if (!string.IsNullOrEmpty(item.Exception))
                                            logException = new Exception(item.Exception);
                                        // The event subtype comes from the HL7EventType column,
                                        // cast to HL7ServiceEventType. Rows are added in Position
                                        // order to eventBuffer.
                                        eventBuffer.Add(HL7ServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (HL7ServiceEventType)item.HL7EventType,
                                            item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                    }
                                }
                            }

                            if (hl7EventBackBuffer != null)
                            {
                                if (dbMomentumHL7.hl7errorlogbuffer.Any())
                                {
                                    lstDBHL7Error = dbMomentumHL7.hl7errorlogbuffer.OrderBy(p => p.Position);
                                    if (lstDBHL7Error.Any())
                                    {
                                        // Error rows alone are enough to trigger the hl7List
                                        // refresh.
                                        if (!hl7List.IsUsingDBLogBuffers) hl7List.IsUsingDBLogBuffers = true;
                                        foreach (var item in lstDBHL7Error)
                                        {
                                            logException = null;
                                            if (!string.IsNullOrEmpty(item.Exception))
                                                logException = new Exception(item.Exception);
                                            // Error rows go to hl7EventBackBuffer, in the same
                                            // form as the main rows.
                                            hl7EventBackBuffer.Add(HL7ServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(item.EventTime, (IPCEventType)item.EventType, (HL7ServiceEventType)item.HL7EventType,
                                                item.ShortMessage, item.FullMessage, item.FullMessageNoPHI, logException, null));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // The read loops above can stop part-way. Rows added before the exception
                        // remain in the HL7 buffers.
                        if (Globals.bRoutineExceptionNotification)
                            MessageBox.Show("Database Buffer Log Read Error = " + exp);
                    }

                    if (hl7List.IsUsingDBLogBuffers)
                    {
                        hl7List.IsUsingDBLogBuffers = false;
                        hl7List.RefreshFilterList(0);
                    }
                }
            }
            else if (intSource == SvcLogType.DatabaseServer && databaseLogBuffer != null)
            {
                // The time passed to the log reader is the event time of element 0 of
                // databaseLogBuffer. With an empty buffer it is DateTime.MinValue. For example, a
                // buffer whose first event is at 10:15 passes 10:15.
                bool isEmpty = databaseLogBuffer.Count == 0;
                maxDateTime = DateTime.MinValue;
                if (!isEmpty)
                    maxDateTime = databaseLogBuffer[0].EventTime;

                // The reader takes selectedPatientName by ref, so it may replace that field. It
                // fills dxResults and dxDetails through out parameters. A false return shows
                // Globals.strLastErrorMessage only when notifications are on and the message is
                // non-empty. Publishing below is attempted either way.
                if (!database.ReverseReadMySqlLogFile(ref selectedPatientName, databaseLogEnabled, databaseLogAppend, maxDateTime, out dxResults, out dxDetails, DBUtils.DbLogStopPoint.None))
                {
                    if (Globals.bRoutineExceptionNotification)
                    {
                        if (!string.IsNullOrEmpty(Globals.strLastErrorMessage))
                            MessageBox.Show(Globals.strLastErrorMessage);
                    }
                }

                // The try also covers a null dxResults or dxDetails. Reading Count on either
                // throws into the catch and is reported as a Db Read Log Update Error.
                try
                {
                    // The flag is raised only when there are result lines. With no results,
                    // neither list is published and no refresh happens.
                    if (dxResults.Count > 0)
                    {
                        databaseLogList.IsUsingDBLogBuffers = true;
                        // Both lists are sorted in place with the default string comparer before
                        // publishing. Results are published with true and details with false.
                        dxResults.Sort();
                        PublishDatabaseLogs(dxResults, true);
                        // Details are published only when there were results, and only when the
                        // details list is non-empty.
                        if (dxDetails.Count > 0)
                        {
                            dxDetails.Sort();
                            PublishDatabaseLogs(dxDetails, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A publishing failure leaves the flag raised if it was set. The refresh below
                    // then still runs and clears it.
                    if (Globals.bRoutineExceptionNotification)
                        MessageBox.Show("Db Read Log Update Error = " + e);
                }
                // As in the other branches, the flag is cleared before the single
                // RefreshFilterList(0) call.
                if (databaseLogList.IsUsingDBLogBuffers)
                {
                    databaseLogList.IsUsingDBLogBuffers = false;
                    databaseLogList.RefreshFilterList(0);
                }
            }
        }
    }
}
