/*
 * Runs a DICOM-to-AVI cine conversion on a BackgroundWorker and exposes it as an awaitable task
 * with a configurable timeout. The async method packs its arguments into a ConversionArgs, starts
 * the worker and races its completion against a delay. ConvertInBackground waits on
 * conversionSignal, calls CreateAVIFromDicomFile and deletes the output file when the conversion
 * fails. OnConversionCompleted logs the outcome and sets conversionSignal again. The completion
 * handlers run in the order they were subscribed, so the logging and the signal release come
 * before the awaiting task receives its result.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        public async Task<ConvertCineRet> CreateAVIFromDicomFileAsyncThreaded(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            // When the setting is missing, DEFAULT_ENCODING_TIMEOUT is used; a non-numeric value
            // makes Convert.ToInt32 throw, which faults the returned task before any worker
            // starts.
            int timeout = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["CINE ENCODING TIMEOUT"] ?? DEFAULT_ENCODING_TIMEOUT.ToString());

            TaskCompletionSource<ConvertCineRet> completion = new TaskCompletionSource<ConvertCineRet>();

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += new DoWorkEventHandler(ConvertInBackground);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnConversionCompleted);
            // Error and Cancelled are checked before Result because reading Result throws when
            // either is set; any other outcome becomes a plain failed ConvertCineRet, and
            // TrySetResult tolerates a completion that arrives after a timeout.
            worker.RunWorkerCompleted += (sender, e) => completion.TrySetResult(e.Error == null && !e.Cancelled && e.Result is ConvertCineRet ? (ConvertCineRet)e.Result : new ConvertCineRet(false));

            // The property names differ from the parameter names, but ConvertInBackground passes
            // them back to CreateAVIFromDicomFile in the same positions, so each flag arrives
            // where the caller gave it.
            ConversionArgs State = new ConversionArgs();
            State.InputFile = strDICOMFile;
            State.OutputFile = strOutputAVI;
            State.IsFallbackEnabled = bAnonymous;
            State.IsHighQuality = bFlipRotate;
            State.IsCropEnabled = bCrop;

            worker.RunWorkerAsync(State);

            // A setting of 30 waits 30 seconds; zero or a negative value waits without limit.
            TimeSpan wait = timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan;
            Task finished = await Task.WhenAny(completion.Task, Task.Delay(wait));
            // On timeout the worker is not stopped: it keeps running, holds conversionSignal until
            // its completion handler runs, and its result is dropped.
            if (finished != completion.Task)
            {
                ConvertCineRet timedOut = new ConvertCineRet(false);
                timedOut.Success = false;
                timedOut.Log.Add("Encoding cine file timed out.");
                return timedOut;
            }

            return await completion.Task;
        }

        private void ConvertInBackground(object sender, DoWorkEventArgs e)
        {
            ConvertCineRet Ret = new ConvertCineRet(false);

            ConversionArgs AsyncState = (ConversionArgs)e.Argument;

            try
            {
                try
                {
                    // Blocks this worker thread until conversionSignal is set, which
                    // OnConversionCompleted does after each run.
                    bool bLocked = conversionSignal.WaitOne();
                    Ret = CreateAVIFromDicomFile(AsyncState.InputFile, AsyncState.OutputFile, AsyncState.IsFallbackEnabled, AsyncState.IsHighQuality, AsyncState.IsCropEnabled);
                }
                catch (Exception ex)
                {
                    // This false is replaced by Ret at the end of the method.
                    e.Result = false;
                    Ret.Success = false;
                    Ret.Log.Add("CreateAVIFromDicomFileAsyncThreaded_DoWork() failed. " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures raised while the inner handler records an error.
                e.Result = false;
                Ret.Success = false;
                Ret.Log.Add("CreateAVIFromDicomFileAsyncThreaded_DoWork() failed unexpectedly. " + ex.Message);
            }

            // A failed run removes any partial output so a half-written AVI is not left behind; a
            // failed delete is only logged.
            if (!Ret.Success)
            {
                try
                {
                    if (File.Exists(AsyncState.OutputFile))
                    {
                        File.Delete(AsyncState.OutputFile);
                    }
                }
                catch (Exception ex)
                {
                    Ret.Log.Add("CreateAVIFromDicomFileAsync() failed to delete bad output file: " + AsyncState.OutputFile + " -> " +  ex.Message);
                }
            }

            e.Result = Ret;
        }

        private void OnConversionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            String strMsg;

            if (e.Cancelled)
            {
                strMsg = "Encoding cine file failed. ";
                PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, strMsg, strMsg);
            }

            // Reading Result throws when Cancelled is true, and the catch below logs that case.
            try
            {
                if (e.Error != null)
                {
                    strMsg = "BackgroundWorker encoding complete, success: ";
                    PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, strMsg + ": " + e.Error.Message, strMsg, e.Error);
                }
                else if (e.Result != null)
                {
                    ConvertCineRet ret = (ConvertCineRet)e.Result;
                    if (ret.Log.Count > 0)
                    {
                        foreach (var item in ret.Log)
                        {
                            string msg = item;
                            // Each entry of the conversion log is written as a trace-level error.
                            PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, msg, msg);
                        }
                    }
                }
                else
                {
                    strMsg = "BackgroundWorker encoding complete, but cancelled or unknown error!";
                    PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, strMsg, strMsg);
                }
            }
            catch (Exception ee)
            {
                strMsg = "BackgroundWorker encoding complete, but checking result failed: ";
                PelvoNo.Logging.Log.Error(PelvoNo.Logging.LogLevel.Trace, strMsg + ": " + ee.Message, strMsg, ee);
            }

            // Reached on every completion path, including failures caught above, so the next
            // conversion waiting in ConvertInBackground can proceed.
            bool bTest = conversionSignal.Set();
        }

    }
}
