namespace MomentumIPC
{
    /// <summary>
    /// Each action has a starting and a finished member, in that order; append new pairs after 9.
    /// </summary>
    public enum HL7ServiceEventType
    {
        Scheduling, // 0
        Scheduled, // 1
        Updating, // 2
        Updated, // 3
        CheckingOut, // 4
        CheckedOut, // 5
        Cancelling, // 6
        Cancelled, // 7
        PurgingExpired, // 8
        PurgedExpired, // 9
        /// <summary>
        /// Same reserved 98, 99 and 100 as the other service event enums.
        /// </summary>
        Inert = 98,
        Resumed = 99,
        None = 100
    }
}
