using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web;

using Newtonsoft.Json.Linq;

using PelvoNo.Constants;
using PelvoNo.Cloud;


using PelvoNo.Utils;

namespace PelvoNo {
    public partial class MomentumTools {
        #region Members 

        //
        // Return the file name to use for a PatientStudyData export given the fields using the current format
        //
        public string GetExportFileName(PatientStudyData PS) {
            // The name is built by appending each cleaned field in turn, so field order follows
            // the configured list exactly.
            var strFileName = string.Empty;

            // Without a Fields dictionary there is no name at all, not even the
            // PatientName/PatientID/StudyDate fallback further down.
            if (PS.Fields == null) {
                return string.Empty;
            }

            // m_ExportDescFields is a comma-separated list of keys into PS.Fields, and its order
            // sets the order of parts in the name.
            var strFields = m_ExportDescFields;
            var lstFields = strFields.Split(new char[] { ',' });

            if (lstFields == null || lstFields.Count() == 0) {
                // The default list is written back into m_ExportDescFields, so the reset lasts for
                // later calls too, not just this one.
                m_ExportDescFields = "ClassName,StudyDescription,PatientName,PatientID,StudyDate";
                strFields = m_ExportDescFields;
                lstFields = strFields.Split(new char[] { ',' });
            }

            // The delimiter test below uses the position in the configured list, and keys absent
            // from Fields are skipped before it runs. Example: with keys A,B,C where only A and B
            // exist, the result is A, delimiter, B.
            for (var i = 0; i < lstFields.Count(); i++) {
                var strKey = lstFields[i];

                // A configured key missing from Fields adds neither text nor a delimiter.
                if (!PS.Fields.ContainsKey(strKey)) {
                    continue;
                }

                var temp = string.Empty;

                // The ClassName key is only a switch; its value is read from the entry under
                // Constants.Tags.ClassString instead.
                if (strKey.Equals("ClassName") || strKey.Equals("ClassName")) {
                    // The `as string` cast gives null for a non-string value, which the next check
                    // turns into the "-" placeholder.
                    temp = PS.Fields[Constants.Tags.ClassString] as string;
                }
                else {
                    temp = PS.Fields[strKey] as string;
                }

                // A present but empty field becomes "-" so it still holds a place between
                // delimiters.
                if (string.IsNullOrEmpty(temp)) {
                    temp = "-";
                }
                else {
                    // All three person-name delimiter variants collapse to the same replacement so
                    // the next steps only handle one form.
                    temp = temp.Replace(Constants.Delimiters.sPatientNameDelimitier, Constants.Delimiters.sPatientNameReplacement);
                    temp = temp.Replace(Constants.Delimiters.sPatientNameDelimitier2, Constants.Delimiters.sPatientNameReplacement);
                    temp = temp.Replace(Constants.Delimiters.sPatientNameDelimitier3, Constants.Delimiters.sPatientNameReplacement);
                }

                // Removes one character at a time while the last occurrence of the replacement
                // starts at the final position. This runs after the "-" substitution, so a value
                // made only of delimiters ends up empty rather than "-".
                while (!string.IsNullOrEmpty(temp) && temp.LastIndexOf(Constants.Delimiters.sPatientNameReplacement) == temp.Length - 1) {
                    temp = temp.Substring(0, temp.Length - 1);
                }

                // The replacement then becomes the configured person-name delimiter, so the
                // delimiter chosen for export names is what appears between name parts.
                temp = temp.Replace(Constants.Delimiters.sPatientNameReplacement, m_ExportedFilesPersonNameDelimiter);

                strFileName += temp;

                if (i < lstFields.Count() - 1) {
                    strFileName += m_ExportedFilesFieldDelimiter;
                }
            }

            // Reached when no configured key exists in Fields, or when the only parts added
            // reduced to empty text with no delimiter between them.
            if (string.IsNullOrEmpty(strFileName)) {
                // The fallback always uses these three values in this order: patient name, patient
                // ID, then study date in m_ExportDateFormat.
                var tempList = new string[3];

                tempList[0] = PS.PatientName;
                tempList[1] = PS.PatientID;
                tempList[2] = PS.StudyDate.ToString(m_ExportDateFormat);

                var iField = 0;

                foreach (var strField in tempList) {
                    var field = strField;

                    // Each fallback value gets the same placeholder, delimiter collapse, trailing
                    // trim and person-name mapping as the configured fields above.
                    if (string.IsNullOrEmpty(field)) {
                        field = "-";
                    }
                    else {
                        field = field.Replace(Constants.Delimiters.sPatientNameDelimitier, Constants.Delimiters.sPatientNameReplacement);
                        field = field.Replace(Constants.Delimiters.sPatientNameDelimitier2, Constants.Delimiters.sPatientNameReplacement);
                        field = field.Replace(Constants.Delimiters.sPatientNameDelimitier3, Constants.Delimiters.sPatientNameReplacement);
                    }

                    while (!string.IsNullOrEmpty(field) && field.LastIndexOf(Constants.Delimiters.sPatientNameReplacement) == field.Length - 1) {
                        field = field.Substring(0, field.Length - 1);
                    }

                    field = field.Replace(Constants.Delimiters.sPatientNameReplacement, m_ExportedFilesPersonNameDelimiter);

                    strFileName += field;

                    // Every position except the third gets a delimiter, giving name, delimiter,
                    // ID, delimiter, date, even when a part is the "-" placeholder.
                    if (iField < tempList.Length - 1) {
                        strFileName += m_ExportedFilesFieldDelimiter;
                    }

                    iField++;
                }
            }

            // Outer whitespace is trimmed before sanitizing, so spaces at the ends of the first or
            // last value do not reach the file name.
            return SanitizeFileName(strFileName.Trim());
        }

        #region GE Related
        //GOTCHAS: must pass proper sequence number and careful because new sequences overwrite files 
        public static string GetNextGenGEExportFileName(PatientStudyData PS, string sequenceNumOrSuffix) {
            // The only check is on Fields, although the name itself is made from StudyDate and the
            // caller's sequence number or suffix.
            if (PS.Fields == null) {
                return string.Empty;
            }

            // StudyDate is formatted with its default ToString, so this part of the name follows
            // the current culture's date and time pattern; the name is sanitized as the other
            // export names are, so that pattern's separators don't reach the file name.
            var strFileName = Constants.CSTags.sNextGen + PS.StudyDate + Constants.CSTags.sUnderscore + sequenceNumOrSuffix;
            return SanitizeFileName(strFileName.Trim());
        }

        public bool CreateGEFlatFileFromSR(string inputSRFile, string outputFlatFile) {
            var strMethodName = Constants.CSTags.sCreateGEFlatFileFromSR;

            var bRet = true;

            // The shared m_SR instance is reused when it exists; otherwise a DICOMSR is created
            // for this call only and is not stored back.
            var DICOMDisplay = m_SR;

            if (DICOMDisplay == null) {
                DICOMDisplay = new DICOMSR();
            }

            try {
                // A false result from LoadDICOMFile is reported as an open failure, and no output
                // file is written.
                if (DICOMDisplay.LoadDICOMFile(inputSRFile)) {
                    // Demographics are requested in the GE flat format and come back through the
                    // out list, one entry per output line.
                    DICOMDisplay.GetDICOMDemographics(DICOMSR.SRFlatFileFormat.GE, out var FlatSRFile);
                    // An empty list counts as failure, so no empty flat file is written.
                    if (FlatSRFile.Count > 0) {
                        // The entries are joined with Environment.NewLine, and File.WriteAllText
                        // replaces any existing file at outputFlatFile.
                        File.WriteAllText(outputFlatFile, string.Join(Environment.NewLine, FlatSRFile));//writes the GE format file
                    }
                    else {
                        bRet = false;

                        // Failure details go into Globals.strLastErrorTitle and
                        // strLastErrorMessage, which is where a caller finds the reason after a
                        // false return; the log entry only holds the method name.
                        Globals.strLastErrorTitle = Constants.CSTags.sError;
                        Globals.strLastErrorMessage = string.Format(Constants.ErrorStrings.sFailedCreateFlatFormat, inputSRFile);

                        MomentumTools.WriteLogMsg(this, strMethodName);
                    }
                }
                else {
                    bRet = false;

                    Globals.strLastErrorTitle = Constants.CSTags.sError;
                    Globals.strLastErrorMessage = string.Format(Constants.ErrorStrings.sFailedOpenSR, inputSRFile);

                    MomentumTools.WriteLogMsg(this, strMethodName);
                }
            }
            catch (Exception ex) {
                // Exceptions from loading, reading demographics or writing the file all end here,
                // with the full exception text in the error message.
                bRet = false;

                Globals.strLastErrorTitle = Constants.CSTags.sError;
                Globals.strLastErrorMessage = string.Format(Constants.ErrorStrings.sFailedCreateFlatFile, ex.ToString());

                MomentumTools.WriteLogMsg(this, strMethodName);
            }

            return bRet;
        }

        public static string GetNextGenGEExportPatientFolderName(PatientStudyData PS, bool bLastFirstFormat = true) {
            if (PS.Fields == null) {
                return string.Empty;
            }

            // The folder starts with the NextGen GE prefix and the patient ID, followed by a
            // backslash.
            var strFolderName = Constants.CSTags.sNextGenGE + PS.PatientID + Constants.CSTags.sBackSlash;
            string strPNlast;

            // bLastFirstFormat is passed through to tell the parser how the name is ordered; only
            // the last and first parts are kept here.
            ParseHL7PatientName(PS.PatientName, bLastFirstFormat, out strPNlast, out var strPNfirst, out var _, out var _);
            // Both the last and the first name are required, and an empty string is returned when
            // either is missing, so no partial folder path is produced.
            if (string.IsNullOrEmpty(strPNlast) || string.IsNullOrEmpty(strPNfirst)) {
                return string.Empty;
            }
            // Example: a patient ID P1 with last name Doe and first name Jane gives the prefix
            // followed by P1\Doe\Jane.
            strFolderName += strPNlast + Constants.CSTags.sBackSlash + strPNfirst;
            
            return SanitizeFileName(strFolderName.Trim());
        }

        public static string GetNextGenGEExportStudyFolderName(PatientStudyData PS) {
            if (PS.Fields == null) {
                return string.Empty;
            }

            // The date uses the fixed sYMDFormat pattern, and unlike the other names this one is
            // only trimmed, not passed through SanitizeFileName.
            var strFolderName = PS.StudyDate.ToString(Constants.CSTags.sYMDFormat);
            return strFolderName.Trim();
        }
        #endregion

        // Determine if we need to check again for new Obmelor providers

        public bool IsTimeToCheckProviders() {
            // The cache counts as stale when it was never filled, is empty, or is older than
            // ObmelorProviderCheckInterval. A refresh that returns no providers with an ID leaves
            // it empty, so every later call fetches again.
            var bNeverChecked = (m_ObmelorProvidersLastChecked == DateTime.MinValue) || m_ObmelorProvidersByProviderID == null || m_ObmelorProvidersByProviderID.Count == 0;

            // DateTime.Now is local time. If the interval were one hour and the last check ran at
            // 10:00, this is true from just after 11:00.
            var bWayPastDue = m_ObmelorProvidersLastChecked < DateTime.Now.Subtract(Constants.MDP.Timespans.ObmelorProviderCheckInterval);

            return (bNeverChecked || bWayPastDue);
        }

        // Refresh Obmelor MDP Agent cached providers from API
        // Validates caller token is not expired and validates agent token. If agent token expired, grabs a new one from the API
        // Returns API success HTTP codes or custom error codes for expired tokens or any other mechanism surrounding the API
        // This function should never be allowed to throw an exception

        public async Task<ObmelorMDPAgentRet> RefreshObmelorMDPProviders(ObmelorMDPAgentConnection obmelorApi, CancellationToken cancelToken = default(CancellationToken)) {
            // Unperformed means no failure has been recorded yet, and it stays that way on the
            // success path so the cache update below runs.
            var iFailCode = ObmelorAPIFailCode.Unperformed;

            // A fresh cache returns Unnecessary without any network call.
            if (IsTimeToCheckProviders() == false) {
                return new ObmelorMDPAgentRet(ObmelorAPIFailCode.Unnecessary);
            }

            var strJSONResults = string.Empty;

            // Starts as valid, so only a failed check of the parsed result marks the response as
            // unusable.
            var bJSONResultsValid = true;
            JObject jResults = null;

            try {
                (bool bSuccessApiConnetivity, long iFailedCode, string strError) connectivity = await obmelorApi.ApiConnectivity(cancelToken);

                // Providers are requested only after the connectivity check succeeds.
                if (connectivity.bSuccessApiConnetivity) {
                    (bool bSuccessAgentGetProviders, long iFailCodeLocal, HttpResponseMessage response) getProvidersRequest = await obmelorApi.GetProviders(cancelToken);

                    if (getProvidersRequest.bSuccessAgentGetProviders) {
                        var content = getProvidersRequest.response.Content;

                        var mimeType = content.Headers.ContentType?.MediaType;
                        var contentEncoding = content.Headers.ContentEncoding;

                        // The body is read as raw bytes so NetUtils.ReadHttpContent can decode it
                        // using the media type and content encoding from the headers.
                        var contentBytes = await content.ReadAsByteArrayAsync();
                        
                        (_, strJSONResults) = await NetUtils.ReadHttpContent(contentBytes, mimeType, contentEncoding);

                        // JObject.Parse throws on text that is not a JSON object, and that
                        // exception is handled by the catch below as ObmelorAPIFailCode.Exception.
                        jResults = JObject.Parse(strJSONResults);

                        if (jResults == null) {
                            bJSONResultsValid = false;

                            MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sInvalidJSON);
                            MomentumTools.WriteLogMsg(this, strJSONResults);
                        }
                    }
                    else {
                        // A failed GetProviders call is reported as an HTTP error, and the cache
                        // and its timestamp stay as they were.
                        iFailCode = ObmelorAPIFailCode.APIHTTPError;
                        MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sBadResponseCode);
                    }
                }
                else {
                    iFailCode = ObmelorAPIFailCode.APIHTTPError;
                    MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sBadResponseCode);

                    // The connectivity failure code and error text are logged together, formatted
                    // through sFailedApiConnection.
                    MomentumTools.WriteLogMsg(this, Constants.CSTags.sFailCode + string.Format(Constants.ErrorStrings.sFailedApiConnection, connectivity.iFailedCode.ToString(), connectivity.strError));
                }
            }
            catch (Exception e) {
                // Only the exception message is logged, and the cached providers stay untouched.
                iFailCode = ObmelorAPIFailCode.Exception;
                MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sException + e.Message);
            }

            // The cache is updated only when neither the connectivity check, the provider request
            // nor parsing set a failure code.
            if (iFailCode == ObmelorAPIFailCode.Unperformed)
            {
                //UPDATE cached provider list  

                if (bJSONResultsValid == true)
                {
                    // A response without a providers array leaves the cache as it was.
                    var arr = jResults[Constants.Tags.JSON.sPROVIDERS] as JArray;
                    if (arr == null)
                    {
                        return new ObmelorMDPAgentRet(ObmelorAPIFailCode.NoJSON);
                    }
                    // The old dictionary is replaced before the entries are read, so a providers
                    // array with no usable IDs leaves an empty cache and the next
                    // IsTimeToCheckProviders call returns true.
                    m_ObmelorProvidersByProviderID = new Dictionary<string, object>();
                    foreach (var provider in arr)
                    {
                        // A provider entry without an ID property is skipped, because the ID is
                        // the key.
                        var id = provider[Constants.Tags.JSON.sPROVIDERID];

                        if (id == null)
                        {
                            continue;
                        }

                        // Appending an empty string turns the ID token into its string form, so
                        // numeric and string IDs both become string keys.
                        var sID = id + string.Empty;

                        var key = sID;

                        // If IDs repeat, the first provider with that ID is kept and later ones
                        // are ignored.
                        if (!m_ObmelorProvidersByProviderID.ContainsKey(key))
                        {
                            m_ObmelorProvidersByProviderID.Add(key, provider);
                        }
                    }

                    // Cancellation is checked only after the dictionary has been replaced. A
                    // cancelled call leaves the new cache in place but does not stamp
                    // m_ObmelorProvidersLastChecked, so the next call refreshes again.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return new ObmelorMDPAgentRet(ObmelorAPIFailCode.RemoteCancel);
                    }

                    // The timestamp is set only after a complete, uncancelled refresh, and it is
                    // what starts the next check interval.
                    m_ObmelorProvidersLastChecked = DateTime.Now;

                    MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sObmelorProvidersRefreshed);
                    iFailCode = ObmelorAPIFailCode.None;
                }
                else
                {
                    return new ObmelorMDPAgentRet(ObmelorAPIFailCode.NoJSON);
                }
            }

            // Returns None after a successful refresh, or the failure code recorded by the steps
            // above.
            return new ObmelorMDPAgentRet(iFailCode);
        }

        // Refresh Obmelor MDP Agent cached appointments from API
        // Validates caller token is not expired and validates agent token. If agent token expired, grabs a new one from the API
        // Returns API success HTTP codes or custom error codes for expired tokens or any other mechanism surrounding the API
        // This function should never be allowed to throw an exception

        public async Task<ObmelorMDPAgentRet> RefreshObmelorMDPAppointments(ObmelorMDPAgentConnection obmelorApi, CancellationToken cancelToken = default(CancellationToken)) {
            var iFailCode = ObmelorAPIFailCode.Unperformed;
            // The response is kept outside the try block so its body can be read after the request
            // outcome has been sorted.
            HttpResponseMessage response = null;

            try {
                (bool success, long iFailedCode, string strError) apiAccess = await obmelorApi.ApiConnectivity(cancelToken);

                if (apiAccess.success) {
                    (bool success, long iFailCodeLocal, HttpResponseMessage response) getAppointments = await obmelorApi.GetAppts(m_ObmelorProvidersByProviderID, cancelToken);

                    if (getAppointments.success == false) {
                        // A local fail code of -1 from GetAppts is reported as Unnecessary, and
                        // BadAuthProviders as Unperformed; both return at once without logging.
                        if (getAppointments.iFailCodeLocal == -1)
                        {
                            return new ObmelorMDPAgentRet(ObmelorAPIFailCode.Unnecessary);
                        }
                        else if (getAppointments.iFailCodeLocal == (long) ObmelorMDPAgentRet.FailCode.BadAuthProviders) {
                            return new ObmelorMDPAgentRet(ObmelorAPIFailCode.Unperformed);
                        }

                        // Any other GetAppts failure becomes an HTTP error and is logged.
                        iFailCode = ObmelorAPIFailCode.APIHTTPError;
                        MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sBadResponseCode);
                    }
                    else {
                        response = getAppointments.response;
                    }
                }
                else {
                    iFailCode = ObmelorAPIFailCode.APIHTTPError;
                    MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sBadResponseCode);

                    MomentumTools.WriteLogMsg(this, Constants.CSTags.sFailCode + string.Format(Constants.ErrorStrings.sFailedApiConnection, apiAccess.iFailedCode.ToString(), apiAccess.strError));
                }
            }
            catch (Exception e) {
                iFailCode = ObmelorAPIFailCode.Exception;
                MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sException + e.Message);
            }

            // When the request succeeded but no response object came back, nothing is read and the
            // result stays Unperformed.
            if (iFailCode == ObmelorAPIFailCode.Unperformed) {
                //UPDATE appointments  

                if (response != null) {
                    var content = response.Content;

                    var mimeType = content.Headers.ContentType?.MediaType;
                    var contentEncoding = content.Headers.ContentEncoding;

                    var contentBytes = await content.ReadAsByteArrayAsync();
                    
                    var (_, strJSON) = await NetUtils.ReadHttpContent(contentBytes, mimeType, contentEncoding);

                    JObject jsonResults = null;
                    // Text that is not valid JSON is swallowed here and leads to the NoJSON result
                    // instead of an exception.
                    try { jsonResults = JObject.Parse(strJSON); } catch (Newtonsoft.Json.JsonReaderException) { }

                    if (jsonResults != null) {
                        // Cancellation is checked only after the body has been read and parsed,
                        // and it turns the result into RemoteCancel.
                        if (cancelToken.IsCancellationRequested) {
                            return new ObmelorMDPAgentRet(ObmelorAPIFailCode.RemoteCancel);
                        }

                        MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sObmelorAppointmentsRefreshed);
                        iFailCode = ObmelorAPIFailCode.None;
                    }
                    else {
                        return new ObmelorMDPAgentRet(ObmelorAPIFailCode.NoJSON);
                    }
                }
            }
            
            return new ObmelorMDPAgentRet(iFailCode);
        }

        //
        // This function sends Obmelor the worklist record for display in the EHR
        //
        public async Task<WorklistPatientDataRet> GetObmelorWorklistDataForPatientStudy(string strIntStuID, ObmelorMDPAgentConnection obmelorApi, bool bViewingArchive = false, CancellationToken cancelToken = default(CancellationToken)) {
            // The area is always the active one; bViewingArchive only switches the database the
            // study row is read from.
            var area = Constants.ObmelorMDPAgent.ActiveArea;
            var activeDB = bViewingArchive ? Constants.ObmelorMDPAgent.ArchiveDatabase : Constants.ObmelorMDPAgent.ActiveDatabase;

            // This code is not changed later in the method, so every return that uses it reports
            // Unperformed with no message.
            var iFailCode = (int)ObmelorAPIFailCode.Unperformed;
            string jsonString = null;

            var retErr = new WorklistPatientDataRet((int) ObmelorAPIFailCode.Unperformed, null);

            try {
                (bool success, long iFailedCode, string strError) connectivity = await obmelorApi.ApiConnectivity(cancelToken);
                // Without connectivity the method stops before touching the database.
                if (connectivity.success == false) {
                    return new WorklistPatientDataRet((int)ObmelorAPIFailCode.APIHTTPError, null);
                }
            }
            catch (Exception e) {
                // A connectivity exception is returned with its message in the result, unlike the
                // later failures, which only log it.
                return new WorklistPatientDataRet((int)ObmelorAPIFailCode.Exception, Constants.HTTP.CSTags.sException + e.Message + "...");
            }

            try {
                var results = WLTools.GetOneStudy(m_DBUtils, strIntStuID, area, activeDB);

                // Exactly one matching study row is required; zero or several rows return
                // Unperformed.
                if (results.Length != 1) { return new WorklistPatientDataRet(retErr.iFailCode, null); }

                var outRow = results[0];

                // Each entry pairs a target Obmelor field code with the value to send there, and
                // the list is what PackJSON turns into the posted JSON.
                var finalWorklistData = new List<(long iDestObmelorField, object oFieldValue)>();
                var ddl = Globals.DemographicDisplayLookup;

                var orderingProviders = new List<(DateTime, string, long)>(); //time,name,code...

                if (ddl != null) {
                    for (var i = 0; i < ddl.Length; i++) {
                        var ddr = ddl[i];
                        // Display rows without a worklist field (-1) or without a positive Obmelor
                        // target field take no part in the post.
                        if (ddr == null || ddr.m_iWorklistField == -1 || ddr.iFieldObmelorTarget <= 0) {
                            continue;
                        }
                        
                        // Width, format and XPath come from the display row and control how
                        // GetDataFromWorklist reads and shapes the value.
                        var DTI = new DataTransformInfo { Width = ddr.iFieldLength, Format = ddr.sField, GetXPath = ddr.sXPath };
                        string worklistVal = WLTools.GetDataFromWorklist(outRow, ddr, area, DTI);
                        worklistVal = worklistVal.Trim();

                        // Any content in DTI.RF after the read stops the whole method with
                        // Unperformed, not just this field.
                        if (DTI.RF.Length > 0) {
                            return new WorklistPatientDataRet(iFailCode, null);
                        }

                        // Only non-empty values whose worklist field has an entry in
                        // htWLFieldIDToObmelorMDPCodeOrder are sent, under the mapped code.
                        if (!string.IsNullOrEmpty(worklistVal) && Constants.ObmelorMDPAgent.Lookups.htWLFieldIDToObmelorMDPCodeOrder.ContainsKey(ddr.m_iWorklistField)) {
                            finalWorklistData.Add(((long)Constants.ObmelorMDPAgent.Lookups.htWLFieldIDToObmelorMDPCodeOrder[ddr.m_iWorklistField], worklistVal));

                            // A provider name found in htObmelorProviderNamesToCode also produces
                            // an ordering-provider entry and a second field pair.
                            if (ddr.m_iWorklistField == (int)ObmelorMDPAgentBase.WLProvider.providerName && Constants.ObmelorMDPAgent.Lookups.htObmelorProviderNamesToCode.ContainsKey(worklistVal)) {
                                var strCode = Constants.ObmelorMDPAgent.Lookups.htObmelorProviderNamesToCode[worklistVal];

                                // iField starts as the providerFirstName value; that value must be
                                // positive for the extra entries to be added.
                                long iField = (long)ObmelorMDPAgentBase.WLProvider.providerFirstName;
                                if (iField > 0) {
                                    var value = ddr.m_iWorklistField;
                                    // iField is passed as an out argument to RetrieveDate, which
                                    // runs before the next line, so the pair added after this uses
                                    // the field ID RetrieveDate writes. Int64.Parse throws on a
                                    // non-numeric code, and the catch below turns that into an
                                    // Unperformed result.
                                    orderingProviders.Add((ObmelorMDPAgentBase.RetrieveDate(outRow, out iField, WLTools.sTABLE, ObmelorMDPAgentBase.Generic_StudyDate), WLTools.GetField(outRow, (ObmelorMDPAgentBase.WLProvider)value, WLTools.sTABLE), Int64.Parse(strCode)));
                                    finalWorklistData.Add((iField, worklistVal));
                                }
                            }
                        }
                    }
                }

                //Push managed questions
                foreach (var dr in WLTools.GetManagedQuestions(outRow, (log) => { MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.UserInformation, log); })) {
                    // Each managed question is sent under the Obmelor code mapped from its
                    // worklist field tag.
                    finalWorklistData.Add((Constants.ObmelorMDPAgent.Lookups.htWLFieldIDToObmelorMDPCodeOrder[(int) dr.aivs_wl_field_tag], dr.aivs_wl_field_value));
                }

                //push report if available and if not already inside managed questions
                var strReport = Struct.FormatMessageString(outRow, Constants.MSSQL.sReport)?.Trim();
                // The report is added only when it is non-empty and no entry already targets its
                // on-screen code, so a report already sent as a managed question is not sent
                // twice.
                if (string.IsNullOrEmpty(strReport) == false) {
                    var ar = Constants.ObmelorMDPAgent.Lookups.htQuestionLabelsToFriendlies[Constants.ObmelorMDPAgent.Lookups.htWLFieldIDToQuestionLabel[(int) ObmelorMDPAgentBase.WLProvider.report]];
                    
                    if (finalWorklistData.Where(wl => wl.iDestObmelorField == ar.OnScreenCode).Count() == 0) {
                        finalWorklistData.Add((ar.OnScreenCode, strReport));
                    }
                }

                // The first callback only logs the suppressed-rewrite notice when PackJSON reports
                // a locked field; the second forwards PackJSON's own log text.
                jsonString = WLTools.PackJSON(finalWorklistData, outRow, 
                   (jsonDes, lockFieldName, lockFieldCode, value) => { 
                        MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.UserInformation, Constants.HTTP.CSTags.sPOSTFailSuppressRewrite); 
                    },

                    (log) => { MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.UserInformation, log);} 
               );
            }
            catch (Exception e) {
                // Any exception while building the data is logged at UserInformation level and
                // returned as Unperformed with no message.
                MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.UserInformation, Constants.HTTP.CSTags.sException + ": " + e.Message);
                return new WorklistPatientDataRet(iFailCode, null);
            }

            try {
                // Post_AWDS returns the HTTP response and a header string, and the header string
                // is logged on success.
                var (status, header) = await obmelorApi.Post_AWDS(jsonString, cancelToken);
                
                // Cancellation is checked after the post has completed, so a cancelled result can
                // still follow a request the server received.
                if (cancelToken.IsCancellationRequested) {
                    return new WorklistPatientDataRet((int)ObmelorMDPAgentRet.FailCode.RemoteCancel, Constants.MDP.CSTags.sMDPCancelledTask);
                }

                var contentBytes = await status.Content.ReadAsByteArrayAsync();

                var (_, result) = await NetUtils.ReadHttpContent(contentBytes, status.Content.Headers.ToString());

                // The first six characters of the decoded body become the status text returned on
                // success. For example, a body of "ABCDEFGH" gives "ABCDEF", and a body shorter
                // than six characters gives an empty string.
                var strStatus = result.Length >= 6 ? result.Substring(0, 6) : string.Empty;

                if (status.IsSuccessStatusCode) {
                    MomentumTools.WriteLogMsg(null,  Constants.HTTP.CSTags.sPOSTSuccess + " " + Constants.HTTP.CSTags.sObmelorWorklistPosted);
                    MomentumTools.WriteLogMsg(null, null, header);

                    if (jsonString != null) {
                        MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.DesperateDebugging, (Constants.HTTP.CSTags.sObmelorWorklistPosted + " " + strIntStuID + "\n" + jsonString));
                    }
                    else {
                        MomentumTools.WriteLogMsg(null, null, Constants.EventLog.Level.DesperateDebugging, (Constants.HTTP.CSTags.sObmelorWorklistPosted + " " + strIntStuID + "\n  NO JSON"));
                    }


                    // Besides the log entries, the posted JSON also goes to debug output with the
                    // study ID.
                    Debug.WriteLine("POST " + Constants.HTTP.CSTags.sObmelorWorklistPosted +  strIntStuID + "\n" + jsonString );

                    
                    return new WorklistPatientDataRet((int)ObmelorMDPAgentRet.FailCode.Successful, strStatus);
                }
                else if (status.StatusCode == HttpStatusCode.RequestTimeout) {
                    MomentumTools.WriteLogMsg(null, Constants.HTTP.CSTags.sPOSTFailMDPTimedOut);
                    return new WorklistPatientDataRet((int)ObmelorMDPAgentRet.FailCode.BadStatusCode, Constants.MDP.CSTags.sMDPTimedOut);
                }
            }
            catch (Exception e) {
                MomentumTools.WriteLogMsg(this, Constants.HTTP.CSTags.sPOSTFailStandardException + Constants.HTTP.CSTags.sColon + " " + e.Message);

                return new WorklistPatientDataRet(iFailCode, null);
            }

            return new WorklistPatientDataRet(iFailCode, null);
        }

        //
        // This function sends the file that has been previously generated on disk
        // Uploads the files to the cloud server, if it is able to talk to that first. If it is able to, then it uploads it to AWDS directly
        // The files sit there until they expire (48 hrs configurable)
        //
        public async Task<ObmelorMDPAgentRet> UploadFileToObmelorMDP(ObmelorMDPAgentConnection api, string uploadFilePath, PatientStudyData PSD, bool bReportOnly = false, string defaultDocTypeID = "392550", bool useUnsolicitedMode = false, bool useClinicalDocument = false, CancellationToken cancelToken = default(CancellationToken)) {
            var iFailCode = ObmelorAPIFailCode.Unperformed;

            //
            // Generate form. 
            //
            var idForm = string.Empty;

            // A flowsheet form is generated only when custom DLL features are on, the flowsheet
            // map is loaded and the study asks for flowsheets; only the form ID is kept.
            if (Globals.customDLLFeatures && CollaborationUtils.c_dicFormFlowsheets != null && PSD.bPopulateMDPFlowsheets) {//Syngo flowsheet mapping
                (idForm, _, _, _, _) = await CollaborationUtils.GenerateSyngoFlowsheetsForm(api, PSD, cancelToken);
            }

            // A form ID switches the upload to the form post; without one the file goes through
            // the standard post.
            var form = string.IsNullOrEmpty(idForm) == false;

            Dictionary<string, (string label, string onscreen)> htProviders = null;
            // The mobile addressing override forces a provider note from the start, and providers
            // are looked up in both branches below.
            var bForceProviderNote = PSD.bMobileAddressingReceipientOverride;

            // This is always false here and is passed unchanged to DoStandardPost.
            var bForceProviderOverride = false;
            var bForceNotProviderClinicianReview = false;

            if (bForceProviderNote == false) {
                htProviders = ProvidersFromPatientStudy(new PatientStudyData[] { PSD });

                // Without the override, finding providers forces a provider note. Finding none
                // with clinician review set instead marks the upload as a clinician review without
                // a provider note.
                if (htProviders.Count > 0) {
                    bForceProviderNote = true;
                }
                else if (PSD.m_ClinicianReview == true) {
                    bForceProviderNote = false;
                    bForceNotProviderClinicianReview = true;
                }
            }
            else {
                htProviders = ProvidersFromPatientStudy(new PatientStudyData[] { PSD });
            }

            // These extra headers are passed only to DoStandardPost; the form post does not get
            // them.
            var strAdditionalHeaderItems = new Dictionary<string, string>();

            if (useUnsolicitedMode) {
                strAdditionalHeaderItems.Add(Constants.ObmelorMDPAgentValues.sSendAsUnsolicitedHeader, Constants.ObmelorMDPAgentValues.sUnsolicitedModeOn);
            }

            if (useClinicalDocument) {
                strAdditionalHeaderItems.Add(Constants.ObmelorMDPAgentValues.sSendAsClinicalDocuementHeader, Constants.ObmelorMDPAgentValues.sClinicalDocumentModeOn);
            }

            ResponseRetryWait<ObmelorMDPAgentRet> retries;

            if (form) {
                // The form post query holds the URL-encoded form ID and the force-draft option; a
                // form time is added only when GetPostDateString returns a non-empty date string.
                var query = $"{Constants.ObmelorMDP.CSTags.sFormId}={HttpUtility.UrlEncode(idForm)}&" + Constants.ObmelorMDPAgentValues.OptPostMessageForceDraft;

                var ogStudyDate = PSD.StudyDate;
                var strStudyDate = string.Empty;
                strStudyDate = ObmelorMDPAgentBase.GetPostDateString(ref ogStudyDate, strStudyDate);

                if (string.IsNullOrEmpty(strStudyDate) == false) {
                    query += $"&{Constants.ObmelorMDP.CSTags.sFormTime}={HttpUtility.UrlEncode(strStudyDate)}";
                }

                // Both branches use the same retry callback: it copies the fail code into
                // iFailCode and into the result, then logs the result's message.
                retries = new ResponseRetryWait<ObmelorMDPAgentRet>(PelvoNo.Constants.Globals.m_nHTTPRetries, (t, ret) => {
                    iFailCode = (ObmelorAPIFailCode)t;
                    ret.m_FailCode = (int)iFailCode;
                    MomentumTools.WriteLogMsg(this, ret.m_strMessage);
                });

                // The delegate is assigned as the request the retry wrapper issues, so each
                // attempt repeats the whole form post.
                retries.Request = () => api.DoPostForm(query, uploadFilePath, cancelToken: cancelToken);
            }
            else {
                retries = new ResponseRetryWait<ObmelorMDPAgentRet>(PelvoNo.Constants.Globals.m_nHTTPRetries, (t, ret) => {
                    iFailCode = (ObmelorAPIFailCode)t;
                    ret.m_FailCode = (int)iFailCode;
                    MomentumTools.WriteLogMsg(this, ret.m_strMessage);
                });

                retries.Request = () => api.DoStandardPost(PSD, uploadFilePath, bReportOnly, defaultDocTypeID, htProviders, bForceProviderNote, bForceProviderOverride, bForceNotProviderClinicianReview, strAdditionalHeaderItems, cancelToken);
            }

            ObmelorMDPAgentRet result = null;

            var bDoRetries = true;

            do {
                // Each pass runs the retry wrapper, and the loop repeats only while the result is
                // Unnecessary and no branch has cleared bDoRetries.
                result = await retries.JanRetry();

                // Cancellation ends the loop at once with RemoteCancel, but still returns the
                // message from the last attempt.
                if (cancelToken.IsCancellationRequested) {
                    iFailCode = ObmelorAPIFailCode.RemoteCancel;
                    break;
                }

                if (result.m_FailCode == (int)ObmelorMDPAgentRet.FailCode.Unnecessary) {
                    // TransferMDPHTTPWait is in seconds and is converted to whole milliseconds.
                    // For example, 2.5 gives a 2500 ms wait before the next pass.
                    await Task.Delay((int)Math.Floor(1000.0M * Constants.ObmelorMDPAgentValues.TransferMDPHTTPWait));
                }
                else if (result.m_FailCode == (int)ObmelorMDPAgentRet.FailCode.StatusCode302) {
                    iFailCode = (ObmelorAPIFailCode)result.m_FailCode;
                    bDoRetries = false;
                }
                else if (result.m_FailCode == (int)ObmelorMDPAgentRet.FailCode.SuccessButBadResults) {
                    // SuccessButBadResults counts as success but clears the connection's current
                    // token.
                    iFailCode = ObmelorAPIFailCode.None;
                    api.m_CurrentToken = null;
                    bDoRetries = false;
                }
                else {
                    // Any other code is kept as the result, and the loop ends because the result
                    // is no longer Unnecessary.
                    iFailCode = (ObmelorAPIFailCode)result.m_FailCode;
                }
            } while (result.m_FailCode == (int)ObmelorMDPAgentRet.FailCode.Unnecessary && bDoRetries);

            // The returned message is the last attempt's message, even when the loop ended because
            // of cancellation.
            return new ObmelorMDPAgentRet(iFailCode, result.m_strMessage);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// A null token gives Unperformed, and a missing or empty error value gives Successful.
        /// Otherwise the text is parsed case-sensitively as an ObmelorAPIFailCode name or number,
        /// which throws if it matches neither. A token that is not a JObject throws at the cast.
        /// </summary>
        public static ObmelorAPIFailCode ParseObmelorAPIFailCode(JToken jsonResult) {
            var iFailCode = ObmelorAPIFailCode.Unperformed;

            if (jsonResult != null) {
                var code = ((JObject)jsonResult)[Constants.Tags.JSON.sError];
                var strCode = string.Empty;

                if (code != null) {
                    strCode = code.ToString();
                }

                if (!string.IsNullOrEmpty(strCode)) {
                    iFailCode = (ObmelorAPIFailCode)Enum.Parse(typeof(ObmelorAPIFailCode), strCode);
                }
                else {
                    iFailCode = ObmelorAPIFailCode.None;
                }
            }
            return iFailCode;
        }
        #endregion    
    }
}
