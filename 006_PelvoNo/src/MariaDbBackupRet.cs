namespace PelvoNo
{
    /// <summary>
    /// The result of a MariaDB backup step: whether the backup tool succeeded, and where the
    /// backup was written.
    /// </summary>
    public struct MariaDbBackupRet
    {
        public MariaDbBackupRet(bool inp_Success = false)
        {
            Success = inp_Success;
            CreatedBackupPath = string.Empty;
            Log = new Logging.MomLog();
        }

        public bool Success;
        public string CreatedBackupPath;
        /// <summary>
        /// The lines of the run for the service's log.
        /// </summary>
        public readonly Logging.MomLog Log;
    }
}
