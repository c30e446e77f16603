namespace PelvoNo
{
    /// <summary>
    /// The parameters of the service log-buffer insert (DBUtils.PushToServiceLogBuffer), and the
    /// export column that marks a patient whose demographics are missing.
    /// </summary>
    public static class MomentumConst
    {
        public const string strEventTime = "@DT", strIPCEventType = "@IpcEvt", strSvcEventType = "@SvcEvt",
            strShortMsg = "@ShortTxt", strFullMsg = "@FullMsg", strFullMsgNoPHI = "@FullMsgNoPHI", strEx = "@EX";

        public const string ADDITIONAL_DEMOGRAPHICS_MISSING = "AdditionalDemographicsMissing";
    }
}
