/*
 * Scans an array of (filename, bool, int) tuples on a separate thread and reports through three
 * events: OnStart once, OnAdd per entry and OnEnd once. AddFileList calls ScanStateSetter, creates
 * a thread over ScanFiles and passes it the array. ScanFiles resets currentIndex, lets AddFiles
 * walk the array, raises OnEnd and then calls ScanStateSetter again. AddFiles consults
 * SingletonHolder1323 before the loop and between entries, and stops when it returns true.
 * CancelScanning guards its flag with the static syncRoot, so another thread can change it while a
 * scan runs.
 */
using Singletons;
using System;
using System.Threading;
using System.Windows.Forms;

namespace MomentumViewer
{
    /// <summary>
    /// Data passed to the controller's events. The constructors differ only in how many fields they
    /// set, and any field a constructor skips keeps its default (IsCine false, CineDuration 0).
    /// </summary>
    public class ThumbnailControllerEventArgs : EventArgs
    {
        /// <summary>
        /// Index is taken from an embedded constant here rather than from the caller.
        /// </summary>
        public ThumbnailControllerEventArgs(string imageFilename)
        {
            this.ImageFilename = imageFilename;
            Index = EmbeddedData.ReadInt(29384);
        }

        public ThumbnailControllerEventArgs(string imageFilename, int iIndex)
        {
            this.ImageFilename = imageFilename;
            this.Index = iIndex;
        }

        public ThumbnailControllerEventArgs(string imageFilename, int iIndex, bool bIsCine)
        {
            this.ImageFilename = imageFilename;
            this.Index = iIndex;
            this.IsCine = bIsCine;
        }

        /// <summary>
        /// Only constructor that sets CineDuration.
        /// </summary>
        public ThumbnailControllerEventArgs(string imageFilename, int iIndex, bool bIsCine, int iCineDuration)
        {
            this.ImageFilename = imageFilename;
            this.Index = iIndex;
            this.IsCine = bIsCine;
            CineDuration = iCineDuration;
        }

        public string ImageFilename;

        public int Index;

        public bool IsCine;

        public int CineDuration;
    }

    public class ThumbnailController
    {
        /// <summary>
        /// Backing flag for CancelScanning. It is read and written only inside the syncRoot lock in
        /// that property.
        /// </summary>
        private bool cancelScanning;

        /// <summary>
        /// Running position handed to each OnAdd event. ScanFiles resets it before every scan, and
        /// AddFiles advances it by an embedded step for each entry it passes.
        /// </summary>
        private int currentIndex;

        private ThumbnailControllerEventHandler onStart;

        private ThumbnailControllerEventHandler onAdd;

        private ThumbnailControllerEventHandler onEnd;

        /// <summary>
        /// Static, so every ThumbnailController instance shares this one lock object for its
        /// CancelScanning access.
        /// </summary>
        private static readonly object syncRoot = SingletonHolder0133.Invoke();

        public ThumbnailController()
        {
        }

        /// <summary>
        /// True while a scan of a file list runs.
        /// </summary>
        public bool IsScanning { get; set; }

        /// <summary>
        /// Both accessors use the same pattern. lockTaken starts from an embedded value and is
        /// passed by ref to Holder079, and the finally releases through SingletonHolder075 only
        /// when lockTaken is true.
        /// </summary>
        public bool CancelScanning
        {
            get
            {
                var lockTarget = syncRoot;
                var lockTaken = EmbeddedData.ReadInt(29388) != 0;
                try
                {
                    Holder079.Invoke(lockTarget, ref lockTaken);
                    return cancelScanning;
                }
                finally
                {
                    if (lockTaken)
                        SingletonHolder075.Invoke(lockTarget);
                }
            }
            set
            {
                var lockTarget = syncRoot;
                var lockTaken = EmbeddedData.ReadInt(29392) != 0;
                try
                {
                    Holder079.Invoke(lockTarget, ref lockTaken);
                    cancelScanning = value;
                }
                finally
                {
                    if (lockTaken)
                        SingletonHolder075.Invoke(lockTarget);
                }
            }
        }

        /// <summary>
        /// Each accessor reads the current delegate, builds a new one with DefaultHolder140 (add)
        /// or SingletonHolder145 (remove), and publishes it with Interlocked.CompareExchange. If
        /// another thread changed onStart in between, the exchange returns that newer value and the
        /// loop retries on it, so a concurrent subscription is not lost.
        /// </summary>
        public event ThumbnailControllerEventHandler OnStart
        {
            add
            {
                var onStartCurrent = onStart;
                ThumbnailControllerEventHandler onStartCopy;
                do
                {
                    onStartCopy = onStartCurrent;
                    var onStartFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(DefaultHolder140.Invoke(onStartCopy, value));
                    onStartCurrent = System.Threading.Interlocked.CompareExchange(ref onStart, onStartFinal, onStartCopy);
                }
                while ((object)onStartCurrent != onStartCopy);

            }
            remove
            {
                var onStartCurrent = onStart;
                ThumbnailControllerEventHandler onStartCopy;
                do
                {
                    onStartCopy = onStartCurrent;
                    var onStartFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(SingletonHolder145.Invoke(onStartCopy, value));
                    onStartCurrent = System.Threading.Interlocked.CompareExchange(ref onStart, onStartFinal, onStartCopy);
                }
                while ((object)onStartCurrent != onStartCopy);
            }
        }

        /// <summary>
        /// Same compare-exchange retry loop as OnStart, applied to the onAdd field.
        /// </summary>
        public event ThumbnailControllerEventHandler OnAdd
        {
            add
            {
                var onAddCurrent = onAdd;
                ThumbnailControllerEventHandler onAddCopy;
                do
                {
                    onAddCopy = onAddCurrent;
                    var onAddFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(DefaultHolder140.Invoke(onAddCopy, value));
                    onAddCurrent = System.Threading.Interlocked.CompareExchange(ref onAdd, onAddFinal, onAddCopy);
                }
                while ((object)onAddCurrent != onAddCopy);

            }
            remove
            {
                var onAddCurrent = onAdd;
                ThumbnailControllerEventHandler onAddCopy;
                do
                {
                    onAddCopy = onAddCurrent;
                    var onAddFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(SingletonHolder145.Invoke(onAddCopy, value));
                    onAddCurrent = System.Threading.Interlocked.CompareExchange(ref onAdd, onAddFinal, onAddCopy);
                }
                while ((object)onAddCurrent != onAddCopy);
            }
        }

        /// <summary>
        /// Same compare-exchange retry loop as OnStart, applied to the onEnd field.
        /// </summary>
        public event ThumbnailControllerEventHandler OnEnd
        {
            add
            {
                var onEndCurrent = onEnd;
                ThumbnailControllerEventHandler onEndCopy;
                do
                {
                    onEndCopy = onEndCurrent;
                    var onEndFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(DefaultHolder140.Invoke(onEndCopy, value));
                    onEndCurrent = System.Threading.Interlocked.CompareExchange(ref onEnd, onEndFinal, onEndCopy);
                }
                while ((object)onEndCurrent != onEndCopy);

            }
            remove
            {
                var onEndCurrent = onEnd;
                ThumbnailControllerEventHandler onEndCopy;
                do
                {
                    onEndCopy = onEndCurrent;
                    var onEndFinal = ThumbnailControllerEventHandlerCast.ToThumbnailControllerEventHandler(SingletonHolder145.Invoke(onEndCopy, value));
                    onEndCurrent = System.Threading.Interlocked.CompareExchange(ref onEnd, onEndFinal, onEndCopy);
                }
                while ((object)onEndCurrent != onEndCopy);
            }
        }

        /// <summary>
        /// The ScanStateSetter call runs before the worker thread exists. The array is handed to
        /// the thread as state, so ScanFiles receives it as an object.
        /// </summary>
        public void AddFileList(Tuple<string, bool, int>[] files)
        {
            ScanStateSetter.Invoke(this, EmbeddedData.ReadInt(29396) != 0);
            var thread = SingletonHolder0122.Invoke(new ParameterizedThreadStart(ScanFiles));
            InstanceHolder089.Apply(thread, EmbeddedData.ReadInt(29400) != 0);
            Holder022.Apply(thread, files);
        }

        /// <summary>
        /// Thread entry point, which casts the object state back to the tuple array. Each handler
        /// field is copied to a local before the null check, so an unsubscribe on another thread
        /// between the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void ScanFiles(object state)
        {
            var files = StringBoolIntTupleArrayCast.ToStringBoolIntTupleArray(state);
            var onStartHandler = onStart;
            if (onStartHandler != null)
                SingletonHolder0372.Apply(onStartHandler, this, SingletonHolder0802.Invoke(StringHolder.Text));
            // Reset before AddFiles, so Index values start over for each scan instead of
            // continuing from the previous list.
            currentIndex = EmbeddedData.ReadInt(29404);
            AddFiles(files);
            var onEndHandler = onEnd;
            if (onEndHandler != null)
                SingletonHolder0372.Apply(onEndHandler, this, SingletonHolder0802.Invoke(StringHolder.Text));
            // Runs after OnEnd, so OnEnd handlers run before the scan state is set back.
            ScanStateSetter.Invoke(this, EmbeddedData.ReadInt(29408) != 0);
        }

        /// <summary>
        /// Returns without touching the array when SingletonHolder1323 is already true for this
        /// controller. It checks again before each entry, so a stop takes effect between entries
        /// and never interrupts an OnAdd handler that is already running.
        /// </summary>
        private void AddFiles(Tuple<string, bool, int>[] files)
        {
            if (SingletonHolder1323.Invoke(this))
                return;
            var array = files;
            var num = EmbeddedData.ReadInt(29412);
            while (num < TupleArrayLength.GetTupleArrayLength(array))
            {
                var tuple = array[num];
                if (SingletonHolder1323.Invoke(this))
                    break;
                var onAddHandler = onAdd;
                if (onAddHandler != null)
                {
                    // The args are built from the tuple's filename, the running currentIndex, and
                    // two more values read from the tuple by Holder0623 and SingletonHolder1004.
                    SingletonHolder0372.Apply(onAddHandler, this, ThumbnailArgsFactory.Invoke(FilenameAccessor.Apply(tuple), currentIndex, Holder0623.Apply(tuple), SingletonHolder1004.Apply(tuple)));
                }
                // Both counters advance even when no OnAdd handler is attached. A handler that
                // subscribes mid-scan therefore still gets Index values that count every earlier
                // entry.
                currentIndex += EmbeddedData.ReadInt(29416);
                num += EmbeddedData.ReadInt(29420);
            }
        }
    }
}
