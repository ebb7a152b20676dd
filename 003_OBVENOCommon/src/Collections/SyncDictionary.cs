using System.Collections;
using System.Collections.Generic;

namespace OBVENO.Common.Collections
{
    /// <summary>
    ///     Implements a dictionary that provides synchronization. It wraps a standard .NET generic dictionary.
    /// </summary>
    /// <typeparam name="TKey">Type of dictionarys keys.</typeparam>
    /// <typeparam name="TValue">Type of the dictionary's values.</typeparam>
    public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ISyncCollection<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Every member locks this object, and SyncRoot exposes it. External code that locks
        /// SyncRoot therefore excludes all member calls for as long as it holds the lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly IDictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        #region IDictionary<TKey,TValue> Members

        /// <summary>
        ///     Checks, if the dictionary contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True, if the key is part of the dictionary, otherwise false.</returns>
        public bool ContainsKey(TKey key)
        {
            lock (_syncRoot)
                return _items.ContainsKey(key);
        }

        /// <summary>
        ///     Adds the specified value for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(TKey key, TValue value)
        {
            // This throws ArgumentException when the key already exists. Use the indexer setter to
            // overwrite instead.
            lock (_syncRoot)
                _items.Add(key, value);
        }

        /// <summary>
        ///     Removes the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True, if the key could be removed, otherwise false.</returns>
        public bool Remove(TKey key)
        {
            lock (_syncRoot)
                return _items.Remove(key);
        }

        /// <summary>
        ///     Tries to get the value for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">Contains the value of the specified key, on success.</param>
        /// <returns>True, if the operation succeeded, otherwise false.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_syncRoot)
                return _items.TryGetValue(key, out value);
        }

        /// <summary>
        ///     Gets an indexer for accessing the dictionary's values.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value for the specified key.</returns>
        public TValue this[TKey key]
        {
            get
            {
                // This throws KeyNotFoundException for an unknown key. TryGetValue avoids the
                // exception when absence is expected.
                lock (_syncRoot)
                    return _items[key];
            }

            set
            {
                // Unlike Add, assigning to an existing key replaces its value instead of throwing.
                lock (_syncRoot)
                    _items[key] = value;
            }
        }

        /// <summary>
        ///     Gets all keys in the dictionary.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                lock (_syncRoot)
                    return new List<TKey>(_items.Keys);
            }
        }

        /// <summary>
        ///     Gets all values in the dictionary.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (_syncRoot)
                    return new List<TValue>(_items.Values);
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        ///     Adds the specified key-value pair to the dictionary.
        /// </summary>
        /// <param name="item">The key-value pair to insert.</param>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // Same duplicate-key rule as Add(key, value): an existing key throws.
            lock (_syncRoot)
                _items.Add(item.Key, item.Value);
        }

        /// <summary>
        ///     Clears the whole dictionary.
        /// </summary>
        public void Clear()
        {
            lock (_syncRoot)
                _items.Clear();
        }

        /// <summary>
        ///     Checks, if the dictionary contains a specific key-value pair.
        /// </summary>
        /// <param name="item">The key-value pair to check for.</param>
        /// <returns>True, if the key-value pair is part of the dictionary, otherwise false.</returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // A pair matches only when both the key and the value are equal, not the key alone.
            lock (_syncRoot)
                return _items.Contains(item);
        }

        /// <summary>
        ///     Copies the dictionary's values to the specified array at the specified index.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="arrayIndex">The offset in the array to copy the values to.</param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (_syncRoot)
                _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        ///     Removes the specified key-value pair from the dictionary.
        /// </summary>
        /// <param name="item">The key-value pair to remove.</param>
        /// <returns>True, if the operation succeeded, otherwise false.</returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // The entry is removed only if the stored value also equals item.Value. For example,
            // if key 1 maps to 5, removing (1, 6) returns false and keeps the entry.
            lock (_syncRoot)
                return _items.Remove(item);
        }

        /// <summary>
        ///     Gets the number of key-value pairs in the dictionary.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_syncRoot)
                    return _items.Count;
            }
        }

        /// <summary>
        ///     Gets a value indicating wether the dictionary is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                lock (_syncRoot)
                    return _items.IsReadOnly;
            }
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        ///     Gets an enumerator to iterate over the dictionary.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_syncRoot)
                return new List<KeyValuePair<TKey, TValue>>(_items).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic path forwards to the generic one so both share the same locking.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ISyncCollection members

        /// <summary>
        ///     Gets the root object, that is synchronized on.
        /// </summary>
        public object SyncRoot
        {
            // The same object every member locks, so the SyncCollectionHelper methods and callers'
            // own lock statements exclude member calls.
            get { return _syncRoot; }
        }

        #endregion
    }
}
