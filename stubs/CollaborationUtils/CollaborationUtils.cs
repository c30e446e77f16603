// Stand-in for a site's custom collaboration library (the Syngo flowsheet forms of
// Globals.customDLLFeatures), which is not part of this build. It is compiled into PelvoNo, whose
// types it takes: it has no flowsheet map and makes no form, so an upload to the Obmelor agent goes
// as a standard document.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelvoNo.Cloud;

namespace PelvoNo
{
    public static class CollaborationUtils
    {
        public static readonly Dictionary<string, string> c_dicFormFlowsheets = null;

        /// <summary>
        /// The form id and its parts; all empty: no form is made.
        /// </summary>
        public static Task<(string, string, string, string, string)> GenerateSyngoFlowsheetsForm(ObmelorMDPAgentConnection api, PatientStudyData PSD, CancellationToken cancelToken)
        {
            return Task.FromResult((string.Empty, string.Empty, string.Empty, string.Empty, string.Empty));
        }
    }
}
