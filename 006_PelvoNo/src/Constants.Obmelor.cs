using System;
using System.Collections.Generic;
using PelvoNo.Cloud;

namespace PelvoNo.Constants
{
    /// <summary>
    /// Keys of the export fields and of the Obmelor agent's JSON.
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// The class of a study in an export name is its modality.
        /// </summary>
        public const string ClassString = "Modality";

        public static class JSON
        {
            public const string sError = "error", sPROVIDERID = "providerid", sPROVIDERS = "providers";
        }
    }

    /// <summary>
    /// The separators of a person name (DICOM's component and group separators, and the comma of
    /// "Last, First") and what an export name puts in their place.
    /// </summary>
    public static class Delimiters
    {
        public const string sPatientNameDelimitier = "^", sPatientNameDelimitier2 = "=", sPatientNameDelimitier3 = ",", sPatientNameReplacement = "_";
    }

    public static class CSTags
    {
        public const string sBackSlash = "\\", sUnderscore = "_", sError = "Error", sFailCode = "Fail code ", sYMDFormat = "yyyyMMdd",
            sNextGen = "NextGen_", sNextGenGE = "NextGenGE\\", sCreateGEFlatFileFromSR = "MomentumTools.CreateGEFlatFileFromSR";
    }

    public static class ErrorStrings
    {
        public const string sFailedApiConnection = "{0}: could not reach the Obmelor agent ({1}).",
            sFailedOpenSR = "Could not open the structured report {0}.",
            sFailedCreateFlatFormat = "The structured report {0} gave no GE flat file.",
            sFailedCreateFlatFile = "Could not write the GE flat file: {0}";
    }

    public static class EventLog
    {
        public static class Level
        {
            public const Logging.LogLevel UserInformation = Logging.LogLevel.Info, DesperateDebugging = Logging.LogLevel.Trace;
        }
    }

    public static class HTTP
    {
        public static class CSTags
        {
            public const string sColon = ":", sException = "Exception: ",
                sBadResponseCode = "The Obmelor agent answered with an error.",
                sInvalidJSON = "The Obmelor agent's answer is not a JSON object:",
                sObmelorProvidersRefreshed = "Obmelor providers refreshed.",
                sObmelorAppointmentsRefreshed = "Obmelor appointments refreshed.",
                sObmelorWorklistPosted = "Obmelor worklist posted",
                sPOSTSuccess = "POST succeeded:",
                sPOSTFailMDPTimedOut = "POST failed: the Obmelor agent timed out.",
                sPOSTFailStandardException = "POST failed",
                sPOSTFailSuppressRewrite = "POST: a second value of a worklist field was left out.";
        }
    }

    public static class MDP
    {
        public static class CSTags
        {
            public const string sMDPCancelledTask = "The Obmelor task was cancelled.", sMDPTimedOut = "The Obmelor agent timed out.";
        }

        public static class Timespans
        {
            public static readonly TimeSpan ObmelorProviderCheckInterval = TimeSpan.FromHours(1);
        }
    }

    public static class MSSQL
    {
        /// <summary>
        /// The column of a study's report.
        /// </summary>
        public const string sReport = "report";
    }

    public static class ObmelorMDP
    {
        public static class CSTags
        {
            public const string sFormId = "formid", sFormTime = "formtime";
        }
    }

    /// <summary>
    /// Where the worklist posted to the Obmelor agent is read: the studies table, or its archive
    /// copy, and how its fields map to the agent's codes.
    /// </summary>
    public static class ObmelorMDPAgent
    {
        public const string ActiveArea = Tables.Pacs, ActiveDatabase = "", ArchiveDatabase = "rev_";

        public static class Lookups
        {
            public static readonly Dictionary<int, long> htWLFieldIDToObmelorMDPCodeOrder = new Dictionary<int, long>
            {
                { (int)ObmelorMDPAgentBase.WLProvider.providerName, (long)ObmelorMDPAgentBase.WLProvider.providerName },
                { (int)ObmelorMDPAgentBase.WLProvider.providerFirstName, (long)ObmelorMDPAgentBase.WLProvider.providerFirstName },
                { (int)ObmelorMDPAgentBase.WLProvider.report, (long)ObmelorMDPAgentBase.WLProvider.report }
            };

            /// <summary>
            /// Provider names of the worklist and their Obmelor provider codes; empty unless the
            /// program adds them.
            /// </summary>
            public static readonly Dictionary<string, string> htObmelorProviderNamesToCode = new Dictionary<string, string>();

            public static readonly Dictionary<int, string> htWLFieldIDToQuestionLabel = new Dictionary<int, string>
            {
                { (int)ObmelorMDPAgentBase.WLProvider.report, "Report" }
            };

            public static readonly Dictionary<string, (string Friendly, long OnScreenCode)> htQuestionLabelsToFriendlies = new Dictionary<string, (string, long)>
            {
                { "Report", ("Report", (long)ObmelorMDPAgentBase.WLProvider.report) }
            };
        }
    }

    public static class ObmelorMDPAgentValues
    {
        public const string OptPostMessageForceDraft = "forcedraft=true",
            sSendAsUnsolicitedHeader = "X-Send-As-Unsolicited", sUnsolicitedModeOn = "true",
            sSendAsClinicalDocuementHeader = "X-Send-As-Clinical-Document", sClinicalDocumentModeOn = "true";

        /// <summary>
        /// Seconds between two sends of an upload that the agent asks for again.
        /// </summary>
        public const decimal TransferMDPHTTPWait = 1.5M;
    }
}
