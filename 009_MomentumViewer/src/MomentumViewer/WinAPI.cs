/*
 * Wraps user32 window calls for WinForms forms and for the running program. The per-form helpers
 * pass a form's handle to SetWindowPos or SetForegroundWindow. SetAppForeground does the same with
 * the current process's main window. SwitchToCurrent finds another running copy of the same
 * executable and restores its main window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MomentumViewer
{
    public static class WinApi
    {
        const Int32 SW_RESTORE = 9;
        /// <summary>
        /// Together these flags make SetWindowPos change only the Z-order, so the zero position and
        /// size arguments are ignored.
        /// </summary>
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 x, Int32 Y, Int32 cx, Int32 cy, UInt32 wFlags);
        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);
        [DllImport("user32.dll")]
        internal static extern bool ShowWindowAsync(HandleRef hWnd, Int32 nCmdShow);

        /// <summary>
        /// Minus one places the window above all non-topmost windows, and it stays there even when
        /// inactive.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_TOP = new IntPtr(0);

        public static void MakeTopMost(Form f)
        {
            bool ret = SetWindowPos(f.Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }

        public static void BringToFront(Form f)
        {
            bool ret = SetWindowPos(f.Handle, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }

        public static void SetForeground(Form f)
        {
            IntPtr ret = SetForegroundWindow(f.Handle);
        }

        public static void SetAppForeground()
        {
            // The handle is zero when the process has no main window, and then the call is
            // skipped.
            IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;
            if (hWnd != IntPtr.Zero)
            {
                IntPtr ret = SetForegroundWindow(hWnd);
            }
        }

        private static string GetModulePath(Process p)
        {
            // Returning null makes the path comparison below fail, because null never equals a
            // real file name.
            try { return p.MainModule.FileName; }
            catch (System.ComponentModel.Win32Exception) { return null; }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>
        /// A same-named program from another folder is left alone, because processes must match
        /// both by name and by full executable path. Only the first match that has a main window is
        /// restored.
        /// </summary>
        public static void SwitchToCurrent()
        {
            var process = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(process.ProcessName);
            for (var i = 0; i < processes.Length; ++i)
            {
                var processNew = processes[i];
                if (processNew.Id != process.Id)
                {
                    // MainModule can throw for a process that has exited or belongs to another
                    // user or bitness, and such a process is skipped.
                    if (GetModulePath(processNew) == process.MainModule.FileName)
                    {
                        if (processNew.MainWindowHandle != IntPtr.Zero)
                        {
                            // HandleRef keeps processNew reachable for the call, and the async
                            // variant does not wait on the other process's window thread.
                            var ret = ShowWindowAsync(new HandleRef(processNew, processNew.MainWindowHandle), SW_RESTORE);
                            break;
                        }
                    }
                }
            }
        }
    }
}
