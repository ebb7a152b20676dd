using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OBVENO.Common.Collections
{
    // Sorted insert and predicate search the price tables call on their observable collections.
    public static class ObservableCollectionExtensions
    {
        /// <summary>Inserts before the first item the comparer puts after it.</summary>
        public static void AddSorted<T>(this ObservableCollection<T> items, T item, IComparer<T> comparer)
        {
            int i = 0;
            while (i < items.Count && comparer.Compare(items[i], item) <= 0)
                i++;
            items.Insert(i, item);
        }

        public static int IndexOf<T>(this ObservableCollection<T> items, Func<T, bool> match)
        {
            for (int i = 0; i < items.Count; i++)
                if (match(items[i]))
                    return i;
            return -1;
        }

        /// <summary>Adds the pair unless the key is already there; false when it was.</summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue value)
        {
            lock (items)
            {
                if (items.ContainsKey(key))
                    return false;
                items.Add(key, value);
                return true;
            }
        }
    }
}
