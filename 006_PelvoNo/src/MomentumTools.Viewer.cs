using System;
using System.Diagnostics;
using System.Security.Principal;

namespace PelvoNo
{
    /// <summary>
    /// What the viewer (MomentumViewer) asks of the tools and no other part does.
    /// </summary>
    public partial class MomentumTools
    {
        /// <summary>
        /// True when this process lacks the administrator rights that service control needs.
        /// </summary>
        public static bool IsElevationRequired()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts the program again with administrator rights ("runas"); false when it could not
        /// be started (refused or not possible here).
        /// </summary>
        public static bool RestartElevated(string exePath)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true, Verb = "runas" }) != null;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                Constants.Globals.SetLastError("RestartElevated", ex.Message);
                return false;
            }
        }
    }
}
