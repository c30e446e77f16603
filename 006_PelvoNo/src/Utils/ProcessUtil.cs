/*
 * Wraps a child process that runs with no shell and no window, and with its standard input, output
 * and error redirected. The constructor sets up the start info and passes the process's exit,
 * output and error events on to this object's own events. Each of these events is raised under one
 * shared lock, so their handlers never overlap. Start or StartAsync launches the process and only
 * then begins reading both output streams line by line. Wait blocks until the process exits and
 * can kill it on cancellation, and Dispose releases the underlying process.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace PelvoNo.Utils
{
    public class ProcessUtil : System.IDisposable
    {
        public ProcessUtil (string exePath, string args = null)
        {
            process = new Process ();
            syncObj = new Object ();

            // Empty handlers keep each event non-null, so the forwarding lambdas below can raise
            // them with no null check even when nobody has subscribed.
            ProcessExited += (a, b) => {};
            OutputDataReceived += (a, b) => {};
            ErrorDataReceived  += (a, b) => {};

            var story = process.StartInfo;

            story.FileName = exePath;
            // Shell execution must be off, or the Process class refuses to redirect the standard
            // streams.
            story.UseShellExecute = false;
            story.RedirectStandardOutput = true;
            story.RedirectStandardError = true;
            story.RedirectStandardInput = true;
            story.CreateNoWindow = true;
            story.WindowStyle = ProcessWindowStyle.Normal;
            if (args != null)
                story.Arguments = args;

            // Without this the Process never raises Exited, which both ProcessExited and
            // StartAsync depend on.
            process.EnableRaisingEvents = true;
            process.Exited += (a, b) => {
                // The shared lock makes the exit, output and error callbacks run one at a time,
                // even though the Process may raise them on different threads.
                lock (syncObj)
                    ProcessExited(a, b);
            };

            process.OutputDataReceived += (sender, e) => {
                lock (syncObj)
                    OutputDataReceived(sender, e);
            };

            process.ErrorDataReceived += (sender, e) => {
                lock (syncObj)
                    ErrorDataReceived(sender, e);
            };
        }

        public event EventHandler ProcessExited;
        public event EventHandler<DataReceivedEventArgs> OutputDataReceived;
        public event EventHandler<DataReceivedEventArgs> ErrorDataReceived;

        public bool HasExited => process.HasExited;
        public int ExitCode => process.ExitCode;
        public ProcessStartInfo StartInfo => process.StartInfo;

        ///<summary>Starts the process.</summary>
        ///<returns>Returns true if the process was started successfully</returns>
        public bool Start ()
        {
            var ret = false;
            try
            {
                // Asynchronous reading may only begin once the process has started; if Start
                // returns false, the streams are never read and false is returned.
                if (process.Start ())
                {
                    ret = true;
                    process.BeginOutputReadLine ();
                    process.BeginErrorReadLine ();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Launch failures, such as an executable that cannot be found, are rethrown as
                // InvalidOperationException, with the Win32 error kept as the inner exception.
                throw new System.InvalidOperationException (ex.Message, ex);
            }

            return ret;
        }

        public Task<int> StartAsync ()
        {
            var tcs = new TaskCompletionSource<int> ();
            try
            {
                // The handler is added before Start so that a process which exits at once still
                // completes the task with its exit code.
                process.Exited += (sender, args) => {
                    tcs.SetResult (process.ExitCode);
                };
                if (process.Start ())
                {
                    process.BeginOutputReadLine ();
                    process.BeginErrorReadLine ();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new System.InvalidOperationException (ex.Message, ex);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Kills process
        /// </summary>
        public void Kill () => process.Kill ();

        /// <summary>
        /// Block until process exits
        /// </summary>
        public void Wait () => process.WaitForExit ();

        /// <summary>
        /// Block until process exits; kills it when the token is cancelled
        /// </summary>
        public void Wait (CancellationToken token)
        {
            // Passing false means disposing this wrapper does not close the process's own handle.
            var waitHandle = new SafeWaitHandle (process.Handle, false);

            try
            {
                var cancelEvent = new ManualResetEvent (false);
                try
                {
                    // Swapping in the process handle makes this event become signaled when the
                    // process exits.
                    cancelEvent.SafeWaitHandle = waitHandle;
                    var handles = new[] { cancelEvent, token.WaitHandle };

                    // WaitAny returns the index of the first handle signaled. An index of 0 means
                    // the process exited and the method returns normally; an index of 1 means the
                    // token was cancelled, so the process is killed and OperationCanceledException
                    // is thrown.
                    if (WaitHandle.WaitAny (handles) == 1)
                    {
                        Kill ();
                        throw new OperationCanceledException ();
                    }
                }
                finally
                {
                    if (cancelEvent != null)
                        cancelEvent.Dispose ();
                }
            }
            finally
            {
                if (waitHandle != null)
                    waitHandle.Dispose ();
            }
        }

        /// <summary>
        /// Release all resources 
        /// </summary>
        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// dispose all resources
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            // Only the managed Process is released, and only when disposing is true.
            if (disposing)
                process.Dispose ();
        }

        private Process process;
        private readonly object syncObj;
    }
}
