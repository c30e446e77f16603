/*
 * Provides the entry points for talking to the agent service: an async factory that may finish
 * setup before handing out the connection, and thin wrappers that pass an endpoint, optional
 * parameters and a cancellation token to the class's GET, POST and SendRequestAsync helpers. Query
 * methods go through GET and Fetch methods through POST, both with no headers, while RequestAsync
 * builds its own POST message.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelvoNo.Cloud
{
    public partial class ObmelorMDPAgentConnection
    {
        public static async Task<ObmelorMDPAgentConnection> CreateAsync(string host, string path, string key, string secret, string region,
                                                                       string version, string label, bool verbose, CancellationToken cancellationToken)
        {
            ObmelorMDPAgentConnection connection = new ObmelorMDPAgentConnection(host, path, key, secret, region, version, label, verbose);
            // InitializeAsync runs only when the secret, region or version is null or empty; if
            // all three are given, the connection is returned without it.
            if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(region) || string.IsNullOrEmpty(version))
            {
                await connection.InitializeAsync(cancellationToken);
            }
            return connection;
        }

        public async Task<JToken> QueryAsync(string endpoint, CancellationToken cancellationToken)
        {
            return await GET(endpoint, null, null, cancellationToken);
        }

        public async Task<JToken> QueryAsync(string endpoint, Dictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            return await GET(endpoint, parameters, null, cancellationToken);
        }

        public async Task<JToken> RequestAsync(string endpoint, Dictionary<string, string> parameters, Dictionary<string, string> headers,
                                               CancellationToken cancellationToken)
        {
            // The request URI is left empty because the endpoint is passed to SendRequestAsync
            // separately.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, string.Empty);
            request.Content = CreateHttpContent(parameters, headers, Support.StringResources.ReadString(12403), "");
            // If CreateHttpContent returns null, the method returns null and sends nothing.
            if (request.Content == null)
            {
                return null;
            }
            // The third argument is true only when the embedded integer is nonzero.
            return await SendRequestAsync(endpoint, request, Support.EmbeddedData.ReadInt32(34080) != 0, cancellationToken);
        }

        public async Task<JToken> FetchAsync(string endpoint, CancellationToken cancellationToken)
        {
            return await POST(endpoint, null, null, cancelToken: cancellationToken);
        }

        public async Task<JToken> FetchAsync(string endpoint, Dictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            return await POST(endpoint, parameters, null, cancelToken: cancellationToken);
        }
    }
}
