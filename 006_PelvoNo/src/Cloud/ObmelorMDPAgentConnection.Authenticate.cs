/*
 * Authenticates against a cloud endpoint by posting a small JSON body, with Base64-encoded
 * credentials in a header, to a URL built from baseUrl, a path chosen by apiVersion and a fixed
 * suffix. On success it reads the access token, its expiry, order types and, unless OverrideIDs is
 * set, practice and department IDs from the response headers. Failures are not rethrown: they are
 * stored in failureSummary and failureDetail, while the lastHttp fields keep the request and
 * response for diagnostics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Support;

namespace PelvoNo.Cloud
{

	public partial class ObmelorMDPAgentConnection
	{
		public async Task AuthenticateAsync(CancellationToken nToken)
		{
			// Only two apiVersion keys exist; any other value throws KeyNotFoundException here,
			// outside the try, so it reaches the caller.
			var wVersionPaths = new Dictionary<String, String>
			{
				{ StringResources.ReadString(77097), StringResources.ReadString(77102) },
				{ StringResources.ReadString(77109), StringResources.ReadString(77120) }
			};
			String wUrl = JoinNonEmpty(new[] { baseUrl, wVersionPaths[apiVersion], StringResources.ReadString(77133) });

			try
			{
				// Recorded before sending so the URL is still available if the request fails.
				lastHttpRequestUrlValue = wUrl;
				var wRequest = WebRequest.Create(wUrl);
				wRequest.Method = StringResources.ReadString(12470);
				wRequest.ContentType = StringResources.ReadString(12403);
				lastHttpRequestMethodValue = wRequest.Method;
				String wCredentials = Convert.ToBase64String(Utf8.GetBytes(String.Format(StringResources.ReadString(9226), userName, password)));
				wRequest.Headers.Add(StringResources.ReadString(77160), StringResources.ReadString(77187) + wCredentials);
				var wPost = new Dictionary<String, String>
				{
					{ StringResources.ReadString(77206), StringResources.ReadString(77227) }
				};
				String wPostData = JsonConvert.SerializeObject(wPost);
				var wByteArray = Utf8.GetBytes(wPostData);
				var wPostDataStream = await wRequest.GetRequestStreamAsync();
				await wPostDataStream.WriteAsync(wByteArray, 0, wByteArray.Length, nToken);
				// The body must be written and the stream closed before GetResponseAsync sends the
				// request.
				wPostDataStream.Close();
				using (var wResponse = await wRequest.GetResponseAsync())
				{
					var wResponseValue = await new StreamReader(wResponse.GetResponseStream(), Utf8).ReadToEndAsync();
					lastHttpResponseValue = wResponseValue;
					// A missing header leaves accessToken null.
					accessToken = wResponse.Headers[StringResources.ReadString(77264)];
					var wExpiresIn = wResponse.Headers[StringResources.ReadString(77275)];
					if (!String.IsNullOrEmpty(wExpiresIn))
					{
						// An expiry header of 3600 gives now plus one hour in UTC; a non-numeric
						// value throws FormatException, which the general catch below handles.
						tokenExpiration = DateTime.UtcNow + TimeSpan.FromSeconds(Double.Parse(wExpiresIn));
					}
					else
					{
						tokenExpiration = DateTime.MinValue;
					}

					OrderTypes = wResponse.Headers[StringResources.ReadString(77298)];
					if (!OverrideIDs)
					{
						PracticeId = wResponse.Headers[StringResources.ReadString(77319)];
						DepartmentId = wResponse.Headers[StringResources.ReadString(77340)];
					}
				}
			}
			catch (WebException x)
			{
				String ErrorMessage = String.Empty;
				// The server's error body, if any, is folded into the summary.
				if (x.Response != null && x.Response.GetResponseStream() != null)
				{
					ErrorMessage = await new StreamReader(x.Response.GetResponseStream()).ReadToEndAsync();
				}
				lastWebExceptionStatusValue = x.Status;
				failureSummary = StringResources.ReadString(77365);
				if (!String.IsNullOrEmpty(ErrorMessage))
				{
					failureSummary = failureSummary + StringResources.ReadString(77394) + ErrorMessage + StringResources.ReadString(688);
				}
				failureSummary = failureSummary + StringResources.ReadString(77421);
				failureDetail = x.Message;
				if (x.InnerException != null)
				{
					failureDetail = failureDetail + StringResources.ReadString(821) + x.InnerException.Message;
				}
			}
			catch (Exception x)
			{
				// lastHttpResponseValue may still hold an earlier call's response if the failure
				// came before it was set.
				failureSummary = StringResources.ReadString(77440) + lastHttpResponseValue + StringResources.ReadString(77495);
				failureDetail = x.Message;
				if (x.InnerException != null)
				{
					failureDetail = failureDetail + StringResources.ReadString(821) + x.InnerException.Message;
				}
			}
		}

	}

}
