/*
 * Declares the form's nested types: enums for popup notification kinds and for license, progress
 * and display states, a struct with a fixed unmanaged layout, and delegate signatures for
 * callbacks that carry messages, counts, flags, IPC responses, errors and list views. The types
 * hold no state of their own and require no call order.
 */
using log4net;
using MomentumIPC;
using PelvoNo;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Windows.Forms;
using WMPLib;
using AxWMPLib;
using DICOMSharp;
using System.Drawing.Imaging;
using static MomentumViewer.MainForm;
using BrightIdeasSoftware;
using GemBox.Spreadsheet;
using System.Resources;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region Private

        /// <summary>
        /// Default is value 0, so an unassigned field of this type, or
        /// default(PopupNotificationType), yields Default.
        /// </summary>
        public enum PopupNotificationType
        {
            Default,
            EmailSent,
            FileUploaded,
            Error,
            Information,
            Message,
            WarningOrInfo
        }

        /// <summary>
        /// Unset is value 0, so it is the state of any field of this type that has not yet been
        /// assigned.
        /// </summary>
        private enum LicenseLevel
        {
            Unset,
            Pending,
            Complete
        }

        /// <summary>
        /// Values run from Initial as 0 to DONE_FAIL as 3, so the failure state is numbered one
        /// past Final.
        /// </summary>
        private enum ProgressState
        {
            Initial,
            Active,
            Final,
            DONE_FAIL
        }

        private enum DisplayMode
        {
            Idle,
            Running,
            Finished,
            Menu,
            Panels
        }

        /// <summary>
        /// Both fields marshal as 32-bit unsigned integers in declaration order, giving an 8-byte
        /// layout that matches the Win32 LASTINPUTINFO structure, whose size member must be set
        /// before a native call reads it.
        /// </summary>
        private struct LastInputInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public int Size;
            [MarshalAs(UnmanagedType.U4)]
            public int LastInputTick;
        }

        delegate void MessageAction(string newMsg);
        delegate void ActionHandler();
        delegate void MaxChangedHandler(int iNewMax);
        delegate void IntAction(int iNewVal);
        delegate void CountAction(int iNewStep);
        delegate void LogTypeHandler(PelvoNo.Logging.SvcLogType fdlvType);
        delegate void ImageFilter(string imageFilename, int iIndex, bool bIsCine, int iCineDuration);
        delegate void IpcResponseHandler(MomentumIPC.IPCCommandResponse respMsg);
        delegate void IpcEventHandler(MomentumIPCEvent<MomentumIPC.IPCCommandResponse> itemData);
        delegate void BoolLicenseHandler(bool bDashboardIsShowing);
        delegate void SetCineEnabledDelegate(bool bShow);
        delegate void DashboardTextHandler(string strDashboardText);
        delegate void BoolChangedHandler(bool bGreen);
        delegate void MessageBoxDelegate(string text);
        delegate void ProgressStyleAction(ProgressBarStyle newStyle);
        delegate void MessageBoxButtonsDelegate(string text, string caption, MessageBoxButtons buttons);
        delegate void MessageBoxIconDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        delegate void MessageBoxCaptionDelegate(string text, string caption);
        /// <summary>
        /// The optional parameter is part of the delegate signature, so invoking it with no
        /// argument passes an empty search string.
        /// </summary>
        delegate void PaneState(string strSearchCriteria = "");
        delegate void ErrorHandler(string errorMsg, Exception ex);
        delegate void ConfigureColumnsHandler(FastDataListView lv);

        #endregion
    }
}
