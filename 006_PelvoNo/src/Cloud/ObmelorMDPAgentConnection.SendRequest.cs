/*
 * Sends one HTTP request to an agent endpoint under a base URL and returns the parsed JSON body,
 * or null on failure. Failure text goes to failureSummary and failureDetail, and the last URL,
 * method, status and body go to the lastHttp fields for callers to inspect. The httpClient field
 * is shared across calls. On the first Unauthorized reply the method awaits InitializeAsync and
 * calls itself once with a copy of the request, passing isRetry true so a second Unauthorized ends
 * the retries.
 */
using Newtonsoft.Json.Linq;
using Support;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelvoNo.Cloud
{
    public partial class ObmelorMDPAgentConnection
    {
        private async Task<JToken> SendRequestAsync(
            string endpoint,
            HttpRequestMessage contentMessage,
            bool isRetry,
            CancellationToken cancellationToken)
        {
            HttpRequestMessage requestMessageCopy;
            try
            {
                // An HttpRequestMessage can be sent only once, so a copy is made now, before
                // contentMessage is sent, for use by the retry. If copying throws, the method
                // returns null without sending anything.
                requestMessageCopy = contentMessage.Copy();
            }
            catch (Exception ex)
            {
                failureSummary = StringResources.ReadString(91336);
                failureDetail = ex.Message;
                if (ex.InnerException != null)
                    failureDetail = string.Concat(failureDetail, ", ", ex.InnerException.Message);
                return null;
            }

            // Builds the full URL from the base URL, the API version, a fixed resource segment,
            // the agent path and the endpoint.
            string endpointUrl = JoinNonEmpty(new string[]
            {
                baseUrl,
                apiVersion,
                StringResources.ReadString(91455),
                GetAgentPath(this),
                endpoint
            });

            // The client is reused only while its BaseAddress text equals this URL. Otherwise it
            // is disposed and replaced, so calls to endpoint A, then A, then B reuse the client
            // once and then swap it.
            if (httpClient == null)
                httpClient = new HttpClient();
            else if (httpClient.BaseAddress.ToString() != endpointUrl)
            {
                httpClient.Dispose();
                httpClient = new HttpClient();
            }
            // Only a newly created client lacks a BaseAddress, because a reused one already
            // matches endpointUrl.
            if (httpClient.BaseAddress == null)
                httpClient.BaseAddress = new Uri(endpointUrl);

            // These are recorded before sending, so they stay set even when the send throws.
            lastHttpRequestUrlValue = endpointUrl;
            lastHttpRequestMethodValue = contentMessage.Method.Method;
            contentMessage.Headers.Add(StringResources.ReadString(77160), string.Format(StringResources.ReadString(91474), accessToken));

            bool retryWithNewToken = false;
            try
            {
                // ResponseHeadersRead lets SendAsync return once the headers arrive. The body is
                // read on the next line, without the cancellation token.
                HttpResponseMessage endpointResponse = await httpClient.SendAsync(contentMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                string responseContentString = await endpointResponse.Content.ReadAsStringAsync();
                lastHttpStatusValue = endpointResponse.StatusCode;
                lastHttpResponseValue = responseContentString;

                if (endpointResponse.IsSuccessStatusCode)
                {
                    JToken data;
                    try
                    {
                        // A 2xx response whose body is not valid JSON returns null, with "Invalid
                        // return data" as the summary.
                        data = JToken.Parse(responseContentString);
                    }
                    catch (Exception ex)
                    {
                        data = null;
                        failureSummary = "Invalid return data";
                        failureDetail = ex.Message;
                        if (ex.InnerException != null)
                            failureDetail = string.Concat(failureDetail, ", ", ex.InnerException.Message);
                    }
                    return data;
                }

                failureSummary = StringResources.ReadString(91576);
                // The summary gets an extra piece when this call is already the retry.
                if (isRetry)
                    failureSummary = string.Concat(failureSummary, StringResources.ReadString(91619));
                failureSummary = string.Concat(failureSummary, StringResources.ReadString(91636));

                // A 401 on the first attempt re-initializes and resends the copy. On the retry, a
                // 401 falls through and returns null with the body appended.
                if (endpointResponse.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
                {
                    await InitializeAsync(cancellationToken);
                    return await SendRequestAsync(endpoint, requestMessageCopy, true, cancellationToken);
                }

                if (!string.IsNullOrEmpty(responseContentString))
                    failureSummary = string.Concat(failureSummary, ", ", responseContentString);
                return null;
            }
            catch (WebException webEx)
            {
                failureDetail = webEx.Message;
                if (webEx.InnerException != null)
                    failureDetail = string.Concat(failureDetail, ", ", webEx.InnerException.Message);

                string errorContent = string.Empty;
                if (webEx.Response != null && webEx.Response.GetResponseStream() != null)
                    errorContent = await new StreamReader(webEx.Response.GetResponseStream(), Utf8).ReadToEndAsync();

                // The retry is only flagged here and runs after the try statement.
                if (webEx.Response != null && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.Unauthorized && !isRetry)
                    retryWithNewToken = true;

                if (!retryWithNewToken)
                {
                    // With no response object, the status is set from an embedded constant.
                    if (webEx.Response != null)
                        lastHttpStatusValue = ((HttpWebResponse)webEx.Response).StatusCode;
                    else
                        lastHttpStatusValue = (HttpStatusCode)EmbeddedData.ReadInt32(33996);
                    lastHttpResponseValue = errorContent;

                    JToken errorData = null;
                    // The error body is parsed and returned as a non-null result only for one
                    // embedded status value. Any other non-empty body is appended to the summary,
                    // and null is returned.
                    if ((int)lastHttpStatusValue == EmbeddedData.ReadInt32(34000) && !string.IsNullOrEmpty(errorContent))
                    {
                        try
                        {
                            errorData = JToken.Parse(errorContent);
                        }
                        catch (Exception ex)
                        {
                            errorData = null;
                            failureSummary = "Invalid return data";
                            failureDetail = ex.Message;
                            if (ex.InnerException != null)
                                failureDetail = string.Concat(failureDetail, ", ", ex.InnerException.Message);
                        }
                    }
                    else if (!string.IsNullOrEmpty(errorContent))
                    {
                        failureSummary = string.Concat(StringResources.ReadString(91651), errorContent);
                    }
                    return errorData;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
            {
                // Catches transport failures, and TaskCanceledException only when the caller did
                // not cancel, as on a client timeout. A cancellation the caller requested is not
                // caught and propagates.
                failureDetail = ex.Message;
                if (ex.InnerException != null)
                    failureDetail = string.Concat(failureDetail, ", ", ex.InnerException.Message);
                lastHttpStatusValue = (HttpStatusCode)EmbeddedData.ReadInt32(33996);
                lastHttpResponseValue = string.Empty;
                return null;
            }

            // Reached only from the WebException branch when the retry flag was set. It
            // re-initializes and resends the copy once.
            if (retryWithNewToken)
            {
                await InitializeAsync(cancellationToken);
                return await SendRequestAsync(endpoint, requestMessageCopy, true, cancellationToken);
            }
            return null;
        }
    }
}
