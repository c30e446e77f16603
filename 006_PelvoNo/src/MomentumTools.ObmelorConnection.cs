/*
 * Checks the connection to the Obmelor MDP agent by fetching its provider list and, on success,
 * rebuilds two in-memory lookups of provider JSON objects: one keyed by provider id and one keyed
 * by a cleaned first-initial-last-name string with a leading character added. Failures come back
 * in an ObmelorMDPAgentRet with a message, not as exceptions, except where JSON parsing throws. A
 * separate static helper sets up a hidden child process with redirected output and awaits its exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using PelvoNo.Cloud;
using PelvoNo.Logging;

using Newtonsoft.Json.Linq;
using Accord.Video.FFMPEG;
using System.Diagnostics;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Connects only when IsObmelorMDPAgentConnectionNeeded says so, then rebuilds both provider
        /// lookups from the response.
        /// </summary>
        public async Task<ObmelorMDPAgentRet> TestAndInitObmelorMDPAgentConnection(ObmelorMDPAgentConnection conn, CancellationToken cancellationToken)
        {
            string lggrPrfx = "TestAndInitObmelorMDPAgentConnection";

            // When no connection is needed, this object is returned as constructed, with whatever
            // defaults ObmelorMDPAgentRet gives.
            ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

            // Check if we need to connect
            if (this.IsObmelorMDPAgentConnectionNeeded())
            {
                ObmelorMDPAgentRet tryConnectRet = await ObmelorTools.GetObmelorMDPProviders(conn, cancellationToken);

                // A call that reports Success but has a null Result is still treated as a failed
                // connection.
                if (!tryConnectRet.Success || tryConnectRet.Result == null)
                {
                    string retMsg = lggrPrfx;

                    if (!String.IsNullOrWhiteSpace(tryConnectRet.RetMessage))
                    {
                        // The prefix and RetMessage are joined with no separator.
                        retMsg += tryConnectRet.RetMessage;
                    }
                    else
                    {
                        retMsg += ": We are NOT connected. TryConnectObmelorMDPAgent API result has null value. Reason not known.";
                    }

                    // Result can only be non-null here when Success was false, and its text is
                    // appended under the HttpStatusCode label.
                    if (tryConnectRet.Result != null)
                    {
                        retMsg += ": HttpStatusCode: " + tryConnectRet.Result.ToString();
                    }

                    retMsg += ": HttpStatusCode: " + tryConnectRet.HttpStatus.ToString();

                    apiRet.Success = false;
                    apiRet.RetMessage = retMsg;
                    return apiRet;
                }
                else
                {
                    // We gots the heart beat

                    if (MomentumTools.OrphanedObmelorCall(this, conn, out LogLevel logRetLvl, out string logRetMsg))
                    {
                        // The orphaned-call check only adds a log entry; the provider refresh goes
                        // on either way.
                        logRetMsg = lggrPrfx + logRetMsg;
                        PelvoNo.Logging.Log.Error(logRetLvl, logRetMsg, logRetMsg);
                    }
                    // Now we refresh the obmelor provider lists
                    this.m_ObmelorProvidersByProviderID = new Dictionary<string, object>();
                    // Both maps are emptied before the response is parsed, so the early return for
                    // a missing providers array leaves them empty instead of keeping the earlier
                    // entries.
                    this.m_ObmelorProvidersByProviderFirstInitialLastName = new Dictionary<string, object>();

                    apiRet.Result = tryConnectRet.Result;

                    // This parse is outside the try block, so a Result whose text is not a JSON
                    // object throws to the caller.
                    JObject lookupProvidersByDepartmentObj = JObject.Parse(tryConnectRet.Result.ToString());
                    JArray lookupProvidersByDepartmentArray = null;
                    string parseErr = string.Empty;
                    try
                    {
                        // A missing "providers" key yields null. A value that is not an array
                        // fails the cast, and the exception text is kept in parseErr for the
                        // message.
                        lookupProvidersByDepartmentArray = ((JArray)lookupProvidersByDepartmentObj.Value<JToken>("providers"));
                    }
                    catch (Exception ex)
                    {
                        parseErr = ex.ToString();
                    }
                    if (lookupProvidersByDepartmentArray == null)
                    {
                        logRetMsg = lggrPrfx + "The departmentid ID Value has no Obmelor lookupproviders connected to it. JSON Data: " + parseErr;
                        apiRet.Success = false;
                        // apiRet.Result is already set at this point, so callers get the raw
                        // response even on this failure.
                        apiRet.RetMessage = logRetMsg;
                        return apiRet;
                    }

                    // Ok we have the lookup provider array
                    foreach (JToken jtObmelorProvider in lookupProvidersByDepartmentArray)
                    {
                        JObject obmelorProviderObj = JObject.Parse(jtObmelorProvider.ToString());

                        string obmelorProviderID = obmelorProviderObj.Value<JToken>("providerid").ToString();
                        // For duplicate provider ids, the first element is kept and later ones are
                        // skipped.
                        if (!this.m_ObmelorProvidersByProviderID.ContainsKey(obmelorProviderID))
                        {
                            this.m_ObmelorProvidersByProviderID.Add(obmelorProviderID, obmelorProviderObj);

                        }

                        string fmDOT_FormatA = string.Empty;
                        if (obmelorProviderObj.ContainsKey("firstinitiallastname"))
                        {
                            fmDOT_FormatA = obmelorProviderObj.Value<JToken>("firstinitiallastname").ToString().Clean();
                        }

                        // The key is the helper's char followed by the cleaned name. For example,
                        // if the helper returned 'X' for "JSmith", the key would be "XJSmith". A
                        // blank name leaves the key as that blank string, so only the first
                        // unnamed provider is stored.
                        string key = fmDOT_FormatA;
                        if (!String.IsNullOrWhiteSpace(fmDOT_FormatA))
                        {
                            char firstChar = fmDOT_FormatA.CheckIfNumericFirstCharOffset(0);
                            key = firstChar.ToString() + key;
                        }
                        if (!this.m_ObmelorProvidersByProviderFirstInitialLastName.ContainsKey(key))
                        {
                            this.m_ObmelorProvidersByProviderFirstInitialLastName.Add(key, obmelorProviderObj);
                        }
                    }
                }
            }

            return apiRet;
        }

        static async Task<int> ProcCallAsync(string fileName, string arguments)
        {
            // The using block disposes the Process only after the awaited exit code is returned.
            using (var process = new Process())
            {
                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                // .NET requires UseShellExecute to be false before standard output can be
                // redirected.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                // ConfigureAwait(true) resumes on the captured context after the wait completes.
                return await MomentumTools.WaitForProcessExitAsync(process).ConfigureAwait(true);
            }
        }
    }
}
