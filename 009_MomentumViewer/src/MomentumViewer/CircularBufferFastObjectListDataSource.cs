using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BrightIdeasSoftware;
using PelvoNo.Utils;

namespace MomentumViewer
{
    // This implementation binds CircularFifo<T> to ObjectList control (or derived object) and makes
    // it behave like a BindingList.
    public class CircularBufferFastObjectListDataSource<T> : FastObjectListDataSource, IBindingList, IList, ICollection, IEnumerable
    {
        // This private implementation class doesn't allow to notify clients about changes, thus need a notification,
        // as can be seen by implementing methods.
        private CircularBuffer<T> _circularBuffer = null;
        /// <summary>
        /// Backing store for the ListChanged event; kept as a field so OnListChanged can invoke it
        /// directly and so the event accessors can add and remove handlers explicitly.
        /// </summary>
        private ListChangedEventHandler _listChangedEventHandler = null;

        private bool _raiseListChangedEvents = true;

        /// <summary>
        /// When set and InvokeRequired is true, notifications are marshalled to this object's
        /// thread, so list-view handlers can run on the UI thread even when items are added from a
        /// worker thread. When null, handlers run on the caller's thread.
        /// </summary>
        private ISynchronizeInvoke _syncObject = null;

        private bool _bIsSorted;
        private ListSortDirection _listSortDirection;
        private PropertyDescriptor _sortProperty;

        #region Constructors

        public CircularBufferFastObjectListDataSource(FastObjectListView listView, ISynchronizeInvoke invoke,
            int iBufferSize)
            : base(listView)
        {
            _raiseListChangedEvents = true;

            _syncObject = invoke;

            _circularBuffer = new CircularBuffer<T>(iBufferSize);
        }

        #endregion

        #region Methods

        public void ClearBuffer()
        {
            ((IList) this).Clear();
        }

        public int Count => ((ICollection)this).Count;

        // Common helper method for raising the ListChanged event.
        private void RaiseResetEvent(ListChangedType listChangedType, int newIndex)
        {
            if (RaiseListChangedEvents)
                OnListChanged(new ListChangedEventArgs(listChangedType, newIndex));
        }


        // The following are not defined in the ICircularBuffer<T> interface, but are typical functions that are usually
        // associated with Circular Buffers.

        public bool RaiseListChangedEvents
        {
            get { return _raiseListChangedEvents; }
            set
            {
                if (_raiseListChangedEvents != value)
                    _raiseListChangedEvents = value;
            }
        }

        #endregion

        #region Indercing

        // INDEXERS
        public T this[int index]
        {
            get { return _circularBuffer[index]; }
            set
            {
                _circularBuffer[index] = value;
                RaiseResetEvent(ListChangedType.ItemChanged, index);
            }
        }

        #endregion

        #region More methods

        // Returns the removed item..

        // The following are functions that directly exist with the Circular Buffer, and they are allowed to either use the casted
        // version of the interfaces, or the actual function itself... Notice that we are avoiding conflict by
        // incorporating code that will allow to return back the same object instead of a cast version back
        // (this way users will be able to use directly the Circular Buffer prior casting/adding as Interfaces

        public T Add(T value)
        {
            // Enqueue returns a value that is passed back to the caller; the ItemAdded index
            // assumes the new item sits last, at Count - 1.
            T oldestValue = _circularBuffer.Enqueue(value);
            RaiseResetEvent(ListChangedType.ItemAdded, _circularBuffer.Count - 1);
            return oldestValue;
        }

        // AddNew is always offered for binding complex items
        public T AddNew()
        {
            // Goes through the explicit interface method, which already enqueues the item and
            // raises ItemAdded.
            T newObject = (T) ((IBindingList) this).AddNew();
            return newObject;
        }

        public void Remove(T value)
        {
            int index = _circularBuffer.IndexOf(value);
            if (index != -1)
            {
                _circularBuffer.RemoveAt(index);
                RaiseResetEvent(ListChangedType.ItemDeleted, index);
            }
        }

        #endregion

        #region Override Methods

        public override object GetNthObject(int n)
        {
            // Out-of-range indexes return null rather than throwing, so the view can ask for rows
            // beyond the current count while the buffer is shrinking or wrapping.
            if (n > -1)
            {
                if (n < _circularBuffer.Count)
                {
                    return _circularBuffer[n];
                }
            }

            return null;
        }

        public override int GetObjectCount()
        {
            return _circularBuffer.Count;
        }

        public override int GetObjectIndex(object model)
        {
            // The cast throws InvalidCastException if the model is not a T.
            return _circularBuffer.IndexOf((T) model);
        }

        public override void PrepareCache(int from, int to)
        {
        }

        public override int SearchText(string value,
            int first, int last, OLVColumn column)
        {
            // Text search is not supported; callers of the view's type-ahead search will get this
            // exception.
            throw new NotSupportedException();
        }

        public override void Sort(OLVColumn column,
            SortOrder order)
        {
            // Any order other than Ascending, including SortOrder.None, is treated as Descending.
            // The column is ignored; only the buffer's sort direction changes.
            if (order == SortOrder.Ascending)
            {
                _listSortDirection = ListSortDirection.Ascending;
            }
            else
            {
                _listSortDirection = ListSortDirection.Descending;
            }

            ApplySort(_listSortDirection);
        }

        // Virtual List methods

        // Add the items in 'modelObjects' to the end of the list. Don't remove any existing items.
        public override void AddObjects(ICollection modelObjects)
        {
            foreach (T value in modelObjects)
            {
                // Each item raises its own ItemAdded, so adding N objects produces N
                // notifications, and each one is marshalled separately when off the UI thread.
                T oldestValue = _circularBuffer.Enqueue(value);
                RaiseResetEvent(ListChangedType.ItemAdded, _circularBuffer.Count - 1);
            }
        }

        // Insert the given model objects into the list. Do not replace any existing model.
        public override void InsertObjects(int index, ICollection modelObjects)
        {
            // An index at or beyond Count is silently ignored, so this method can never append at
            // the end; use AddObjects for that.
            if (index > -1)
            {
                if (index < _circularBuffer.Count)
                {
                    // The reverse loop is to preserve insert order
                    List<T> list;
                    // A List<T> is used as-is; any other collection is copied so it can be indexed
                    // backwards.
                    if (modelObjects is List<T>)
                        list = (List<T>) modelObjects;
                    else
                    {
                        list = new List<T>();
                        foreach (T item in modelObjects)
                            list.Add(item);
                    }

                    // Inserting from the last item to the first at the same index leaves the items
                    // in their original order. For example, [a,b] inserted at 2 first puts b at 2,
                    // then a at 2, giving a,b.
                    for (int i = list.Count; --i >= 0;)
                    {
                        _circularBuffer.Insert(index, list[i]);
                        RaiseResetEvent(ListChangedType.ItemAdded, index);
                    }
                }
            }
        }

        // Remove all of the given objects from the collection.
        public override void RemoveObjects(ICollection modelObjects)
        {
            foreach (T value in modelObjects)
            {
                // Only the first matching occurrence is removed for each value; values that are
                // not found are skipped.
                var index = _circularBuffer.IndexOf(value);
                if (index != -1)
                {
                    _circularBuffer.RemoveAt(index);

                    RaiseResetEvent(ListChangedType.ItemDeleted, index);
                }
            }
        }

        // Remove all of the objects in the collection and add the given objects
        public override void SetObjects(IEnumerable collection)
        {
            // For a Circular Buffer all we are doing is enquing the items


            _circularBuffer.Clear();

            // Enqueue drops the oldest items once the capacity is reached, so only the last
            // iBufferSize items of the collection are kept.
            foreach (T value in collection)
            {
                var oldestValue = _circularBuffer.Enqueue(value);
            }

            // A single Reset is raised after all items are loaded, instead of one event per item.
            RaiseResetEvent(ListChangedType.Reset, -1);
        }

        // Update the n'th item in the list
        public override void UpdateObject(int index, object modelObject)
        {
            if (index > -1)
            {
                if (index < _circularBuffer.Count)
                {
                    _circularBuffer[index] = (T) modelObject;
                    RaiseResetEvent(ListChangedType.ItemChanged, index);
                }
            }
        }

        #endregion

        #region IBindingList Members

        // Common helper methods that are used by interface implementing methods.

        private void ApplySort(ListSortDirection listSortDirection)
        {
            // Sorting is delegated to the buffer's SortOrder; the view is then told to reload
            // everything with a Reset.
            _circularBuffer.SortOrder = listSortDirection;
            RaiseResetEvent(ListChangedType.Reset, -1);
        }

        // Unsupported methods are indicated as are.
        // Implement IBindingList, to support notifications.
        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        bool IBindingList.AllowNew
        {
            get { return true; }
        }

        bool IBindingList.AllowRemove
        {
            get { return true; }
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return true; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return true; }
        }

        bool IBindingList.IsSorted
        {
            get { return _bIsSorted; }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { return _listSortDirection; }
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { return _sortProperty; }
        }

        /// <summary>
        /// The PropertyDescriptor is not stored or used; only the direction is applied.
        /// </summary>
        void IBindingList.ApplySort(PropertyDescriptor prop,
            ListSortDirection listSortDirection)
        {
            ApplySort(listSortDirection);
            // Set only after the reset event has fired, so handlers running during that event
            // still see the previous IsSorted value.
            _bIsSorted = true;
        }

        void IBindingList.RemoveSort()
        {
            // RemoveSort restores ascending order; _bIsSorted stays true.
            _circularBuffer.SortOrder = ListSortDirection.Ascending;
            RaiseResetEvent(ListChangedType.Reset, -1);
        }

        int IBindingList.Find(PropertyDescriptor p, object o)
        {
            throw new NotSupportedException();
        }

        public event ListChangedEventHandler ListChanged
        {
            add { _listChangedEventHandler += value; }
            remove { _listChangedEventHandler -= value; }
        }

        // Protected Notification methods

        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            // Invoke blocks until the UI thread has run the handlers. Calling this from a worker
            // thread while the UI thread is waiting on that worker will deadlock.
            if ((_syncObject != null) && _syncObject.InvokeRequired)
                _syncObject.Invoke(new ListChangedInvoker(OnListChanged), new object[] {e});
            else
            {
                if (null != _listChangedEventHandler)
                    _listChangedEventHandler(this, e);
            }
        }

        object IBindingList.AddNew()
        {
            // Requires T to have a public parameterless constructor; otherwise GetConstructor
            // returns null and Invoke throws a NullReferenceException.
            T newObject = (T) typeof(T).GetConstructor(
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, new Type[0], null).Invoke(new object[0]);

            // If the buffer is full, adding evicts the oldest item.
            T oldestValue = _circularBuffer.Enqueue(newObject);
            RaiseResetEvent(ListChangedType.ItemAdded, _circularBuffer.Count - 1);
            return newObject;
        }

        // Implement IBindingList that is implemented by FastObjectListDataSource as empty stubs, so that we aren't
        // forcing several hooks into ListView that we don't need anyway.
        void IBindingList.AddIndex(PropertyDescriptor p)
        {
        }

        void IBindingList.RemoveIndex(PropertyDescriptor p)
        {
        }

        // Implement IList, no need for object cast.
        int IList.Add(object o)
        {
            _circularBuffer.Enqueue((T) o);

            // The newly added object sits last, at Count - 1.
            int index = _circularBuffer.Count - 1;

            RaiseResetEvent(ListChangedType.ItemAdded, index);

            return index;
        }

        void IList.Clear()
        {
            _circularBuffer.Clear();

            RaiseResetEvent(ListChangedType.Reset, -1);
        }

        bool IList.Contains(object o)
        {
            return _circularBuffer.IndexOf((T) o) != -1;
        }

        int IList.IndexOf(object o)
        {
            return _circularBuffer.IndexOf((T) o);
        }

        void IList.Insert(int index, object o)
        {
            _circularBuffer.Insert(index, (T) o);
            RaiseResetEvent(ListChangedType.ItemAdded, index);
        }

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => false;

        void IList.Remove(object o)
        {
            Remove((T) o);
        }

        void IList.RemoveAt(int index)
        {
            // Only -1 is filtered out; any other out-of-range index is passed straight to the
            // buffer.
            if (index != -1)
            {
                _circularBuffer.RemoveAt(index);
                RaiseResetEvent(ListChangedType.ItemDeleted, index);
            }
        }

        object IList.this[int index]
        {
            get { return _circularBuffer[index]; }
            set
            {
                _circularBuffer[index] = (T) value;
                RaiseResetEvent(ListChangedType.ItemChanged, index);
            }
        }

        // With regards to ICollection, we are fowarding everything under the Circular Fifo.
        void ICollection.CopyTo(Array array, int index)
        {
            _circularBuffer.CopyTo(array, index);
        }

        int ICollection.Count
        {
            get { return _circularBuffer.Count; }
        }

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot
        {
            // Returns null, so callers cannot lock on SyncRoot; synchronization has to come from
            // elsewhere.
            get { return null; }
        }

        // With regards to IEnumerable, the usual forward to encapsulated implementation.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _circularBuffer.GetEnumerator();
        }

        private delegate void ListChangedInvoker(ListChangedEventArgs e);
    }

    #endregion
}
