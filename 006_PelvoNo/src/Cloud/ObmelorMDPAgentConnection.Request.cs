using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PelvoNo.Cloud
{
    public partial class ObmelorMDPAgentConnection
    {
        /// <summary>
        /// Sends one agent API request to {base}/{version}/{path}: GET and DELETE carry the
        /// parameters in the query, POST and PUT in a body of the given content type. The headers
        /// are added to the request. Null when the body can't be built.
        /// </summary>
        private async Task<JToken> DoMdpRequest(string path, string method, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null,
            string contentType = MomentumCommon.FormContentType, CancellationToken cancelToken = default(CancellationToken))
        {
            string url = GetMdpUrl(path);
            bool bBody = method == "POST" || method == "PUT";
            if (!bBody && parameters != null && parameters.Count > 0)
                url = url + "?" + UrlEncode(parameters);
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (bBody)
            {
                request.Content = CreateHttpContent(parameters ?? new Dictionary<string, string>(), headers, contentType);
                if (request.Content == null)
                    return null;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return await SendRequestAsync(path, request, contentType == MomentumCommon.FormContentType, cancelToken);
        }

        /// <summary>
        /// A GET of {base}/{version}/{path}, its JSON reply read as T; default(T) when the call fails.
        /// </summary>
        public async Task<T> GetRequestAsync<T>(string path, bool isFormData, CancellationToken cancelToken = default(CancellationToken))
        {
            JToken reply = await SendRequestAsync(path, new HttpRequestMessage(HttpMethod.Get, GetMdpUrl(path)), isFormData, cancelToken);
            return reply == null ? default(T) : reply.ToObject<T>();
        }

        private string GetMdpUrl(string path)
        {
            return JoinNonEmpty(baseUrl.Replace(MomentumCommon.PracticeIdMatchVal, practiceIdValue), apiVersion, path);
        }
    }
}
