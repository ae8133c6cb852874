using System;
using System.Collections.Generic;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Helpers over sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// True when every item passes the predicate, and for an empty sequence.
        /// </summary>
        public static bool AllSatisfy<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            foreach (var item in items)
            {
                if (!predicate(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Index of the first item equal to item, or -1.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> items, T item)
        {
            return items.FindIndex(x => EqualityComparer<T>.Default.Equals(x, item));
        }

        /// <summary>
        /// Index of the first item that passes the predicate, or -1.
        /// </summary>
        public static int FindIndex<T>(this IReadOnlyList<T> items, Func<T, bool> predicate)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The selector's results, leaving out nulls.
        /// </summary>
        public static IEnumerable<TResult> SelectNonNull<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector)
            where TResult : class
        {
            foreach (var item in items)
            {
                var result = selector(item);
                if (result != null)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Hash of the items in order, so sequences that are SequenceEqual hash alike.
        /// </summary>
        public static int GetSequenceHashCode<T>(this IEnumerable<T> items)
        {
            var hash = 17;
            foreach (var item in items)
            {
                hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
            }
            return hash;
        }
    }
}
