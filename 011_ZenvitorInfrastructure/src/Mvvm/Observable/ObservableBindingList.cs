/*
 * Wraps BindingList so that every add, remove, replace and clear also raises CollectionChanged,
 * after the base class has changed the list and raised its own ListChanged. Move writes to the
 * inner Items list directly and then raises both events itself, so each move is reported once as a
 * move rather than as a remove and an add.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenvitor.Infrastructure.Mvvm.Observable
{
    /// <summary>
    /// A BindingList that also raises CollectionChanged, and can move an item.
    /// </summary>
    public class ObservableBindingList<T> : BindingList<T>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Moves the item at oldIndex to newIndex (ListChanged ItemMoved, CollectionChanged Move).
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            // Going through Items skips the RemoveItem and InsertItem overrides, so no Remove or
            // Add events fire for the two steps.
            Items.RemoveAt(oldIndex);
            // newIndex counts positions after the removal: for [a, b, c], Move(0, 2) gives [b, c]
            // and then [b, c, a].
            Items.Insert(newIndex, item);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, newIndex, oldIndex));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal, since afterwards the index points to the next item or past the
            // end.
            var item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var oldItem = this[index];
            base.SetItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Reset carries no items, so handlers must reread the whole list.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
