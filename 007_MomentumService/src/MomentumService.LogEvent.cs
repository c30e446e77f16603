/*
 * Private helpers for the service class. Three logging overloads forward to MomentumLog with the
 * runtime type name as the source. Dispose releases the Components container. ServiceName is set
 * from an embedded string table, and two starters each return the task from LoopAsync called with
 * null.
 */
#region  Using Directives
using System;
using System.Diagnostics;
using System.ServiceProcess;
using PelvoNo;
using PelvoNo.Cloud;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using System.Collections.Concurrent;
using MomentumIPC;
#endregion

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        #region Private methods

        private void LogEvent(String sMessage, EventLogEntryType elet, int iEventID)
        {
            // GetType() reads the runtime type, so a derived service would log under its own name.
            MomentumLog.WriteLog(GetType().Name, sMessage, elet, iEventID);
        }

        private void LogEvent(String sMessage, EventLogEntryType elet)
        {
            MomentumLog.WriteLog(GetType().Name, sMessage, elet);
        }

        private void LogEvent(String sMessage)
        {
            MomentumLog.WriteLog(GetType().Name, sMessage);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components is released only on explicit disposal, not from a finalizer; the base
            // disposal runs in both cases.
            if (disposing)
            {
                if (Components != null)
                {
                    Components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void ApplyServiceTimeout()
        {
            // ServiceName is taken from entry 230 of the embedded string table.
            ServiceName = Holders.EmbeddedStrings.ReadInternedString(230);
        }
        private Task StartCloudSync()
        {
            // Returns the loop's task without awaiting it, so the caller chooses whether to wait.
            return LoopAsync(null);
        }
        private Task StartMaintenance()
        {
            return LoopAsync(null);
        }
        #endregion
    }
}/* end of file */
