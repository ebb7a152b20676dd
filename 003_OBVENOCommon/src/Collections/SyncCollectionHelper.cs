using System;

namespace OBVENO.Common.Collections
{
    /// <summary>
    ///     Provides extension methods for synchronized collections to execute
    ///     partial actions in a thread safe manner.
    /// </summary>
    public static class SyncCollectionHelper
    {
        /// <summary>
        ///     Executes a given action within the context of a lock on the SyncRoot of the collection.
        /// </summary>
        /// <typeparam name="T">Type of the collections items.</typeparam>
        /// <typeparam name="TOut">Return type of the handler method.</typeparam>
        /// <param name="collection"><see cref="ISyncCollection{T}"/> collection instance.</param>
        /// <param name="action">Handler, that shall be executed in the context of the lock.</param>
        /// <returns>The value returned by the handler method.</returns>
        public static TOut Sync<T, TOut>(this ISyncCollection<T> collection, Func<ISyncCollection<T>, TOut> action)
        {
            // Holding SyncRoot for the whole handler lets several calls on the collection run as
            // one atomic step. The collection's own members lock the same object, and Monitor
            // locks are reentrant, so calling them inside the handler does not deadlock.
            lock (collection.SyncRoot)
                return action(collection);
        }

        /// <summary>
        ///     Executes a given action within the context of a lock on the SyncRoot of the dictionary.
        /// </summary>
        /// <typeparam name="TKey">Type of the dictionary keys.</typeparam>
        /// <typeparam name="TValue">Type of the dictionary values.</typeparam>
        /// <typeparam name="TOut">Return type of the handler method.</typeparam>
        /// <param name="collection"><see cref="SyncDictionary{TKey,TValue}"/> instance.</param>
        /// <param name="action">Handler, that shall be executed in the context of the lock.</param>
        /// <returns>The value returned by the handler method.</returns>
        public static TOut Sync<TKey, TValue, TOut>(this SyncDictionary<TKey, TValue> collection,
                                                    Func<SyncDictionary<TKey, TValue>, TOut> action)
        {
            // This overload passes the dictionary type itself to the handler, so key-based members
            // are available instead of only the ISyncCollection view of key-value pairs.
            lock (collection.SyncRoot)
                return action(collection);
        }

        /// <summary>
        ///     Executes a given action within the context of a lock on the SyncRoot of the specified collection.
        /// </summary>
        /// <typeparam name="T">Type of the collections items.</typeparam>
        /// <param name="collection"><see cref="ISyncCollection{T}"/> collection instance.</param>
        /// <param name="action">Handler, that shall be executed in the context of the lock.</param>
        public static void Sync<T>(this ISyncCollection<T> collection, Action<ISyncCollection<T>> action)
        {
            // The same rule applies as in the returning overload: the handler owns the lock until
            // it returns or throws, and other threads wait for that time.
            lock (collection.SyncRoot)
                action(collection);
        }

        /// <summary>
        ///     Executes a given action within the context of a lock on the SyncRoot of the specified dictionary.
        /// </summary>
        /// <typeparam name="TKey">Type of the dictionary keys.</typeparam>
        /// <typeparam name="TValue">Type of the dictionary values.</typeparam>
        /// <param name="dictionary"><see cref="SyncDictionary{TKey, TValue}"/> instance.</param>
        /// <param name="action">Handler, that shall be executed in the context of the lock.</param>
        public static void Sync<TKey, TValue>(this SyncDictionary<TKey, TValue> dictionary,
                                              Action<SyncDictionary<TKey, TValue>> action)
        {
            lock (dictionary.SyncRoot)
                action(dictionary);
        }

        /// <summary>
        ///     Gets the value with the specified key from a given dictionary.
        ///     If the specified key is unknown, the given factory will be used to create
        ///     a new value, which will then be added to the dictionary.
        /// </summary>
        /// <typeparam name="TIn">The type of the input keys in the dictionary.</typeparam>
        /// <typeparam name="TOut">The type of the output value in the dictionary.</typeparam>
        /// <param name="dictionary"><see cref="SyncDictionary{TKey,TValue}"/> instance.</param>
        /// <param name="key">The key.</param>
        /// <param name="create">The factory method to create new values from new keys.</param>
        public static TOut SafeGet<TIn, TOut>(this SyncDictionary<TIn, TOut> dictionary, TIn key, Func<TIn, TOut> create)
        {
            // The lookup and the add must share one lock. Otherwise two threads could both miss
            // the key, and the second Add would throw on the duplicate.
            lock (dictionary.SyncRoot)
            {
                TOut om;

                // create runs under the lock, so it is called at most once per missing key. A slow
                // factory blocks every other caller of this dictionary, and if it throws, nothing
                // is added.
                if (!dictionary.TryGetValue(key, out om))
                    dictionary.Add(key, om = create(key));

                // On a hit, the stored value is returned and create is never called.
                return om;
            }
        }
    }
}
