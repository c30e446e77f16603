/*
 * Prepares the form's list views when the form loads. For dicomList, backgroundLogList, hl7List
 * and databaseLogList it creates companion objects only when they are still null, attaches one of
 * them according to autoHideCheckBox, applies sort, view, column and image settings, and hands a
 * WaitCallback for one OnLog handler to SingletonHolder020. Most settings are integers read from
 * Singletons.EmbeddedData at fixed offsets, then cast to SortOrder or View or compared with zero
 * to get a bool. m_WorklistLicensed chooses the layout: without it hl7List is skipped and four
 * control values are saved into fields, and with it those saved values are written back and
 * hl7List is set up.
 */
using System.Threading;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Can run more than once, including by calling itself again below, so every object
        /// creation is guarded by a null check and later runs reuse what earlier runs built.
        /// </summary>
        private void OnFormLoad() {
            // When this check on the form is true, OnFormLoad is wrapped in a
            // MainForm.ActionHandler and passed to InvokeDispatcher, and this call returns at
            // once. The body below runs only on a call where the check is false.
            if (Singletons.SharedInstanceHolder120.Call(this)) {
                object k = Singletons.InvokeDispatcher.Call(this, new MainForm.ActionHandler(OnFormLoad));
                return;
            }

            // Both labels are given an empty string before any list work starts.
            Singletons.Holder0382.Invoke(helpLinkLabel, string.Empty);
            Singletons.Holder0382.Invoke(statusLabel, string.Empty);
            // Three objects are built for dicomList from the list, the form and an embedded
            // integer. Each is then passed to SingletonHolder157 together with the result of
            // SharedInstanceHolder131 and a SortOrder.
            if (dicomEventBuffer == null) {
                dicomEventBuffer = Singletons.Holder031.Call(dicomList, this, Singletons.EmbeddedData.ReadInt(15708));
                Singletons.SingletonHolder157.Invoke(dicomEventBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15712));
            }

            if (dicomEventBackBuffer == null) {
                dicomEventBackBuffer = Singletons.Holder031.Call(dicomList, this, Singletons.EmbeddedData.ReadInt(15716));
                Singletons.SingletonHolder157.Invoke(dicomEventBackBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15720));
            }

            if (dicomEvents == null) {
                dicomEvents = Singletons.Holder031.Call(dicomList, this, Singletons.EmbeddedData.ReadInt(15724));
                Singletons.SingletonHolder157.Invoke(dicomEvents, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15728));
            }

            // SingletonHolder1253 is called on the same list again after the column and view
            // settings, with a SortOrder from a different offset. The first call and the second
            // can carry different orders.
            Singletons.SingletonHolder1253.Invoke(dicomList, (SortOrder)Singletons.EmbeddedData.ReadInt(15732));
            Singletons.SingletonHolder022.Invoke(dicomList, (SortOrder)Singletons.EmbeddedData.ReadInt(15736));
            // A true result for autoHideCheckBox attaches dicomEventBuffer, and a false result
            // attaches dicomEventBackBuffer. dicomEvents is created above but is not attached in
            // this method.
            if (Singletons.InstanceHolder024.Invoke(autoHideCheckBox)) {
                Singletons.SingletonHolder139.Invoke(dicomList, dicomEventBuffer);
            } else {
                Singletons.SingletonHolder139.Invoke(dicomList, dicomEventBackBuffer);
            }

            Singletons.Holder077.Invoke(dicomList, Singletons.EmbeddedData.ReadInt(15740));
            // ConfigureColumns runs after the buffer is attached and before the View and image
            // settings. Every list in this method follows this same order.
            ConfigureColumns(dicomList);
            Singletons.SingletonHolder0202.Invoke(dicomList, Singletons.EmbeddedData.ReadInt(15744) != 0);
            Singletons.SentinelHolder028.Invoke(dicomList, (View)Singletons.EmbeddedData.ReadInt(15748));
            Singletons.SingletonHolder1253.Invoke(dicomList, (SortOrder)Singletons.EmbeddedData.ReadInt(15752));
            // thumbnailImages is passed to two different calls, so the same image collection is
            // shared by all four lists.
            Singletons.Holder154.Invoke(dicomList, thumbnailImages);
            Singletons.SentinelHolder080.Invoke(dicomList, thumbnailImages);
            // Each list is followed by a WaitCallback for a different handler: Debug here, then
            // Trace, Fatal and All.
            bool r = Singletons.SingletonHolder020.Call(new WaitCallback(OnLogDebugClicked));
            // These objects are made by DefaultHolder022 rather than Holder031. Apart from that,
            // they follow the same steps as the dicomList set.
            if (momentumEventBuffer == null) {
                momentumEventBuffer = Singletons.DefaultHolder022.Call(backgroundLogList, this, Singletons.EmbeddedData.ReadInt(15756));
                Singletons.SingletonHolder157.Invoke(momentumEventBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15760));
            }

            if (momentumEventBackBuffer == null) {
                momentumEventBackBuffer = Singletons.DefaultHolder022.Call(backgroundLogList, this, Singletons.EmbeddedData.ReadInt(15764));
                Singletons.SingletonHolder157.Invoke(momentumEventBackBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15768));
            }

            // Unlike the two buffers above, the cache is created with dicomList rather than
            // backgroundLogList. hl7EventCache below is also created with dicomList.
            if (momentumEventCache == null) {
                momentumEventCache = Singletons.DefaultHolder022.Call(dicomList, this, Singletons.EmbeddedData.ReadInt(15772));
                Singletons.SingletonHolder157.Invoke(momentumEventCache, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15776));
            }

            Singletons.SingletonHolder1253.Invoke(backgroundLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15780));
            Singletons.SingletonHolder022.Invoke(backgroundLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15784));
            if (Singletons.InstanceHolder024.Invoke(autoHideCheckBox)) {
                Singletons.SingletonHolder139.Invoke(backgroundLogList, momentumEventBuffer);
            } else {
                Singletons.SingletonHolder139.Invoke(backgroundLogList, momentumEventBackBuffer);
            }

            Singletons.Holder077.Invoke(backgroundLogList, Singletons.EmbeddedData.ReadInt(15788));
            ConfigureColumns(backgroundLogList);
            Singletons.SingletonHolder0202.Invoke(backgroundLogList, Singletons.EmbeddedData.ReadInt(15792) != 0);
            Singletons.SentinelHolder028.Invoke(backgroundLogList, (View)Singletons.EmbeddedData.ReadInt(15796));
            Singletons.SingletonHolder1253.Invoke(backgroundLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15800));
            Singletons.Holder154.Invoke(backgroundLogList, thumbnailImages);
            Singletons.SentinelHolder080.Invoke(backgroundLogList, thumbnailImages);
            bool ad = Singletons.SingletonHolder020.Call(new WaitCallback(OnLogTraceClicked));
            // Without the license flag, two controls get embedded bool settings. The current
            // values of four controls are copied into retryCount, reconnectAttempts,
            // timeoutSeconds and pollIntervalMs, and then those controls get new values taken from
            // their neighbours. The hl7List setup is skipped entirely.
            if (!m_WorklistLicensed) {
                Singletons.Holder0762.Invoke(gridLayoutRadio, Singletons.EmbeddedData.ReadInt(15804) != 0);
                Singletons.Holder0762.Invoke(ThirdPanel, Singletons.EmbeddedData.ReadInt(15808) != 0);
                // These four fields are assigned only in this branch within this method. The
                // licensed branch reads them back to restore the controls.
                retryCount = Singletons.SentinelDefaultHolder067.Invoke(radioAllViews);
                reconnectAttempts = Singletons.SentinelDefaultHolder067.Invoke(mainPanel);
                timeoutSeconds = Singletons.SentinelDefaultHolder067.Invoke(autoHideCheckBox);
                pollIntervalMs = Singletons.SentinelDefaultHolder067.Invoke(helpLinkLabel);
                Singletons.SharedInstanceHolder14.Invoke(radioAllViews, Singletons.SentinelDefaultHolder067.Invoke(gridLayoutRadio));
                // ao holds the same reference as mainPanel, so the two calls below both target one
                // object with the same value e.
                BlendPanel ao = mainPanel;
                int e;
                Singletons.SharedInstanceHolder14.Invoke(mainPanel, e = Singletons.SentinelDefaultHolder067.Invoke(ThirdPanel));
                Singletons.SharedInstanceHolder14.Invoke(ao, e);
                // The value is the sum of two readings from mainPanel plus an embedded offset. For
                // example, readings of 10 and 200 give 210 plus that offset. helpLinkLabel on the
                // next line gets the same sum with its own offset.
                Singletons.SharedInstanceHolder14.Invoke(autoHideCheckBox, Singletons.SentinelDefaultHolder067.Invoke(mainPanel) + Singletons.InstanceHolder104.Invoke(mainPanel) + Singletons.EmbeddedData.ReadInt(15812));
                Singletons.SharedInstanceHolder14.Invoke(helpLinkLabel, Singletons.SentinelDefaultHolder067.Invoke(mainPanel) + Singletons.InstanceHolder104.Invoke(mainPanel) + Singletons.EmbeddedData.ReadInt(15816));
            } else {
                // The restore happens only when all four saved fields differ from their embedded
                // values. If even one field matches, the controls keep their current values.
                if (retryCount != Singletons.EmbeddedData.ReadInt(15820) && reconnectAttempts != Singletons.EmbeddedData.ReadInt(15824) && timeoutSeconds != Singletons.EmbeddedData.ReadInt(15828) && pollIntervalMs != Singletons.EmbeddedData.ReadInt(15832)) {
                    Singletons.Holder0762.Invoke(gridLayoutRadio, Singletons.EmbeddedData.ReadInt(15836) != 0);
                    Singletons.Holder0762.Invoke(ThirdPanel, Singletons.EmbeddedData.ReadInt(15840) != 0);
                    // Writes back the values saved by an earlier unlicensed run. In the unlicensed
                    // branch these writes went the other way.
                    Singletons.SharedInstanceHolder14.Invoke(radioAllViews, retryCount);
                    Singletons.SharedInstanceHolder14.Invoke(mainPanel, reconnectAttempts);
                    Singletons.SharedInstanceHolder14.Invoke(autoHideCheckBox, timeoutSeconds);
                    Singletons.SharedInstanceHolder14.Invoke(helpLinkLabel, pollIntervalMs);
                }

                // hl7List is built only under the license flag, using SharedInstanceHolder27 as
                // the factory and the same sequence of steps as the other lists.
                if (eventBuffer == null) {
                    eventBuffer = Singletons.SharedInstanceHolder27.Call(hl7List, this, Singletons.EmbeddedData.ReadInt(15844));
                    Singletons.SingletonHolder157.Invoke(eventBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15848));
                }

                if (hl7EventBackBuffer == null) {
                    hl7EventBackBuffer = Singletons.SharedInstanceHolder27.Call(hl7List, this, Singletons.EmbeddedData.ReadInt(15852));
                    Singletons.SingletonHolder157.Invoke(hl7EventBackBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15856));
                }

                if (hl7EventCache == null) {
                    hl7EventCache = Singletons.SharedInstanceHolder27.Call(dicomList, this, Singletons.EmbeddedData.ReadInt(15860));
                    Singletons.SingletonHolder157.Invoke(hl7EventCache, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15864));
                }

                Singletons.SingletonHolder1253.Invoke(hl7List, (SortOrder)Singletons.EmbeddedData.ReadInt(15868));
                Singletons.SingletonHolder022.Invoke(hl7List, (SortOrder)Singletons.EmbeddedData.ReadInt(15872));
                if (Singletons.InstanceHolder024.Invoke(autoHideCheckBox)) {
                    // eventBuffer plays the part that dicomEventBuffer plays for dicomList.
                    Singletons.SingletonHolder139.Invoke(hl7List, eventBuffer);
                } else {
                    Singletons.SingletonHolder139.Invoke(hl7List, hl7EventBackBuffer);
                }

                Singletons.Holder077.Invoke(hl7List, Singletons.EmbeddedData.ReadInt(15876));
                ConfigureColumns(hl7List);
                Singletons.SingletonHolder0202.Invoke(hl7List, Singletons.EmbeddedData.ReadInt(15880) != 0);
                Singletons.SentinelHolder028.Invoke(hl7List, (View)Singletons.EmbeddedData.ReadInt(15884));
                Singletons.SingletonHolder1253.Invoke(hl7List, (SortOrder)Singletons.EmbeddedData.ReadInt(15888));
                Singletons.Holder154.Invoke(hl7List, thumbnailImages);
                Singletons.SentinelHolder080.Invoke(hl7List, thumbnailImages);
                bool bd = Singletons.SingletonHolder020.Call(new WaitCallback(OnLogFatalClicked));
            }

            // The database log list gets two objects, not three, made by ItemColumnFactory. It is
            // set up whatever the license flag's value.
            if (databaseLogBuffer == null) {
                databaseLogBuffer = Singletons.ItemColumnFactory.Call(databaseLogList, this, Singletons.EmbeddedData.ReadInt(15892));
                Singletons.SingletonHolder157.Invoke(databaseLogBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15896));
            }

            if (databaseLogBackBuffer == null) {
                databaseLogBackBuffer = Singletons.ItemColumnFactory.Call(databaseLogList, this, Singletons.EmbeddedData.ReadInt(15900));
                Singletons.SingletonHolder157.Invoke(databaseLogBackBuffer, Singletons.SharedInstanceHolder131.Call(), (SortOrder)Singletons.EmbeddedData.ReadInt(15904));
            }

            Singletons.SingletonHolder1253.Invoke(databaseLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15908));
            Singletons.SingletonHolder022.Invoke(databaseLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15912));
            // The same checkbox result decides the attached object for all four lists, so they all
            // switch together.
            if (Singletons.InstanceHolder024.Invoke(autoHideCheckBox)) {
                Singletons.SingletonHolder139.Invoke(databaseLogList, databaseLogBuffer);
            } else {
                Singletons.SingletonHolder139.Invoke(databaseLogList, databaseLogBackBuffer);
            }

            Singletons.Holder077.Invoke(databaseLogList, Singletons.EmbeddedData.ReadInt(15916));
            ConfigureColumns(databaseLogList);
            Singletons.SingletonHolder0202.Invoke(databaseLogList, Singletons.EmbeddedData.ReadInt(15920) != 0);
            Singletons.SentinelHolder028.Invoke(databaseLogList, (View)Singletons.EmbeddedData.ReadInt(15924));
            Singletons.SingletonHolder1253.Invoke(databaseLogList, (SortOrder)Singletons.EmbeddedData.ReadInt(15928));
            Singletons.Holder154.Invoke(databaseLogList, thumbnailImages);
            Singletons.SentinelHolder080.Invoke(databaseLogList, thumbnailImages);
            bool bk = Singletons.SingletonHolder020.Call(new WaitCallback(OnLogAllClicked));
            // Runs last, after every list is configured, and passes a value read from mainPanel2
            // to UpdateLicenseLabel.
            UpdateLicenseLabel(Singletons.InstanceHolder081.Invoke(mainPanel2));
        }
    }
}
