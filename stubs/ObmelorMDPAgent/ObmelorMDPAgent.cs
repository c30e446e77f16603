// Stand-in for the Obmelor MDP agent, the EHR's integration server that 006's
// ObmelorMDPAgentConnection talks to, written from that client's calls. It listens on a local
// HTTP prefix and keeps what it is sent: a JSON document PUT to a path is what a GET of that path
// answers; a POST to a path adds the posted form fields and files (or JSON body) to that path's
// list, answered with the new entry. A token comes from POST {version}/oauth/token with the agent's
// own user and password (HTTP Basic), with the practice and department the agent was started with;
// every other call needs that token as a Bearer token. A POST for a patient's chart
// (chartapi/patient/{id}/...) needs the patient to be there (PUT chartapi/patient/{id}).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ObmelorMDPAgent
{
	public sealed class AgentServer : IDisposable
	{
		readonly HttpListener _Listener = new HttpListener();
		readonly string _User, _Password, _PracticeId, _DepartmentId;
		readonly Dictionary<string, JToken> _Documents = new Dictionary<string, JToken>();
		readonly string _Token = Guid.NewGuid().ToString("N");

		/// <summary>
		/// Listens on the prefix (for example "http://127.0.0.1:8765/") until disposed.
		/// </summary>
		public AgentServer(string prefix, string user, string password, string practiceId, string departmentId)
		{
			_User = user;
			_Password = password;
			_PracticeId = practiceId;
			_DepartmentId = departmentId;
			_Listener.Prefixes.Add(prefix);
			_Listener.Start();
			Task.Run(Serve);
		}

		/// <summary>
		/// What the agent holds at a path (without the version); null when nothing.
		/// </summary>
		public JToken this[string path]
		{
			get { lock (_Documents) return _Documents.TryGetValue(path.Trim('/'), out JToken doc) ? doc : null; }
		}

		async Task Serve()
		{
			while (_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _Listener.GetContextAsync();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Reply(context.Response, HttpStatusCode.InternalServerError, new JObject { ["error"] = e.Message });
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			// The first segment is the API version.
			string[] segments = request.Url.AbsolutePath.Trim('/').Split('/');
			string path = string.Join("/", segments.Skip(1));
			string authorization = request.Headers["Authorization"] ?? string.Empty;
			if (path == "oauth/token" && request.HttpMethod == "POST")
			{
				string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_User + ":" + _Password));
				if (authorization != expected)
				{
					Reply(context.Response, HttpStatusCode.Unauthorized, new JObject { ["status"] = "401" });
					return;
				}
				Reply(context.Response, HttpStatusCode.OK, new JObject
				{
					["access_token"] = _Token, ["expires_in"] = "3600", ["practice_id"] = _PracticeId, ["department_id"] = _DepartmentId,
					["order_types"] = this["contentapi/chartordertypes"]?.ToString(Newtonsoft.Json.Formatting.None) ?? string.Empty
				});
				return;
			}
			if (authorization != "Bearer " + _Token)
			{
				Reply(context.Response, HttpStatusCode.Unauthorized, new JObject { ["status"] = "401" });
				return;
			}
			switch (request.HttpMethod)
			{
				case "GET":
					JToken document = this[path];
					Reply(context.Response, document == null ? HttpStatusCode.NotFound : HttpStatusCode.OK, document ?? new JObject { ["error"] = "nothing at " + path });
					return;
				case "PUT":
					lock (_Documents)
						_Documents[path] = JToken.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
					Reply(context.Response, HttpStatusCode.OK, new JObject { ["path"] = path });
					return;
				case "POST":
					if (segments.Length > 3 && segments[1] == "chartapi" && segments[2] == "patient" && this["chartapi/patient/" + segments[3]] == null)
					{
						Reply(context.Response, HttpStatusCode.NotFound, new JObject { ["error"] = "no patient " + segments[3] });
						return;
					}
					JObject entry = ReadPost(request);
					lock (_Documents)
					{
						var list = _Documents.TryGetValue(path, out JToken existing) ? (JArray)existing : new JArray();
						entry["id"] = list.Count + 1;
						list.Add(entry);
						_Documents[path] = list;
					}
					Reply(context.Response, HttpStatusCode.OK, entry);
					return;
				default:
					Reply(context.Response, HttpStatusCode.MethodNotAllowed, new JObject { ["error"] = request.HttpMethod });
					return;
			}
		}

		/// <summary>
		/// The posted query, headers starting "X-", and body: a JSON object's properties, a form's
		/// fields, and each file as its name and size.
		/// </summary>
		static JObject ReadPost(HttpListenerRequest request)
		{
			var entry = new JObject();
			foreach (string key in request.QueryString.AllKeys.Where(k => k != null))
				entry[key] = request.QueryString[key];
			foreach (string key in request.Headers.AllKeys.Where(k => k.StartsWith("X-", StringComparison.OrdinalIgnoreCase)))
				entry[key] = request.Headers[key];
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			string type = request.ContentType ?? string.Empty;
			if (type.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
			{
				entry["body"] = JToken.Parse(Encoding.UTF8.GetString(body.ToArray()));
			}
			else if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
			{
				var content = new StreamContent(new MemoryStream(body.ToArray()));
				content.Headers.TryAddWithoutValidation("Content-Type", type);
				var files = new JArray();
				foreach (HttpContent part in content.ReadAsMultipartAsync().Result.Contents)
				{
					string name = part.Headers.ContentDisposition.Name.Trim('"');
					string fileName = part.Headers.ContentDisposition.FileName?.Trim('"');
					if (fileName == null)
						entry[name] = part.ReadAsStringAsync().Result;
					else
						files.Add(new JObject { ["field"] = name, ["name"] = fileName, ["size"] = part.ReadAsByteArrayAsync().Result.Length });
				}
				entry["files"] = files;
			}
			else if (body.Length > 0)
			{
				foreach (string pair in Encoding.UTF8.GetString(body.ToArray()).Split('&'))
				{
					string[] kv = pair.Split(new[] { '=' }, 2);
					entry[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
				}
			}
			return entry;
		}

		static void Reply(HttpListenerResponse response, HttpStatusCode status, JToken json)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
			response.StatusCode = (int)status;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		public void Dispose()
		{
			_Listener.Close();
		}
	}
}
