using MomentumIPC;
using System.Collections.Concurrent;
using System.Configuration;

namespace MomentumDICOMService
{
    /// <summary>
    /// Shared reference to the running service; null until assigned.
    /// </summary>
    public static class DGlobals
    {
        public static MomentumDICOMService service;

        /// <summary>
        /// The administration service: its TCP port (the AdministrationPort setting, 8005 by
        /// default, which the viewer dials), how many connections may wait, and the host's pause
        /// between checks, in milliseconds.
        /// </summary>
        public static readonly int ADMINISTRATION_PORT = int.Parse(ConfigurationManager.AppSettings["AdministrationPort"] ?? "8005");
        public const int ADMINISTRATION_TOLERANCE = 10;
        public const int ADMINISTRATION_HOST_SLEEP = 100;

        /// <summary>
        /// Whether the service's settings have been loaded.
        /// </summary>
        public static class Settings
        {
            public static bool loaded;
        }
    }
}
