/*
 * Keeps a current item alongside an observable list. The Index and Current setters both go through
 * SetIndex, which stores the index, caches the item in _current and raises SelectedChanged only
 * when the index differs. OnCollectionChanged recomputes the index after each list change before
 * the base class notifies listeners. It then compares both the index and the cached item, so
 * SelectedChanged comes after CollectionChanged whenever either one moved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenvitor.Infrastructure.Extension
{
    /// <summary>
    /// A list with a current item. Index is -1 when nothing is selected; SelectedChanged fires when the
    /// current item or its index changes. After a change of the list the index follows the current
    /// item, or, with IsPreserveIndex, stays on the same slot (kept within the list).
    /// </summary>
    public class SelectableList<T> : ObservableCollection<T>
    {
        /// <summary>
        /// -1 means no selection; otherwise it should lie within 0..Count-1, which
        /// OnCollectionChanged restores after the list shrinks.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// The item at _index as of the last selection or list change; OnCollectionChanged compares
        /// it with the new Current to notice a different item in the same slot.
        /// </summary>
        private T _current;

        public event EventHandler SelectedChanged;

        public SelectableList()
        {
        }

        public SelectableList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public bool IsPreserveIndex { get; set; }

        public int Index
        {
            get { return _index; }
            // Out-of-range values, including any negative one, clear the selection instead of
            // throwing; e.g. Index = 5 on a 3-item list gives -1.
            set { SetIndex(value < 0 || value >= Count ? -1 : value); }
        }

        public T Current
        {
            get { return _index >= 0 && _index < Count ? this[_index] : default(T); }
            // IndexOf finds the first equal item, so with duplicates the first copy is selected;
            // an item not in the list gives -1 and clears the selection.
            set { SetIndex(IndexOf(value)); }
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                Add(item);
            }
        }

        private void SetIndex(int index)
        {
            // Only a changed index raises the event; selecting the same slot again stays silent.
            if (_index != index)
            {
                _index = index;
                _current = Current;
                OnSelectedChanged();
            }
        }

        protected virtual void OnSelectedChanged()
        {
            var handler = SelectedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var oldIndex = _index;
            var index = _index;
            // A reset such as Clear drops the selection, even with IsPreserveIndex set.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                index = -1;
            }
            else if (!IsPreserveIndex && index >= 0)
            {
                // Shifts the index so it keeps pointing at the same item. Removing the current
                // item itself leaves the index on its slot, which then holds the next item.
                // Replace is not handled here, so only the _current comparison below reports the
                // new item.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // E.g. current at 2 and one item inserted at 2: index becomes 3, still on
                        // the same item.
                        if (e.NewStartingIndex <= index)
                        {
                            index += e.NewItems.Count;
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldStartingIndex < index)
                        {
                            index -= e.OldItems.Count;
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // E.g. index 3 and an item moved from 1 to 4: the removal before it gives
                        // 2, and the insertion at 4 lies after it, so 2 stays.
                        if (e.OldStartingIndex == index)
                        {
                            index = e.NewStartingIndex;
                        }
                        else
                        {
                            if (e.OldStartingIndex < index)
                            {
                                index--;
                            }
                            if (e.NewStartingIndex <= index)
                            {
                                index++;
                            }
                        }
                        break;
                }
            }
            // Clamps after removals at the end, also with IsPreserveIndex; an empty list gives
            // Count - 1 = -1, so no selection.
            if (index >= Count)
            {
                index = Count - 1;
            }
            _index = index;
            var oldCurrent = _current;
            _current = Current;
            // _index and _current are updated before CollectionChanged is raised, so its handlers
            // already see the new selection.
            base.OnCollectionChanged(e);
            if (oldIndex != _index || !EqualityComparer<T>.Default.Equals(oldCurrent, _current))
            {
                OnSelectedChanged();
            }
        }
    }
}
