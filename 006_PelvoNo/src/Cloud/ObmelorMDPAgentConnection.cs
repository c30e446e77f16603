/*
 * Manages an agent's connection to a remote HTTP API. It holds the credentials, a cached access
 * token with its expiry, and practice and department IDs, and it records details of the last
 * request and failure in fields that the Last* properties expose. Callers get an instance from
 * CreateConnection or CreateConnectionAsync. These fetch a token through Authenticate (WebRequest;
 * token and IDs come from response headers) or InitializeAsync (HttpClient; token and IDs come
 * from the JSON body) when the token, practice ID or department ID is missing. SendRequestAsync
 * refreshes the token through InitializeAsync when needed, adds a bearer header, sends the
 * caller's request, turns error statuses into exceptions, resends on 503, and returns the response
 * parsed as JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using PelvoNo;
using System.Threading;
namespace PelvoNo.Cloud
{

    /// <summary>
    /// Used for connecting to Obmelor's Multipart Data Push API.
    /// </summary>
    public partial class ObmelorMDPAgentConnection
    {
        #region private vars

        /// <summary>
        /// Backs PracticeId. InitializeAsync puts it into the base URL in place of
        /// MomentumCommon.PracticeIdMatchVal, and token responses overwrite it unless OverrideIDs
        /// is true.
        /// </summary>
        private string practiceIdValue;
        private string departmentIdValue;
        /// <summary>
        /// The Agent API version as provided by Obmelor in their AgentConfig.json
        /// </summary>
        private readonly string apiVersion;
        /// <summary>
        /// Unique Agent Hash provided by Obmelor
        /// </summary>
        private readonly string userName;
        /// <summary>
        /// The Secret provided by Obmelor in their AgentConfig.json
        /// </summary>

        private readonly string password;

        /// <summary>
        /// The Base API URL resource reference 
        /// </summary>
        /// The specific substring {practiceid} is substituted using the following values -- OR -- {environment} if PracticeId is null
        /// for deployed and validating agent configuration utilities these url substrings get replaced internally using values from AgentConfig.json  
        private readonly string baseUrl;

        private HttpClient httpClient;

        /// <summary>
        /// Shared UTF-8 encoding that Authenticate uses for the credentials, the form body and the
        /// response text.
        /// </summary>
        private static readonly Encoding Utf8 = Encoding.UTF8;

        #endregion private vars

        #region public vars   

        /// <summary>
        /// Filled from a successful token response: a header in Authenticate, a JSON field in
        /// InitializeAsync. In Authenticate it becomes null when the header is absent, because the
        /// WebHeaderCollection indexer returns null for missing names.
        /// </summary>
        public string OrderTypes = "";

        #endregion  public vars

        #region class members

        /// <summary>
        /// An empty token or a tokenExpiration earlier than now makes SendRequestAsync call
        /// InitializeAsync before sending. DateTime.MinValue is also stored when the server gives
        /// no expiry, so with no expiry a refresh happens before every request.
        /// </summary>
        private string accessToken = "";
        private DateTime tokenExpiration = DateTime.MinValue;

        /// <summary>
        /// Set only when a call fails, or by the form-data path of SendRequestAsync, and never
        /// reset after a success. LastErrorMessage and LastExceptionMessage can therefore describe
        /// an earlier call.
        /// </summary>
        private string failureSummary = "";
        private string failureDetail = "";
        /// <summary>
        /// Changed only in WebException handlers, so it stays UnknownError until one of them runs.
        /// </summary>
        private WebExceptionStatus lastWebExceptionStatusValue = WebExceptionStatus.UnknownError;
        /// <summary>
        /// Updated only by SendRequestAsync. The token calls leave it unchanged.
        /// </summary>
        private HttpStatusCode lastHttpStatusValue = HttpStatusCode.OK;
        private string lastHttpResponseValue = "";
        private string lastHttpRequestUrlValue = "";
        private string lastHttpRequestMethodValue = "";
        /// <summary>
        /// When true, token responses do not overwrite PracticeId and DepartmentId, so the IDs
        /// given to the constructor are kept.
        /// </summary>
        public bool OverrideIDs;

        #endregion class members

        #region constructors

        /// <summary>
        /// Only stores values and makes no network call. A token passed here is used as is, and its
        /// expiry stays DateTime.MinValue.
        /// </summary>
        public ObmelorMDPAgentConnection(string agentApiVersion, string agentUserName, string agentPassword, string agentToken = "", string practiceid = "", string departmentId = "", string baseUrl = "", bool overrideIDs = false)
        {
            this.apiVersion = agentApiVersion;
            this.userName = agentUserName;
            this.password = agentPassword;            
            this.accessToken = agentToken;
            this.PracticeId = practiceid;
            this.DepartmentId = departmentId;
            // A null or empty baseUrl falls back to MomentumCommon.MDPBaseUrl.
            if (!string.IsNullOrEmpty(baseUrl)) this.baseUrl = baseUrl; else this.baseUrl = MomentumCommon.MDPBaseUrl;
            OverrideIDs = overrideIDs;

            // since this is a permanent assignment this should only be done within agent initialization
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #endregion constructors

        #region public properties

        /// <summary>
        /// The obmelor Practice ID (assumes only one Practice per-instance) -- optional
        /// </summary>
        public string PracticeId { get => practiceIdValue; set => practiceIdValue = value; }

        /// <summary>
        /// The obmelor Department ID (assumes only one Department per-instance) -- optional
        /// </summary>
        public string DepartmentId { get => departmentIdValue; set => departmentIdValue = value; }

        /// <summary>
        /// The message that was returned after the last API call
        /// </summary>
        public string LastErrorMessage { get { return failureSummary; } }

        /// <summary>
        /// The exception message that was encountered after the last API call
        /// </summary>
        public string LastExceptionMessage { get { return failureDetail; } }

        /// <summary>
        /// The WebException Status that occured during the last API call
        /// </summary>
        public WebExceptionStatus LastWebExceptionStatus { get { return lastWebExceptionStatusValue; } }
        /// <summary>
        /// The HTTP Status returned by the last API call
        /// </summary>
        public HttpStatusCode LastHttpStatus { get { return lastHttpStatusValue; } }

        /// <summary>
        /// The response string from the last API call
        /// </summary>
        public string LastHttpResponse { get { return lastHttpResponseValue; } }

        /// <summary>
        /// The URL used for the last API call
        /// </summary>
        public string LastHttpRequestUrl { get { return lastHttpRequestUrlValue; } }

        /// <summary>
        /// The HTTP request method used for the last API call
        /// </summary>
        public string LastHttpRequestMethod { get { return lastHttpRequestMethodValue; } }

        #endregion public properties


        #region public methods

        //Synchronous
        /// <summary>
        /// Creates an ObmelorMDPAgentConnection for the agent to communicate with Obmelor
        /// </summary>
        public static ObmelorMDPAgentConnection CreateConnection(string version, string key, string secret, string token = "", string practiceid = "", string departmentId = "", string baseUrl = "", bool overrideIDs = false)
        {
            // Authenticates synchronously when any of token, practiceid or departmentId is null or
            // empty. Authenticate records its failures instead of throwing them, so a connection
            // comes back even when authentication fails; check LastErrorMessage afterwards.
            var conn = new ObmelorMDPAgentConnection(version, key, secret, token, practiceid, departmentId, baseUrl, overrideIDs);
            // Uses IsNullOrEmpty, while the async factory uses IsNullOrWhiteSpace. A token of "  "
            // counts as present here but as missing in CreateConnectionAsync.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(practiceid) || string.IsNullOrEmpty(departmentId))
            {
                conn.Authenticate();
            }
            return conn;
        }

        //Asynchronous
        /// <summary>
        /// Creates an ObmelorMDPAgentConnection for the agent to communicate with Obmelor
        /// </summary>
        public static async Task<ObmelorMDPAgentConnection> CreateConnectionAsync(string version, string key, string secret, string token = "", string practiceid = "", string departmentId = "", string baseUrl = "", bool overrideIDs = false, CancellationToken cancelToken = default)
        {
            // Same constructor arguments as CreateConnection, but the token is fetched through
            // InitializeAsync (HttpClient, JSON body) instead of Authenticate.
            var conn = new ObmelorMDPAgentConnection(version, key, secret, token, practiceid, departmentId, baseUrl, overrideIDs);
            // Skips the network only when all three values have non-whitespace text.
            if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(practiceid) && !string.IsNullOrWhiteSpace(departmentId))
            {
                return conn;
            }
            // Failures are recorded in the Last* properties rather than thrown, so the connection
            // is returned even when no token was obtained.
            await conn.InitializeAsync(cancelToken);
            return conn;
        }

        #endregion public methods

        #region private methods

        //Asynchronous methods             

        /// <summary>
        /// Gets an API access token.
        /// Automatically caches retrieved token and values.
        /// </summary>
        private async Task InitializeAsync(CancellationToken cancelToken = default)
        {
            // Each call uses its own HttpClient.
            var client = new HttpClient();
            
            // The form body carries both grant type and scope. Authenticate sends only the grant
            // type.
            Dictionary<string, string> content = new Dictionary<string, string>();           
            content.Add(MomentumCommon.ParamGrantType, MomentumCommon.GrantType);
            content.Add(MomentumCommon.ParamScope,  MomentumCommon.Scope);

            // Builds base URL + "/" + apiVersion + TokenVerb. The placeholder in the base URL is
            // replaced with the current practice ID, and String.Replace removes it when the ID is
            // null. Unlike Authenticate, apiVersion goes into the URL unchanged.
            string url = string.Format("{0}/{1}{2}"
                , baseUrl.Replace(MomentumCommon.PracticeIdMatchVal, practiceIdValue)
                , apiVersion, MomentumCommon.TokenVerb);

            this.lastHttpRequestUrlValue = url;
            var request = new HttpRequestMessage(HttpMethod.Post, url);           


            // Basic authorization: the BasicAuth prefix and delimiter, then base64 of the user
            // name, MomentumCommon.AgentUserPassDelimiter and the password, encoded as UTF-8.
            request.Headers.Add(MomentumCommon.Authorization,
               MomentumCommon.BasicAuth + MomentumCommon.PropertyAssignDelimiter +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + MomentumCommon.AgentUserPassDelimiter + password))
            );
            request.Content = new FormUrlEncodedContent(content.ToArray());

            this.lastHttpRequestMethodValue = request.Method.Method;
            HttpResponseMessage response = null;
            // The send is bounded by a fresh timeout token from Program.GetNewTimeOutCancelToken.
            CancellationToken cancelTokenTimeout = Program.GetNewTimeOutCancelToken();
            try
            {
                // If that token is already cancelled, the method returns without a request and
                // leaves the token, expiry and IDs as they were.
                if (cancelTokenTimeout.IsCancellationRequested)
                {
                    return;
                }                
                response = await client.SendAsync(request, cancellationToken: cancelTokenTimeout);                
                // Stores the status name before the success check. If EnsureSuccessStatusCode
                // throws, the general handler puts this name into failureSummary through
                // lastHttpResponseValue.
                this.lastHttpResponseValue = response.StatusCode.ToString();                
                // A failed status raises HttpRequestException, which the general Exception handler
                // catches, not the WebException handler.
                response.EnsureSuccessStatusCode();  //throws error if API call failed
                this.lastHttpResponseValue = response.Content.ReadAsStringAsync().Result;
                // Each value is read from the JSON body with ParseJSON, using a key from
                // MomentumCommon.
                this.accessToken = response.Content.ReadAsStringAsync().Result.ParseJSON(MomentumCommon.AccessToken);             
                string expiresInSeconds = response.Content.ReadAsStringAsync().Result.ParseJSON(MomentumCommon.ExpiresInSecondsJson);
                if (!string.IsNullOrWhiteSpace(expiresInSeconds))
                {
                    // For example, "3600" gives an expiry one hour from now. Text that is not a
                    // number makes double.Parse throw. The general handler then catches it with
                    // the new access token already stored, while the expiry, OrderTypes and IDs
                    // keep their earlier values.
                    this.tokenExpiration = DateTime.UtcNow.AddSeconds(double.Parse(expiresInSeconds));
                }
                else
                {
                    this.tokenExpiration = DateTime.MinValue;
                }
                this.OrderTypes = response.Content.ReadAsStringAsync().Result.ParseJSON(MomentumCommon.OrderJson);
                // IDs from the response are taken only when OverrideIDs is false.
                if (!OverrideIDs)
                {
                    this.practiceIdValue = response.Content.ReadAsStringAsync().Result.ParseJSON(MomentumCommon.PracticeIdJsonUp);
                    this.departmentIdValue = response.Content.ReadAsStringAsync().Result.ParseJSON(MomentumCommon.DepartmentIdJsonUp);
                }
            }
            catch (WebException e)
            {
                // Reads the error body, if there is one, and pulls out its status-code field for
                // the summary.
                string fHttpStatusCode = string.Empty;
                if (e.Response != null)
                {
                    StreamReader fStreamReader = new StreamReader(((HttpWebResponse)e.Response).GetResponseStream());
                    fHttpStatusCode = fStreamReader.ReadToEnd().ParseJSON(MomentumCommon.HttpStatusCodeJson);
                }
                this.lastWebExceptionStatusValue = e.Status;
                // Builds the summary as WebExceptionMsg, then WebExceptionAppend + code +
                // delimiter when a code was found, then WebExceptionMsgAppend.
                this.failureSummary = MomentumCommon.WebExceptionMsg;
                if (!string.IsNullOrWhiteSpace(fHttpStatusCode))
                {
                    this.failureSummary = this.failureSummary + MomentumCommon.WebExceptionAppend + fHttpStatusCode + MomentumCommon.PropertyAssignDelimiter;
                }
                this.failureSummary = this.failureSummary + MomentumCommon.WebExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    // Adds only the first inner exception's message, after ExceptionDelimiter.
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }
            catch (Exception e)
            {
                // lastHttpResponseValue holds either the status name (failure before the body was
                // read) or the whole body (later failure), so the summary shows the furthest point
                // reached.
                this.failureSummary = MomentumCommon.ExceptionMsg + lastHttpResponseValue + MomentumCommon.ExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }

        }

        //Synchronous methods

        /// <summary>
        /// Gets an API access token.
        /// Automatically caches retrieved token and values.
        /// </summary>
        private void Authenticate()
        {
            // Maps apiVersion to a URL path. A version other than the two keys makes the indexer
            // throw KeyNotFoundException. That happens outside the try, so it propagates out of
            // CreateConnection.
            Dictionary<string, string> versionPaths = new Dictionary<string, string>();
            versionPaths.Add(MomentumCommon.ApiVersionKey1, MomentumCommon.ApiVersionPath1);
            versionPaths.Add(MomentumCommon.ApiVersionKey2, MomentumCommon.ApiVersionPath2);

            // JoinNonEmpty removes the delimiter from the ends of each part. The practice-ID
            // placeholder in baseUrl is not replaced on this path.
            string url = JoinNonEmpty(baseUrl, versionPaths[apiVersion], MomentumCommon.TokenVerb);
            try
            {
                this.lastHttpRequestUrlValue = url;
                WebRequest request = WebRequest.Create(url);
                request.Method = MomentumCommon.HttpPost;
                request.ContentType = MomentumCommon.FormContentType;
                this.lastHttpRequestMethodValue = request.Method;

                // The credentials come from MomentumCommon.AgentCredentialFormat applied to user
                // name and password, then UTF-8 and base64.
                string credentials = Convert.ToBase64String(Utf8.GetBytes(string.Format(MomentumCommon.AgentCredentialFormat, userName, password)));
                request.Headers.Add(MomentumCommon.Authorization, MomentumCommon.BasicAuthPrefix + credentials);

                Dictionary<string, string> content = new Dictionary<string, string>();
                content.Add(MomentumCommon.ParamGrantType, MomentumCommon.GrantType);
                byte[] body = Utf8.GetBytes(UrlEncode(content));

                // The body has to be written and the stream closed before GetResponse sends the
                // request.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(body, 0, body.Length);
                requestStream.Close();

                // WebRequest raises WebException for error statuses, so only successful responses
                // reach this block.
                using (WebResponse response = request.GetResponse())
                {
                    string responseText = new StreamReader(response.GetResponseStream(), Utf8).ReadToEnd();
                    this.lastHttpResponseValue = responseText;
                    // Token, expiry, order types and IDs come from response headers. The body is
                    // only kept in lastHttpResponseValue.
                    this.accessToken = response.Headers[MomentumCommon.AccessTokenHeader];
                    string expiresInSeconds = response.Headers[MomentumCommon.ExpiresInHeader];
                    if (!string.IsNullOrEmpty(expiresInSeconds))
                    {
                        // Same expiry rule as InitializeAsync: seconds from now, or
                        // DateTime.MinValue when the header is missing.
                        this.tokenExpiration = DateTime.UtcNow.Add(TimeSpan.FromSeconds(double.Parse(expiresInSeconds)));
                    }
                    else
                    {
                        this.tokenExpiration = DateTime.MinValue;
                    }
                    this.OrderTypes = response.Headers[MomentumCommon.OrderTypesHeader];
                    if (!OverrideIDs)
                    {
                        this.PracticeId = response.Headers[MomentumCommon.PracticeIdHeader];
                        this.DepartmentId = response.Headers[MomentumCommon.DepartmentIdHeader];
                    }
                }
            }
            catch (WebException e)
            {
                // Unlike InitializeAsync, the whole error body goes into the summary rather than a
                // parsed status-code field.
                string fResponseText = string.Empty;
                if (e.Response != null)
                {
                    if (e.Response.GetResponseStream() != null)
                    {
                        fResponseText = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                    }
                }
                this.lastWebExceptionStatusValue = e.Status;
                this.failureSummary = MomentumCommon.WebExceptionMsg;
                if (!string.IsNullOrEmpty(fResponseText))
                {
                    this.failureSummary = this.failureSummary + MomentumCommon.WebExceptionAppend + fResponseText + MomentumCommon.PropertyAssignDelimiter;
                }
                this.failureSummary = this.failureSummary + MomentumCommon.WebExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }
            catch (Exception e)
            {
                // Catches everything else, including a failing double.Parse. By then
                // lastHttpResponseValue may already hold the new body.
                this.failureSummary = MomentumCommon.ExceptionMsg + lastHttpResponseValue + MomentumCommon.ExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }
        }

        //Helper method for encoding static POST params into byte[],
        //used which the motherload of the agent for encoding the access token,.  
        /// <summary>
        /// URLEncodes key/value parameters
        /// </summary>
        public static string UrlEncode(Dictionary<string, string> parameters)
        {
            // Joins UrlEncodePair results with ParamDelimiter in dictionary enumeration order. An
            // empty dictionary gives an empty string.
            return string.Join(MomentumCommon.ParamDelimiter, parameters.Select(e => e.UrlEncodePair()).ToList());
        }

        //Helper method copies a request so it can be sent again
        private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage request)
        {
            // HttpClient refuses to send the same HttpRequestMessage twice, so a resend needs a
            // copy. Method, URI, version and headers are copied, and headers are added without
            // validation so they match the original.
            var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };
            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (request.Content != null)
            {
                // Buffers the original content into bytes and copies its headers. The original
                // content must still be readable at this point.
                var clonedContent = new ByteArrayContent(await request.Content.ReadAsByteArrayAsync());
                foreach (var header in request.Content.Headers)
                {
                    clonedContent.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                clone.Content = clonedContent;
            }
            return clone;
        }

        //Helper method joins only the parts that were filled
        private static string JoinNonEmpty(params string[] queryParams)
        {
            return string.Join(MomentumCommon.UrlDelimiter, queryParams.Select(s => s?.Trim(MomentumCommon.UrlDelimiter.ToCharArray())).Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Makes the request to the Obmelor API.
        /// Will automatically retrieve the access token if necessary.
        /// </summary>
        /// <returns>Response content as JToken</returns>

        private async Task<JToken> SendRequestAsync(string actionUrl, HttpRequestMessage request, bool isFormData = false, CancellationToken cancelToken = default)
        {
            // Only recorded; the request's own URI is what gets sent. If a refresh runs next,
            // InitializeAsync overwrites this with the token URL.
            lastHttpRequestUrlValue = baseUrl + actionUrl;
            if ((this.tokenExpiration < DateTime.UtcNow) || string.IsNullOrWhiteSpace(this.accessToken))
            {
                // InitializeAsync does not throw on failure, so the request still goes out with
                // whatever token is held, possibly empty.
                await InitializeAsync(cancelToken);
            }
            // Adds the bearer header with the delimiter used by the Basic header.
            request.Headers.TryAddWithoutValidation(MomentumCommon.Authorization, MomentumCommon.BearerAuth + MomentumCommon.PropertyAssignDelimiter + accessToken);

            lastHttpRequestMethodValue = request.Method.Method;
            CancellationToken cancelTokenTimeout = Program.GetNewTimeOutCancelToken();
            HttpResponseMessage response = null; 
            try
            {
                if (cancelTokenTimeout.IsCancellationRequested)
                {
                    return null;
                }
                // Each send uses a new HttpClient, with the timeout token, not cancelToken.
                response = await new HttpClient().SendAsync(request, cancellationToken: cancelTokenTimeout);
                lastHttpStatusValue = response.StatusCode;
                // The body is read before the status check, so error bodies reach LastHttpResponse
                // and, through the ApplicationException handler, failureSummary.
                lastHttpResponseValue = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    switch (response.StatusCode)
                    {
                        // Most error statuses become an ApplicationException with a fixed message.
                        // The handler below catches it and adds the response body to
                        // failureSummary.
                        case HttpStatusCode.NotFound:
                            throw new ApplicationException(MomentumCommon.NotFoundMsg + PelvoNo.MomentumCommon.NextLine + MomentumCommon.SetEndPoint);

                        case HttpStatusCode.Forbidden:
                            throw new ApplicationException(MomentumCommon.ForbiddenMsg + PelvoNo.MomentumCommon.NextLine + MomentumCommon.SetEndPoint);

                        case HttpStatusCode.Unauthorized:
                            // Clears the token so the next call fetches a new one.
                            accessToken = "";
                            tokenExpiration = DateTime.MinValue;                            
                            // Reads the request's form fields back. If any value contains
                            // MomentumCommon.XmlTag, the code raises a printing-error flag and
                            // message on MomentumPrinting.Printing.
                            Dictionary<string, string> contentTags = request.Content.ReadAsFormDataAsync().Result;
                            List<string> xmlResults = contentTags.Values.Where(t => t.Trim().Contains(MomentumCommon.XmlTag)).ToList();                                                            
                            if(xmlResults.Any())
                            {
                                MomentumPrinting.Printing.ResponseError = true;
                                MomentumPrinting.Printing.PrintResponse = MomentumCommon.ResourceAccessFailureMsg;                                
                            }
                            throw new ApplicationException(MomentumCommon.RequestUnAuthorizeMsg + 
                                PelvoNo.MomentumCommon.NextLine + MomentumCommon.UpdateCreds);

                        case HttpStatusCode.BadRequest:
                            throw new ApplicationException(MomentumCommon.InvalidArgMsg + PelvoNo.MomentumCommon.NextLine +  MomentumCommon.SetEndPoint);

                        case HttpStatusCode.ServiceUnavailable:
                            // Resends up to two times while the status stays 503, waiting about
                            // five seconds each time in one-second blocking sleeps. Each resend
                            // uses a clone. The retry response does not update lastHttpStatusValue
                            // or lastHttpResponseValue.
                            int retries = 2;
                            while (retries > 0 && response?.StatusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                DateTime notBefore = DateTime.UtcNow.AddSeconds(5.0);
                                while (DateTime.UtcNow < notBefore) 
                                {
                                    Thread.Sleep(1000);
                                }
                                response = await new HttpClient().SendAsync(await CloneRequestAsync(request), cancellationToken: cancelTokenTimeout);
                                retries--;
                            }
                            // After the retries, a non-success response makes the next check throw
                            // HttpRequestException. Neither handler here catches that, so it
                            // reaches the caller.
                            break;

                        default:
                            throw new ApplicationException(MomentumCommon.InvalidCode +
                                PelvoNo.MomentumCommon.NextLine + MomentumCommon.SetEndPoint);

                    }
                }
                response.EnsureSuccessStatusCode();  //throws error if API call failed
                // For form data, the first "message" is copied into failureSummary from either the
                // object's "messages" array or the first array element's "labels". For example,
                // {"messages":[{"message":"x"}]} sets it to "x".
                if (isFormData)
                {
                    var srlResponse = JsonConvert.DeserializeObject<JToken>(response.Content.ReadAsStringAsync().Result);
                    if (srlResponse is JObject && ((JObject)srlResponse).Property("messages") != null && ((JObject)srlResponse).Property("messages").HasValues)
                    {
                        failureSummary = ((JObject)srlResponse).Property("messages").Value.First.Value<string>("message");

                    }

                    if (srlResponse is JArray && ((JArray)srlResponse).Count > 0 )
                    {
                        JArray entry = srlResponse as JArray;
                        JObject itt = entry[0] as JObject;                       
                        if (itt != null && itt.Property("labels") != null && itt.Property("labels").HasValues)
                        {
                            failureSummary = itt.Property("labels").Value.First.Value<string>("message");

                        }
                    }

                    // The parsed body is returned even when a message was taken from it.
                    return srlResponse;
                }
                return JsonConvert.DeserializeObject<JToken>(response.Content.ReadAsStringAsync().Result);
            }
            catch (WebException e)
            {
                // Same summary format as the WebException handler in InitializeAsync.
                string fHttpStatusCode = string.Empty;
                if (e.Response != null)
                {
                    StreamReader fStreamReader = new StreamReader(((HttpWebResponse)e.Response).GetResponseStream());
                    fHttpStatusCode = fStreamReader.ReadToEnd().ParseJSON(MomentumCommon.HttpStatusCodeJson);
                }
                this.lastWebExceptionStatusValue = e.Status;
                this.failureSummary = MomentumCommon.WebExceptionMsg;
                if (!string.IsNullOrWhiteSpace(fHttpStatusCode))
                {
                    this.failureSummary = failureSummary + MomentumCommon.WebExceptionAppend + fHttpStatusCode + MomentumCommon.PropertyAssignDelimiter;
                }
                this.failureSummary = this.failureSummary + MomentumCommon.WebExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }
            catch (ApplicationException e)
            {
                // Every status mapped to ApplicationException lands here. The summary wraps the
                // response body, and the detail holds the mapped message.
                this.failureSummary = MomentumCommon.ExceptionMsg + lastHttpResponseValue + MomentumCommon.ExceptionMsgAppend;
                this.failureDetail = e.Message;
                if (e.InnerException != null)
                {
                    this.failureDetail = failureDetail + MomentumCommon.ExceptionDelimiter + e.InnerException.Message;
                }
            }
            // After a mapped error is handled, this turns the failing status into an
            // HttpRequestException for the caller, with failureSummary and failureDetail already
            // filled.
            response.EnsureSuccessStatusCode();  //throws error if API call failed
            return JsonConvert.DeserializeObject<JToken>(response.Content.ReadAsStringAsync().Result);
        }

        #endregion private methods
    }
}
