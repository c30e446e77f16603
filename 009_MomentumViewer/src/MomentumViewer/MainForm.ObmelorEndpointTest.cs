/*
 * Queries five agent endpoints one after another over one shared connection and gathers the
 * outcome for a report form, but only when both the licensed flag and the enabled flag are set.
 * The connection is built once from license-derived ids, a string-table base URL and cached token,
 * id and URL fields. Each request follows the same steps: set a start stamp, await the call, then
 * either store the parsed result and its elapsed time on devToolsForm or append failure details to
 * secondaryText. Text from successful calls goes into primaryText. Both texts are shown
 * afterwards, and Holder098 is called on the form last.
 */
namespace MomentumViewer
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using PelvoNo;
	using PelvoNo.Cloud;
	using PelvoNo.Licensing;
	using PelvoNo.Logging;
	using Singletons;

	partial class MainForm
	{
		private async Task Execute_QueryAllObmelorMDPEndpoints_TestAsync()
		{
			// TokenRefresher fills these two through ref. They are passed to Holder0053 only when
			// TokenRefresher returns true.
			LogLevel logLevel = default(LogLevel);
			string logMessage = null;
			// If either flag is false, nothing is queried or shown and the returned task completes
			// straight away.
			if (this.m_ObmelorMDPLicensed && this.ObmelorMDPEnabled)
			{
				// Both accumulators start empty and grow across all five requests. primaryText
				// collects RetMessage text from successful calls, and secondaryText collects a
				// header plus details for each failed call.
				string primaryText = string.Empty;
				string secondaryText = string.Empty;
				// The results from every successful endpoint are written to fields on this one
				// form instance before it is handed to the display calls at the end.
				var devToolsForm = ReportFactory.Invoke();
				// If the validator reports the stored token against its expiration, the cached
				// tokens are blanked first. The connection built below then carries an empty token
				// rather than a stale one.
				if (TokenValidator.Invoke(Holder142.Invoke(), this.obmelorAgentTokenExpiration))
				{
					this.obmelorAgentToken = string.Empty;
					this.momentumTools.m_ObmelorMDPAgentToken = string.Empty;
				}
				// The practice and department ids read from the license are passed as the second
				// and third arguments of Holder099. They sit alongside the cached
				// obmelorPracticeId and obmelorDepartmentId, which are passed separately.
				string practiceId = Holder019.Call(CryptoLicenseTools.license);
				string departmentId = SentinelHolder096.Call(CryptoLicenseTools.license);
				string baseUrl = StringTable.ReadString(99918);
				string text = practiceId;
				string departmentId2 = departmentId;
				// These locals copy the cached field values at this moment. Later changes to the
				// fields, such as the token refresh below, do not alter the arguments already
				// passed to Holder099.
				string m_ObmelorMDPToken_Value = this.obmelorAgentToken;
				string m_ObmelorMDPPracticeId = this.obmelorPracticeId;
				string m_ObmelorMDPDepartmentId = this.obmelorDepartmentId;
				string m_ObmelorMDPBaseUrl = this.obmelorBaseUrl;
				// The clinic emulation mode flag also decides below whether the practice and
				// department ids get overwritten.
				bool m_ObmelorMDPRunningInClinicEmulationMode = this.obmelorClinicEmulationMode;
				// default(CancellationToken) is used here and in all five requests, so none of the
				// calls can be cancelled from this method.
				ObmelorMDPAgentConnection obmelorMDPAgentConnection2 = await Holder099.Invoke(baseUrl, text, departmentId2, m_ObmelorMDPToken_Value, m_ObmelorMDPPracticeId, m_ObmelorMDPDepartmentId, m_ObmelorMDPBaseUrl, m_ObmelorMDPRunningInClinicEmulationMode, default(CancellationToken));
				// The elapsed time is taken only on the success path, as a second Holder0443
				// reading minus this stamp.
				DateTime timeStart = Holder0443.Invoke();
				ObmelorMDPAgentRet obmelorMDPAgentRet = await SingletonHolder0933.Invoke(obmelorMDPAgentConnection2, default(CancellationToken));
				// A response with Success true but a null Result still counts as a failure. When
				// Success is false, Result may still be non-null, and it is then added to the
				// details.
				if (!obmelorMDPAgentRet.Success || obmelorMDPAgentRet.Result == null)
				{
					// The endpoint-specific header string is joined on first. RetMessage is added
					// only when Holder0072 returns false for it, Result is added when it is
					// non-null, and HttpStatus is always added, each through InstanceHolder18.
					secondaryText = PathCombiner.Invoke(secondaryText, StringTable.ReadString(99923));
					if (!Holder0072.Invoke(obmelorMDPAgentRet.RetMessage))
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet.RetMessage);
					}
					if (obmelorMDPAgentRet.Result != null)
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), SingletonHolder1432.Call(obmelorMDPAgentRet.Result));
					}
					secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet.HttpStatus.ToString());
				}
				else
				{
					TimeSpan practiceInfoTotalTime = SingletonHolder0353.Invoke(Holder0443.Invoke(), timeStart);
					if (!Holder0072.Invoke(obmelorMDPAgentRet.RetMessage))
					{
						// A message is reported even on success when Holder0072 returns false for
						// RetMessage. It is combined with a label and the value from
						// InstanceHolder036.
						primaryText = InstanceHolder096.Invoke(primaryText, StringTable.ReadString(99988), obmelorMDPAgentRet.RetMessage, InstanceHolder036.Invoke());
					}
					// Only the first endpoint triggers this refresh. On true, the token and its
					// expiration are copied back from momentumTools. The practice and department
					// ids are copied only outside clinic emulation mode, so in that mode the
					// cached ids stay as they were.
					if (TokenRefresher.Call(this.momentumTools, obmelorMDPAgentConnection2, ref logLevel, ref logMessage))
					{
						this.obmelorAgentToken = this.momentumTools.m_ObmelorMDPAgentToken;
						this.obmelorAgentTokenExpiration = this.momentumTools.m_ObmelorMDPAgentTokenExpiration;
						if (!this.obmelorClinicEmulationMode)
						{
							this.obmelorPracticeId = this.momentumTools.m_ObmelorMDPPracticeId;
							this.obmelorDepartmentId = this.momentumTools.m_ObmelorMDPDepartmentId;
						}
						Holder0053.Invoke(logLevel, logMessage);
					}
					// The Result is turned into a string by SingletonHolder1432 and then into
					// practiceInfoObj by Holder0533. The same two-step conversion is used for
					// every endpoint.
					devToolsForm.practiceInfoObj = Holder0533.Invoke(SingletonHolder1432.Call(obmelorMDPAgentRet.Result));
					devToolsForm.practiceInfoTotalTime = practiceInfoTotalTime;
					// When the parsed object contains the entry named by string 100017, that entry
					// is read, turned into a string and converted by Holder1333 into the
					// practice-specific time field.
					if (SentinelHolder136.Call(devToolsForm.practiceInfoObj, StringTable.ReadString(100017)))
					{
						devToolsForm.practiceInfoObmelorTime = Holder1333.Invoke(SingletonHolder1432.Call(JsonPropertyReader.Call(devToolsForm.practiceInfoObj, StringTable.ReadString(100017))));
					}
				}
				// The stamp is reset before each request, so each stored duration covers only its
				// own call and not the ones before it.
				timeStart = Holder0443.Invoke();
				// The second endpoint follows the same success and failure pattern as the first,
				// without a token refresh, and stores its results in the department fields.
				ObmelorMDPAgentRet obmelorMDPAgentRet2 = await SingletonHolder1362.Invoke(obmelorMDPAgentConnection2, default(CancellationToken));
				if (!obmelorMDPAgentRet2.Success || obmelorMDPAgentRet2.Result == null)
				{
					secondaryText = PathCombiner.Invoke(secondaryText, StringTable.ReadString(100052));
					if (!Holder0072.Invoke(obmelorMDPAgentRet2.RetMessage))
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet2.RetMessage);
					}
					if (obmelorMDPAgentRet2.Result != null)
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), SingletonHolder1432.Call(obmelorMDPAgentRet2.Result));
					}
					secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet2.HttpStatus.ToString());
				}
				else
				{
					TimeSpan departmentInfoTotalTime = SingletonHolder0353.Invoke(Holder0443.Invoke(), timeStart);
					if (!Holder0072.Invoke(obmelorMDPAgentRet2.RetMessage))
					{
						primaryText = InstanceHolder096.Invoke(primaryText, StringTable.ReadString(100121), obmelorMDPAgentRet2.RetMessage, InstanceHolder036.Invoke());
					}
					devToolsForm.departmentInfoObj = Holder0533.Invoke(SingletonHolder1432.Call(obmelorMDPAgentRet2.Result));
					devToolsForm.departmentInfoTotalTime = departmentInfoTotalTime;
					if (SentinelHolder136.Call(devToolsForm.departmentInfoObj, StringTable.ReadString(100017)))
					{
						devToolsForm.departmentInfoObmelorTime = Holder1333.Invoke(SingletonHolder1432.Call(JsonPropertyReader.Call(devToolsForm.departmentInfoObj, StringTable.ReadString(100017))));
					}
				}
				timeStart = Holder0443.Invoke();
				// The third endpoint's results go into the providers fields on success.
				ObmelorMDPAgentRet obmelorMDPAgentRet3 = await Holder0402.Invoke(obmelorMDPAgentConnection2, default(CancellationToken));
				if (!obmelorMDPAgentRet3.Success || obmelorMDPAgentRet3.Result == null)
				{
					secondaryText = PathCombiner.Invoke(secondaryText, StringTable.ReadString(100154));
					if (!Holder0072.Invoke(obmelorMDPAgentRet3.RetMessage))
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet3.RetMessage);
					}
					if (obmelorMDPAgentRet3.Result != null)
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), SingletonHolder1432.Call(obmelorMDPAgentRet3.Result));
					}
					secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet3.HttpStatus.ToString());
				}
				else
				{
					TimeSpan providersTotalTime = SingletonHolder0353.Invoke(Holder0443.Invoke(), timeStart);
					if (!Holder0072.Invoke(obmelorMDPAgentRet3.RetMessage))
					{
						primaryText = InstanceHolder096.Invoke(primaryText, StringTable.ReadString(100213), obmelorMDPAgentRet3.RetMessage, InstanceHolder036.Invoke());
					}
					devToolsForm.providersObj = Holder0533.Invoke(SingletonHolder1432.Call(obmelorMDPAgentRet3.Result));
					devToolsForm.providersTotalTime = providersTotalTime;
					if (SentinelHolder136.Call(devToolsForm.providersObj, StringTable.ReadString(100017)))
					{
						devToolsForm.providersObmelorTime = Holder1333.Invoke(SingletonHolder1432.Call(JsonPropertyReader.Call(devToolsForm.providersObj, StringTable.ReadString(100017))));
					}
				}
				timeStart = Holder0443.Invoke();
				// The fourth endpoint's results go into the orders fields on success.
				ObmelorMDPAgentRet obmelorMDPAgentRet4 = await Holder153.Invoke(obmelorMDPAgentConnection2, default(CancellationToken));
				if (!obmelorMDPAgentRet4.Success || obmelorMDPAgentRet4.Result == null)
				{
					secondaryText = PathCombiner.Invoke(secondaryText, StringTable.ReadString(100236));
					if (!Holder0072.Invoke(obmelorMDPAgentRet4.RetMessage))
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet4.RetMessage);
					}
					if (obmelorMDPAgentRet4.Result != null)
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), SingletonHolder1432.Call(obmelorMDPAgentRet4.Result));
					}
					secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet4.HttpStatus.ToString());
				}
				else
				{
					TimeSpan ordersTotalTime = SingletonHolder0353.Invoke(Holder0443.Invoke(), timeStart);
					if (!Holder0072.Invoke(obmelorMDPAgentRet4.RetMessage))
					{
						primaryText = InstanceHolder096.Invoke(primaryText, StringTable.ReadString(100289), obmelorMDPAgentRet4.RetMessage, InstanceHolder036.Invoke());
					}
					devToolsForm.ordersObj = Holder0533.Invoke(SingletonHolder1432.Call(obmelorMDPAgentRet4.Result));
					devToolsForm.ordersTotalTime = ordersTotalTime;
					if (SentinelHolder136.Call(devToolsForm.ordersObj, StringTable.ReadString(100017)))
					{
						devToolsForm.ordersObmelorTime = Holder1333.Invoke(SingletonHolder1432.Call(JsonPropertyReader.Call(devToolsForm.ordersObj, StringTable.ReadString(100017))));
					}
				}
				timeStart = Holder0443.Invoke();
				// The fifth endpoint's results go into the appointments fields. Here the converted
				// string is held in item before it is parsed.
				ObmelorMDPAgentRet obmelorMDPAgentRet5 = await OrderTaskFactory.Invoke(obmelorMDPAgentConnection2, default(CancellationToken));
				if (!obmelorMDPAgentRet5.Success || obmelorMDPAgentRet5.Result == null)
				{
					secondaryText = PathCombiner.Invoke(secondaryText, StringTable.ReadString(100306));
					if (!Holder0072.Invoke(obmelorMDPAgentRet5.RetMessage))
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet5.RetMessage);
					}
					if (obmelorMDPAgentRet5.Result != null)
					{
						secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), SingletonHolder1432.Call(obmelorMDPAgentRet5.Result));
					}
					secondaryText = InstanceHolder18.Invoke(secondaryText, StringTable.ReadString(13295), obmelorMDPAgentRet5.HttpStatus.ToString());
				}
				else
				{
					TimeSpan appointmentsTotalTime = SingletonHolder0353.Invoke(Holder0443.Invoke(), timeStart);
					if (!Holder0072.Invoke(obmelorMDPAgentRet5.RetMessage))
					{
						primaryText = InstanceHolder096.Invoke(primaryText, StringTable.ReadString(100371), obmelorMDPAgentRet5.RetMessage, InstanceHolder036.Invoke());
					}
					string item = SingletonHolder1432.Call(obmelorMDPAgentRet5.Result);
					devToolsForm.appointmentsObj = Holder0533.Invoke(item);
					devToolsForm.appointmentsTotalTime = appointmentsTotalTime;
					if (SentinelHolder136.Call(devToolsForm.appointmentsObj, StringTable.ReadString(100017)))
					{
						devToolsForm.appointmentsObmelorTime = Holder1333.Invoke(SingletonHolder1432.Call(JsonPropertyReader.Call(devToolsForm.appointmentsObj, StringTable.ReadString(100017))));
					}
				}
				// When SentinelHolder116 returns false for the form, Holder1532 shows the header
				// from string 100400 joined with secondaryText. This happens even when no failure
				// text has been appended.
				if (!SentinelHolder116.Call(devToolsForm))
				{
					DialogResult dialogResult = Holder1532.Invoke(PathCombiner.Invoke(StringTable.ReadString(100400), secondaryText));
				}
				SentinelHolder116.Call(devToolsForm);
				// The success messages are shown only when Holder0072 returns false for
				// primaryText, which happens after at least one message has been appended.
				if (!Holder0072.Invoke(primaryText))
				{
					DialogResult dialogResult2 = Holder1532.Invoke(PathCombiner.Invoke(StringTable.ReadString(100441), primaryText));
				}
				// Holder098 receives the form only after every request has finished and both texts
				// have been handled, so all five sets of fields are already filled where their
				// calls succeeded.
				DialogResult dialogResult3 = Holder098.Call(devToolsForm);
			}
		}
	}
}
