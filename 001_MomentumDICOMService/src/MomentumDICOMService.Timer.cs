/*
 * Runs one pass of periodic service upkeep on each timer tick, with stateLock and isBusy making a
 * tick return at once when it finds isBusy set. A pass reconnects the event sender and IPC command
 * receiver when their flags show them down, then checks four task paths built from lastCommandId.
 * Each accepted path runs its own step (licence check, fallbackPath and IPC state, options and
 * database reload, maintenance) inside its own try/catch, so one failing step does not stop the
 * next. It then handles licence rechecks driven by nSetupChkOK, isDatabaseReady and the time since
 * lastCheckTime. When isLicensed matches a resource value, it sets up services, the database,
 * notification keys and the poll timer limit, and finally writes isBusy back under the lock.
 */
using System;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Data.OleDb;
using DICOMSharp;
using PelvoNo;
using System.Threading;
using System.Configuration.Install;
using MomentumIPC;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using log4net;
using System.Runtime;
using LogicNP.CryptoLicensing;
using PelvoNo.Licensing;
using PelvoNo.Logging;
using CodeHelpers;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        private void TimerElapsed(object state)
        {
            string MethodName = StringResources.ReadString(23321);
            string logMessage;
            string eMsg = string.Empty;
            // Reading stateLock once into a local means the object that is entered is the same one
            // handed to InstanceHolder144 in the finally block, even if the field were reassigned
            // during the wait.
            System.Object lockThis2 = stateLock;
            bool lockTaken = ResourceData.ReadInt32(4976) != 0;
            try
            {
                // The Enter overload with ref lockTaken sets the flag only if the lock was really
                // acquired, so the finally block releases it only in that case.
                System.Threading.Monitor.Enter(lockThis2, ref lockTaken);

                if (isBusy)
                {
                    // The return sits inside the try, so the finally block still runs and the lock
                    // is not held past this early exit; isBusy is left as the other tick set it.
                    return;
                }
                else
                {
                    // The value stored here is what any overlapping tick sees at the isBusy test
                    // above, and it stays in force until the reset at the end of this method.
                    isBusy = ResourceData.ReadInt32(4980) != 0;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    InstanceHolder144.Invoke(lockThis2);
                }
            }

            // nSetupChkOK starts from a resource value for each tick and is overwritten only when
            // the first task step's licence check fails; the later setup recheck reads it.
            bool nSetupChkOK;
            string taskPath;
            // Interval is filled by reference further down from three resource values and only
            // then compared with the elapsed time.
            TimeSpan Interval = default;
            // monitorStarted is an out-style result written by reference during database
            // initialization and read right after it.
            bool monitorStarted = default;

            try
            {
                if (!eventSenderConnected)
                {
                    // eMsg is set before each risky step, so if the outer catch fires, the logged
                    // message names the step that was running.
                    eMsg = StringResources.ReadString(23348);
                    // A failed connection is only logged here; this method does not assign
                    // eventSenderConnected itself, so the attempt comes back on each tick while
                    // the flag stays false.
                    if (!ConnectEventSender())
                    {
                        logMessage = StringResources.ReadString(23387);
                        // The null check guards the InstanceHolder054 call, so extra sender
                        // details are appended to the message only when an eventSender object
                        // exists.
                        if (eventSender != null)
                        {
                            logMessage = InstanceHolder18.Invoke(logMessage, StringResources.ReadString(1207), InstanceHolder054.Get(eventSender));
                        }
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(4984), logMessage, logMessage, StringResources.ReadString(22342), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(4988), ResourceData.ReadInt32(4992) != 0, ExceptionHolder107.Error);
                    }
                }

                if (!commandReceiverConnected)
                {
                    eMsg = StringResources.ReadString(23452);
                    // The result is stored directly, so a failed IPC connection leaves the flag
                    // false and is retried on the next tick.
                    commandReceiverConnected = ConnectIpc();
                }

                nSetupChkOK = ResourceData.ReadInt32(4996) != 0;

                // Each of the four task blocks builds its path the same way, from lastCommandId
                // plus a different suffix string, and acts only if InstanceHolder302 accepts that
                // path.
                taskPath = SingletonHolder080.Invoke(lastCommandId, StringResources.ReadString(23499));
                if (InstanceHolder302.Invoke(taskPath))
                {
                    try
                    {
                        // The path is passed to SingletonHolder018 before the step's work, and
                        // eMsg first records a message built from the path, so a failure in that
                        // call is reported with the path it concerned.
                        eMsg = SingletonHolder080.Invoke(StringResources.ReadString(23564), taskPath);
                        SingletonHolder018.Invoke(taskPath);
                        eMsg = StringResources.ReadString(23611);
                        LoadOptions();
                        // A passing licence check sets the database-ready and export flags and
                        // logs; a failing one clears nothing but nSetupChkOK, which makes the
                        // setup recheck below run on this same tick if the database is not ready.
                        if (CheckLicense())
                        {
                            isDatabaseReady = ResourceData.ReadInt32(5000) != 0;
                            isExportEnabled = ResourceData.ReadInt32(5004) != 0;
                            logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(23656));
                            SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5008), logMessage, logMessage, StringResources.ReadString(20493), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5012), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                        }
                        else
                        {
                            nSetupChkOK = ResourceData.ReadInt32(5016) != 0;
                            logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(23753));
                            SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5020), logMessage, logMessage, StringResources.ReadString(21025), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5024), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner catch logs and swallows the error, so control moves on to the
                        // next task path rather than to the outer catch.
                        logMessage = InstanceHolder18.Invoke(eMsg, StringResources.ReadString(23868), SingletonHolder044.Get(ex));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5028), logMessage, logMessage, StringResources.ReadString(23893), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5032), ResourceData.ReadInt32(5036) != 0, ex);
                    }
                }

                taskPath = SingletonHolder080.Invoke(lastCommandId, StringResources.ReadString(23902));
                if (InstanceHolder302.Invoke(taskPath))
                {
                    try
                    {
                        eMsg = SingletonHolder080.Invoke(StringResources.ReadString(23564), taskPath);
                        SingletonHolder018.Invoke(taskPath);
                        eMsg = StringResources.ReadString(23975);
                        // fallbackPath and isIpcConnected are both set before DualHolder02 runs
                        // with this instance, so that call sees the updated values.
                        fallbackPath = InstanceHolder292.Invoke();
                        isIpcConnected = ResourceData.ReadInt32(5040) != 0;
                        DualHolder02.Invoke(this);
                        logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24036));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5044), logMessage, logMessage, StringResources.ReadString(21344), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5048), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                    }
                    catch (Exception ex)
                    {
                        logMessage = InstanceHolder18.Invoke(eMsg, StringResources.ReadString(23868), SingletonHolder044.Get(ex));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5052), logMessage, logMessage, StringResources.ReadString(23893), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5056), ResourceData.ReadInt32(5060) != 0, ex);
                    }
                }

                taskPath = SingletonHolder080.Invoke(lastCommandId, StringResources.ReadString(24097));
                if (InstanceHolder302.Invoke(taskPath))
                {
                    try
                    {
                        eMsg = SingletonHolder080.Invoke(StringResources.ReadString(23564), taskPath);
                        SingletonHolder018.Invoke(taskPath);
                        eMsg = StringResources.ReadString(24160);
                        LoadOptions();
                        // The image path is copied after LoadOptions, so the database gets
                        // m_ImageStoragePath as it stands after the reload.
                        Database.DBImagesPath = m_ImageStoragePath;
                        SingletonHolder043.Invoke(this);
                        // Services are set up here only when the database is ready and isLicensed
                        // is false; the licensed case calls InitializeServices in the block
                        // further down on every tick.
                        if (isDatabaseReady && !isLicensed)
                        {
                            InitializeServices();
                        }
                        logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24209));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5064), logMessage, logMessage, StringResources.ReadString(24258), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5068), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                    }
                    catch (Exception ex)
                    {
                        logMessage = InstanceHolder18.Invoke(eMsg, StringResources.ReadString(23868), SingletonHolder044.Get(ex));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5072), logMessage, logMessage, StringResources.ReadString(23893), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5076), ResourceData.ReadInt32(5080) != 0, ex);
                    }
                }

                taskPath = SingletonHolder080.Invoke(lastCommandId, StringResources.ReadString(24289));
                if (InstanceHolder302.Invoke(taskPath))
                {
                    try
                    {
                        eMsg = SingletonHolder080.Invoke(StringResources.ReadString(23564), taskPath);
                        SingletonHolder018.Invoke(taskPath);
                        eMsg = StringResources.ReadString(24364);
                        ProcessMaintenanceRequest();
                        logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24409));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5084), logMessage, logMessage, StringResources.ReadString(24494), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5088), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                    }
                    catch (Exception ex)
                    {
                        logMessage = InstanceHolder18.Invoke(eMsg, StringResources.ReadString(23868), SingletonHolder044.Get(ex));
                        SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5092), logMessage, logMessage, StringResources.ReadString(23893), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5096), ResourceData.ReadInt32(5100) != 0, ex);
                    }
                }

                // This recheck runs only while the database is not ready and nSetupChkOK is false,
                // for example after the first task step's licence check has failed on this tick.
                if (!isDatabaseReady && !nSetupChkOK)
                {
                    eMsg = StringResources.ReadString(24537);
                    CheckLicense();
                    isDatabaseReady = ResourceData.ReadInt32(5104) != 0;
                }

                if (isScheduled || isLicensed)
                {
                    // Interval is built from three resource integers and then compared through
                    // InstanceHolder1062 with the result of SingletonHolder100 on
                    // DefaultHolder024's value and lastCheckTime.
                    SingletonHolder087.Invoke(ref Interval, ResourceData.ReadInt32(5108), ResourceData.ReadInt32(5112), ResourceData.ReadInt32(5116));
                    if (InstanceHolder1062.Invoke(SingletonHolder100.Invoke(DefaultHolder024.Invoke(), lastCheckTime), Interval))
                    {
                        eMsg = StringResources.ReadString(24544);
                        if (CheckLicense())
                        {
                            isExportEnabled = ResourceData.ReadInt32(5120) != 0;
                            logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24551));
                            SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5124), logMessage, logMessage, StringResources.ReadString(24642), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5128), InstanceHolder149.Get(Database), ExceptionHolder107.Error);
                        }
                        else
                        {
                            // lastCheckTime is updated only when the periodic licence check fails;
                            // a passing check leaves it unchanged in this method.
                            lastCheckTime = DefaultHolder024.Invoke();
                        }
                    }
                }

                // isLicensed is turned into 0 or 1 and compared with a resource integer, so this
                // block runs for only one of the two states of that flag.
                if ((isLicensed ? 1 : 0) == ResourceData.ReadInt32(5132))
                {
                    // When InstanceHolder149 reports false for Database, SingletonHolder043 is run
                    // again before services are set up, matching the order used in the reload
                    // task.
                    if (!InstanceHolder149.Get(Database))
                    {
                        eMsg = StringResources.ReadString(24679);
                        SingletonHolder043.Invoke(this);
                    }
                    InitializeServices();

                    // Database initialization is attempted only until it succeeds; while
                    // isDatabaseInitialized stays false, each tick retries it.
                    if (!isDatabaseInitialized)
                    {
                        eMsg = StringResources.ReadString(24710);
                        // InstanceHolder13 and InstanceHolder73 bracket the initialization call
                        // and run whether or not it succeeds, so keep them paired if this block is
                        // changed.
                        InstanceHolder13.Invoke();
                        isDatabaseInitialized = SingletonHolder089.Get(Database.momentumTools.m_DBUtils, logFileName, ref monitorStarted);

                        if (monitorStarted && isDatabaseInitialized)
                        {
                            // The IPC event is sent only when both the monitor start flag and the
                            // initialization result are true; a started monitor with a failed
                            // initialization sends nothing.
                            SendIpcEvent(DefaultHolder024.Invoke(), (MomentumIPC.IPCEventType)ResourceData.ReadInt32(5136), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5140), StringResources.ReadString(24725), StringResources.ReadString(24725), StringResources.ReadString(24725), ExceptionHolder107.Error);
                        }

                        InstanceHolder73.Invoke();

                        if (isDatabaseInitialized)
                        {
                            logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24770));
                            SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5144), logMessage, logMessage, StringResources.ReadString(22342), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5148), ResourceData.ReadInt32(5152) != 0, ExceptionHolder107.Error);
                        }
                        else
                        {
                            logMessage = SingletonHolder080.Invoke(MethodName, StringResources.ReadString(24823));
                            SingletonHolder036.Invoke(this, (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5156), logMessage, logMessage, StringResources.ReadString(22342), (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5160), ResourceData.ReadInt32(5164) != 0, ExceptionHolder107.Error);
                            // On failed initialization the failure is logged and FlushErrorLog
                            // runs with three resource flags, and the next tick retries.
                            FlushErrorLog(ResourceData.ReadInt32(5168) != 0, ResourceData.ReadInt32(5172) != 0, ResourceData.ReadInt32(5176) != 0);
                        }
                    }

                    // The keys are read from the licence only once. After that, obmelorEnabled
                    // stops them being read again on later ticks.
                    if (enableNotification && !obmelorEnabled)
                    {
                        obmelorAgentKey = DefaultHolder62.Get(PelvoNo.Licensing.CryptoLicenseTools.license);
                        obmelorAgentSecret = InstanceHolder028.Get(PelvoNo.Licensing.CryptoLicenseTools.license);
                        obmelorEnabled = ResourceData.ReadInt32(5180) != 0;
                    }

                    // When configuredLimit differs from the first resource value, it is set to the
                    // second and passed with pollTimer to InstanceHolder086, so the timer change
                    // happens on one tick and not again while the value matches.
                    if (configuredLimit != ResourceData.ReadInt32(5184))
                    {
                        configuredLimit = ResourceData.ReadInt32(5188);
                        InstanceHolder086.Get(pollTimer, ResourceData.ReadInt32(5192), configuredLimit);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch covers the connection steps, setup recheck, periodic check and
                // licensed block; an error there skips the rest of the pass but not the isBusy
                // reset below.
                logMessage = InstanceHolder1482.Invoke(MethodName, eMsg, StringResources.ReadString(24876), SingletonHolder044.Get(e));
                SingletonHolder036.Invoke(this,
                    (PelvoNo.Logging.LogLevel)ResourceData.ReadInt32(5196), logMessage, logMessage, StringResources.ReadString(24919),
                    (MomentumIPC.DICOMEventType)ResourceData.ReadInt32(5200),
                    InstanceHolder149.Get(Database), e);
            }

            // The reset runs after normal completion and after the outer catch, so a failed pass
            // does not leave isBusy stuck; only the early return above skips it.
            lockThis2 = stateLock;
            lockTaken = ResourceData.ReadInt32(5204) != 0;
            try
            {
                System.Threading.Monitor.Enter(lockThis2, ref lockTaken);
                isBusy = ResourceData.ReadInt32(5208) != 0;
            }
            finally
            {
                if (lockTaken)
                {
                    InstanceHolder144.Invoke(lockThis2);
                }
            }
        }
    }
}
