/*
 * Runs the service's timer-driven polling cycle. StartPolling creates pollTimer with pollTick, and
 * each tick reaches OnPollTick. OnPollTick uses readLock and isProcessing so that a tick is
 * skipped while an earlier one is still running. When dbReady is false it first tries to connect
 * the IPC sender, then runs ServiceStep, and it may call ExportHl7Messages depending on
 * failureCount. TryProcessFiles wraps CopyInputFiles, which handles each inbound folder in turn,
 * so a failure in one folder stops the pass.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Helpers;
using MomentumIPC;
using PelvoNo.Constants;
using PelvoNo.Logging;
using Timer = System.Threading.Timer;

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        /// <summary>
        /// Builds the output folder path from InstanceHolder006 and an embedded string. When the
        /// InstanceHolder109 check on it fails, the path is tested by building a directory object.
        /// If that throws, the error is logged and string.Empty is returned in place of the path.
        /// </summary>
        private string ResolveOutputFolder()
        {
            var text = InstanceHolder114.Invoke(InstanceHolder006.Invoke(), EmbeddedStrings.ReadString(4737));
            if (!InstanceHolder109.Invoke(text))
            {
                try
                {
                    // Only whether this call throws matters here, since any exception sends
                    // control to the catch below.
                    var directoryInfo = DirectoryInfoFactory.Invoke(text);
                }
                catch (Exception ex)
                {
                    // The path is cleared before the message is formatted, so callers receive
                    // string.Empty on failure.
                    text = string.Empty;
                    var text2 = ErrorMessageFormatter.Invoke(EmbeddedStrings.ReadString(4768), text,
                        EmbeddedStrings.ReadString(4831), InstanceHolder107.Call(ex));
                    InstanceHolder062.Invoke(this,
                        (LogLevel)EmbeddedData.ReadInt32(940), text2, text2, EmbeddedStrings.ReadString(4836),
                        (HL7ServiceEventType)EmbeddedData.ReadInt32(944), EmbeddedData.ReadInt32(948) != 0,
                        EventCategory.Value);
                }
            }

            return text;
        }

        private void StartPolling()
        {
            // ipcPort fills both of the last two timer arguments, so a single value sets both the
            // first delay and the repeat interval.
            pollTimer = TimerFactory.Invoke(pollTick, null, ipcPort, ipcPort);
        }

        private void StopPolling()
        {
            // The null check makes StopPolling do nothing if StartPolling never ran; otherwise the
            // timer is passed to InstanceHolder117 and the field is replaced with
            // TimerHolder.Value.
            if (pollTimer != null)
            {
                InstanceHolder117.Call(pollTimer);
                pollTimer = TimerHolder.Value;
            }
        }

        /// <summary>
        /// Picks a member of T's value array, using RandomNext with the array length as the bound
        /// for the index. The picked element is then converted back to T.
        /// </summary>
        public T RandomEnumValue<T>()
        {
            var typeFromHandle = InstanceHolder003.Invoke(typeof(T).TypeHandle);
            var values = InstanceHolder046.Invoke(typeFromHandle);
            var random = RNG;
            // lockTaken records whether MonitorEnter actually took the lock, so the finally block
            // releases only a lock that was taken.
            var lockTaken = EmbeddedData.ReadInt32(952) != 0;
            try
            {
                // RNG is locked because it is shared with other callers of this method.
                MonitorEnter.Invoke(random, ref lockTaken);
                return (T)InstanceHolder080.Invoke(
                    InstanceHolder071.Call(values, RandomNext.Call(RNG, ArrayLength.Call(values))),
                    typeFromHandle);
            }
            finally
            {
                if (lockTaken)
                {
                    MonitorExit.Invoke(random);
                }
            }
        }

        /// <summary>
        /// The timer can fire again while an earlier callback is still running on another thread.
        /// isProcessing, read and written only under readLock, makes overlapping ticks return
        /// early.
        /// </summary>
        private void OnPollTick(object state)
        {
            var obj = readLock;
            var lockTaken = EmbeddedData.ReadInt32(956) != 0;
            try
            {
                MonitorEnter.Invoke(obj, ref lockTaken);
                // A tick that is already running causes this one to return at once, and the
                // finally block still releases the lock.
                if (isProcessing)
                {
                    return;
                }

                // Setting the flag inside the same lock as the check stops two ticks from both
                // passing the check.
                isProcessing = EmbeddedData.ReadInt32(960) != 0;
            }
            finally
            {
                if (lockTaken)
                {
                    MonitorExit.Invoke(obj);
                }
            }

            try
            {
                // A connection attempt is made only when dbReady is false. The message is logged
                // only if that attempt also fails.
                if (!dbReady && !ConnectIpcSender())
                {
                    var message = EmbeddedStrings.ReadString(4845);
                    // Adds details from ipcSender to the message when a sender object exists.
                    if (ipcSender != null)
                    {
                        message = InstanceHolder116.Invoke(message, EmbeddedStrings.ReadString(4831),
                            InstanceHolder057.Call(ipcSender));
                    }

                    InstanceHolder062.Invoke(this, (LogLevel)EmbeddedData.ReadInt32(964), message,
                        message, EmbeddedStrings.ReadString(221), (HL7ServiceEventType)EmbeddedData.ReadInt32(968),
                        EmbeddedData.ReadInt32(972) != 0, EventCategory.Value);
                }

                // ServiceStep runs on every tick that gets past the guard, even when the
                // connection attempt just failed.
                ServiceStep.Invoke(this);
                if (failureCount > EmbeddedData.ReadInt32(976))
                {
                    ExportHl7Messages();
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught and logged here. This lets control reach the reset
                // below, because a skipped reset would leave isProcessing set and every later tick
                // would return early.
                var text = InstanceHolder114.Invoke(EmbeddedStrings.ReadString(4910),
                    InstanceHolder107.Call(ex));
                InstanceHolder062.Invoke(this, (LogLevel)EmbeddedData.ReadInt32(980), text, text,
                    EmbeddedStrings.ReadString(4959), (HL7ServiceEventType)EmbeddedData.ReadInt32(984),
                    EmbeddedData.ReadInt32(988) != 0, ex);
            }

            // Clears isProcessing under the same lock so the next tick can run.
            obj = readLock;
            lockTaken = EmbeddedData.ReadInt32(992) != 0;
            try
            {
                MonitorEnter.Invoke(obj, ref lockTaken);
                isProcessing = EmbeddedData.ReadInt32(996) != 0;
            }
            finally
            {
                if (lockTaken)
                {
                    MonitorExit.Invoke(obj);
                }
            }
        }

        /// <summary>
        /// Runs CopyInputFiles and returns one embedded flag on success and another on failure. On
        /// failure it logs only while connected is false, including the inner exception's text when
        /// one exists, then sets connected from embedded data.
        /// </summary>
        private bool TryProcessFiles()
        {
            try
            {
                CopyInputFiles();
            }
            catch (Exception ex)
            {
                if (!connected)
                {
                    var text = InstanceHolder107.Call(ex);
                    if (InstanceHolder070.Call(ex) != null)
                    {
                        text = InstanceHolder116.Invoke(text, EmbeddedStrings.ReadString(4831),
                            InstanceHolder107.Call(InstanceHolder070.Call(ex)));
                    }

                    var text2 = InstanceHolder114.Invoke(EmbeddedStrings.ReadString(4988), text);
                    InstanceHolder062.Invoke(this, (LogLevel)EmbeddedData.ReadInt32(1000), text2, text2,
                        EmbeddedStrings.ReadString(4959), (HL7ServiceEventType)EmbeddedData.ReadInt32(1004),
                        EmbeddedData.ReadInt32(1008) != 0, EventCategory.Value);
                    // The second entry lists all inboundFolders joined by an embedded separator,
                    // together with configValues.
                    text2 = ErrorMessageFormatter.Invoke(EmbeddedStrings.ReadString(5180),
                        StringJoiner.Invoke(EmbeddedStrings.ReadString(5312), inboundFolders),
                        EmbeddedStrings.ReadString(5317), configValues);
                    InstanceHolder062.Invoke(this, (LogLevel)EmbeddedData.ReadInt32(1012), text2, text2,
                        EmbeddedStrings.ReadString(4959), (HL7ServiceEventType)EmbeddedData.ReadInt32(1016),
                        EmbeddedData.ReadInt32(1020) != 0, EventCategory.Value);
                    connected = EmbeddedData.ReadInt32(1024) != 0;
                }

                return EmbeddedData.ReadInt32(1028) != 0;
            }

            return EmbeddedData.ReadInt32(1032) != 0;
        }

        /// <summary>
        /// For each inbound folder, the path is built and checked twice with PathAction run in
        /// between, throwing with Globals.strLastErrorMessage when a check fails. The file is
        /// copied to a target under configValues, and PathAction then runs on that target. The
        /// first failing folder throws out of the loop, so later folders wait for the next call.
        /// </summary>
        private void CopyInputFiles()
        {
            var array = inboundFolders;
            // The loop's start index and step both come from embedded data.
            for (var i = EmbeddedData.ReadInt32(1036); i < StringArrayLength.GetLength(array); i +=
                     EmbeddedData.ReadInt32(1040))
            {
                var text = array[i];
                try
                {
                    var text2 = PathBuilder.Invoke(text, EmbeddedStrings.ReadString(5392), "");
                    if (!PathCheck.Invoke(text2))
                    {
                        throw ExceptionFactory.Invoke(InstanceHolder114.Invoke(EmbeddedStrings.ReadString(5399),
                            Globals.strLastErrorMessage));
                    }

                    PathAction.Invoke(text2);
                    text2 = PathBuilder.Invoke(text, EmbeddedStrings.ReadString(5392), "");
                    if (!PathCheck.Invoke(text2))
                    {
                        throw ExceptionFactory.Invoke(InstanceHolder114.Invoke(EmbeddedStrings.ReadString(5486),
                            Globals.strLastErrorMessage));
                    }

                    // The target path combines configValues with the file name taken from the
                    // source path.
                    var text3 = InstanceHolder116.Invoke(configValues, EmbeddedStrings.ReadString(5573),
                        PathName.Invoke(text2));
                    try
                    {
                        FileCopier.Invoke(text2, text3);
                    }
                    catch (Exception ex)
                    {
                        // If the copy fails, PathAction is still run on the source, and any error
                        // from it is ignored so that the copy error is the one rethrown.
                        try
                        {
                            PathAction.Invoke(text2);
                        }
                        catch
                        {
                        }

                        throw ex;
                    }

                    PathAction.Invoke(text3);
                }
                catch (Exception ex2)
                {
                    throw ex2;
                }
            }
        }
    }
}
