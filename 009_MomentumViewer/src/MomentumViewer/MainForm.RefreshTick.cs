/*
 * Partial of the main form holding timer and menu callbacks, grid-cell formatters for IPC event
 * rows, and the update check. The log handlers each pass one SvcLogType to FlushLogBuffers, and
 * the refresh tick reruns OnFormLoad. Each of the four row formatters casts its row to one IPC
 * event class and picks an EmbeddedData value by EventType. The three description getters look up
 * an enum in an IPCGlobals map and fall back to one shared StringTable entry. CheckForUpdate lets
 * only one check run at a time by setting cancelSource under cancelLock and clearing it when the
 * check ends.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Each tick does the same work as the initial load, because it calls OnFormLoad rather
        /// than a narrower refresh.
        /// </summary>
        private void OnRefreshTick(object state)
        {
            OnFormLoad();
        }

        /// <summary>
        /// The log handlers differ only in the SvcLogType they pass, and the handler for All passes
        /// SvcLogType.All.
        /// </summary>
        private void OnLogInfoClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Info);
        }

        private void OnLogWarningClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Warning);
        }

        private void OnLogErrorClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Error);
        }

        private void OnLogDebugClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Debug);
        }

        private void OnLogTraceClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Trace);
        }

        private void OnLogFatalClicked(object state)
        {
            FlushLogBuffers(SvcLogType.Fatal);
        }

        private void OnLogAllClicked(object state)
        {
            FlushLogBuffers(SvcLogType.All);
        }

        /// <summary>
        /// The row must be a DICOMServiceIPCEvent&lt;IPCCommandResponse&gt;, or the cast throws
        /// InvalidCastException. Warning and Error each get their own value, and every other
        /// EventType takes the default branch.
        /// </summary>
        private static object GetIpcEventName(object row)
        {
            switch (((DICOMServiceIPCEvent<IPCCommandResponse>)row).EventType)
            {
                case IPCEventType.Warning:
                    return EmbeddedData.ReadInt(30584);
                case IPCEventType.Error:
                    return EmbeddedData.ReadInt(30588);
                default:
                    return EmbeddedData.ReadInt(30580);
            }
        }

        /// <summary>
        /// The value must be a boxed DICOMEventType. A type missing from the map gets StringTable
        /// entry 20338, the same fallback the Momentum and HL7 description getters use.
        /// </summary>
        private static string GetDicomEventDescription(object value)
        {
            DICOMEventType eventType = (DICOMEventType)value;
            string description;
            if (IPCGlobals.DICOMEventToDescMap.ContainsKey(eventType))
            {
                description = IPCGlobals.DICOMEventToDescMap[eventType];
            }
            else
            {
                description = StringTable.ReadString(20338);
            }
            return description;
        }

        /// <summary>
        /// Same shape as GetIpcEventName, but for MomentumServiceIPCEvent rows and a different set
        /// of EmbeddedData offsets.
        /// </summary>
        private static object GetIpcEventDescription(object row)
        {
            switch (((MomentumServiceIPCEvent<IPCCommandResponse>)row).EventType)
            {
                case IPCEventType.Warning:
                    return EmbeddedData.ReadInt(30596);
                case IPCEventType.Error:
                    return EmbeddedData.ReadInt(30600);
                default:
                    return EmbeddedData.ReadInt(30592);
            }
        }

        private static string GetMomentumServiceEventDescription(object value)
        {
            MomentumServiceEventType eventType = (MomentumServiceEventType)value;
            string description;
            if (IPCGlobals.MomentumServiceEventToDescMap.ContainsKey(eventType))
            {
                description = IPCGlobals.MomentumServiceEventToDescMap[eventType];
            }
            else
            {
                description = StringTable.ReadString(20338);
            }
            return description;
        }

        /// <summary>
        /// Same shape again, for HL7ServiceIPCEvent rows.
        /// </summary>
        private static object GetIpcEventLabel(object row)
        {
            switch (((HL7ServiceIPCEvent<IPCCommandResponse>)row).EventType)
            {
                case IPCEventType.Warning:
                    return EmbeddedData.ReadInt(30608);
                case IPCEventType.Error:
                    return EmbeddedData.ReadInt(30612);
                default:
                    return EmbeddedData.ReadInt(30604);
            }
        }

        private static string GetHl7ServiceEventDescription(object value)
        {
            HL7ServiceEventType eventType = (HL7ServiceEventType)value;
            string description;
            if (IPCGlobals.HL7ServiceEventToDescMap.ContainsKey(eventType))
            {
                description = IPCGlobals.HL7ServiceEventToDescMap[eventType];
            }
            else
            {
                description = StringTable.ReadString(20338);
            }
            return description;
        }

        /// <summary>
        /// Same shape again, for MomentumIPCEvent rows.
        /// </summary>
        private static object GetIpcEventCaption(object row)
        {
            switch (((MomentumIPCEvent<IPCCommandResponse>)row).EventType)
            {
                case IPCEventType.Warning:
                    return EmbeddedData.ReadInt(30620);
                case IPCEventType.Error:
                    return EmbeddedData.ReadInt(30624);
                default:
                    return EmbeddedData.ReadInt(30616);
            }
        }

        private sealed class PatientStudyKeys
        {
            public int OffsetX;
            public int OffsetY;
        }

        /// <summary>
        /// With showMessageIfCurrent false, an up-to-date result shows nothing, so the same method
        /// can run both a silent check and a check the user asked for.
        /// </summary>
        private async Task CheckForUpdate(bool showMessageIfCurrent)
        {
            // The test and the assignment share one lock, so two callers cannot both create a
            // source. A second caller returns at once while a check is still running.
            lock (cancelLock)
            {
                if (cancelSource != null)
                {
                    return;
                }
                cancelSource = new CancellationTokenSource();
            }

            try
            {
                // Check for an upgrade
                NewVersionFoundRet newVersion = await momentumTools.CheckForNewVersion(cancelSource.Token);

                if (!newVersion.NewVersionFound)
                {
                    if (showMessageIfCurrent)
                    {
                        MessageBox.Show("Your version is up to date.");
                    }
                }
                else
                {
                    string strMsg = string.Concat("A new upgrade was found.", Environment.NewLine, Environment.NewLine);

                    // Get current version
                    Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    // Get Version found
                    Version verFound = new Version(newVersion.MajorVerFound, newVersion.MinorVerFound, newVersion.BuildNumFound);

                    // Get Required Version
                    Version requiredVerFound = new Version(newVersion.RequiredMajorVerFound, newVersion.RequiredMinorVerFound, newVersion.RequiredBuildNumFound);

                    strMsg = strMsg + StringTable.ReadString(95576) + currentVersion.ToString() + Environment.NewLine + Environment.NewLine;
                    strMsg = strMsg + StringTable.ReadString(95649) + verFound.ToString() + Environment.NewLine + Environment.NewLine;

                    // Only a version below the required one gets the two extra StringTable lines.
                    if (currentVersion < requiredVerFound)
                    {
                        strMsg = strMsg + StringTable.ReadString(95732) + Environment.NewLine + StringTable.ReadString(95932) + Environment.NewLine + Environment.NewLine;
                    }

                    // Release notes are added only when they are neither null nor empty.
                    if (!string.IsNullOrEmpty(newVersion.NoteworthyReleaseNotes))
                    {
                        strMsg = strMsg + StringTable.ReadString(96156) + Environment.NewLine + Environment.NewLine + newVersion.NoteworthyReleaseNotes + Environment.NewLine + Environment.NewLine;
                    }

                    // This test is the opposite of the one at the earlier check, so exactly one of
                    // the two branches below runs. At or above the required version, the user can
                    // decline with No and nothing is started.
                    if (currentVersion >= requiredVerFound)
                    {
                        strMsg = strMsg + StringTable.ReadString(96209);
                        if (MessageBox.Show(strMsg, StringTable.ReadString(96328), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            // Process.Start runs only after the user answers Yes.
                            Process.Start(StringTable.ReadString(62453), StringTable.ReadString(1645));
                        }
                    }
                    else
                    {
                        // Below the required version, the dialog offers only OK.
                        strMsg = strMsg + StringTable.ReadString(96371);
                        MessageBox.Show(strMsg, StringTable.ReadString(96643), MessageBoxButtons.OK);
                        // Below the required version, the same process starts once the OK dialog
                        // closes, without asking the user.
                        Process.Start(StringTable.ReadString(62453), StringTable.ReadString(1645));
                    }
                }
            }
            finally
            {
                // Cleared however the check ends, so a failed call or dialog does not keep every
                // later check from running.
                cancelSource = null;
            }
        }
    }
}
