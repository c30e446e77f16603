/*
 * Sends a POST built from the parameters and headers to url and returns the parsed JSON reply, or
 * null if no content is built or no reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelvoNo.Cloud
{
	public partial class ObmelorMDPAgentConnection
	{
		private async Task<JToken> ObmelorMDPAgentPost(Dictionary<string,string> headerValues, Dictionary<string, string> parameter, string SessionCookieID, string url, CancellationToken token)
		{
			// The URI stays empty here because url is passed to SendRequestAsync instead.
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, string.Empty);

			request.Content = this.CreateHttpContent(parameter, headerValues);
			// Nothing is sent without content.
			if (request.Content == null)
			{
				return null;
			}

			JToken token1 = await this.SendRequestAsync(url, request, true, token);
			if (token1 != null)
			{
				return token1;
			}

			// Reached only when the reply was null.
			JToken obj = null;
			return obj;
		}
	}
}
