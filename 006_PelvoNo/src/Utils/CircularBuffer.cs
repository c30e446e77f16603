using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace PelvoNo.Utils
{
    /// <summary>
    /// A list of at most its capacity of items: Enqueue adds the newest and drops the oldest once
    /// full. Positions count from the oldest (SortOrder Ascending) or from the newest (Descending).
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly int capacity;

        public CircularBuffer(int size)
        {
            capacity = Math.Max(1, size);
        }

        public ListSortDirection SortOrder { get; set; } = ListSortDirection.Ascending;

        public int Count => items.Count;

        private int Slot(int index) => SortOrder == ListSortDirection.Ascending ? index : items.Count - 1 - index;

        public T this[int index]
        {
            get { return items[Slot(index)]; }
            set { items[Slot(index)] = value; }
        }

        /// <summary>
        /// Adds the newest item; returns the oldest one it dropped, or the default when none was.
        /// </summary>
        public T Enqueue(T value)
        {
            items.Add(value);
            if (items.Count <= capacity)
                return default(T);
            T oldest = items[0];
            items.RemoveAt(0);
            return oldest;
        }

        public int IndexOf(T value)
        {
            int slot = items.IndexOf(value);
            return slot < 0 ? -1 : Slot(slot);
        }

        /// <summary>
        /// Puts the item at the position (in the current order); the oldest goes when full.
        /// </summary>
        public void Insert(int index, T value)
        {
            items.Insert(SortOrder == ListSortDirection.Ascending ? index : items.Count - index, value);
            if (items.Count > capacity)
                items.RemoveAt(0);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(Slot(index));
        }

        public void Clear()
        {
            items.Clear();
        }

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < items.Count; i++)
                array.SetValue(this[i], index + i);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < items.Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
