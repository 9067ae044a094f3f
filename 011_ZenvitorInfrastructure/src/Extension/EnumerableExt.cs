using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvitor.Infrastructure.Extension
{
    public static class EnumerableExt
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Calls action with each item and its index.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in source)
            {
                action(item, index++);
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// The item followed by the sequence.
        /// </summary>
        public static IEnumerable<T> AddHead<T>(this IEnumerable<T> source, T item)
        {
            return new[] { item }.Concat(source);
        }

        /// <summary>
        /// The sequence followed by the item.
        /// </summary>
        public static IEnumerable<T> AddTail<T>(this IEnumerable<T> source, T item)
        {
            return source.Concat(new[] { item });
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// The items with distinct keys; the first item of each key is kept.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The sequence cut into arrays of count items (the last may be shorter); a count below 1 counts
        /// as 1.
        /// </summary>
        public static IEnumerable<T[]> GroupEvery<T>(this IEnumerable<T> source, int count)
        {
            count = Math.Max(1, count);
            var group = new List<T>(count);
            foreach (var item in source)
            {
                group.Add(item);
                if (group.Count == count)
                {
                    yield return group.ToArray();
                    group.Clear();
                }
            }
            if (group.Count > 0)
            {
                yield return group.ToArray();
            }
        }

        /// <summary>
        /// The index of the first element equal to the value, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (EqualityComparer<T>.Default.Equals(item, value)) return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Adds the item unless an item of the list equals it by equals(existing, item); true when added.
        /// </summary>
        public static bool AddIfNotExist<T>(this IList<T> list, T item, Func<T, T, bool> equals)
        {
            if (list.Any(existing => equals(existing, item)))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        /// <summary>
        /// 从当前IEnumerable遍历，根据函数func对TAccumulate, TSource累加，当累加完bool为false时跳出遍历
        /// </summary>
        public static IEnumerable<TSource> TakeWhileAggregate<TSource, TAccumulate>(
            this IEnumerable<TSource> source,
            TAccumulate seed,
            Func<TAccumulate, TSource, TAccumulate> func,
            Func<TAccumulate, bool> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException($"{nameof(source)}");
            }
            // func runs before predicate, so the predicate sees the total including the current
            // item. The first item that fails is not yielded, and enumeration stops there. Because
            // this is an iterator, the null check runs only on the first MoveNext, not at the
            // call.
            var accumulator = seed;
            foreach (var item in source)
            {
                accumulator = func(accumulator, item);
                if (predicate(accumulator))
                {
                    yield return item;
                }
                else
                {
                    yield break;
                }
            }
        }
    }
}
