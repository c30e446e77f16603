/*
 * Runs the Obmelor MDP agent connection against a local AgentServer. The server is built with
 * fixed credentials, a practice id and a department id. xUnit makes a new class instance for each
 * test and disposes it afterwards, so every test gets a fresh server on the same prefix. Put seeds
 * documents straight over HTTP with the connection's current bearer token. The tests then read
 * those documents back through ObmelorTools, or post a report and check what the server received.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ObmelorMDPAgent;
using PelvoNo;
using PelvoNo.Cloud;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// 006's Obmelor MDP client against the agent stand-in on 127.0.0.1, at the address of the
	/// ObmelorMDPBaseUrl setting.
	/// </summary>
	public class PelvoNoObmelorTests : IDisposable
	{
		/// <summary>
		/// The prefix ends in a slash because paths are appended to it as "v1/" + path, both here
		/// and in Put.
		/// </summary>
		const string Prefix = "http://127.0.0.1:48765/", User = "agent-key", Password = "agent-secret";
		readonly AgentServer agent = new AgentServer(Prefix, User, Password, "195900", "7");

		public void Dispose() => agent.Dispose();

		/// <summary>
		/// Blocks on the task's result. The default password is the one the server was built with,
		/// so passing any other value tests a rejected login.
		/// </summary>
		ObmelorMDPAgentConnection Connect(string password = Password) => ObmelorMDPAgentConnection.CreateConnectionAsync("v1", User, password).Result;

		/// <summary>
		/// Puts a document on the agent, as its other clients (the EHR) would.
		/// </summary>
		static void Put(ObmelorMDPAgentConnection api, string path, JToken document)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Put, Prefix + "v1/" + path) { Content = new StringContent(document.ToString(), Encoding.UTF8, "application/json") };
				// Sends the token the connection already holds, so seeding works only after
				// Connect has succeeded.
				request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + api.m_CurrentToken);
				Assert.True(client.SendAsync(request).Result.IsSuccessStatusCode);
			}
		}

		[Fact]
		public void TheAgentGivesItsTokenAndIdsOnlyForItsCredentials()
		{
			ObmelorMDPAgentConnection api = Connect();
			// Checks connectivity and both ids in one tuple comparison; the ids must match the
			// ones given to the AgentServer constructor.
			Assert.Equal((true, "195900", "7"), (api.ApiConnectivity(CancellationToken.None).Result.Item1, api.PracticeId, api.DepartmentId));
			// A wrong password still yields a connection object, but its connectivity check
			// reports false.
			Assert.False(Connect("wrong").ApiConnectivity(CancellationToken.None).Result.Item1);
		}

		[Fact]
		public void ChartDataComesBackAsTheAgentHoldsIt()
		{
			ObmelorMDPAgentConnection api = Connect();
			Put(api, "chartapi/patient/P1", new JObject { ["patientid"] = "P1", ["lastname"] = "DOE", ["dob"] = "01/01/1980" });
			Put(api, "chartapi/providers", new JObject { ["providers"] = new JArray(new JObject { ["providerid"] = "12", ["lastname"] = "HOUSE" }) });
			Assert.Equal("DOE", (string)ObmelorTools.GetObmelorMDPPatient("P1", api).Result.Result["lastname"]);
			Assert.Equal("HOUSE", (string)ObmelorTools.GetObmelorMDPProviders(api).Result.Result["providers"][0]["lastname"]);
			// P2 was never put on the server, so the lookup fails. Because .Result wraps the
			// failure in an AggregateException, the test uses ThrowsAny rather than one exact
			// type.
			Assert.ThrowsAny<Exception>(() => ObmelorTools.GetObmelorMDPPatient("P2", api).Result);
			// The connection keeps the status of its last request, here the failed P2 lookup.
			Assert.Equal(System.Net.HttpStatusCode.NotFound, api.LastHttpStatus);
		}

		[Fact]
		public void ADocumentReachesTheChartOfAKnownPatientOnly()
		{
			ObmelorMDPAgentConnection api = Connect();
			Put(api, "chartapi/patient/P1", new JObject { ["patientid"] = "P1" });
			string report = Path.Combine(Path.GetTempPath(), "momentum_report.pdf");
			File.WriteAllBytes(report, new byte[1234]);
			var study = new PatientStudyData(false) { PatientID = "P1", AccessionNumber = "A1" };
			// The "392550" argument comes back as the upload's documenttypeid, and the accession
			// number comes from the study.
			ObmelorMDPAgentRet sent = api.DoStandardPost(study, report, true, "392550", null, false, false, false, null, CancellationToken.None).Result;
			Assert.Equal((int)ObmelorMDPAgentRet.FailCode.Successful, sent.m_FailCode);
			// The indexer returns what the server stored under that document path; [0] is the
			// first upload.
			JToken upload = agent["chartapi/patient/P1/document"][0];
			Assert.Equal(("392550", "A1", 1234), ((string)upload["documenttypeid"], (string)upload["accessionnumber"], (int)upload["files"][0]["size"]));
			study.PatientID = "P9";
			// P9 has no chart on the server, so the same post with the same file must fail with
			// BadStatusCode.
			Assert.Equal((int)ObmelorMDPAgentRet.FailCode.BadStatusCode, api.DoStandardPost(study, report, true, "392550", null, false, false, false, null, CancellationToken.None).Result.m_FailCode);
		}
	}
}
