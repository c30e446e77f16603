using System.Net;
using Newtonsoft.Json.Linq;

namespace PelvoNo
{
    /// <summary>
    /// The result of a call to the Obmelor agent API: whether it worked, the JSON it returned,
    /// its message and HTTP status, and a fail code that shares its numbers with
    /// ObmelorAPIFailCode.
    /// </summary>
    public class ObmelorMDPAgentRet
    {
        public enum FailCode
        {
            Successful = ObmelorAPIFailCode.None,
            BadStatusCode = ObmelorAPIFailCode.APIHTTPError,
            RemoteCancel = ObmelorAPIFailCode.RemoteCancel,
            Unnecessary = ObmelorAPIFailCode.Unnecessary,
            StatusCode302 = 302,
            SuccessButBadResults = 303,
            BadAuthProviders = 401
        }

        public bool Success;
        public JToken Result;
        public string RetMessage = string.Empty;
        public HttpStatusCode HttpStatus = HttpStatusCode.OK;
        public int m_FailCode;
        public string m_strMessage = string.Empty;

        /// <summary>
        /// No failure until one is set.
        /// </summary>
        public ObmelorMDPAgentRet()
        {
            Success = true;
        }

        public ObmelorMDPAgentRet(bool bSuccess)
        {
            Success = bSuccess;
        }

        /// <summary>
        /// Successful only for ObmelorAPIFailCode.None.
        /// </summary>
        public ObmelorMDPAgentRet(ObmelorAPIFailCode failCode, string strMessage = "")
        {
            m_FailCode = (int)failCode;
            Success = failCode == ObmelorAPIFailCode.None;
            m_strMessage = RetMessage = strMessage;
        }
    }
}
