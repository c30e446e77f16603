using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PelvoNo
{
    /// <summary>
    /// The Obmelor agent API as ObmelorMDPAgentConnection speaks it: an OAuth token call (form
    /// post with Basic credentials to {base}/{version}/oauth/token, answered by JSON or by
    /// headers), then Bearer requests; and the texts of its failures. The base URL comes from the
    /// ObmelorMDPBaseUrl application setting when the caller gives none.
    /// </summary>
    public static class MomentumCommon
    {
        public static string MDPBaseUrl => ConfigurationManager.AppSettings["ObmelorMDPBaseUrl"] ?? string.Empty;
        public const string PracticeIdMatchVal = "{practiceid}", TokenVerb = "/oauth/token", UrlDelimiter = "/", ParamDelimiter = "&";
        public const string ApiVersionKey1 = "v1", ApiVersionPath1 = "v1", ApiVersionKey2 = "v2", ApiVersionPath2 = "v2";
        public const string HttpPost = "POST", FormContentType = "application/x-www-form-urlencoded", XmlTag = "<?xml";
        public const string ParamGrantType = "grant_type", GrantType = "client_credentials", ParamScope = "scope", Scope = "agent";
        public const string Authorization = "Authorization", BasicAuth = "Basic", BearerAuth = "Bearer", BasicAuthPrefix = "Basic ",
            PropertyAssignDelimiter = " ", AgentUserPassDelimiter = ":", AgentCredentialFormat = "{0}:{1}";
        public const string AccessToken = "access_token", ExpiresInSecondsJson = "expires_in", OrderJson = "order_types",
            PracticeIdJsonUp = "practice_id", DepartmentIdJsonUp = "department_id", HttpStatusCodeJson = "status";
        public const string AccessTokenHeader = "X-Access-Token", ExpiresInHeader = "X-Expires-In", OrderTypesHeader = "X-Order-Types",
            PracticeIdHeader = "X-Practice-Id", DepartmentIdHeader = "X-Department-Id";
        public const string WebExceptionMsg = "The agent token request failed", WebExceptionAppend = " with status ",
            WebExceptionMsgAppend = "; check the agent URL and credentials.", ExceptionMsg = "The agent token reply could not be read (",
            ExceptionMsgAppend = ").", ExceptionDelimiter = " - ";
        public const string NextLine = "\r\n", SetEndPoint = "Check the agent URL setting.", UpdateCreds = "Update the agent credentials.";
        public const string NotFoundMsg = "The agent API answered Not Found.", ForbiddenMsg = "The agent API answered Forbidden.",
            RequestUnAuthorizeMsg = "The agent API refused the access token.", InvalidArgMsg = "The agent API refused the request as invalid.",
            InvalidCode = "The agent API answered with an unexpected status.", ResourceAccessFailureMsg = "The agent API refused access to the resource.";

        /// <summary>
        /// The value of a top-level member of a JSON object, as text; empty when the text is not
        /// such an object or lacks the member.
        /// </summary>
        public static string ParseJSON(this string strJson, string strName)
        {
            try
            {
                return JObject.Parse(strJson)[strName]?.ToString() ?? string.Empty;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return string.Empty;
            }
        }

        public static string UrlEncodePair(this KeyValuePair<string, string> pair)
        {
            return Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty);
        }

        /// <summary>
        /// The fields of a form-encoded body.
        /// </summary>
        public static async Task<Dictionary<string, string>> ReadAsFormDataAsync(this HttpContent content)
        {
            var fields = HttpUtility.ParseQueryString(await content.ReadAsStringAsync());
            return fields.AllKeys.Where(k => k != null).ToDictionary(k => k, k => fields[k]);
        }
    }

    /// <summary>
    /// The time limit of one agent API call, set by the ObmelorMDPTimeoutSeconds application
    /// setting (100 seconds when unset).
    /// </summary>
    internal static class Program
    {
        public static CancellationToken GetNewTimeOutCancelToken()
        {
            int iSeconds;
            if (!int.TryParse(ConfigurationManager.AppSettings["ObmelorMDPTimeoutSeconds"], out iSeconds))
                iSeconds = 100;
            return new CancellationTokenSource(TimeSpan.FromSeconds(iSeconds)).Token;
        }
    }
}

namespace MomentumPrinting
{
    /// <summary>
    /// The state of the agent's last print request: set when the agent refuses one.
    /// </summary>
    public static class Printing
    {
        public static bool ResponseError;
        public static string PrintResponse = string.Empty;
    }
}
