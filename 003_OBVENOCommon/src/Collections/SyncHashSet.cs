using System.Collections;
using System.Collections.Generic;

namespace OBVENO.Common.Collections
{
    /// <summary>
    ///     Implements a sychronized hash set. This is a thread-safe wrapper around a standard hashset.
    /// </summary>
    /// <typeparam name="T">The type of the items stored in the set.</typeparam>
    public class SyncHashSet<T> : ISet<T>
    {
        /// <summary>
        /// Every member locks this object. Locking SyncRoot from outside groups several calls into
        /// one step.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly ISet<T> _items = new HashSet<T>();

        #region ISet<T> Members

        /// <summary>
        ///     Unions the specified other collection (inplace).
        /// </summary>
        /// <param name="other">The collection to union with.</param>
        public void UnionWith(IEnumerable<T> other)
        {
            // The other sequence is fully enumerated while the lock is held, so a long or lazily
            // produced sequence keeps other callers waiting for that time.
            lock (_syncRoot)
                _items.UnionWith(other);
        }

        /// <summary>
        ///     Intersects the collection with a specified collection.
        /// </summary>
        /// <param name="other">The collection to intersect with.</param>
        public void IntersectWith(IEnumerable<T> other)
        {
            // Only items present in both remain. For example, {1,2,3} intersected with {2,3,4}
            // leaves {2,3}.
            lock (_syncRoot)
                _items.IntersectWith(other);
        }

        /// <summary>
        ///     Removes all items from the specified collection.
        /// </summary>
        /// <param name="other">The collection to remove.</param>
        public void ExceptWith(IEnumerable<T> other)
        {
            // Items of other that are not in this set are ignored. For example, {1,2,3} except
            // {3,4} leaves {1,2}.
            lock (_syncRoot)
                _items.ExceptWith(other);
        }

        /// <summary>
        ///     Symmetrically removes all items in the specified collection from this one ("Symmetric difference").
        /// </summary>
        /// <param name="other">The other collection to remove from this one.</param>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Items in exactly one of the two remain. For example, {1,2,3} with {2,3,4} leaves
            // {1,4}.
            lock (_syncRoot)
                _items.SymmetricExceptWith(other);
        }

        /// <summary>
        ///     Checks wether this collection is contained in the sepcified one.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if this collection is contained in the specified one.</returns>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            // Duplicates in other are ignored. For example, {1,2} is a subset of [1,1,2,3].
            lock (_syncRoot)
                return _items.IsSubsetOf(other);
        }

        /// <summary>
        ///     Checks wether this collection contains the specified one.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if the other collection is contained in this one.</returns>
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            lock (_syncRoot)
                return _items.IsSupersetOf(other);
        }

        /// <summary>
        ///     Checks wether this collection contains the specified one and both are not equal.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if the other collection is contained in this one and they are not equal.</returns>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            // Equal sets are excluded. For example, {1,2,3} is a proper superset of {1,2} but not
            // of {1,2,3}.
            lock (_syncRoot)
                return _items.IsProperSupersetOf(other);
        }

        /// <summary>
        ///     Checks wether this collection is contained in the specified one and both are not equal.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if this collection is contained in the other one and they are not equal.</returns>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            lock (_syncRoot)
                return _items.IsProperSubsetOf(other);
        }

        /// <summary>
        ///     Checks wheter collections are not disjunct.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if any other collection contains at least one item in this one.</returns>
        public bool Overlaps(IEnumerable<T> other)
        {
            // True when at least one item is shared. For example, {1,2} overlaps {2,5}, but an
            // empty other never overlaps.
            lock (_syncRoot)
                return _items.Overlaps(other);
        }

        /// <summary>
        ///     Checks wether this and the specified collections contain the same items.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns>True, if both collections contain the same items.</returns>
        public bool SetEquals(IEnumerable<T> other)
        {
            // Order and duplicates in other do not matter. For example, {1,2} equals [2,1,1].
            lock (_syncRoot)
                return _items.SetEquals(other);
        }

        /// <summary>
        ///     Adds the specified item.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public bool Add(T item)
        {
            // Returns false and leaves the set unchanged when the item is already present.
            lock (_syncRoot)
                return _items.Add(item);
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// ICollection&lt;T&gt;.Add has no result, so this overload discards the bool from Add.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        /// <summary>
        ///     Clears all items in the collection.
        /// </summary>
        public void Clear()
        {
            lock (_syncRoot)
                _items.Clear();
        }

        /// <summary>
        ///     Checks wether the specified item is contained in the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True, if the item is contained in the collection, otherwise false.</returns>
        public bool Contains(T item)
        {
            lock (_syncRoot)
                return _items.Contains(item);
        }

        /// <summary>
        ///     Copies the collection items to the specified array.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="arrayIndex">The index in the target at which to start copying.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // This throws if the array from arrayIndex onward is too short for Count items. Count
            // and the copy should be read under one SyncRoot lock so the size cannot change
            // between them.
            lock (_syncRoot)
                _items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        ///     Removes the specified item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True, if the item was removed, otherwise false.</returns>
        public bool Remove(T item)
        {
            lock (_syncRoot)
                return _items.Remove(item);
        }

        /// <summary>
        ///     Gets the number of items in the collection.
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
        ///     Gets a value indicating wether the collection is readonly.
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

        #region IEnumerable<T> Members

        /// <summary>
        ///     Returns an enumerator to enumerate over the collection's items.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_syncRoot)
                return new List<T>(_items).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ISyncCollection Members

        /// <summary>
        ///     Gets the root object being synchronized on.
        /// </summary>
        public object SyncRoot
        {
            // The class does not implement ISyncCollection, so the SyncCollectionHelper methods do
            // not accept it. Multi-step callers lock this object directly.
            get { return _syncRoot; }
        }

        #endregion
    }
}
