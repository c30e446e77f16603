namespace PelvoNo.Cloud
{
    /// <summary>
    /// Names of the companion files that travel with an uploaded archive: its hash file and its
    /// info file, named after the archive's own path or key.
    /// </summary>
    public static class CloudFileNames
    {
        public static string GetHashFileName(string archiveName)
        {
            return archiveName + ".hash";
        }

        public static string GetInfoFileName(string archiveName)
        {
            return archiveName + ".info";
        }
    }
}
