/*
 * Holds PopupNotifier objects in a typed list and shows them on screen. Both show methods pass
 * each notifier its list position, which is its place in the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tulpep.NotificationWindow;

namespace MomentumViewer
{
    public class PopupNotifierCollection : CollectionBase
    {
        public PopupNotifierCollection() : base()
        {
        }

        public PopupNotifier this[int index]
        {
            get { return (PopupNotifier)List[index]; }
            set { List[index] = value; }
        }

        public int Add(PopupNotifier item)
        {
            return List.Add(item);
        }

        public bool Contains(PopupNotifier item)
        {
            return List.Contains(item);
        }

        public void Remove(PopupNotifier item)
        {
            List.Remove(item);
        }

        public int IndexOf(PopupNotifier item)
        {
            return List.IndexOf(item);
        }

        public void Popup()
        {
            foreach (var pn in List)
            {
                PopupNotifier p = (PopupNotifier)pn;
                // IndexOf returns the first match, so a notifier added twice gets the earlier
                // index both times it is shown.
                p.Popup(List.IndexOf(p));
            }
        }

        /// <summary>
        /// Shows the notifier added last, in its place in the stack.
        /// </summary>
        public void ShowNotifierPopup()
        {
            // An empty collection shows nothing. With three notifiers, index 2 is shown at stack
            // position 2.
            if (Count > 0)
                this[Count - 1].Popup(Count - 1);
        }
    }


}
