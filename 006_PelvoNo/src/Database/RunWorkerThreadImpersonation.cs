using System;
using System.Security.Principal;

namespace PelvoNo.Database
{
    /// <summary>
    /// For its lifetime the calling thread runs as the process's own account, not as a client it
    /// may be impersonating; disposing restores the thread's previous identity. Threads outside
    /// Windows carry no impersonation, so there it does nothing.
    /// </summary>
    public sealed class RunWorkerThreadImpersonation : IDisposable
    {
        private readonly WindowsImpersonationContext context;

        public RunWorkerThreadImpersonation()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                context = WindowsIdentity.Impersonate(IntPtr.Zero);
            }
        }

        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context.Dispose();
            }
        }
    }
}
