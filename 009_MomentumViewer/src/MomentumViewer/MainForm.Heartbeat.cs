/*
 * Handles timer ticks and events from two IPC service connections for the main form, turning
 * license-check results, exceptions and service events into log entries and UI state changes. The
 * two license-status handlers log one line and then either queue background work or flush log
 * buffers, skipping UI work while isDisposing is set. Incoming DICOM and service events are only
 * cached while isConnected2 is set, and the status text refreshes at most once per configured
 * interval. Otherwise service events flow into ProcessServiceEvent, which updates isDirty and
 * secondary state and buffers each message. With replay set, that method writes momentumState
 * instead of calling the UI setters.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.Threading;

using System.Data.Entity;

using PelvoNo;
using PelvoNo.Logging;
using PelvoNo.Database;

using MomentumIPC;

using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Each tick decides from an embedded setting whether the heartbeat timer keeps running,
        /// then reapplies preferences unless the form is being disposed.
        /// </summary>
        private void OnHeartbeatTick( object sender, EventArgs e )
        {
            heartbeatTimer.Enabled = EmbeddedData.ReadInt( 14968 ) != 0;
            if ( !isDisposing )
                ApplyPreferences( EmbeddedData.ReadInt( 14972 ) != 0 );
        }

        /// <summary>
        /// Logs the license outcome as one line; for example (true, "ok") gives
        /// "StartupSvcRasxCheckComplete : success, reason: ok". dicomStarted then follows the
        /// result.
        /// </summary>
        private void OnLicenseStatusChanged2( object sender, Tuple<bool,string> e )
        {
            string text = "StartupSvcRasxCheckComplete :";
            if ( e.Item1 == true )
                text += ( " success");
            else
                text += ( " failed");
            text += ( ", reason: " );
            text += ( e.Item2 );
            log.Info( text );

            if ( e.Item1 == true )
            {
                if ( !dicomStarted )
                    dicomStarted = true;
                if ( !isDisposing )
                {
                    // The work is queued to the thread pool so this handler returns without
                    // waiting for it.
                    ThreadPool.QueueUserWorkItem( OnLogInfoClicked );
                    SetBlinkState( EmbeddedData.ReadInt( 14980 ) != 0 );
                }
            }
            else
            {
                dicomStarted = false;
                if ( !isDisposing )
                {
                    // On failure the log buffers are flushed with a type read from embedded data,
                    // and the menu is refreshed.
                    FlushLogBuffers( ( SvcLogType )EmbeddedData.ReadInt( 14988 ) );
                    SetBlinkState( EmbeddedData.ReadInt( 14992 ) != 0 );
                    UpdateMenuState();
                }
            }
        }

        private void OnServiceEventException(object sender, IPCEventExceptionArgs e)
        {
            // Exceptions that arrive during disposal are dropped without logging.
            if (!isDisposing) {
                // Puts the exception type name, the supplied msg and the exception message on
                // separate lines. The exception object is also passed to the logger.
                string text = "ManualRas1ReqTimeout\n\rException details: " + e.ex.GetType().Name + Environment.NewLine + e.msg + Environment.NewLine + e.ex.Message;
                log.Error(text, e.ex);
            }
        }

        private void OnDicomEventReceived( object sender, IPCEventReceivedArgs<DICOMServiceIPCEvent<IPCCommandResponse>> e )
        {
            // While isConnected2 is set, events are cached and not processed. The status text
            // refreshes only when the cache is below an embedded count and the interval from
            // InstanceHolder011 has passed since lastCommandTime.
            if ( isConnected2 )
            {
                dicomEvents.Add( e.Message );
                if ( dicomEvents.Count < EmbeddedData.ReadInt( 15024 ) )
                {
                    if ( DateTime.Now - lastCommandTime > InstanceHolder011.Invoke( EmbeddedData.ReadDouble( 15028 ) ) )
                    {
                        UpdateStatusText();
                        // lastCommandTime is shared with OnServiceEventReceived, so a refresh from
                        // either handler delays the next refresh from the other.
                        lastCommandTime = DateTime.Now;
                    }
                }
                return;
            }

            ProcessDicomEvent( e.Message, EmbeddedData.ReadInt( 15036 ) != 0 );
        }

        private void SetCineEnabled( bool enabled )
        {
            // Calls from other threads are marshalled to the UI thread and rerun there, so
            // cineActive and the menu item are only changed on that thread.
            if ( InvokeRequired )
            {
                Invoke( new SetCineEnabledDelegate( SetCineEnabled ), new object[] { enabled } );
                return;
            }

            // The event log entry is written only when the state changes, but the menu item is set
            // on every call.
            if ( enabled != cineActive )
            {
                cineActive = enabled;
                EventLogWriter.Invoke( StringTable.ReadString( 26838 ), StringTable.ReadString( 40696 ), StringTable.ReadString( 40781 ), enabled );
            }
            cineMenuItem.Enabled = enabled;
        }

        /// <summary>
        /// Works like OnLicenseStatusChanged2, but drives isAutoPlaying and the secondary state
        /// instead of dicomStarted and the blink state.
        /// </summary>
        private void OnViewerLicenseStatusChanged(object sender, Tuple<bool, string> e)
        {
            string text = "SvcRasTP50PatCheckCompleteEvent:";
            if (e.Item1 == true)
                text += (" success");
            else
                text += (" failed");
            text += (", reason: ");
            text += (e.Item2);
            log.Info(text);

            if (e.Item1 == true)
            {
                if (!isAutoPlaying)
                    isAutoPlaying = true;
                if (!isDisposing)
                {
                    ThreadPool.QueueUserWorkItem(OnLogWarningClicked);
                    SetSecondaryState(EmbeddedData.ReadInt(15148) != 0);
                }
            }
            else
            {
                isAutoPlaying = false;
                if (!isDisposing)
                {
                    FlushLogBuffers((SvcLogType)EmbeddedData.ReadInt(15156));
                    SetSecondaryState(EmbeddedData.ReadInt(15160) != 0);
                    UpdateMenuState();
                }
            }
        }

        private void OnViewerEventException(object sender, IPCEventExceptionArgs e)
        {
            if (!isDisposing)
            {
                string text = "ManualTP50PatReqTimeout\n\rException details: " + e.ex.GetType().Name + Environment.NewLine + e.msg + Environment.NewLine + e.ex.Message;
                log.Error(text, e.ex);
            }
        }

        /// <summary>
        /// Works like OnDicomEventReceived, using momentumEventCache and the same lastCommandTime
        /// throttle.
        /// </summary>
        private void OnServiceEventReceived( object sender, IPCEventReceivedArgs<MomentumServiceIPCEvent<IPCCommandResponse>> e )
        {
            if ( isConnected2 )
            {
                momentumEventCache.Add( e.Message );
                if ( momentumEventCache.Count < EmbeddedData.ReadInt( 15192 ) )
                {
                    if ( DateTime.Now - lastCommandTime > InstanceHolder011.Invoke( EmbeddedData.ReadDouble( 15196 ) ) )
                    {
                        UpdateStatusText();
                        lastCommandTime = DateTime.Now;
                    }
                }
                return;
            }

            ProcessServiceEvent( e.Message, EmbeddedData.ReadInt( 15204 ) != 0 );
        }

        /// <summary>
        /// replay defaults to false. When it is true, UI setters are replaced by momentumState
        /// assignments and the final status rebuild is skipped.
        /// </summary>
        private void ProcessServiceEvent( MomentumServiceIPCEvent<IPCCommandResponse> message, bool replay = false )
        {
            // On a live call, this service event type only flushes log buffers and returns, so the
            // message is never buffered.
            if ( ( int )message.ServiceEventType == EmbeddedData.ReadInt( 15208 ) && !replay )
            {
                FlushLogBuffers( ( SvcLogType )EmbeddedData.ReadInt( 15212 ) );
                return;
            }

            // Two event types set isDirty from embedded values. On a live call, any other type
            // starts the secondary sequence unless licenseTimer is already running.
            if ( ( int )message.EventType == EmbeddedData.ReadInt( 15216 ) )
            {
                isDirty = EmbeddedData.ReadInt( 15220 ) != 0;
                if ( !isDisposing )
                {
                    if ( replay )
                        momentumState = ( LicenseLevel )EmbeddedData.ReadInt( 15224 );
                    else
                        SetSecondaryState( EmbeddedData.ReadInt( 15228 ) != 0 );
                }
            }
            else if ( ( int )message.EventType == EmbeddedData.ReadInt( 15232 ) )
            {
                isDirty = EmbeddedData.ReadInt( 15236 ) != 0;
                if ( !isDisposing )
                {
                    if ( replay )
                        momentumState = ( LicenseLevel )EmbeddedData.ReadInt( 15240 );
                    else
                        SetSecondaryState( EmbeddedData.ReadInt( 15244 ) != 0 );
                }
            }
            else if ( !replay )
            {
                if ( !licenseTimer.Enabled )
                    StartSecondarySequence();
            }

            // Every message that gets past the early return is buffered, whatever its type.
            momentumEventBuffer.Add( message );

            // Two service event types also go to the back buffer. For one of them, lastServiceTime
            // is taken from the event's own timestamp.
            if ( ( int )message.ServiceEventType == EmbeddedData.ReadInt( 15248 ) || ( int )message.ServiceEventType == EmbeddedData.ReadInt( 15252 ) )
            {
                if ( ( int )message.ServiceEventType == EmbeddedData.ReadInt( 15256 ) )
                {
                    lastServiceTime = message.EventTime;
                    if ( replay )
                        momentumState = ( LicenseLevel )EmbeddedData.ReadInt( 15260 );
                    else
                    {
                        SetSecondaryState( EmbeddedData.ReadInt( 15264 ) != 0 );
                        UpdateMenuState();
                    }
                }
                momentumEventBackBuffer.Add( message );
            }
            else if ( !isDirty )
            {
                // When isDirty is false and more time has passed since lastServiceTime than the
                // interval from Holder0432, the state is set from an embedded value.
                if ( DateTime.Now - lastServiceTime > Holder0432.Invoke( EmbeddedData.ReadDouble( 15268 ) ) )
                {
                    if ( replay )
                        momentumState = ( LicenseLevel )EmbeddedData.ReadInt( 15276 );
                    else
                        SetSecondaryState( EmbeddedData.ReadInt( 15280 ) != 0 );
                }
                // Main panels are shown only on a live call, when all three use flags and
                // archiveReady hold and the SentinelHolder055 check returns false.
                if ( !replay && FirstUseGreen && SecondUseGreen && ThirdUseGreen && archiveReady )
                {
                    if ( !SentinelHolder055.Invoke( SingletonHolder1342.Invoke() ) )
                        ShowMainPanels();
                }
            }

            // A series response is handled only when the message carries a command response and
            // m_CineLicensed is set. The progress panel is hidden first.
            if ( ( int )message.ServiceEventType == EmbeddedData.ReadInt( 15284 ) && message.CommandResponse != null )
            {
                IPCCommandResponse response = message.CommandResponse;
                if ( response != null && m_CineLicensed )
                {
                    HideProgressPanel();
                    ProcessSeriesResponse( response );
                }
            }

            if ( !replay )
                RebuildStatusText();
        }

        private void ProcessSeriesResponse( IPCCommandResponse response )
        {
            // Marshals to the UI thread, because the view reset and the error dialog must run
            // there.
            if ( InvokeRequired )
            {
                Invoke( new IpcResponseHandler( ProcessSeriesResponse ), new object[] { response } );
                return;
            }

            ResetViews();
            // hasFiles starts from an embedded value. If it is false, it becomes true when the
            // processed series returned any files, and only then is Holder1023 called with the
            // series number and archive.
            bool hasFiles = EmbeddedData.ReadInt( 15296 ) != 0;
            ProcessDICOMSeriesRet ret = ProcessDicomSeriesSync( response.SerNum, ( ImageProcessMode )EmbeddedData.ReadInt( 15300 ), string.Empty, TempFileNamer.Invoke() );
            printCopies = ret.StudyPath;
            if ( !hasFiles )
                hasFiles = ret.FileList.Any();
            if ( hasFiles )
                Holder1023.Invoke( database, response.SerNum, response.ViewingArchive );
            // The error is shown after processing, so a failed response can still have recorded
            // files.
            if ( !response.Success )
                ShowErrorMessage( response.ErrorMsg, response.ErrorException );
        }
    }
}
