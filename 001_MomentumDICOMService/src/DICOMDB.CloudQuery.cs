/*
 * Builds the rows of a worklist query reply from cloud appointment, order and provider data
 * instead of from the local database. It first checks and normalizes RemoteHost, then opens an
 * agent connection and has momentumTools refresh appointments, orders and providers, in that
 * order. The row loop then reads the lists and the provider lookup stored on momentumTools, not
 * the values returned by those calls, so the three refreshes must finish first. Each kept
 * appointment is turned into one dictionary row of tag values and one sequence item, using
 * secondaryTagHandlers for tag names and SetElementValue for conversion. The remoteAeTitle stage
 * label and the shared sessionKey text tie the early returns, the log lines and the catch
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DICOMSharp;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;
using DICOMSharp.Data.Tags;
using DICOMSharp.Network.QueryRetrieve;

using Newtonsoft.Json.Linq;

using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Logging;
using MomentumIPC;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        /// <summary>
        /// Builds one worklist row for each appointment that is on today's date and not cancelled
        /// or rescheduled, using cloud appointments, orders and providers.
        /// </summary>
        public async Task<QRResponseRet> QueryRetrieveCloud(QRRequestData RequestData, string RemoteHost, string QueryLevel, int Step)
        {
            // localAeTitle is the fixed prefix of the early-return error messages. remoteAeTitle
            // tracks the current stage so the outer catch can report where it failed.
            string localAeTitle = "Failed in QueryRetrieveCloud";
            string remoteAeTitle = "Start";
            // bRetError is read only once, as the argument of the QRResponseRet constructor below,
            // and is never changed afterwards.
            bool bRetError = true;

            // The same response object is returned on every path: the three early returns, the
            // normal end and the catch. The caller therefore always gets a non-null QRResponseRet.
            QRResponseRet response = new QRResponseRet(bRetError);
            // responseData is built from the request so its RequestedMatchingKeys and
            // RequestedSequenceKeys can shape each row. Every return path attaches it to response,
            // even when it holds no rows.
            QRResponseData responseData = new QRResponseData(RequestData);

            #region Check Variables
            // An empty or over-long RemoteHost becomes "*". Because it is later written into
            // Modality, an over-long value is replaced rather than cut.
            if (string.IsNullOrEmpty(RemoteHost))
            {
                // A null or empty host, for example, ends up as the single wildcard character.
                RemoteHost = "*";
            }
            else if (RemoteHost.Length > DICOM_QUERY_VALUE_MAXLEN)
            {
                // The comparison is strict, so a 64-character host is kept as is, while a
                // 65-character host becomes "*".
                RemoteHost = "*";
            }
            #endregion Check Variables

            // sessionKey is reused as the text of each log message.
            string sessionKey = string.Empty;

            // The try covers the connection, the three fetches and the whole appointment loop. The
            // early returns inside it leave before the catch, with Success set to true and ErrMsg
            // filled in.
            try
            {
                // This label stays in place until the first appointment is unpacked. An exception
                // thrown by CreateConnectionAsync or by any of the three fetch calls is therefore
                // reported under this stage.
                remoteAeTitle = "Initialize ObmelorMDPAgentConnection";
                // This flag is reset at the start of every query.
                momentumTools.m_ObmelorMDPLicenseMissingIDs = false;
                // Once the stored expiration has passed, the cached token is cleared, so the
                // expired token is never handed to Initialize.
                if (DateTime.Now > momentumTools.m_ObmelorMDPAgentTokenExpiration)
                {
                    // The expiration is compared with DateTime.Now, so it is read as a local time.
                    // After this line CreateConnectionAsync receives an empty token in place of
                    // the expired one.
                    momentumTools.m_ObmelorMDPAgentToken = string.Empty;
                }
                // All credentials and identifiers come from momentumTools fields. The only literal
                // argument is the "v1" string, which is passed as it stands.
                ObmelorMDPAgentConnection agentConnection = await ObmelorMDPAgentConnection.CreateConnectionAsync("v1",
                                                                                                   momentumTools.m_ObmelorMDPAgentKey,
                                                                                                   momentumTools.m_ObmelorMDPAgentSecret,
                                                                                                   momentumTools.m_ObmelorMDPAgentToken,
                                                                                                   momentumTools.m_ObmelorMDPPracticeId,
                                                                                                   momentumTools.m_ObmelorMDPDepartmentId,
                                                                                                   momentumTools.m_ObmelorMDPAgentBaseUrl,
                                                                                                   momentumTools.m_bObmelorMDPOverrideIDs);
                // Appointments, orders and providers are fetched in turn. The first failure logs,
                // returns with ErrMsg set and no rows, and skips the later fetches. An example
                // message is "Failed in QueryRetrieveCloud: RetrieveAppointmentsFromCloud",
                // followed by a newline and RetMessage when one is given.
                ObmelorMDPAgentRet apptRet = await momentumTools.RefreshObmelorMDPAppointments(agentConnection);
                // Both conditions must hold. A call that reports Success but gives a null Result
                // is treated the same as a failed call.
                if (!(apptRet.Success && (apptRet.Result != null)))
                {
                    // With an empty RetMessage the text is only the prefix and the stage, without
                    // the newline.
                    sessionKey = string.Concat(localAeTitle, ": RetrieveAppointmentsFromCloud");
                    if (!string.IsNullOrEmpty(apptRet.RetMessage))
                    {
                        sessionKey = $"{sessionKey}\n{apptRet.RetMessage}";
                    }
                    DGlobals.service.DLog(LogLevel.Error, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                    // Success is true on this failure path, so Success alone does not tell it
                    // apart from a normal return. Only the non-empty ErrMsg and the empty row set
                    // show that the fetch failed.
                    response.Success = true;
                    response.ErrMsg = sessionKey;
                    response.ResponseData = responseData;
                    return response;
                }
                // The orders call gets CancellationToken.None, so nothing in this method can
                // cancel it once it has started.
                ObmelorMDPAgentRet retAgent = await momentumTools.ObmelorGetOrdersThenable(agentConnection, System.Threading.CancellationToken.None);
                // The check is the same as for appointments: Success must be true and Result must
                // be non-null, or the method returns here.
                if (!(retAgent.Success && (retAgent.Result != null)))
                {
                    sessionKey = string.Concat(localAeTitle, ": RetrieveOrdersFromCloud");
                    if (!string.IsNullOrEmpty(retAgent.RetMessage))
                    {
                        sessionKey = $"{sessionKey}\n{retAgent.RetMessage}";
                    }
                    DGlobals.service.DLog(LogLevel.Error, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                    response.Success = true;
                    response.ErrMsg = sessionKey;
                    response.ResponseData = responseData;
                    return response;
                }
                // The loop later looks up providers through
                // momentumTools.m_ObmelorProvidersByProviderID rather than through
                // providerRet.Result. providerRet serves only as the success check.
                ObmelorMDPAgentRet providerRet = await momentumTools.RefreshObmelorMDPProviders(agentConnection);
                if (!(providerRet.Success && (providerRet.Result != null)))
                {
                    sessionKey = string.Concat(localAeTitle, ": RetrieveProvidersFromCloud");
                    if (!string.IsNullOrEmpty(providerRet.RetMessage))
                    {
                        sessionKey = $"{sessionKey}\n{providerRet.RetMessage}";
                    }
                    DGlobals.service.DLog(LogLevel.Error, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                    response.Success = true;
                    response.ErrMsg = sessionKey;
                    response.ResponseData = responseData;
                    return response;
                }
                // The loop reads the lists from momentumTools fields rather than from the Result
                // values checked above. If either list is null, no rows are added.
                if ((momentumTools.m_ObmelorAppointments != null) && (momentumTools.m_ObmelorOrders != null))
                {
                    // Each appointment gives at most one row, and rows are added in the order of
                    // m_ObmelorAppointments.
                    foreach (JToken Appointment in momentumTools.m_ObmelorAppointments)
                    {
                        // A null entry in the list is skipped without any log line.
                        if (Appointment != null)
                        {
                            remoteAeTitle = "Unpacking Appointment";
                            // Nested JSON objects stay JToken values in this dictionary, which the
                            // "as JToken" cast for Patient relies on.
                            Dictionary<string, object> dictAppt = Appointment.ToObject<Dictionary<string, object>>();
                            // CancelledDate is optional. A missing key leaves the string empty,
                            // and so does a key whose value is null, through Convert.ToString.
                            string sCancelledDate = string.Empty;
                            if (dictAppt.ContainsKey("CancelledDate"))
                            {
                                sCancelledDate = Convert.ToString(dictAppt["CancelledDate"]);
                            }
                            // RescheduledDate follows the same rule as CancelledDate, and the two
                            // are tested together further down.
                            string sRescheduledDate = string.Empty;
                            if (dictAppt.ContainsKey("RescheduledDate"))
                            {
                                sRescheduledDate = Convert.ToString(dictAppt["RescheduledDate"]);
                            }
                            // These keys are read by indexer, so an appointment missing
                            // ProviderID, PatientID or ScheduledProcedureStepStartDate throws
                            // KeyNotFoundException and ends the whole query through the outer
                            // catch. A key that is present with a null value becomes an empty
                            // string through Convert.ToString.
                            string sProviderID = Convert.ToString(dictAppt["ProviderID"]);
                            string sPatientID = Convert.ToString(dictAppt["PatientID"]);
                            // OrderID is optional. An appointment without one still produces a
                            // row, but that row has no accession number or procedure fields,
                            // because order matching is skipped.
                            string sOrderID = string.Empty;
                            if (dictAppt.ContainsKey("OrderID"))
                            {
                                sOrderID = Convert.ToString(dictAppt["OrderID"]);
                            }
                            // The same key is read again further down to build the start date and
                            // time of the row.
                            string sScheduledProcedureStepStartDate = Convert.ToString(dictAppt["ScheduledProcedureStepStartDate"]);
                            DateTime dtDateExam;
                            // Only appointments whose start date falls on today's local date are
                            // kept. The parse uses the current culture. An unparsable date is
                            // logged even without VerboseLogging, and that appointment is skipped.
                            if (DateTime.TryParse(sScheduledProcedureStepStartDate, out dtDateExam))
                            {
                                // Only the date part is compared, so the time of day in the string
                                // does not matter for the filter.
                                DateTime dtScheduledProcedureDate = dtDateExam.Date;
                                // DateTime.Today uses the local clock. By default, TryParse
                                // converts a string with a UTC offset or a trailing Z to local
                                // time before .Date is taken. For example, an appointment at 23:30
                                // local time on the previous day has a different date and is
                                // skipped.
                                DateTime dtSearchDate = DateTime.Today;
                                if (dtScheduledProcedureDate != dtSearchDate.Date)
                                {
                                    // Appointments on other days are dropped silently unless
                                    // VerboseLogging is set. A parse failure, by contrast, is
                                    // always logged.
                                    if (VerboseLogging)
                                    {
                                        string[] dateSegments = { "Search Date: ", sScheduledProcedureStepStartDate, " PatientID: ", sPatientID, " Obmelor ProviderID: ", sProviderID };
                                        sessionKey = string.Concat(dateSegments);
                                        if (!string.IsNullOrEmpty(sOrderID))
                                        {
                                            sessionKey = string.Concat(sessionKey, "\nOrderID: ", sOrderID);
                                        }
                                        DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                    }
                                    // continue moves on to the next appointment before any row is
                                    // built, so nothing from this appointment reaches
                                    // responseData.
                                    continue;
                                }
                            }
                            else
                            {
                                // This message uses the raw date string as received, which lets
                                // the log show exactly what failed to parse.
                                string[] parseSegments = { "Unable to parse appointment date: ", sScheduledProcedureStepStartDate, " PatientID: ", sPatientID, " Obmelor ProviderID: ", sProviderID };
                                sessionKey = string.Concat(parseSegments);
                                if (!string.IsNullOrEmpty(sOrderID))
                                {
                                    sessionKey = string.Concat(sessionKey, "\nOrderID: ", sOrderID);
                                }
                                DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                continue;
                            }
                            // Cancelled or rescheduled appointments produce no worklist row. Any
                            // non-empty value in either field counts.
                            if (!string.IsNullOrEmpty(sCancelledDate) || !string.IsNullOrEmpty(sRescheduledDate))
                            {
                                // A cancelled or rescheduled appointment only logs here. The row
                                // building sits in the else branch, so no continue is needed.
                                if (VerboseLogging)
                                {
                                    sessionKey = string.Concat("Removing Inappropriate sProviderId \nPatientID ", sPatientID, " Obmelor ProviderID: ", sProviderID);
                                    if (!string.IsNullOrEmpty(sOrderID))
                                    {
                                        sessionKey = string.Concat(sessionKey, "\nOrderID: ", sOrderID);
                                    }
                                    DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                }
                            }
                            else
                            {
                                // ReferringProviderID follows the same rule: a missing key ends
                                // the query. An ID not found in m_ObmelorProvidersByProviderID only
                                // leaves sRefPhysician empty.
                                string sReferringProviderID = Convert.ToString(dictAppt["ReferringProviderID"]);
                                // The lookup first checks the key. A key whose value is null or is
                                // not a JObject leaves refProvObj null, and sRefPhysician then
                                // stays empty.
                                JObject refProvObj = null;
                                if (momentumTools.m_ObmelorProvidersByProviderID.ContainsKey(sReferringProviderID))
                                {
                                    refProvObj = momentumTools.m_ObmelorProvidersByProviderID[sReferringProviderID] as JObject;
                                }
                                string sRefPhysician = string.Empty;
                                if (refProvObj != null)
                                {
                                    // Built as "LAST^FIRST^TITLE^". A missing FirstName or Title
                                    // leaves its slot empty, e.g. "LAST^^TITLE^", and the trailing
                                    // caret is always present.
                                    sRefPhysician = string.Concat(Convert.ToString(refProvObj["LastName"]), "^");
                                    if (refProvObj.ContainsKey("FirstName"))
                                    {
                                        sRefPhysician = string.Concat(sRefPhysician, Convert.ToString(refProvObj["FirstName"]));
                                    }
                                    sRefPhysician = string.Concat(sRefPhysician, "^");
                                    if (refProvObj.ContainsKey("Title"))
                                    {
                                        sRefPhysician = string.Concat(sRefPhysician, Convert.ToString(refProvObj["Title"]));
                                    }
                                    sRefPhysician = string.Concat(sRefPhysician, "^");
                                }
                                // These defaults stay in place when the appointment has no usable
                                // Patient object. The row then gets empty name, sex and requesting
                                // physician values and DateTime.MinValue as the birth date.
                                string sReqProviderID = string.Empty;
                                string sReqPhysician = string.Empty;
                                string sPatName = string.Empty;
                                DateTime dtBirthDate = DateTime.MinValue;
                                string sSex = string.Empty;
                                string sEncounterID = string.Empty;
                                string sApptDate = string.Empty;
                                string sAccn = string.Empty;
                                string sSchedProcedureID = string.Empty;
                                string sSchedProcedureDesc = string.Empty;
                                if (dictAppt.ContainsKey("Patient"))
                                {
                                    // The as cast yields null for any value that is not a JToken.
                                    // In that case the patient block is skipped and the defaults
                                    // above are kept.
                                    JToken tokenPatient = dictAppt["Patient"] as JToken;
                                    if (tokenPatient != null)
                                    {
                                        remoteAeTitle = "Unpacking Patient";
                                        // The stage label is not reset after the patient block. A
                                        // later failure, for example while reading the start time,
                                        // is still reported as "Unpacking Patient" unless a later
                                        // label has been set.
                                        Dictionary<string, object> dictPatient = tokenPatient.ToObject<Dictionary<string, object>>();
                                        // Components are joined only when present, with no
                                        // trailing caret. LastName alone gives "LAST", and
                                        // FirstName alone gives "^FIRST". MiddleName follows
                                        // whatever came before, so without FirstName it takes the
                                        // second slot.
                                        if (dictPatient.ContainsKey("LastName"))
                                        {
                                            // For example, LastName, FirstName and MiddleName give
                                            // "LAST^FIRST^MIDDLE", and LastName with MiddleName
                                            // only gives "LAST^MIDDLE".
                                            sPatName = Convert.ToString(dictPatient["LastName"]);
                                        }
                                        if (dictPatient.ContainsKey("FirstName"))
                                        {
                                            sPatName = string.Concat(sPatName, "^", Convert.ToString(dictPatient["FirstName"]));
                                        }
                                        if (dictPatient.ContainsKey("MiddleName"))
                                        {
                                            sPatName = string.Concat(sPatName, "^", Convert.ToString(dictPatient["MiddleName"]));
                                        }
                                        // EncounterID and AppointmentDate are read only to be
                                        // passed to SetNewAccessionNumber. Neither one is written
                                        // into the row.
                                        if (dictPatient.ContainsKey("EncounterID"))
                                        {
                                            sEncounterID = Convert.ToString(dictPatient["EncounterID"]);
                                        }
                                        if (dictPatient.ContainsKey("AppointmentDate"))
                                        {
                                            sApptDate = Convert.ToString(dictPatient["AppointmentDate"]);
                                        }
                                        // The call gets the appointment's PatientID together with
                                        // the patient's EncounterID and AppointmentDate. The row's
                                        // accession number still comes only from a matching order,
                                        // never from this call.
                                        if (!string.IsNullOrEmpty(sEncounterID) || !string.IsNullOrEmpty(sApptDate))
                                        {
                                            // This is called only when at least one of EncounterID
                                            // or AppointmentDate is known.
                                            bool resultSetNewAccessionNumber = momentumTools.m_DBUtils.SetNewAccessionNumber(sPatientID, sEncounterID, sApptDate, false);
                                        }
                                        if (dictPatient.ContainsKey("Sex"))
                                        {
                                            // Sex is copied as received, with no check against the
                                            // usual DICOM codes.
                                            sSex = Convert.ToString(dictPatient["Sex"]);
                                        }
                                        // DateOfBirth is read by indexer and with DateTime.Parse,
                                        // so a missing key or an unparsable value throws and ends
                                        // the whole query rather than skipping this appointment.
                                        // Without a Patient object this line is never reached and
                                        // dtBirthDate stays DateTime.MinValue.
                                        dtBirthDate = DateTime.Parse(Convert.ToString(dictPatient["DateOfBirth"]));
                                        // The requesting physician comes from the patient's
                                        // PrimaryProviderID and is formatted like the referring
                                        // physician.
                                        if (dictPatient.ContainsKey("PrimaryProviderID"))
                                        {
                                            // A PrimaryProviderID that is present but absent from
                                            // the provider lookup leaves sReqPhysician empty, just
                                            // as the referring physician case does.
                                            sReqProviderID = Convert.ToString(dictPatient["PrimaryProviderID"]);
                                            JObject reqProvObj = null;
                                            if (momentumTools.m_ObmelorProvidersByProviderID.ContainsKey(sReqProviderID))
                                            {
                                                reqProvObj = momentumTools.m_ObmelorProvidersByProviderID[sReqProviderID] as JObject;
                                            }
                                            // The reset leaves sReqPhysician empty when the
                                            // provider object is null or not a JObject.
                                            sReqPhysician = string.Empty;
                                            if (reqProvObj != null)
                                            {
                                                // As with the referring physician, a missing
                                                // LastName leaves the first slot empty, and the
                                                // string always ends with a caret.
                                                sReqPhysician = string.Concat(Convert.ToString(reqProvObj["LastName"]), "^");
                                                if (reqProvObj.ContainsKey("FirstName"))
                                                {
                                                    sReqPhysician = string.Concat(sReqPhysician, Convert.ToString(reqProvObj["FirstName"]));
                                                }
                                                sReqPhysician = string.Concat(sReqPhysician, "^");
                                                if (reqProvObj.ContainsKey("Title"))
                                                {
                                                    sReqPhysician = string.Concat(sReqPhysician, Convert.ToString(reqProvObj["Title"]));
                                                }
                                                sReqPhysician = string.Concat(sReqPhysician, "^");
                                            }
                                        }
                                    }
                                }
                                // Order matching runs only when the appointment names an OrderID.
                                // Without one, sAccn and both procedure fields stay empty.
                                if (!string.IsNullOrEmpty(sOrderID))
                                {
                                    // The first order whose PatientID and OrderID both equal the
                                    // appointment's wins, and the comparison is ordinal and
                                    // case-sensitive. Orders without an OrderID are never matched.
                                    // Every order must still carry a PatientID key, or the indexer
                                    // throws.
                                    foreach (JToken Order in momentumTools.m_ObmelorOrders)
                                    {
                                        // A null order entry is skipped without a log line, as
                                        // null appointments are.
                                        if (Order != null)
                                        {
                                            // A failure while unpacking any order, including one
                                            // that is never matched, is reported under this stage
                                            // and ends the whole query.
                                            remoteAeTitle = "Unpacking Order";
                                            Dictionary<string, object> dictOrder = Order.ToObject<Dictionary<string, object>>();
                                            string sOrderPatientID = Convert.ToString(dictOrder["PatientID"]);
                                            string sOrderIDToTest = string.Empty;
                                            if (dictOrder.ContainsKey("OrderID"))
                                            {
                                                sOrderIDToTest = Convert.ToString(dictOrder["OrderID"]);
                                            }
                                            if (!string.IsNullOrEmpty(sOrderIDToTest))
                                            {
                                                // String.Equals here is ordinal and case-sensitive,
                                                // so an order PatientID of "a1" does not match an
                                                // appointment PatientID of "A1".
                                                if (sOrderPatientID.Equals(sPatientID))
                                                {
                                                    if (sOrderIDToTest.Equals(sOrderID))
                                                    {
                                                        // These three keys are read by indexer, so a
                                                        // matching order that lacks any of them ends the
                                                        // query through the outer catch.
                                                        sAccn = Convert.ToString(dictOrder["AccessionNumber"]);
                                                        sSchedProcedureID = Convert.ToString(dictOrder["ScheduledProcedureStepID"]);
                                                        sSchedProcedureDesc = Convert.ToString(dictOrder["ReasonForTheRequestedProcedure"]);
                                                        // break stops at the first match. A later order with
                                                        // the same PatientID and OrderID is never read.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // With no matching order the row is still built, with empty
                                    // accession number and procedure fields.
                                    if (VerboseLogging)
                                    {
                                        // sAccn is also empty when a matching order was found but
                                        // its AccessionNumber is empty or null. The same message
                                        // is logged in both cases.
                                        if (string.IsNullOrEmpty(sAccn))
                                        {
                                            sessionKey = "Accn Number not determined! No Orders from Cloud";
                                            DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                        }
                                    }
                                }
                                else if (VerboseLogging)
                                {
                                    // sAccn is assigned only inside the OrderID branch, so here it
                                    // is always empty. With VerboseLogging, every appointment
                                    // without an OrderID logs this line, and its row is still
                                    // built afterwards.
                                    if (string.IsNullOrEmpty(sAccn))
                                    {
                                        sessionKey = "Not A Processable Appointment";
                                        DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                    }
                                }
                                // Date and time are joined with a space only when both are
                                // non-empty. With a date alone, only the date is parsed and the
                                // time is midnight.
                                string sDateofAppt = Convert.ToString(dictAppt["ScheduledProcedureStepStartDate"]);
                                // ScheduledProcedureStepStartTime is read by indexer, so an
                                // appointment missing that key throws to the outer catch. The
                                // error is reported under whichever stage label was set last.
                                string sTimeofAppt = Convert.ToString(dictAppt["ScheduledProcedureStepStartTime"]);
                                string sDateTimeofAppt = sDateofAppt;
                                if (!string.IsNullOrEmpty(sDateofAppt) && !string.IsNullOrEmpty(sTimeofAppt))
                                {
                                    // For example, a date string D and a time string T become "D
                                    // T", which is then parsed as a single value.
                                    sDateTimeofAppt = $"{sDateTimeofAppt} {sTimeofAppt}";
                                }
                                // This fallback is UTC time, while the filter above compares
                                // against the local date.
                                DateTime scheduledProcedureStartDateTime = DateTime.UtcNow;
                                if (string.IsNullOrEmpty(sDateTimeofAppt))
                                {
                                    sessionKey = "Appointment start date is empty.  Using DateTime.UtcNow!!";
                                }
                                else if (!DateTime.TryParse(sDateTimeofAppt, out scheduledProcedureStartDateTime))
                                {
                                    // On failure TryParse leaves its out value at
                                    // DateTime.MinValue, so UtcNow has to be assigned again here.
                                    scheduledProcedureStartDateTime = DateTime.UtcNow;
                                    sessionKey = $"DateTime.TryParse failed for Appointment start date: {sDateTimeofAppt}.  Using DateTime.UtcNow!!";
                                }
                                if (VerboseLogging)
                                {
                                    if (scheduledProcedureStartDateTime == DateTime.UtcNow)
                                    {
                                        if (!string.IsNullOrEmpty(sessionKey))
                                        {
                                            DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                        }
                                    }
                                }
                                if (VerboseLogging)
                                {
                                    // This line and the per-tag lines below are written only with
                                    // VerboseLogging. The entry line near the end of the row is
                                    // logged either way.
                                    sessionKey = "Processing Acceptable Appointment";
                                    DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                }
                                remoteAeTitle = "Building Worklist Entry";
                                // dictEntry holds one row: tag number to element data, plus the
                                // sequence list under ScheduledProcedureStepSequence. It is
                                // created fresh for each appointment.
                                Dictionary<uint, object> dictEntry = new Dictionary<uint, object>();
                                // Every branch below assigns oValue or throws, so no value carries
                                // over from the previous tag.
                                object oValue = string.Empty;
                                // This fixed set of 15 tags is included in every row, whatever the
                                // request asked for.
                                var DICOMneededTagList = new List<uint>();
                                DICOMneededTagList.Add(DICOMTags.RequestedProcedureID);
                                DICOMneededTagList.Add(DICOMTags.RequestedProcedureDescription);
                                DICOMneededTagList.Add(DICOMTags.StudyInstanceUID);
                                DICOMneededTagList.Add(DICOMTags.RequestedProcedurePriority);
                                DICOMneededTagList.Add(DICOMTags.ReasonForTheRequestedProcedure);
                                DICOMneededTagList.Add(DICOMTags.AccessionNumber);
                                DICOMneededTagList.Add(DICOMTags.RequestingPhysician);
                                DICOMneededTagList.Add(DICOMTags.ReferringPhysicianName);
                                DICOMneededTagList.Add(DICOMTags.AdmissionID);
                                DICOMneededTagList.Add(DICOMTags.InstitutionName);
                                DICOMneededTagList.Add(DICOMTags.PatientName);
                                DICOMneededTagList.Add(DICOMTags.PatientID);
                                DICOMneededTagList.Add(DICOMTags.PatientBirthDate);
                                DICOMneededTagList.Add(DICOMTags.PatientSex);
                                DICOMneededTagList.Add(DICOMTags.PatientWeight);
                                // For example, a request for PatientID and Modality gives
                                // PatientID, Modality, and then the 14 needed tags other than
                                // PatientID, which is already present.
                                var requestedTagList = new List<uint>();
                                // Requested keys come first and each needed tag is appended only
                                // if missing. The row therefore holds every requested tag plus
                                // this fixed set.
                                requestedTagList.AddRange(responseData.RequestedMatchingKeys);
                                foreach (uint tagRequested in DICOMneededTagList)
                                {
                                    if (!requestedTagList.Contains(tagRequested))
                                    {
                                        requestedTagList.Add(tagRequested);
                                    }
                                }
                                List<uint> sequenceTagList;
                                // When the request names no sequence keys, these default step
                                // attributes are returned. Otherwise only the requested ones are
                                // returned, even if they leave out some of the defaults.
                                if (responseData.RequestedSequenceKeys.Count() == 0)
                                {
                                    var sqTagList = new List<uint>();
                                    sqTagList.Add(DICOMTags.ScheduledStationAETitle);
                                    sqTagList.Add(DICOMTags.ScheduledProcedureStepStartDate);
                                    sqTagList.Add(DICOMTags.ScheduledProcedureStepStartTime);
                                    sqTagList.Add(DICOMTags.Modality);
                                    sqTagList.Add(DICOMTags.ScheduledPerformingPhysicianName);
                                    sqTagList.Add(DICOMTags.ScheduledProcedureStepDescription);
                                    sqTagList.Add(DICOMTags.ScheduledProcedureStepLocation);
                                    sqTagList.Add(DICOMTags.ScheduledProcedureStepID);
                                    sequenceTagList = sqTagList;
                                }
                                else
                                {
                                    // The keys are copied into a new list, so the request's own
                                    // key collection is never changed here.
                                    sequenceTagList = new List<uint>();
                                    sequenceTagList.AddRange(responseData.RequestedSequenceKeys);
                                }
                                // Distinct keeps dictEntry.Add from throwing when the request
                                // repeats a tag or names one that is also in the needed list.
                                foreach (uint tag in requestedTagList.Distinct().ToList())
                                {
                                    string sTagName = string.Empty;
                                    // The element is looked up by tag for each tag of each row,
                                    // and it receives its value through SetElementValue below.
                                    DICOMElement element = DICOM.LookupDICOMElement(tag);
                                    // Tags without a secondaryTagHandlers entry are sent with an
                                    // empty value. The entry also supplies the name shown in the
                                    // log.
                                    if (secondaryTagHandlers.ContainsKey(tag))
                                    {
                                        // The handler record supplies both the display name used
                                        // in the log and the Tag value that the branches below
                                        // test.
                                        ElementRecord tmpTag = secondaryTagHandlers[tag];
                                        sTagName = tmpTag.Name;
                                        if (tmpTag.Tag == DICOMTags.AccessionNumber)
                                        {
                                            oValue = sAccn;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.Modality)
                                        {
                                            // Modality takes RemoteHost, which is "*" when the
                                            // caller gave none or gave one longer than
                                            // DICOM_QUERY_VALUE_MAXLEN.
                                            oValue = RemoteHost;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.InstitutionName)
                                        {
                                            // InstitutionName takes QueryLevel exactly as passed
                                            // in, with no length check here.
                                            oValue = QueryLevel;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ReferringPhysicianName)
                                        {
                                            oValue = sRefPhysician;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.PatientName)
                                        {
                                            oValue = sPatName;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.PatientID)
                                        {
                                            oValue = sPatientID;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.PatientBirthDate)
                                        {
                                            oValue = dtBirthDate;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.PatientSex)
                                        {
                                            oValue = sSex;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.PatientWeight)
                                        {
                                            // PatientWeight is always sent empty, since the cloud
                                            // data read here carries no weight.
                                            oValue = string.Empty;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.StudyInstanceUID)
                                        {
                                            // This throw sits outside the per-tag try below, so it
                                            // reaches the outer catch, stops every remaining
                                            // appointment and reports the stage "Building Worklist
                                            // Entry" with the message.
                                            throw new Exception("StudyInstanceUID not handled");
                                        }
                                        else if (tmpTag.Tag == DICOMTags.AdmissionID)
                                        {
                                            oValue = sPatientID;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.RequestingPhysician)
                                        {
                                            oValue = sReqPhysician;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.RequestedProcedureID)
                                        {
                                            oValue = sSchedProcedureID;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.RequestedProcedureDescription)
                                        {
                                            oValue = sSchedProcedureDesc;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.RequestedProcedurePriority)
                                        {
                                            // Every row gets the same fixed priority.
                                            oValue = "MEDIUM";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledStationAETitle)
                                        {
                                            // The station AE title and the station name get the
                                            // same fixed text in every row.
                                            oValue = "DICOMRT_AGENT_TO_WORKLIST";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledStationName)
                                        {
                                            oValue = "DICOMRT_AGENT_TO_WORKLIST";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepStartDate)
                                        {
                                            // The date tag and the time tag get the same DateTime.
                                            // How each element takes its part is left to
                                            // SetElementValue.
                                            oValue = scheduledProcedureStartDateTime;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepStartTime)
                                        {
                                            oValue = scheduledProcedureStartDateTime;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepDescription)
                                        {
                                            oValue = sSchedProcedureDesc;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepID)
                                        {
                                            oValue = sSchedProcedureID;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepLocation)
                                        {
                                            // The step location is the configured department ID,
                                            // not a value taken from the appointment.
                                            oValue = momentumTools.m_ObmelorMDPDepartmentId;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledPerformingPhysicianName)
                                        {
                                            // The performing physician repeats the referring
                                            // physician's name.
                                            oValue = sRefPhysician;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ReasonForTheRequestedProcedure)
                                        {
                                            // This tag gets the fixed text, not the order's
                                            // ReasonForTheRequestedProcedure. The order's value
                                            // goes into RequestedProcedureDescription and
                                            // ScheduledProcedureStepDescription instead.
                                            oValue = "DICOMRT_AGENT_TO_WORKLIST";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.LastMenstrualDate)
                                        {
                                            oValue = string.Empty;
                                        }
                                        else
                                        {
                                            oValue = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        oValue = string.Empty;
                                    }
                                    // SetElementValue receives oValue as a string, a DateTime or
                                    // the department ID and converts it into element data.
                                    SetElementValue(element, oValue);
                                    if (VerboseLogging)
                                    {
                                        string strData = string.Empty;
                                        // element.Data may still be null at this point. The
                                        // fill-in by VR happens only in the try below.
                                        if (element.Data != null)
                                        {
                                            strData = Convert.ToString(element.Data);
                                        }

                                        // The tag prints as eight hex digits, e.g. AccessionNumber
                                        // (0008,0050) as "00080050". The detail line adds the
                                        // element data after a colon, and the summary leaves it
                                        // out.
                                        string[] segments = { "Replacing Element Tag ", tag.ToString("X8"), ":", element.VR, " with ", sTagName };
                                        string sDetail = string.Concat(segments);
                                        string sSummary = sDetail;
                                        sDetail = string.Concat(sDetail, ":", strData);
                                        DGlobals.service.DLog(LogLevel.Info, sDetail, sSummary, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                    }
                                    // A failure here drops only this tag from the row. It is
                                    // logged and the loop goes on with the next tag.
                                    try
                                    {
                                        // Elements left without data get a zero or empty value by
                                        // VR: AS and DS get ushort 0, IS and UL get ulong 0, and
                                        // any other VR gets an empty string. Every tag added to
                                        // the row therefore carries non-null data.
                                        if (element.Data == null)
                                        {
                                            // The VR test uses exact, case-sensitive string
                                            // comparison against the two-letter codes.
                                            if (element.VR.Equals("AS") || element.VR.Equals("DS"))
                                            {
                                                element.InitWithData((ushort)0);
                                            }
                                            else if (element.VR.Equals("IS") || element.VR.Equals("UL"))
                                            {
                                                element.InitWithData((ulong)0);
                                            }
                                            else
                                            {
                                                element.InitWithData(string.Empty);
                                            }
                                        }
                                        // The row maps each tag to element.Data, while the
                                        // sequence item built in the next loop holds the element
                                        // itself.
                                        dictEntry.Add(tag, element.Data);
                                    }
                                    catch (Exception ex)
                                    {
                                        // After this catch the failed tag is missing from this row
                                        // only. Other tags and other appointments carry on.
                                        string messageuse = "Exception while replacing Element DICOMTags";
                                        string strExceptiondata = ex.Message;
                                        sessionKey = string.Concat(messageuse, strExceptiondata);
                                        DGlobals.service.DLog(LogLevel.Error, sessionKey, sessionKey, "GetRTRecordJSON", DICOMEventType.SYSTEMEVENT_AGENT, true, ex);
                                    }
                                }
                                // All scheduled procedure step tags go into this one item, so each
                                // appointment row carries a sequence with exactly one item.
                                SQItem sqItem = new SQItem(null);
                                var newStepList1 = new List<SQItem>();
                                newStepList1.Add(sqItem);
                                List<SQItem> newStepList = newStepList1;
                                // This loop handles a smaller set of tags than the main one. A tag
                                // asked for inside the sequence, such as RequestedProcedureID,
                                // gets an empty value here even though the main loop fills it.
                                foreach (uint tag in sequenceTagList.Distinct().ToList())
                                {
                                    DICOMElement element = DICOM.LookupDICOMElement(tag);
                                    string sTagName = string.Empty;
                                    if (secondaryTagHandlers.ContainsKey(tag))
                                    {
                                        ElementRecord tmpTag = secondaryTagHandlers[tag];
                                        sTagName = tmpTag.Name;
                                        // Each tag handled here gets the same value as it would in
                                        // the main loop, so a tag sent both at the top level and
                                        // inside the sequence agrees in both places.
                                        if (tmpTag.Tag == DICOMTags.Modality)
                                        {
                                            oValue = RemoteHost;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledStationAETitle)
                                        {
                                            oValue = "DICOMRT_AGENT_TO_WORKLIST";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledStationName)
                                        {
                                            oValue = "DICOMRT_AGENT_TO_WORKLIST";
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepStartDate)
                                        {
                                            oValue = scheduledProcedureStartDateTime;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepStartTime)
                                        {
                                            oValue = scheduledProcedureStartDateTime;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepDescription)
                                        {
                                            oValue = sSchedProcedureDesc;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepID)
                                        {
                                            oValue = sSchedProcedureID;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledProcedureStepLocation)
                                        {
                                            oValue = momentumTools.m_ObmelorMDPDepartmentId;
                                        }
                                        else if (tmpTag.Tag == DICOMTags.ScheduledPerformingPhysicianName)
                                        {
                                            oValue = sRefPhysician;
                                        }
                                        else
                                        {
                                            oValue = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        oValue = string.Empty;
                                    }
                                    SetElementValue(element, oValue);
                                    if (VerboseLogging)
                                    {
                                        string strData = string.Empty;
                                        if (element.Data != null)
                                        {
                                            strData = Convert.ToString(element.Data);
                                        }

                                        // An example line is "Replacing Element for Sequence
                                        // 00400100 Tag 00400002:DA with " followed by the handler
                                        // name.
                                        string[] segments = { "Replacing Element for Sequence ", DICOMTags.ScheduledProcedureStepSequence.ToString("X8"), " Tag ", tag.ToString("X8"), ":", element.VR, " with ", sTagName };
                                        string sDetail = string.Concat(segments);
                                        string sSummary = sDetail;
                                        sDetail = string.Concat(sDetail, ":", strData);
                                        DGlobals.service.DLog(LogLevel.Info, sDetail, sSummary, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                    }
                                    // Elements are filled in by VR in the same way as in the main
                                    // loop. A failure here drops only that element from the
                                    // sequence item.
                                    try
                                    {
                                        if (element.Data == null)
                                        {
                                            if (element.VR.Equals("AS") || element.VR.Equals("DS"))
                                            {
                                                element.InitWithData((ushort)0);
                                            }
                                            else if (element.VR.Equals("IS") || element.VR.Equals("UL"))
                                            {
                                                element.InitWithData((ulong)0);
                                            }
                                            else
                                            {
                                                element.InitWithData(string.Empty);
                                            }
                                        }
                                        // The element object itself is added to the single item,
                                        // not just its data as in dictEntry.
                                        newStepList[0].ElementList.Add(element);
                                    }
                                    catch (Exception ex)
                                    {
                                        string messageuse = "Exception while replacing newStepList Element DICOMTags";
                                        string strExceptiondata = ex.Message;
                                        sessionKey = string.Concat(messageuse, strExceptiondata);
                                        DGlobals.service.DLog(LogLevel.Error, sessionKey, sessionKey, "GetRTRecordJSON", DICOMEventType.SYSTEMEVENT_AGENT, true, ex);
                                    }
                                }

                                // This line is logged for every row built, whether or not
                                // VerboseLogging is set, and it shows an empty accession number
                                // when no order matched.
                                sessionKey = string.Concat("Making DICOMRT_Log entry for Patient_ID:: ", sPatientID, " Accession_Number:: ", sAccn);
                                DGlobals.service.DLog(LogLevel.Info, sessionKey, sessionKey, "ObmelorMDPAgent", DICOMEventType.SYSTEMEVENT_AGENT, false, null);
                                // This key must not already be in dictEntry. Dictionary.Add throws
                                // on a duplicate key, and the outer catch would then end the
                                // query.
                                dictEntry.Add(DICOMTags.ScheduledProcedureStepSequence, newStepList);
                                // Rows accumulate in responseData. If a later appointment throws,
                                // the rows added so far are still returned through the catch.
                                responseData.AddResponseRow(dictEntry);
                            }
                        }
                    }
                }
                // Success is not assigned on this path, and ErrMsg is left unset.
                response.ResponseData = responseData;
                agentConnection = null;
            }
            catch (Exception ex)
            {
                // Any exception from any appointment lands here and ends the loop. Rows already
                // added by AddResponseRow stay in responseData and are returned. ErrMsg is the
                // stage from remoteAeTitle, a newline and the exception message, e.g. "Unpacking
                // Order\n" followed by that message.
                response.Success = false;
                // The stage text comes first, so the log and the caller can see where processing
                // stopped. Rows from earlier appointments are kept.
                response.ErrMsg = $"{remoteAeTitle}\n{ex.Message}";
                response.ResponseData = responseData;
            }
            // The catch does not return, so both the normal path and the error path end here with
            // the same response object.
            return response;
        }
    }
}
