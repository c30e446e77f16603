/*
 * Turns a string dictionary into an HTTP request body and gives each HTTP verb a set of overloads
 * that forward to DoMdpRequest with the verb name. CreateHttpContent picks the body type from the
 * content-type string alone. When a file part cannot be opened, it returns null and records the
 * error in the shared failureSummary and failureDetail fields. The last methods read or replace
 * the accessToken, tokenExpiration and baseUrl fields that the rest of the partial class shares.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;

using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

namespace PelvoNo.Cloud
{
    public partial class ObmelorMDPAgentConnection
    {
        /// <summary>
        /// The comparisons are exact and case-sensitive, so "application/x-www-form-urlencoded;
        /// charset=utf-8" does not match the first branch. It falls to the last branch, which sends
        /// bodyText as UTF-8 StringContent and ignores parameters; "application/json" goes the same
        /// way.
        /// </summary>
        public HttpContent CreateHttpContent(Dictionary<string, string> parameters, Dictionary<string, string> headers, string ContentType = "application/x-www-form-urlencoded", string bodyText = "")
        {
            if (string.Equals(ContentType, "application/x-www-form-urlencoded")) {
                return new FormUrlEncodedContent(parameters);
            } else if (string.Equals(ContentType, "multipart/form-data") || string.Equals(ContentType, "multipart/form-data; charset=\".BinaryEncoding.UTF8.WebName._\"") ) {
                MultipartFormDataContent formData = new MultipartFormDataContent();

                foreach (KeyValuePair<string, string> item in parameters) {
                    // Only the key "@file" is read as a local file path, and the part keeps
                    // "@file" as its form name. For "C:\data\report.pdf" the disposition file name
                    // becomes "report.pdf".
                    if(item.Key.Equals("@file")) {
                        try
                        {
                            //add file content
                            string path = item.Value;
                            // FileMode.Open throws when the file does not exist, and
                            // FileShare.Read lets other readers keep the file open; the catch
                            // below handles the failure.
                            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 4, FileOptions.Asynchronous);
                            var fileContent = new StreamContent(fileStream);
                            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                            string fileName = Path.GetFileName(path);
                            fileContent.Headers.ContentDisposition.FileName = "" + fileName;
                            formData.Add(fileContent, item.Key);
                        } catch (Exception e)
                        {
                            // Setting formData to null and breaking out of the loop drops any
                            // parts already added. The caller gets null and has to check for it
                            // before reading failureSummary and failureDetail for the cause.
                            formData = null;
                            failureSummary = "MDP-Request failed with path:'" + parameters["@file"];
                            failureDetail = e.Message;
                            // The inner exception message, when present, is appended after " - "
                            // so both layers of the error show up in failureDetail.
                            if (e.InnerException != null) {
                                failureDetail = failureDetail + " - " + e.InnerException.Message;
                            }
                            break;
                        }
                    } else {
                        // Every key other than "@file" becomes a plain text part named after its
                        // key.
                        formData.Add(new StringContent(item.Value), item.Key);
                    }
                }
                return formData;
            } else {
                HttpContent content = new StringContent(bodyText, System.Text.Encoding.UTF8, ContentType);
                return content;
            }

        }



        /// <summary>
        /// The GET overloads differ only in whether they pass parameters and headers. Named
        /// arguments leave every parameter they skip at DoMdpRequest's own default.
        /// </summary>
        public async Task<JToken> GET(string path, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "GET", cancelToken: cancelToken);
        }
        public async Task<JToken> GET(string path, Dictionary<string, string> parameters, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "GET", parameters, cancelToken: cancelToken);
        }
        public async Task<JToken> GET(string path, Dictionary<string, string> parameters, Dictionary<string, string> headers, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "GET", parameters, headers, cancelToken: cancelToken);
        }

        /// <summary>
        /// The POST and PUT overloads also forward a content type, which defaults to
        /// form-urlencoded when the caller gives none.
        /// </summary>
        public async Task<JToken> POST(string path, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "POST", contentType: ContentType, cancelToken: cancelToken);
        }
        public async Task<JToken> POST(string path, Dictionary<string, string> parameters, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "POST", parameters, contentType: ContentType, cancelToken: cancelToken);
        }
        public async Task<JToken> POST(string path, Dictionary<string, string> parameters, Dictionary<string, string> headers, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "POST", parameters, headers, contentType: ContentType, cancelToken: cancelToken );
        }

        public async Task<JToken> PUT(string path, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "PUT", contentType: ContentType, cancelToken: cancelToken);
        }
        public async Task<JToken> PUT(string path, Dictionary<string, string> parameters, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "PUT", parameters, contentType: ContentType, cancelToken: cancelToken);
        }
        public async Task<JToken> PUT(string path, Dictionary<string, string> parameters, Dictionary<string, string> headers, string ContentType = "application/x-www-form-urlencoded", CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "PUT", parameters, headers, contentType: ContentType, cancelToken: cancelToken);
        }

        /// <summary>
        /// DELETE forwards no content type, just like GET.
        /// </summary>
        public async Task<JToken> DELETE(string path, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "DELETE", cancelToken: cancelToken);
        }
        public async Task<JToken> DELETE(string path, Dictionary<string, string> parameters, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "DELETE", parameters, cancelToken: cancelToken);
        }
        public async Task<JToken> DELETE(string path, Dictionary<string, string> parameters, Dictionary<string, string> headers, CancellationToken cancelToken = default(CancellationToken))
        {
            return await DoMdpRequest(path, "DELETE", parameters, headers, cancelToken: cancelToken);
        }



        public string GetToken()
        {
            return accessToken;
        }
        /// <summary>
        /// Only accessToken is replaced here; tokenExpiration keeps its earlier value, so
        /// GetTokenExpiration does not describe a token set through this method.
        /// </summary>
        public void SetToken(string token) {
            accessToken = token;
        }
        public DateTime GetTokenExpiration()
        {
            return tokenExpiration;
        }

        public string GetBaseUrl () {
            return baseUrl;
        }

    }
}
