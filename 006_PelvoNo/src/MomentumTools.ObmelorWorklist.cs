/*
 * Builds a worklist result for one accession number query. It starts from the stored patient study
 * data and, once per application pass, tests the provider connection, resets appointment and order
 * data and fetches chart order types. It then matches the patient against cached appointments to
 * fill in name, contact details, physicians and study date, and gets a department ID either from
 * that appointment or from the service's encounter list. With that department ID it looks for a
 * cached order. Failing that, it queries each appointment's orders for the newest one with a known
 * order type and, if a setting allows, matches cached orders by patient ID alone. Most failures
 * set Success to false with a message and return early; the caches, provider lookup tables and the
 * refreshed-this-pass flag are members shared across the partial class.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using PelvoNo.Logging;
using PelvoNo.Utils;

namespace PelvoNo
{
    public partial class MomentumTools
    {
#region Obmelor Methods

        /// <summary>
        /// Gets the patient's study data for the worklist from the Obmelor Mobile Data Provider
        /// </summary>
        /// <returns>WorklistPatientDataRet with the patient, appointment and order data that was found</returns>
        public async Task<WorklistPatientDataRet> GetDataFromObmelorMobileDataProvider(AccessionNumberData Query, Cloud.ObmelorMDPAgentConnection Connection, bool IncludeDetails, CancellationToken CancelToken)
        {
            // Every exit path returns this single object; failures fill in Success, ErrorMsg and
            // the Found flags, while successful lookups fill PatientStudy field by field.
            WorklistPatientDataRet worklistResult = new WorklistPatientDataRet();

            // The value is not used as a lookup key; it is only the prefix of every error and log
            // message built below.
            string patientKey = "Obmelor";

            PatientStudyData patient = new PatientStudyData();

            bool ReRetrievingDataForAccessionNumber = false;
            // The helper fills `patient` through the ref argument and reports through the out flag
            // whether the data is being fetched again. A false return ends the call before any
            // service traffic happens.
            if (!CheckForAccessionNumberData(ref patient, Query, out ReRetrievingDataForAccessionNumber, IncludeDetails))
            {
                worklistResult.Success = false;
                worklistResult.ErrorMsg = patientKey + ", unable to find the accession number data.";
                // The extra sentence is added only when the out flag is set. The caller can then
                // tell a pending reload from data that is simply absent.
                if (ReRetrievingDataForAccessionNumber)
                {
                    worklistResult.ErrorMsg = worklistResult.ErrorMsg + " The data is being retrieved again.";
                }
                return worklistResult;
            }
            else
            {
                // Later edits go to the object returned by Copy, while comparisons and date bounds
                // below keep reading `patient`. Both its PatientID and StudyDate act as the
                // baseline for matching.
                worklistResult.PatientStudy = patient.Copy();
            }
            // The flag is set only after all three calls succeed. A failure in any of them leaves
            // it false, so the next call repeats the whole test, reset and order-type sequence.
            if (!m_ObmelorRefreshedWorklistDataThisPass)
            {//only want to do this once per application pass
                var athenaretresult = await TestAndInitObmelorMDPAgentConnection(Connection, CancelToken);
                if (!athenaretresult.Success)
                {
                    // Thread.Sleep blocks the current thread, not just this task, for the
                    // configured delay. Only after that does the failure reach the caller, so a
                    // caller that retries at once has already waited that long.
                    Thread.Sleep(ObmelorRetryDelayMilliseconds);
                    worklistResult.Success = false;
                    worklistResult.ErrorMsg = athenaretresult.RetMessage;
                    return worklistResult;
                }
                // The reset must both report success and return a non-null Result. Otherwise the
                // pass stops here, before the order-type request.
                athenaretresult = await ResetObmelorAppointmentsAndOrdersData(Connection, CancelToken);
                if (!athenaretresult.Success || athenaretresult.Result == null)
                {
                    // The message is the prefix plus the service text with no separator between
                    // them. With a blank RetMessage it becomes "Obmelor (RetMessage was blank).".
                    string sourceInfo = patientKey;
                    if (!String.IsNullOrEmpty(athenaretresult.RetMessage))
                    {
                        sourceInfo = sourceInfo + athenaretresult.RetMessage;
                    }
                    else
                    {
                        sourceInfo = sourceInfo + " (RetMessage was blank).";
                    }
                    Thread.Sleep(ObmelorRetryDelayMilliseconds);
                    worklistResult.Success = false;
                    worklistResult.ErrorMsg = sourceInfo;
                    return worklistResult;
                }
                // Only the success of this call and the presence of a Result gate the flag. The
                // order-type table itself is filled further down, and only when it is still empty
                // at that point.
                athenaretresult = await Cloud.ObmelorTools.GetObmelorMDPChartOrderTypes(Connection, CancelToken);
                if (!athenaretresult.Success || athenaretresult.Result == null)
                {
                    string sourceInfo = patientKey;
                    if (!String.IsNullOrEmpty(athenaretresult.RetMessage))
                    {
                        sourceInfo = sourceInfo + athenaretresult.RetMessage;
                    }
                    else
                    {
                        sourceInfo = sourceInfo + " (RetMessage was blank).";
                    }
                    // Pauses the same way as the connection test before reporting the order-type
                    // failure.
                    Thread.Sleep(ObmelorRetryDelayMilliseconds);
                    worklistResult.Success = false;
                    worklistResult.ErrorMsg = sourceInfo;
                    return worklistResult;
                }
                m_ObmelorRefreshedWorklistDataThisPass = true;
            }
            // Holds a label for the current stage. The outer catch prints it after the prefix, so
            // an exception in the order loop reads "ObmelorObmelor Order loop. , " followed by the
            // exception text.
            string studyId = "Obmelor worklist lookup.";
            try
            {
                // Both caches must be present. If either is null, the else branch at the end
                // builds a message naming which one is null, and nothing else runs.
                if (m_ObmelorAppointments != null && m_ObmelorOrders != null)
                {
                    // Stays empty unless an appointment for the queried patient was found. The
                    // service request below uses it to decide whether to limit the search to the
                    // stored study date.
                    string PatientAccountID = String.Empty;
                    // Despite the name, this holds a department ID. It is empty when no
                    // appointment supplied one, and whether it is empty picks between the
                    // cached-order search and the per-appointment order queries.
                    string responseText = String.Empty;
                    Dictionary<string, object> Appt = null;
                    // Appointments for other patients are skipped. The first appointment whose
                    // patient ID equals the queried one overwrites the result fields and ends the
                    // loop. If none matches, the result keeps the stored patient data, and
                    // FoundAppointmentData stays false.
                    foreach (var appt in m_ObmelorAppointments)
                    {
                        if (appt != null)
                        {
                            studyId = "Obmelor Appointment loop.";
                            // Each cached appointment is turned into a dictionary. Reading
                            // "patientid" through the indexer throws KeyNotFoundException if the
                            // key is absent, and that exception lands in the outer catch with the
                            // loop's stage label.
                            Appt = appt.ToObject<Dictionary<string, object>>();
                            if (!String.Equals(patient.PatientID, Appt["patientid"].ToString()))
                            {
                                continue;
                            }
                            PatientAccountID = Appt["patientid"].ToString();
                            worklistResult.PatientStudy.PatientID = Appt["patientid"].ToString();

                            // This is always true at this point, because appointments whose
                            // patient ID differs were skipped just above.
                            worklistResult.FoundAppointmentData = String.Equals(patient.PatientID, worklistResult.PatientStudy.PatientID);

                            // The provider is looked up by ID in the table shared with other
                            // members. An unknown ID leaves the name empty, and that clears any
                            // referring physician taken from the stored data.
                            string ProviderID = Appt["providerid"].ToString();
                            JObject ProviderInfo = null;
                            if (m_ObmelorProvidersByProviderID.ContainsKey(ProviderID))
                            {
                                ProviderInfo = (JObject)m_ObmelorProvidersByProviderID[ProviderID];
                            }
                            string ProviderName = string.Empty;
                            if (ProviderInfo != null)
                            {
                                // Builds "Last^First^Notes^", leaving a component empty when its
                                // key is missing; with only a last name the result is "Last^^^".
                                // "lastname" is read without a key check, so a missing one throws.
                                ProviderName = ProviderInfo["lastname"].ToString() + "^";
                                if (ProviderInfo.ContainsKey("firstname"))
                                {
                                    ProviderName += ProviderInfo["firstname"].ToString();
                                }
                                ProviderName += "^";
                                if (ProviderInfo.ContainsKey("providernotes"))
                                {
                                    ProviderName += ProviderInfo["providernotes"].ToString();
                                }
                                ProviderName = ProviderName + "^";
                            }
                            worklistResult.PatientStudy.ReferringPhysician = ProviderName;
                            if (Appt.ContainsKey("patient"))
                            {
                                // The nested patient object is converted the same way. The name is
                                // reset first, and each present part is appended after a caret, so
                                // last and middle without a first name give "Last^Middle".
                                Dictionary<string, object> obmelorPatient = ((JToken)Appt["patient"]).ToObject<Dictionary<string, object>>();
                                worklistResult.PatientStudy.PatientName = String.Empty;
                                if (obmelorPatient.ContainsKey("lastname"))
                                {
                                    worklistResult.PatientStudy.PatientName = obmelorPatient["lastname"].ToString();
                                }
                                if (obmelorPatient.ContainsKey("firstname"))
                                {
                                    worklistResult.PatientStudy.PatientName += @"^" + obmelorPatient["firstname"].ToString();
                                }
                                if (obmelorPatient.ContainsKey("middlename"))
                                {
                                    worklistResult.PatientStudy.PatientName += @"^" + obmelorPatient["middlename"].ToString();
                                }
                                if (obmelorPatient.ContainsKey("email"))
                                {
                                    worklistResult.PatientStudy.EmailAddr = obmelorPatient["email"].ToString();
                                }
                                if (obmelorPatient.ContainsKey("homephone"))
                                {
                                    worklistResult.PatientStudy.PhoneNum = obmelorPatient["homephone"].ToString();
                                }
                                // Email and phone keep whatever the stored data had when the keys
                                // are missing. They are written back to the local database
                                // whenever either one is non-empty, even if neither came from this
                                // appointment.
                                if ((!string.IsNullOrEmpty(worklistResult.PatientStudy.EmailAddr)
                                       || !string.IsNullOrEmpty(worklistResult.PatientStudy.PhoneNum)))
                                {
                                    m_DBUtils.SetEmailAddrAndPhoneForPatientByID(worklistResult.PatientStudy.PatientID,
                                                                                 worklistResult.PatientStudy.EmailAddr,
                                                                                 worklistResult.PatientStudy.PhoneNum);
                                }
                                if (obmelorPatient.ContainsKey("sex"))
                                {
                                    worklistResult.PatientStudy.PatientSex = obmelorPatient["sex"].ToString();
                                }
                                // "dob" is read without a key check, unlike the other patient
                                // fields, so an appointment missing it throws into the outer
                                // catch.
                                worklistResult.PatientStudy.PatientBirthDate = obmelorPatient["dob"].ToString().SafeParseAndConvertToDateTime();
                                if (obmelorPatient.ContainsKey("patientnotes"))
                                {
                                    // The "patientnotes" value is used as a key into the
                                    // provider-by-ID table. The matching provider, formatted as
                                    // "Last^First^Notes^", becomes the performing physician, and
                                    // no match sets it to empty.
                                    string patientMRN = obmelorPatient["patientnotes"].ToString();

                                    JObject MRNProviderInfo = null;
                                    if (m_ObmelorProvidersByProviderID.ContainsKey(patientMRN))
                                    {
                                        MRNProviderInfo = (JObject)m_ObmelorProvidersByProviderID[patientMRN];
                                    }
                                    string MRNProviderName = string.Empty;
                                    if (MRNProviderInfo != null)
                                    {
                                        MRNProviderName = MRNProviderInfo["lastname"].ToString() + "^";
                                        if (MRNProviderInfo.ContainsKey("firstname"))
                                        {
                                            MRNProviderName += MRNProviderInfo["firstname"].ToString();
                                        }
                                        MRNProviderName += "^";
                                        if (MRNProviderInfo.ContainsKey("providernotes"))
                                        {
                                            MRNProviderName += MRNProviderInfo["providernotes"].ToString();
                                        }
                                        MRNProviderName = MRNProviderName + "^";
                                    }
                                    worklistResult.PatientStudy.PerformingPhysician = MRNProviderName;
                                }
                            }
                            // The department ID links the appointment to orders. Without it,
                            // responseText is emptied, which sends the code below to the service
                            // for encounters instead of the cached-order search.
                            if (Appt.ContainsKey("departmentid"))
                            {
                                string departmentid = Appt["departmentid"].ToString();
                                responseText = departmentid;
                            }
                            else
                            {
                                responseText = string.Empty;
                            }
                            // Both "apptdate" and "appttime" must exist as keys. The two are
                            // joined with a space only when both are non-empty, so a blank time
                            // leaves the date text alone.
                            string apptDate = Appt["apptdate"].ToString();
                            string apptDateTime = Appt["appttime"].ToString();
                            string combinedApptDateTime = apptDate;
                            if (!String.IsNullOrEmpty(apptDate) && !String.IsNullOrEmpty(apptDateTime))
                            {
                                combinedApptDateTime = combinedApptDateTime + " " + apptDateTime;
                            }
                            // Today's date is the fallback both for a blank value and for a failed
                            // parse, and each case records its own message.
                            DateTime apptDTObj = DateTime.Today;
                            string dateMessage = String.Empty;
                            if (String.IsNullOrEmpty(combinedApptDateTime))
                            {
                                dateMessage = patientKey + ", appointment date and time were blank.";
                            }
                            else if (!DateTime.TryParse(combinedApptDateTime, out apptDTObj))
                            {
                                apptDTObj = DateTime.Today;
                                dateMessage = patientKey + ", unable to parse Started Date and Time: " + combinedApptDateTime + ".";
                            }
                            // The log fires whenever the value equals DateTime.Today (midnight
                            // today), which covers both fallbacks. It does not fire when parsing
                            // produced any other time.
                            if (m_DebugMode)
                            {
                                if (apptDTObj == DateTime.Today)
                                {
                                    Logging.Log.Error(LogLevel.Error, dateMessage, patientKey, null);
                                }
                            }
                            // StudyDate keeps only the day, while StudyDateTime keeps the parsed
                            // time of day as well.
                            worklistResult.PatientStudy.StudyDate = apptDTObj.Date;
                            worklistResult.PatientStudy.StudyDateTime = apptDTObj;
                            // The loop stops at the first appointment for the queried patient.
                            if (worklistResult.FoundAppointmentData)
                            {
                                break;
                            }
                        }
                    }
                    // An empty department ID means the cache gave no usable appointment, so
                    // appointments are requested from the service. If the cache yielded no patient
                    // ID, the search is limited to the stored study date. Otherwise both bounds
                    // stay DateTime.MinValue and the matched appointment's patient ID is passed as
                    // the account ID.
                    if (String.IsNullOrEmpty(responseText))
                    {
                        // When an appointment matched, both bounds stay DateTime.MinValue and the
                        // matched patient ID goes out as the account ID. Otherwise the search is
                        // pinned to the stored study date with an empty account ID.
                        DateTime startDate = DateTime.MinValue;
                        DateTime endDate = DateTime.MinValue;
                        if (String.IsNullOrEmpty(PatientAccountID))
                        {
                            startDate = patient.StudyDate;
                            endDate = patient.StudyDate;
                        }
                        ObmelorMDPAgentRet agentResult = await Cloud.ObmelorTools.GetObmelorMDPChartEncounters(patient.PatientID, startDate, endDate, Connection, PatientAccountID, CancelToken);
                        if (agentResult.Success && agentResult.Result != null)
                        {
                            try
                            {
                                // If the first reply has no appointments, or the key is missing,
                                // the request is repeated on the stored study date with no account
                                // ID. A cast failure here is swallowed and leaves the first reply
                                // in place.
                                JArray foundAppointments = (JArray)agentResult.Result["appointments"];
                                if (foundAppointments == null || foundAppointments.Count == 0)
                                {
                                    startDate = patient.StudyDate;
                                    endDate = patient.StudyDate;
                                    agentResult = await Cloud.ObmelorTools.GetObmelorMDPChartEncounters(patient.PatientID, startDate, endDate, Connection, String.Empty, CancelToken);
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Whichever reply is current, first or retried, is read here; an
                        // unsuccessful or empty one ends the call with "unable to retrieve
                        // appointments".
                        if (agentResult.Success && agentResult.Result != null)
                        {
                            try
                            {
                                JArray injAppointments = (JArray)agentResult.Result["appointments"];
                                // A reply without an "appointments" array makes this line throw.
                                // The catch below then reports it and clears both Found flags.
                                if (injAppointments.Count > 0)
                                {
                                    JToken latestAppointment = null;
                                    // With several appointments, the one with the latest parsed
                                    // "date" wins, and on equal dates the earlier one in the list
                                    // is kept. For example, dates of day 1 and day 3 select day 3.
                                    // One unparseable date fails the whole call.
                                    if (injAppointments.Count > 1)
                                    {
                                        DateTime latestDate = DateTime.MinValue;
                                        foreach (JToken appointment in injAppointments)
                                        {
                                            string appointmentDate = appointment["date"].ToString();
                                            // This is overwritten for each appointment while
                                            // scanning. The winner's department ID is assigned
                                            // again after the loop, so the last item's value does
                                            // not stick.
                                            responseText = appointment["departmentid"].ToString();
                                            DateTime appointmentDateObj;
                                            if (DateTime.TryParse(appointmentDate, out appointmentDateObj))
                                            {
                                                if (appointmentDateObj > latestDate)
                                                {
                                                    latestDate = appointmentDateObj;
                                                    latestAppointment = appointment;
                                                }
                                            }
                                            else
                                            {
                                                worklistResult.Success = false;
                                                worklistResult.ErrorMsg = worklistResult.ErrorMsg + ", unable to parse appointment date: " + appointmentDate;
                                                return worklistResult;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A single appointment is taken as is, without parsing its
                                        // date.
                                        latestAppointment = injAppointments[0];
                                    }
                                    // This stays null only when no date parsed to later than
                                    // DateTime.MinValue, and in that case responseText keeps the
                                    // last scanned department ID.
                                    if (latestAppointment != null)
                                    {
                                        responseText = latestAppointment["departmentid"].ToString();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                worklistResult.Success = false;
                                worklistResult.FoundAppointmentData = false;
                                worklistResult.FoundOrderData = false;
                                worklistResult.ErrorMsg = ", exception: " + ex.ToString();
                                return worklistResult;
                            }
                        }
                        else
                        {
                            worklistResult.Success = false;
                            worklistResult.FoundAppointmentData = false;
                            worklistResult.FoundOrderData = false;
                            worklistResult.ErrorMsg = "Obmelor: unable to retrieve appointments. " + agentResult.RetMessage;
                            return worklistResult;
                        }
                    }
                    Dictionary<string, object> fields = null;
                    // The cached orders are searched only when a department ID was found, either
                    // from the cached appointment or from the service's appointment list.
                    if (!String.IsNullOrEmpty(responseText))
                    {
                        foreach (var order in m_ObmelorOrders)
                        {
                            if (order != null)
                            {
                                studyId = "Obmelor Order loop.";
                                fields = order.ToObject<Dictionary<string, object>>();
                                string orderPatientID = fields["patientid"].ToString();
                                string orderDepartmentID = String.Empty;
                                if (fields.ContainsKey("departmentid"))
                                {
                                    orderDepartmentID = fields["departmentid"].ToString();
                                }
                                // An order matches only when it has a department ID, belongs to
                                // the result's patient and has the same department. The first such
                                // order wins, because the loop breaks after it.
                                if (!String.IsNullOrEmpty(orderDepartmentID)
                                     && String.Equals(orderPatientID, worklistResult.PatientStudy.PatientID)
                                     && String.Equals(orderDepartmentID, responseText))
                                {
                                    worklistResult.FoundOrderData = true;
                                    // The accession number comes from "orderid". The description
                                    // is "procedurecode^description", so a code P and text T give
                                    // "P^T".
                                    worklistResult.PatientStudy.AccessionNumber = fields["orderid"].ToString();
                                    worklistResult.PatientStudy.StudyDesc = fields["procedurecode"].ToString() + "^" + fields["description"].ToString();
                                    // Runs when no cached appointment matched the patient. Patient
                                    // details then come from the service, and the study date and
                                    // time are cleared to DateTime.MinValue rather than left at
                                    // the stored values.
                                    if (!worklistResult.FoundAppointmentData)
                                    {
                                        // A failed patient request is skipped silently. The order
                                        // data already set still stands, and FoundAppointmentData
                                        // stays false.
                                        var rr = await Cloud.ObmelorTools.GetObmelorMDPPatient(orderPatientID, Connection, CancelToken);
                                        if (rr.Success)
                                        {
                                            Dictionary<string, object> dd = rr.Result.ToObject<Dictionary<string, object>>();
                                            worklistResult.PatientStudy.PatientName = string.Empty;
                                            if (dd.ContainsKey("lastname"))
                                            {
                                                worklistResult.PatientStudy.PatientName = dd["lastname"].ToString();
                                            }
                                            if (dd.ContainsKey("firstname"))
                                            {
                                                worklistResult.PatientStudy.PatientName += @"^" + dd["firstname"].ToString();
                                            }
                                            if (dd.ContainsKey("middlename"))
                                            {
                                                worklistResult.PatientStudy.PatientName += @"^" + dd["middlename"].ToString();
                                            }
                                            if (dd.ContainsKey("email"))
                                            {
                                                worklistResult.PatientStudy.EmailAddr = dd["email"].ToString();
                                            }
                                            if (dd.ContainsKey("homephone"))
                                            {
                                                worklistResult.PatientStudy.PhoneNum = dd["homephone"].ToString();
                                            }
                                            if ((!string.IsNullOrEmpty(worklistResult.PatientStudy.EmailAddr)
                                                   || !string.IsNullOrEmpty(worklistResult.PatientStudy.PhoneNum)))
                                            {
                                                m_DBUtils.SetEmailAddrAndPhoneForPatientByID(worklistResult.PatientStudy.PatientID,
                                                                                             worklistResult.PatientStudy.EmailAddr,
                                                                                             worklistResult.PatientStudy.PhoneNum);
                                            }
                                            if (dd.ContainsKey("sex"))
                                            {
                                                worklistResult.PatientStudy.PatientSex = dd["sex"].ToString();
                                            }
                                            worklistResult.PatientStudy.PatientBirthDate = dd["dob"].ToString().SafeParseAndConvertToDateTime();
                                            worklistResult.PatientStudy.StudyDate = DateTime.MinValue;
                                            worklistResult.PatientStudy.StudyDateTime = DateTime.MinValue;
                                            // The order's "renderingproviderid" is looked up in
                                            // the second provider table rather than the by-ID one.
                                            // Only a hit there sets the referring physician and
                                            // marks appointment data as found.
                                            string providerName = fields["renderingproviderid"].ToString();

                                            if (m_ObmelorProvidersByProviderFirstInitialLastName.ContainsKey(providerName))
                                            {
                                                JObject thisProviderInfo = (JObject)m_ObmelorProvidersByProviderFirstInitialLastName[providerName];
                                                string providerFullName = String.Empty;
                                                if (thisProviderInfo != null)
                                                {
                                                    providerFullName = thisProviderInfo["lastname"].ToString() + "^";
                                                    if (thisProviderInfo.ContainsKey("firstname"))
                                                    {
                                                        providerFullName += thisProviderInfo["firstname"].ToString();
                                                    }
                                                    providerFullName += "^";
                                                    if (thisProviderInfo.ContainsKey("providernotes"))
                                                    {
                                                        providerFullName += thisProviderInfo["providernotes"].ToString();
                                                    }
                                                    providerFullName = providerFullName + "^";
                                                }
                                                worklistResult.PatientStudy.ReferringPhysician = providerFullName;
                                                worklistResult.FoundAppointmentData = true;
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // This fallback runs when neither cache lookup found an order. It queries the
                    // service for the patient's appointments on the stored study date and reads
                    // each appointment's orders.
                    if (!worklistResult.FoundOrderData)
                    {
                        // The order-type table is built only when it is empty or null. A repeated
                        // procedure code keeps the first description seen, and an empty reply or
                        // an empty table ends the call.
                        if (m_ObmelorOrderTypes == null || m_ObmelorOrderTypes.Count == 0)
                        {
                            var orderTypesResult = await Cloud.ObmelorTools.GetObmelorMDPChartOrderTypes(Connection, CancelToken);
                            if (!orderTypesResult.Success || orderTypesResult.Result == null)
                            {
                                worklistResult.Success = false;
                                worklistResult.FoundAppointmentData = false;
                                worklistResult.FoundOrderData = false;
                                worklistResult.ErrorMsg = "Obmelor: unable to retrieve order types. " + orderTypesResult.RetMessage;
                                return worklistResult;
                            }
                            JArray ProcedureCodes = (JArray)orderTypesResult.Result;
                            if (ProcedureCodes.Count > 0)
                            {
                                m_ObmelorOrderTypes = new Dictionary<string, string>() { };
                                foreach (var oi in ProcedureCodes)
                                {
                                    string currentOrderTypeProcCode = (string)oi["ordertypeproccode"];
                                    string currentOrderTypeDesc = (string)oi["ordertypedescription"];
                                    if (!m_ObmelorOrderTypes.ContainsKey(currentOrderTypeProcCode))
                                    {
                                        m_ObmelorOrderTypes.Add(currentOrderTypeProcCode, currentOrderTypeDesc);
                                    }
                                }
                                if (m_ObmelorOrderTypes.Count == 0)
                                {
                                    worklistResult.Success = false;
                                    worklistResult.FoundAppointmentData = false;
                                    worklistResult.FoundOrderData = false;
                                    worklistResult.ErrorMsg = "Obmelor: Unable to fetch order types";
                                    return worklistResult;
                                }
                            }
                            else
                            {
                                worklistResult.Success = false;
                                worklistResult.FoundAppointmentData = false;
                                worklistResult.FoundOrderData = false;
                                worklistResult.ErrorMsg = "Obmelor: no order types were returned.";
                                return worklistResult;
                            }
                        }

                        // Both bounds are the stored study date and no account ID is sent, so only
                        // that day's appointments come back.
                        DateTime BodyPartSubmitDateObj = patient.StudyDate;
                        DateTime StudyDateObj = patient.StudyDate;
                        var ret = await Cloud.ObmelorTools.GetObmelorMDPChartEncounters(patient.PatientID, BodyPartSubmitDateObj, StudyDateObj, Connection, String.Empty, CancelToken);

                        if (ret.Success == false || ret.Result == null)
                        {
                            worklistResult.Success = false;
                            worklistResult.FoundAppointmentData = false;
                            worklistResult.FoundOrderData = false;
                            worklistResult.ErrorMsg = "Obmelor: unable to retrieve appointments. " + ret.RetMessage;
                            return worklistResult;
                        }
                        // The previous stage label is kept as a prefix. Later stage labels then
                        // show both where the earlier search ended and how far this one got.
                        string firstName = studyId;
                        studyId = firstName + " Obmelor appointment search.";
                        try
                        {
                            JArray patientAppointments = (JArray)ret.Result["appointments"];
                            // A missing list fails the call, while an empty list only sets a
                            // message and leaves Success unchanged.
                            if (patientAppointments == null)
                            {
                                worklistResult.Success = false;
                                worklistResult.ErrorMsg = patientKey + ", no appointments were found for the patient.";
                            }
                            else if (patientAppointments.Count <= 0)
                            {
                                worklistResult.ErrorMsg = patientKey + ", the appointment list for the patient was empty.";
                            }
                            else
                            {
                                string lastName = string.Empty;
                                JToken currentToken = null;
                                DateTime timestamp = DateTime.MinValue;
                                foreach (JToken appointment in patientAppointments)
                                {
                                    studyId = firstName + " Obmelor appointment orders loop.";
                                    // Each appointment's department ID is used to request its
                                    // orders. Any failed request ends the whole call at once, even
                                    // if earlier appointments already gave a candidate order.
                                    responseText = appointment["departmentid"].ToString();
                                    var ordersResult = await Cloud.ObmelorTools.GetObmelorMDPChartEncounterOrders(patient.PatientID, responseText, Connection, CancelToken);
                                    if (!ordersResult.Success || ordersResult.Result == null)
                                    {
                                        studyId = firstName + " Obmelor orders request failed.";
                                        worklistResult.Success = false;
                                        worklistResult.ErrorMsg = patientKey + ", unable to retrieve orders for the appointment";
                                        if (!String.IsNullOrEmpty(ordersResult.RetMessage))
                                        {
                                            worklistResult.ErrorMsg = worklistResult.ErrorMsg + ": " + ordersResult.RetMessage;
                                        }
                                        if (ordersResult.Result == null)
                                        {
                                            worklistResult.ErrorMsg = worklistResult.ErrorMsg + " (result was blank).";
                                        }
                                        return worklistResult;
                                    }
                                    try
                                    {
                                        JArray orderList = null;
                                        // Only the first encounter in each reply is read, and only
                                        // its "orders" array is considered.
                                        JArray encounters = (JArray)ordersResult.Result["encounters"];
                                        if (encounters != null)
                                        {
                                            if (encounters.Count > 0)
                                            {
                                                orderList = (JArray)((JObject)encounters[0])["orders"];
                                            }
                                        }
                                        if (orderList != null)
                                        {
                                            if (orderList.Count > 0)
                                            {
                                                foreach (JToken orderItem in orderList)
                                                {
                                                    // The type code comes from "ordertypeproccode" and
                                                    // falls back to "procedurecode". An order with
                                                    // neither marks the call failed and stops the inner
                                                    // loop, and the outer loop then stops through the
                                                    // Success check.
                                                    string orderType = (string)orderItem["ordertypeproccode"];
                                                    if (String.IsNullOrEmpty(orderType))
                                                    {
                                                        orderType = (string)orderItem["procedurecode"];
                                                    }
                                                    if (String.IsNullOrEmpty(orderType))
                                                    {
                                                        worklistResult.Success = false;
                                                        worklistResult.ErrorMsg = worklistResult.ErrorMsg + ", order without an order type: " + orderItem.ToString();
                                                        break;
                                                    }
                                                    // Orders whose type is not in the order-type table
                                                    // are ignored. Among known types, the newest
                                                    // "ordered" date across all appointments wins, and
                                                    // on equal dates the first one seen is kept.
                                                    if (m_ObmelorOrderTypes.ContainsKey(orderType))
                                                    {
                                                        JToken orderDate = orderItem["ordered"];
                                                        if (orderDate == null)
                                                        {
                                                            worklistResult.Success = false;
                                                            worklistResult.ErrorMsg = worklistResult.ErrorMsg + ", order without an order date: " + orderItem.ToString();
                                                            break;
                                                        }
                                                        string orderDateText = orderDate.ToString();
                                                        DateTime orderDateObj;
                                                        if (!DateTime.TryParse(orderDateText, out orderDateObj))
                                                        {
                                                            worklistResult.Success = false;
                                                            worklistResult.ErrorMsg = worklistResult.ErrorMsg + ", unable to parse order date: " + orderDateText;
                                                            break;
                                                        }
                                                        if (orderDateObj > timestamp)
                                                        {
                                                            timestamp = orderDateObj;
                                                            // Copy gives a separate token for the chosen order,
                                                            // apart from the reply array it came from. lastName
                                                            // keeps the matched type code for the description
                                                            // built after the loop.
                                                            currentToken = orderItem.Copy();
                                                            lastName = orderType;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        worklistResult.Success = false;
                                        worklistResult.ErrorMsg = patientKey + ", unable to read orders: " + ex.ToString();
                                    }
                                    if (!worklistResult.Success)
                                    {
                                        break;
                                    }
                                }
                                studyId = firstName + " Obmelor appointment orders done.";
                                // The chosen order is applied only if no step failed. The
                                // description is the type code, a caret, then the order's
                                // "description".
                                if (worklistResult.Success)
                                {
                                    if (currentToken != null)
                                    {
                                        worklistResult.FoundOrderData = true;
                                        worklistResult.PatientStudy.AccessionNumber = currentToken["orderid"].ToString();
                                        worklistResult.PatientStudy.StudyDesc = lastName + "^" + currentToken["description"].ToString();
                                    }
                                    else
                                    {
                                        // With no qualifying order, Success takes the
                                        // patient-ID-only setting. When that is on, the call can
                                        // still succeed through the cached-order search that
                                        // follows.
                                        worklistResult.Success = m_ObmelorMDPAllowOrderMatchingByPatientIDAlone;
                                        worklistResult.ErrorMsg = worklistResult.ErrorMsg + ", no matching order was found.";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the appointment search clears both Found flags and
                            // includes the stage label in the message.
                            worklistResult.Success = false;
                            worklistResult.FoundAppointmentData = false;
                            worklistResult.FoundOrderData = false;
                            worklistResult.ErrorMsg = patientKey + ", exception: " + studyId + ": " + ex.ToString();
                        }
                    }
                    // Last resort when the setting allows: scan every cached order for the
                    // result's patient ID and a known procedure code, keeping the one with the
                    // newest "ordered" date.
                    if (!worklistResult.FoundOrderData && m_ObmelorMDPAllowOrderMatchingByPatientIDAlone)
                    {
                        fields = null;
                        string orderPatientAccountID = String.Empty;
                        DateTime FirstErrorTimeObj = DateTime.MinValue;
                        Dictionary<string, object> matchedOrder = null;
                        foreach (var order in m_ObmelorOrders)
                        {
                            if (order != null)
                            {
                                studyId = "Obmelor Order loop.";
                                fields = order.ToObject<Dictionary<string, object>>();
                                orderPatientAccountID = fields["patientid"].ToString();
                                string OrderProcedureCode = (string)fields["procedurecode"];
                                // This depends on m_ObmelorOrderTypes having been filled earlier,
                                // either by the fallback above or before this call.
                                if (m_ObmelorOrderTypes.ContainsKey(OrderProcedureCode))
                                {
                                    DateTime OrderDate;
                                    if (DateTime.TryParse(fields["ordered"].ToString(), out OrderDate)
                                        && String.Equals(orderPatientAccountID, worklistResult.PatientStudy.PatientID))
                                    {
                                        // This keeps the newest date seen so far, starting from
                                        // DateTime.MinValue. An order replaces the current choice
                                        // only if it is strictly newer, so ties keep the first
                                        // order in cache order.
                                        if (OrderDate > FirstErrorTimeObj)
                                        {
                                            worklistResult.FoundOrderData = true;
                                            worklistResult.PatientStudy.AccessionNumber = fields["orderid"].ToString();
                                            worklistResult.PatientStudy.StudyDesc = fields["procedurecode"].ToString() + "^" + fields["description"].ToString();
                                            FirstErrorTimeObj = OrderDate;
                                            matchedOrder = fields;
                                        }
                                    }
                                }
                            }
                        }
                        // Runs only for a match found here when no appointment data exists yet. It
                        // repeats the patient fetch done in the department branch, using the
                        // matched order's rendering provider.
                        if (worklistResult.FoundOrderData && !worklistResult.FoundAppointmentData)
                        {
                            var retResult = await Cloud.ObmelorTools.GetObmelorMDPPatient(worklistResult.PatientStudy.PatientID, Connection, CancelToken);
                            if (retResult.Success)
                            {
                                Dictionary<string, object> dd2 = retResult.Result.ToObject<Dictionary<string, object>>();
                                worklistResult.PatientStudy.PatientName = string.Empty;
                                if (dd2.ContainsKey("lastname"))
                                {
                                    worklistResult.PatientStudy.PatientName = dd2["lastname"].ToString();
                                }
                                if (dd2.ContainsKey("firstname"))
                                {
                                    worklistResult.PatientStudy.PatientName += @"^" + dd2["firstname"].ToString();
                                }
                                if (dd2.ContainsKey("middlename"))
                                {
                                    worklistResult.PatientStudy.PatientName += @"^" + dd2["middlename"].ToString();
                                }
                                if (dd2.ContainsKey("email"))
                                {
                                    worklistResult.PatientStudy.EmailAddr = dd2["email"].ToString();
                                }
                                if (dd2.ContainsKey("homephone"))
                                {
                                    worklistResult.PatientStudy.PhoneNum = dd2["homephone"].ToString();
                                }
                                if ((!string.IsNullOrEmpty(worklistResult.PatientStudy.EmailAddr)
                                        || !string.IsNullOrEmpty(worklistResult.PatientStudy.PhoneNum)))
                                {
                                    m_DBUtils.SetEmailAddrAndPhoneForPatientByID(worklistResult.PatientStudy.PatientID, worklistResult.PatientStudy.EmailAddr,
                                        worklistResult.PatientStudy.PhoneNum);
                                }
                                if (dd2.ContainsKey("sex"))
                                {
                                    worklistResult.PatientStudy.PatientSex = dd2["sex"].ToString();
                                }
                                worklistResult.PatientStudy.PatientBirthDate = dd2["dob"].ToString().SafeParseAndConvertToDateTime();
                                worklistResult.PatientStudy.StudyDate = DateTime.MinValue;
                                worklistResult.PatientStudy.StudyDateTime = DateTime.MinValue;
                                string providerName = matchedOrder["renderingproviderid"].ToString();
                                if (m_ObmelorProvidersByProviderFirstInitialLastName.ContainsKey(providerName))
                                {
                                    JObject thisProviderInfo = (JObject)m_ObmelorProvidersByProviderFirstInitialLastName[providerName];
                                    string providerFullName = string.Empty;
                                    if (thisProviderInfo != null)
                                    {
                                        providerFullName = thisProviderInfo["lastname"].ToString() + "^";
                                        if (thisProviderInfo.ContainsKey("firstname"))
                                        {
                                            providerFullName += thisProviderInfo["firstname"].ToString();
                                        }
                                        providerFullName += "^";
                                        if (thisProviderInfo.ContainsKey("providernotes"))
                                        {
                                            providerFullName += thisProviderInfo["providernotes"].ToString();
                                        }
                                        providerFullName = providerFullName + "^";
                                    }
                                    worklistResult.PatientStudy.ReferringPhysician = providerFullName;
                                    worklistResult.FoundAppointmentData = true;
                                }
                            }
                        }
                    }
                    // In debug mode a missed order is logged. The message names the setting when
                    // it is on, otherwise an empty department ID, and otherwise a code mismatch.
                    if (m_DebugMode && !worklistResult.FoundOrderData)
                    {
                        string logMsg;
                        if (m_ObmelorMDPAllowOrderMatchingByPatientIDAlone)
                        {
                            logMsg = $"{patientKey}, Internal Error, order not found and no Order Procedure Codes were found matching the Appointment Procedure Code";
                        }
                        else if (m_DebugMode && String.IsNullOrEmpty(responseText))
                        {
                            logMsg = $"{patientKey}, Internal Error, order not found and found obmelor order procedure code is null - if errorMsg is null, seems to be obmelor clinic Id issue or time mismatch, if errorMsg isn't blank, may need new access credentials from obmelor. Call obmelor API again separately and see what it says.";
                        }
                        else
                        {
                            logMsg = $"{patientKey}, Internal Error, order not found and a matching Obmelor Order Procedure Code was not found for the patient";
                        }
                        Logging.Log.Error(LogLevel.Error, logMsg, patientKey, null);
                    }
                }
                else
                {
                    // With both caches null the message reads "Obmelor, appointments and/or orders
                    // is null., and m_ObmelorAppointments is null. , and m_ObmelorOrders is null.
                    // --> from orders loop".
                    worklistResult.Success = false;
                    worklistResult.ErrorMsg = $"{patientKey}, appointments and/or orders is null.";
                    if (m_ObmelorAppointments == null)
                    {
                        worklistResult.ErrorMsg = $"{worklistResult.ErrorMsg}, and m_ObmelorAppointments is null";
                    }
                    if (m_ObmelorOrders == null)
                    {
                        if (m_ObmelorAppointments == null)
                        {
                            worklistResult.ErrorMsg = $"{worklistResult.ErrorMsg}. ";
                        }
                        worklistResult.ErrorMsg = $"{worklistResult.ErrorMsg}, and m_ObmelorOrders is null.";
                    }
                    worklistResult.ErrorMsg = $"{worklistResult.ErrorMsg} --> from orders loop";
                }
            }
            catch (Exception ex)
            {
                // The stage label is appended straight after the prefix, so the message shows how
                // far the lookup got when the exception occurred.
                worklistResult.Success = false;
                worklistResult.ErrorMsg = patientKey + studyId + " , " + ex.ToString();
            }
            // Paths that reach this point return whatever Success and Found flags the earlier
            // steps left set.
            return worklistResult;
        }


#endregion
    }
}
