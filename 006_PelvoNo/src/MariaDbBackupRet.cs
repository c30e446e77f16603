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
        }

        public bool Success;
        public string CreatedBackupPath;
    }
}
