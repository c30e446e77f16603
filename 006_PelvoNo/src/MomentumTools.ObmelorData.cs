/*
 * Fetches patient appointments and orders from an Obmelor MDP agent through ObmelorTools and
 * caches the "appointments" and "orders" tokens in m_ObmelorAppointments and m_ObmelorOrders. It
 * also copies accession query data into a study and matches study physician names against the
 * cached providers. ResetObmelorAppointmentsAndOrdersData runs the two fetches in order. Each
 * fetch builds an error message when the agent call fails, logs a warning for orphaned calls, and
 * then reads its key from the top-level JSON object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelvoNo.Logging;
using PelvoNo.Cloud;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region New Obmelor Methods 2023

        private async Task<ObmelorMDPAgentRet> ObmelorGetPatientAppointmentsThenable(ObmelorMDPAgentConnection Connection, CancellationToken Cancel)
        {
            // Prefix for every message this method builds, so log and return text name the method
            // that produced it.
            string agentName = "ObmelorGetPatientAppointmentsThenable: ";

            ObmelorMDPAgentRet agentResult = new ObmelorMDPAgentRet(false);

            ObmelorMDPAgentRet result = await ObmelorTools.GetObmelorMDPAppointments(Connection, Cancel);

            // A missing Result counts as failure even when Success is set. The message joins the
            // agent text (or "No Error Returned." when empty), the raw result if present, and the
            // HTTP status. With an empty RetMessage and a null Result, it reads
            // "ObmelorGetPatientAppointmentsThenable: No Error Returned. " followed by the status.
            if (!result.Success || result.Result == null)
            {
                string message = agentName;
                message = message + (string.IsNullOrEmpty(result.RetMessage) ? "No Error Returned." : result.RetMessage);
                if (result.Result != null)
                {
                    message = message + " " + result.Result.ToString();
                }
                message = message + " " + result.HttpStatus.ToString();

                agentResult.Success = false;
                agentResult.RetMessage = message;

                return agentResult;
            }

            LogLevel logLevel;
            string orphanMessage;
            // Reached only after a successful fetch. An orphaned call is only logged at the level
            // the check chooses, and the data is still processed and cached below.
            if (OrphanedObmelorCall(this, Connection, out logLevel, out orphanMessage))
            {
                orphanMessage = agentName + orphanMessage;
                PelvoNo.Logging.Log.Error(logLevel, orphanMessage, orphanMessage);
            }

            // The raw result is passed back even if extracting the appointments below fails.
            agentResult.Result = result.Result;

            try
            {
                // Cleared before parsing, so a missing key or a conversion exception leaves the
                // cache null instead of holding appointments from an earlier call.
                m_ObmelorAppointments = null;

                // Converts the top-level JSON object to a dictionary. If the result is not an
                // object, this throws and the catch reports it.
                Dictionary<string, object> values = result.Result.ToObject<Dictionary<string, object>>();
                if (values != null)
                {
                    if (values.ContainsKey("appointments"))
                    {
                        m_ObmelorAppointments = (JToken)values["appointments"];
                    }
                }

                // A response without an "appointments" key ends here as a failure, although Result
                // is still set.
                if (m_ObmelorAppointments == null)
                {
                    agentResult.Success = false;
                    agentResult.RetMessage = "ObmelorGetPatientAppointmentsThenable Error: Failed to find the data for this query.";
                }
            }
            catch (System.Exception ex)
            {
                agentResult.Success = false;
                agentResult.RetMessage = agentName + "PelvoNoError, converting to object: " + ex.ToString();
            }

            return agentResult;
        }

        /// <summary>
        /// Mirrors the appointments method, reading the "orders" key into m_ObmelorOrders.
        /// </summary>
        public async Task<ObmelorMDPAgentRet> ObmelorGetOrdersThenable(ObmelorMDPAgentConnection Connection, CancellationToken Cancel)
        {
            string baseMessage = "ObmelorGetOrdersThenable: ";

            ObmelorMDPAgentRet agentResult = new ObmelorMDPAgentRet(false);

            ObmelorMDPAgentRet result = await ObmelorTools.GetObmelorMDPOrders(Connection, Cancel);

            if (!result.Success || result.Result == null)
            {
                string message = baseMessage;
                message = message + (string.IsNullOrEmpty(result.RetMessage) ? "No Error Returned." : result.RetMessage);
                if (result.Result != null)
                {
                    message = message + " " + result.Result.ToString();
                }
                message = message + " " + result.HttpStatus.ToString();

                agentResult.Success = false;
                agentResult.RetMessage = message;

                return agentResult;
            }

            LogLevel logLevel;
            string orphanMessage;
            if (OrphanedObmelorCall(this, Connection, out logLevel, out orphanMessage))
            {
                orphanMessage = baseMessage + orphanMessage;
                PelvoNo.Logging.Log.Error(logLevel, orphanMessage, orphanMessage);
            }

            agentResult.Result = result.Result;

            try
            {
                // Cleared before parsing, as for appointments. If this reload fails,
                // m_ObmelorOrders is null while m_ObmelorAppointments keeps what the preceding
                // step loaded.
                m_ObmelorOrders = null;

                Dictionary<string, object> values = result.Result.ToObject<Dictionary<string, object>>();
                if (values != null)
                {
                    if (values.ContainsKey("orders"))
                    {
                        m_ObmelorOrders = (JToken)values["orders"];
                    }
                }

                if (m_ObmelorOrders == null)
                {
                    agentResult.Success = false;
                    agentResult.RetMessage = "ObmelorGetOrdersThenable Error: Failed to find the data for this query.";
                }
            }
            catch (System.Exception ex)
            {
                agentResult.Success = false;
                agentResult.RetMessage = baseMessage + "PelvoNoError, converting to object: " + ex.ToString();
            }

            return agentResult;
        }

        /// <summary>
        /// How long the worklist lookup waits after a failed agent call before it reports it.
        /// </summary>
        private const int ObmelorRetryDelayMilliseconds = 1000;

        /// <summary>
        /// Reloads the cached appointments, then the cached orders; stops at the first failure.
        /// </summary>
        private async Task<ObmelorMDPAgentRet> ResetObmelorAppointmentsAndOrdersData(ObmelorMDPAgentConnection Connection, CancellationToken Cancel)
        {
            ObmelorMDPAgentRet result = await ObmelorGetPatientAppointmentsThenable(Connection, Cancel);
            // Orders are requested only after the appointments succeed. Otherwise the appointments
            // failure is returned and the orders cache is left as it was.
            return result.Success ? await ObmelorGetOrdersThenable(Connection, Cancel) : result;
        }

        /// <summary>
        /// Copies the queried accession number, patient ID and study date into the patient; false
        /// when there is no query or it names no patient. Nothing here asks for the data again.
        /// </summary>
        private static bool CheckForAccessionNumberData(ref PatientStudyData patient, AccessionNumberData Query, out bool bReRetrieving, bool IncludeDetails)
        {
            bReRetrieving = false;
            if (Query == null || string.IsNullOrEmpty(Query.PatientID))
            {
                return false;
            }
            patient.AccessionNumber = Query.AccessionNumber;
            patient.PatientID = Query.PatientID;
            // StudyDate keeps only the date part, while StudyDateTime keeps the full value. A
            // query time of 14:30 gives a StudyDate at midnight of the same day.
            patient.StudyDate = Query.StudyDate.Date;
            patient.StudyDateTime = Query.StudyDate;
            return true;
        }

        /// <summary>
        /// The cached Obmelor providers that the studies name as referring or performing physician
        /// (last and first name, ignoring case), by provider id: the role and the name as given.
        /// </summary>
        private Dictionary<string, (string label, string onscreen)> ProvidersFromPatientStudy(PatientStudyData[] studies)
        {
            var providers = new Dictionary<string, (string label, string onscreen)>();
            // With no provider cache loaded, the result is empty rather than null.
            if (m_ObmelorProvidersByProviderID == null)
                return providers;
            foreach (PatientStudyData study in studies)
            {
                // Referring is checked before performing, for each study in order. Because of the
                // ContainsKey test below, a provider keeps the first role and name it matched.
                foreach ((string label, string name) in new[] { ("ReferringPhysician", study.ReferringPhysician), ("PerformingPhysician", study.PerformingPhysician) })
                {
                    if (string.IsNullOrEmpty(name))
                        continue;
                    // Names are caret-separated with the last name first. "Doe^Jane" compares
                    // lastname "Doe" and firstname "Jane". A bare "Doe" has one part, so it
                    // matches every cached provider whose last name is Doe, whatever the first
                    // name.
                    string[] parts = name.Split('^');
                    foreach (KeyValuePair<string, object> provider in m_ObmelorProvidersByProviderID)
                    {
                        // Only JObject entries can match. An entry without a "lastname" yields
                        // null, which never equals parts[0].
                        var info = provider.Value as JObject;
                        if (info != null && !providers.ContainsKey(provider.Key)
                            && string.Equals((string)info["lastname"], parts[0], StringComparison.OrdinalIgnoreCase)
                            && (parts.Length < 2 || string.Equals((string)info["firstname"], parts[1], StringComparison.OrdinalIgnoreCase)))
                        {
                            providers.Add(provider.Key, (label, name));
                        }
                    }
                }
            }
            return providers;
        }

        #endregion New Obmelor Methods 2023
    }
}
