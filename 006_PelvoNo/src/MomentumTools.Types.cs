using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PelvoNo 
{
    public partial class MomentumTools
    {
        #region Structs and Objects
        public enum GuardianTestResult
        {
            /// <summary>
            /// Guardian was unable to be found or malfunctioned in a way that the operation could not complete
            /// </summary>
            Failure = 0,
            /// <summary>
            /// The tool tested was successfully attached
            /// </summary>
            Success = 1,
            /// <summary>
            /// The user did not have the required privileges to do the access control operation
            /// </summary>
            AccessDenied = 2
        }

        /// <summary>
        /// GIF is 0, so a default or uninitialised CineAnimType means GIF, not None.
        /// </summary>
        public enum CineAnimType
        {
            GIF = 0,
            WebP = 1,
            None = 2
        }

        private enum FindSearchFilter
        {
            Pending = 0,
            Running = 1,
            Complete = 2
        }

        private enum FindInfoLevel
        {
            Off = 0,
            On = 1
        }

        /// <summary>
        /// A native file time (two 32-bit halves, 100 ns ticks since 1601 UTC), read as a local
        /// DateTime where the walk compares and lists times.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct FindFileTime
        {
            public uint Low;
            public uint High;

            public static implicit operator DateTime(FindFileTime time)
            {
                return DateTime.FromFileTime(((long)time.High << 32) | time.Low);
            }
        }

        /// <summary>
        /// Mirrors the native Unicode find-data record. Field order, types and fixed sizes must
        /// stay as they are, or every field after a change is read from the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FindData
        {
            public FileAttributes Attributes;
            internal FindFileTime CreationTime;
            internal FindFileTime LastAccessTime;
            internal FindFileTime LastWriteTime;
            /// <summary>
            /// The file size is split into two 32-bit halves: (SizeHigh &lt;&lt; 32) |
            /// (uint)SizeLow. SizeHigh 1 and SizeLow 0 give 4294967296 bytes.
            /// </summary>
            public int SizeHigh;
            public int SizeLow;
            public int Reserved0;
            public int Reserved1;
            /// <summary>
            /// Fixed inline buffers whose size includes the terminating null, so a name here holds
            /// at most 259 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string AlternateFileName;
        }

        #endregion

        #region Delegates

        public delegate void ErrorMsgHandler(MomentumTools t, ErrorMsgArgs e);
        public delegate void ProgressFinishedHandler(MomentumTools t, EventArgs e);
        public delegate void ProgressHideHandler(MomentumTools t, EventArgs e);
        public delegate void ProgressResetHandler(MomentumTools t, EventArgs e);
        public delegate void ProgressSetHandler(MomentumTools t, ProgressBarSetArgs e);
        public delegate void ProgressSetMaxHandler(MomentumTools t, ProgressBarMaxArgs e);
        public delegate void ProgressSetMsgHandler(MomentumTools t, ProgressBarMsgArgs e);
        public delegate void ProgressShowHandler(MomentumTools t, EventArgs e);
        public delegate void ProgressStepHandler(MomentumTools t, EventArgs e);
        public delegate void ThumbListReadyHandler(MomentumTools t, ThumbListReadyArgs e);

        #endregion
    }
}
