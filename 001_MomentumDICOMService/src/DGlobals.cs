using MomentumIPC;
using System.Collections.Concurrent;

namespace MomentumDICOMService
{
    /// <summary>
    /// Shared reference to the running service; null until assigned.
    /// </summary>
    public static class DGlobals
    {
        public static MomentumDICOMService service;
    }
}
