using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// A BindingList that a bound grid can sort by a column. Property values are compared by the
    /// item type's nested <see cref="IPropertyComparer"/> when it has one, else by their natural
    /// order (strings ignoring case). Sorting with no property orders the items themselves.
    /// </summary>
    [Serializable]
    public class SortableBindingList<T> : BindingList<T>
    {
        [NonSerialized]
        private PropertyDescriptor _sortProperty;

        private ListSortDirection _sortDirection;

        private bool _isSorted;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IList<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Adds the item unless an equal one is in the list; true when it was added. The download
        /// list calls it through dynamic, so it is an instance method.
        /// </summary>
        public bool AddDistinct(T item)
        {
            lock (Items)
            {
                if (Contains(item))
                {
                    return false;
                }
                Add(item);
                return true;
            }
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _sortProperty; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return _sortDirection; }
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var comparer = CreateComparer(prop);
            var sign = direction == ListSortDirection.Ascending ? 1 : -1;
            Func<T, object> key = item => prop == null ? item : prop.GetValue(item);
            // A stable sort, so equal items keep their order.
            var sorted = Items.Select((item, index) => new { item, index, value = key(item) })
                .ToList();
            sorted.Sort((x, y) =>
            {
                var result = sign * comparer.Compare(x.value, y.value);
                return result != 0 ? result : x.index.CompareTo(y.index);
            });

            var raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                // Items is rewritten in place, so a subclass's insert/remove hooks do not run.
                for (var i = 0; i < sorted.Count; i++)
                {
                    Items[i] = sorted[i].item;
                }
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
            _sortProperty = prop;
            _sortDirection = direction;
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            _isSorted = false;
            _sortProperty = null;
        }

        private static IComparer CreateComparer(PropertyDescriptor prop)
        {
            if (prop != null)
            {
                var type = typeof(T).GetNestedTypes()
                    .FirstOrDefault(nested => typeof(IPropertyComparer).IsAssignableFrom(nested)
                                              && !nested.IsAbstract && nested.GetConstructor(Type.EmptyTypes) != null);
                if (type != null)
                {
                    var comparer = (IPropertyComparer)Activator.CreateInstance(type);
                    comparer.PropertyName = prop.Name;
                    return comparer;
                }
            }
            return Comparer<object>.Create((x, y) =>
            {
                if (x is string && y is string)
                {
                    return StringComparer.OrdinalIgnoreCase.Compare(x, y);
                }
                return Comparer.DefaultInvariant.Compare(x, y);
            });
        }
    }
}
