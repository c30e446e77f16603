/*
 * Moves buffered DICOM, service and HL7 IPC events into their handlers and keeps a status label
 * showing how many events are still buffered for the selected view. ProcessEvents drains one
 * buffer and tracks a per-log state that decides when a status indicator is set. HandleFormLoad
 * freezes the three lists and calls ApplyLogSettings until CountEvents reports nothing left, using
 * isConnected2 so that a call made while it is false only sets it and relabels the button. The
 * floating-license heartbeat handlers exit the application when the result is zero.
 * ConfigureHl7Tools fills momentumTools' HL7 settings, and RefreshViews resets progress on the UI
 * thread.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LogicNP.CryptoLicensing;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;
using MomentumViewer.Properties;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Handles one log type at a time. Each buffered event goes to its handler with a flag read
        /// from EmbeddedData, the buffer is cleared, the indicator is set according to the stored
        /// state, and that state is then overwritten. Passing refresh as false skips the menu,
        /// panel and label updates.
        /// </summary>
        private void ProcessEvents(SvcLogType logType, bool refresh = true)
        {
            // A logType of 0 selects the DICOM buffer, and the other two types are compared with
            // values read from EmbeddedData. A type that matches none of them processes nothing
            // but still reaches the refresh step.
            if (logType == 0)
            {
                foreach (DICOMServiceIPCEvent<IPCCommandResponse> entry in dicomEvents)
                {
                    ProcessDicomEvent(entry, EmbeddedData.ReadInt(17072) != 0);
                }
                // The buffer is cleared only after the foreach finishes, so it is not changed
                // while it is being enumerated.
                dicomEvents.ClearBuffer();
                // The indicator call depends on the state left by the previous pass. A match with
                // the EmbeddedData value and a zero state each pass their own flag, and any other
                // state leaves the indicator untouched.
                if ((int)dicomState == EmbeddedData.ReadInt(17076))
                {
                    SetBlinkState(EmbeddedData.ReadInt(17080) != 0);
                }
                else if (dicomState == 0)
                {
                    SetBlinkState(EmbeddedData.ReadInt(17084) != 0);
                }
                // The state is overwritten after the check, so the next pass compares against this
                // value rather than the one just tested.
                dicomState = (LicenseLevel)EmbeddedData.ReadInt(17088);
            }
            else if ((int)logType == EmbeddedData.ReadInt(17092))
            {
                foreach (MomentumServiceIPCEvent<IPCCommandResponse> entry in momentumEventCache)
                {
                    ProcessServiceEvent(entry, EmbeddedData.ReadInt(17096) != 0);
                }
                momentumEventCache.ClearBuffer();
                if ((int)momentumState == EmbeddedData.ReadInt(17100))
                {
                    SetSecondaryState(EmbeddedData.ReadInt(17104) != 0);
                }
                else if (momentumState == 0)
                {
                    SetSecondaryState(EmbeddedData.ReadInt(17108) != 0);
                }
                momentumState = (LicenseLevel)EmbeddedData.ReadInt(17112);
            }
            else if ((int)logType == EmbeddedData.ReadInt(17116) && m_WorklistLicensed)
            {
                // This branch is reached only when m_WorklistLicensed is set. Otherwise HL7 events
                // stay in hl7EventCache, which CountEvents and UpdateStatusText then count as
                // zero.
                foreach (HL7ServiceIPCEvent<IPCCommandResponse> entry in hl7EventCache)
                {
                    HandleHl7Event(entry, EmbeddedData.ReadInt(17120) != 0);
                }
                hl7EventCache.ClearBuffer();
                if ((int)hl7State == EmbeddedData.ReadInt(17124))
                {
                    UpdateStatusIcon(EmbeddedData.ReadInt(17128) != 0);
                }
                else if (hl7State == 0)
                {
                    UpdateStatusIcon(EmbeddedData.ReadInt(17132) != 0);
                }
                hl7State = (LicenseLevel)EmbeddedData.ReadInt(17136);
            }
            if (refresh)
            {
                // The display mode picks between UpdateMenuState for mode 0 and ShowMainPanels for
                // the EmbeddedData value. Any other mode only gets the label update.
                if (currentDisplayMode == 0)
                {
                    UpdateMenuState();
                }
                else if ((int)currentDisplayMode == EmbeddedData.ReadInt(17140))
                {
                    ShowMainPanels();
                }
                UpdateStatusText();
                currentDisplayMode = (DisplayMode)EmbeddedData.ReadInt(17144);
            }
        }

        /// <summary>
        /// Sums the three buffer sizes and counts the HL7 cache only when licensed. For example, 3
        /// DICOM, 2 service and 5 HL7 events give 5 when unlicensed and 10 when licensed.
        /// </summary>
        private int CountEvents()
        {
            int num = dicomEvents.Count;
            int num2 = momentumEventCache.Count;
            int num3;
            if (m_WorklistLicensed)
            {
                num3 = hl7EventCache.Count;
            }
            else
            {
                num3 = 0;
            }
            return num + num2 + num3;
        }

        private void HandleFormLoad(object sender, EventArgs e)
        {
            // A call while isConnected2 is false only sets it and changes the button text, so the
            // drain below runs on the following call.
            if (!isConnected2)
            {
                isConnected2 = true;
                actionButton.Text = StringTable.ReadString(43929);
                return;
            }
            // The lists stay frozen for the whole drain. The catch only shows a message and falls
            // through, so they are unfrozen even when an iteration throws.
            dicomList.Frozen = true;
            backgroundLogList.Frozen = true;
            hl7List.Frozen = true;
            try
            {
                int num = 0;
                // Repeats until CountEvents returns zero across all three caches. The loop's exit
                // depends only on that total.
                do
                {
                    ApplyLogSettings();
                    num = CountEvents();
                }
                while (num > 0);
            }
            catch (Exception exception)
            {
                MessageBox.Show("[183]OPTR Orders Sorted Timer_Logging_Tick failed." + exception.Message);
            }
            dicomList.Frozen = false;
            backgroundLogList.Frozen = false;
            hl7List.Frozen = false;
            // The top rows of the lists are reset to values read from EmbeddedData after
            // unfreezing.
            dicomList.TopItemIndex = EmbeddedData.ReadInt(17188);
            backgroundLogList.TopItemIndex = EmbeddedData.ReadInt(17192);
            hl7List.TopItemIndex = EmbeddedData.ReadInt(17196);
            actionButton.Text = StringTable.ReadString(44007);
            // isConnected2 is cleared only after a drain finishes, so the next call takes the
            // early branch again.
            isConnected2 = false;
        }

        private void UpdateStatusText()
        {
            // statusLabel must be written on the UI thread, so a call from another thread re-runs
            // this method through the synchronous Invoke and returns.
            if (InvokeRequired)
            {
                Invoke(new ActionHandler(UpdateStatusText));
                return;
            }
            int count;
            // Each radio button maps to one buffer's count. The worklist view reads zero when
            // unlicensed, and having no radio button checked also gives zero.
            if (compareLayoutRadio.Checked)
            {
                count = dicomEvents.Count;
            }
            else if (momentumRadio.Checked)
            {
                count = momentumEventCache.Count;
            }
            else if (gridLayoutRadio.Checked)
            {
                if (m_WorklistLicensed)
                {
                    count = hl7EventCache.Count;
                }
                else
                {
                    count = 0;
                }
            }
            else
            {
                count = 0;
            }
            // A zero count blanks the label instead of showing "0".
            if (count == 0)
            {
                statusLabel.Text = string.Empty;
                return;
            }
            statusLabel.Text = count.ToString();
        }

        public void MyStandardFloatingHeartBeatHandler(object sender, FloatingHeartBeatEventArgs ea)
        {
            // Only a result of 0 is handled. The message is built from the floating-license error
            // text, then the exception message and, if present, the inner exception message
            // followed by a StringTable string.
            if (ea.Result == 0)
            {
                string text = Resources.ResourceViewer____FloatingLicense_Error15;
                if (ea.Exception != null)
                {
                    text = text + Resources.ResourceMomentumViewerViewerlicensinginfo____Error + ea.Exception.Message;
                    if (ea.Exception.InnerException != null)
                    {
                        text = text + Resources.ResourceViewer__InnerError__ + ea.Exception.InnerException.Message + StringTable.ReadString(8860);
                    }
                }
                // MessageBox.Show is modal, so Application.Exit runs only after the user closes
                // the dialog. The dialog result is not used.
                DialogResult val = MessageBox.Show(text);
                Application.Exit();
            }
        }

        public void MyCustomFloatingHeartBeatHandler(object sender, EventArgs ea)
        {
            // The direct cast throws InvalidCastException if the handler receives any other
            // EventArgs type. Apart from that it builds the same message and exits in the same way
            // as the standard handler.
            PelvoNo.Licensing.CryptoLicenseFloatingHeartBeatEventArgs cryptoLicenseFloatingHeartBeatEventArgs = (PelvoNo.Licensing.CryptoLicenseFloatingHeartBeatEventArgs)ea;
            if (cryptoLicenseFloatingHeartBeatEventArgs.Result == 0)
            {
                string text = Resources.ResourceViewer____FloatingLicense_Error15;
                if (cryptoLicenseFloatingHeartBeatEventArgs.Exception != null)
                {
                    text = text + Resources.ResourceMomentumViewerViewerlicensinginfo____Error + cryptoLicenseFloatingHeartBeatEventArgs.Exception.Message;
                    if (cryptoLicenseFloatingHeartBeatEventArgs.Exception.InnerException != null)
                    {
                        text = text + Resources.ResourceViewer__InnerError__ + cryptoLicenseFloatingHeartBeatEventArgs.Exception.InnerException.Message + StringTable.ReadString(8860);
                    }
                }
                DialogResult val = MessageBox.Show(text);
                Application.Exit();
            }
        }

        /// <summary>
        /// Directories and the provider map file are resolved under the application's startup path.
        /// Every vendor-specific HL7 flag is turned off, and the remaining fields come from
        /// resources or are set empty.
        /// </summary>
        private void ConfigureHl7Tools()
        {
            momentumTools.m_DebugHL7 = true;
            momentumTools.m_StartupPath = Application.StartupPath;
            momentumTools.m_HL7QueueDir = Path.Combine(Application.StartupPath, Resources.ResourceViewer_SetFormSize_hl7queue);
            momentumTools.m_ProviderMapFile = Path.Combine(Application.StartupPath, PelvoNo.Properties.Resources.RESOURCE_RIS_OPTR_ORDERS___PROVIDERS_fil);
            momentumTools.m_USIField = Resources.ResourceViewer_SetFormSize_PV1_8;
            momentumTools.m_USIValue = string.Empty;
            momentumTools.m_OPField = Resources.ResourceViewer_SetFormSize_PV1_7;
            momentumTools.m_OPValue = string.Empty;
            momentumTools.m_APLField = string.Empty;
            momentumTools.m_APLValue = Resources.ResourceViewer_SetFormSize_user10;
            momentumTools.m_PlacerOrderField = Resources.ResourceViewer_SetFormSize_OBR_2;
            // The filler order field is given the same value as the placer order field.
            momentumTools.m_FillerOrderField = momentumTools.m_PlacerOrderField;
            momentumTools.m_GenerateFillerOrderNumberIfEmpty = true;
            momentumTools.m_ORCOBRSeqNoPrefix = string.Empty;
            momentumTools.m_ORCOBRFixedSeqNo = string.Empty;
            momentumTools.m_HL7Obmelor = false;
            momentumTools.m_HL7Logician = false;
            momentumTools.m_HL7NextGen = false;
            momentumTools.m_HL7eClinical = false;
            momentumTools.m_HL7EPIC = false;
            momentumTools.m_HL7Misys = false;
            momentumTools.m_HL7Embedded = false;
            momentumTools.m_HL7ResultMsgMDM = false;
            momentumTools.m_HL7PatientIDSSN = false;
            momentumTools.m_HL7GloballyUniqueMessageFilenames = true;
            momentumTools.m_HL7eClinicalOBR = false;
            momentumTools.m_HL7eClinicalOBX = false;
            momentumTools.m_HL7MsgDir = Path.Combine(Application.StartupPath, Resources.ResourceMomentum_MessagesResendMsgs);
            momentumTools.m_HL7ExportUNCPath = string.Empty;
            momentumTools.m_HL7AppTitle = Resources.ResourceData_UpdateStudyProperty_MomDataMgr;
            momentumTools.m_HL7SendingFacility = Resources.ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7Sama;
            momentumTools.m_HL7ReceivingAppTitle = Resources.ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7OTRO;
            momentumTools.m_HL7ReceivingFacility = Resources.ResourceMomentumViewerMainFormOpenOPTROrdersSortedHL7X;
            momentumTools.m_ProviderMapPullFirstField = true;
            momentumTools.m_URLRoot = string.Empty;
        }

        private void RefreshViews(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                // Re-enters itself on the UI thread with the same sender and arguments, matching
                // MomentumTools.ProgressStepHandler, before ResetProgress runs there.
                Invoke(new MomentumTools.ProgressStepHandler(RefreshViews), sender, e);
                return;
            }
            ResetProgress();
        }
    }
}
