using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PelvoNo.Cloud
{
    /// <summary>
    /// The agent calls of the worklist and the uploads: providers, appointments, the worklist
    /// record and documents, each sent with the access token and answered with the HTTP reply.
    /// </summary>
    public partial class ObmelorMDPAgentConnection
    {
        /// <summary>
        /// The access token; setting null drops it, so the next call fetches a new one.
        /// </summary>
        public string m_CurrentToken
        {
            get { return string.IsNullOrEmpty(accessToken) ? null : accessToken; }
            set
            {
                accessToken = value ?? string.Empty;
                if (value == null)
                    tokenExpiration = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Whether the agent gives a token (fetched when there is none or it expired); if not, the
        /// HTTP status of the last call and the reason.
        /// </summary>
        public async Task<(bool, long, string)> ApiConnectivity(CancellationToken cancelToken)
        {
            if (tokenExpiration < DateTime.UtcNow || string.IsNullOrWhiteSpace(accessToken))
                await InitializeAsync(cancelToken);
            return string.IsNullOrWhiteSpace(accessToken) ? (false, (long)lastHttpStatusValue, failureSummary) : (true, 0L, string.Empty);
        }

        public async Task<(bool, long, HttpResponseMessage)> GetProviders(CancellationToken cancelToken)
        {
            HttpResponseMessage response = await SendAgentRequestAsync(HttpMethod.Get, "chartapi/providers", null, null, cancelToken);
            return (response.IsSuccessStatusCode, (long)response.StatusCode, response);
        }

        /// <summary>
        /// The appointments of the given providers; -1 when there are none to ask for.
        /// </summary>
        public async Task<(bool, long, HttpResponseMessage)> GetAppts(Dictionary<string, object> providers, CancellationToken cancelToken)
        {
            if (providers == null || providers.Count == 0)
                return (false, -1L, null);
            HttpResponseMessage response = await SendAgentRequestAsync(HttpMethod.Get, "chartapi/appointments?providerid=" + Uri.EscapeDataString(string.Join(",", providers.Keys)), null, null, cancelToken);
            return (response.IsSuccessStatusCode, (long)response.StatusCode, response);
        }

        /// <summary>
        /// Posts a study's worklist record (JSON); the reply and its headers.
        /// </summary>
        public async Task<(HttpResponseMessage, string)> Post_AWDS(string json, CancellationToken cancelToken)
        {
            HttpResponseMessage response = await SendAgentRequestAsync(HttpMethod.Post, "chartapi/worklist", new StringContent(json ?? string.Empty, Utf8, "application/json"), null, cancelToken);
            return (response, response.Headers.ToString());
        }

        /// <summary>
        /// Uploads a document as the flowsheet form the query names.
        /// </summary>
        public async Task<ObmelorMDPAgentRet> DoPostForm(string query, string uploadFilePath, CancellationToken cancelToken = default(CancellationToken))
        {
            return await ToUploadRet(await SendAgentRequestAsync(HttpMethod.Post, "chartapi/document?" + query, FileContent(uploadFilePath, new Dictionary<string, string>()), null, cancelToken));
        }

        /// <summary>
        /// Uploads a document to the patient's chart: its type, whether it is only the report, the
        /// providers it is addressed to and how, with the extra headers.
        /// </summary>
        public async Task<ObmelorMDPAgentRet> DoStandardPost(PatientStudyData PSD, string uploadFilePath, bool bReportOnly, string defaultDocTypeID,
            Dictionary<string, (string label, string onscreen)> htProviders, bool bForceProviderNote, bool bForceProviderOverride, bool bForceNotProviderClinicianReview,
            Dictionary<string, string> additionalHeaders, CancellationToken cancelToken)
        {
            var fields = new Dictionary<string, string>
            {
                { "departmentid", departmentIdValue },
                { "documenttypeid", defaultDocTypeID },
                { "reportonly", bReportOnly.ToString() },
                { "accessionnumber", PSD.AccessionNumber ?? string.Empty },
                { "providerids", htProviders == null ? string.Empty : string.Join(",", htProviders.Keys) },
                { "providernote", bForceProviderNote.ToString() },
                { "provideroverride", bForceProviderOverride.ToString() },
                { "clinicianreview", bForceNotProviderClinicianReview.ToString() }
            };
            string path = "chartapi/patient/" + Uri.EscapeDataString(PSD.PatientID ?? string.Empty) + "/document";
            return await ToUploadRet(await SendAgentRequestAsync(HttpMethod.Post, path, FileContent(uploadFilePath, fields), additionalHeaders, cancelToken));
        }

        private static MultipartFormDataContent FileContent(string uploadFilePath, Dictionary<string, string> fields)
        {
            var content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in fields)
                content.Add(new StringContent(field.Value ?? string.Empty), field.Key);
            content.Add(new ByteArrayContent(File.ReadAllBytes(uploadFilePath)), "file", Path.GetFileName(uploadFilePath));
            return content;
        }

        /// <summary>
        /// The fail code of an upload's reply: Successful for a JSON object, SuccessButBadResults
        /// for any other successful reply, StatusCode302 for a redirect, Unnecessary (send again)
        /// while the agent is busy (503, 429), else BadStatusCode; the reply's text is the message.
        /// </summary>
        private static async Task<ObmelorMDPAgentRet> ToUploadRet(HttpResponseMessage response)
        {
            string body = await response.Content.ReadAsStringAsync();
            var ret = new ObmelorMDPAgentRet(response.IsSuccessStatusCode) { HttpStatus = response.StatusCode, RetMessage = body, m_strMessage = body };
            if (response.IsSuccessStatusCode)
            {
                JToken reply = null;
                try { reply = JToken.Parse(body); } catch (Newtonsoft.Json.JsonReaderException) { }
                ret.Result = reply;
                ret.m_FailCode = (int)(reply is JObject ? ObmelorMDPAgentRet.FailCode.Successful : ObmelorMDPAgentRet.FailCode.SuccessButBadResults);
            }
            else if (response.StatusCode == HttpStatusCode.Redirect)
                ret.m_FailCode = (int)ObmelorMDPAgentRet.FailCode.StatusCode302;
            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable || (int)response.StatusCode == 429)
                ret.m_FailCode = (int)ObmelorMDPAgentRet.FailCode.Unnecessary;
            else
                ret.m_FailCode = (int)ObmelorMDPAgentRet.FailCode.BadStatusCode;
            return ret;
        }

        /// <summary>
        /// Sends one request to {base}/{version}/{path} with the access token (redirects are
        /// answered, not followed) and records its URL, method and status.
        /// </summary>
        private async Task<HttpResponseMessage> SendAgentRequestAsync(HttpMethod method, string path, HttpContent content, Dictionary<string, string> headers, CancellationToken cancelToken)
        {
            var request = new HttpRequestMessage(method, GetMdpUrl(path)) { Content = content };
            request.Headers.TryAddWithoutValidation(MomentumCommon.Authorization, MomentumCommon.BearerAuth + MomentumCommon.PropertyAssignDelimiter + accessToken);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            lastHttpRequestUrlValue = request.RequestUri.ToString();
            lastHttpRequestMethodValue = method.Method;
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage response = await client.SendAsync(request, cancelToken);
                lastHttpStatusValue = response.StatusCode;
                return response;
            }
        }
    }
}
