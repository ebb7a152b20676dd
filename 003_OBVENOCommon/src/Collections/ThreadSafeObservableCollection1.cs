/*
 * Keeps two copies of a list, so that worker threads can change it while the GUI thread reads a
 * copy that moves in step with the notifications it receives. Writers change items under syncRoot
 * at once and pass a PendingChange to Synchronize. From a worker thread the change is queued, and
 * a 300 ms Timer calls FlushQueue, which drains the queue and has the dispatcher replay it through
 * ProcessMessage. On the GUI thread the change is applied directly unless earlier ones are still
 * waiting. ProcessMessage updates itemsTemp and raises PropertyChanged for Count and Item[], then
 * CollectionChanged.
 */
namespace OBVENO.Common.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using OBVENO.Common.Logging;

    public class ThreadSafeObservableCollection1<T> : ICollection<T>, IList<T>, ICollection, IList, INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region Fields

        //A message queue that enables the ObservableCollection to reflect changes in the synchronized collection without
        //firing an event for every change
        private readonly Queue<PendingChange> queue = new Queue<PendingChange>();

        //Interval at which messages sent to the synchronized collection are published
        private readonly TimeSpan messagePublicationFrequency = TimeSpan.FromMilliseconds(300);

        //The local store that fires events that will reflect the changes made to the synchronized collection
        private readonly List<T> items = new List<T>();

        /// <summary>
        /// Copy read by the GUI thread, changed only by ProcessMessage, so it lags items until
        /// queued changes are replayed. For example, a worker adds two items: items holds them at
        /// once, while itemsTemp gets them when a later tick is replayed.
        /// </summary>
        private readonly List<T> itemsTemp = new List<T>();

        //Used by the GUI thread to determine how changes should be mirrored to the synchronized collection
        private readonly Dispatcher dispatcher;

        //Lock used to prevent multiple threads from simultaneously manipulating the queue
        private readonly object syncRoot = new object();

        /// <summary>
        /// Exists only while changes are waiting; created by Synchronize, or by FlushQueue when
        /// changes arrived during a flush, and disposed by FlushQueue when a tick finds the queue empty.
        /// </summary>
        private Timer timer;

        //Indicates whether or not the queue is currently being flushed
        private bool isFlushing;

        //Indicates whether or not the publication timer needs to be restarted at the next queue flush
        private bool needUiReset;

        //The event that is fired when the collection changes
        private NotifyCollectionChangedEventHandler collectionChangedEvent;

        //The event that is fired when any property of the collection changes
        private PropertyChangedEventHandler propertyChangedEvent;

        #endregion

        #region Constructors

        public ThreadSafeObservableCollection1()
        {
            // Without a running WPF Application the dispatcher stays null, and each change is then
            // applied to itemsTemp and announced at once on the calling thread.
            if (Application.Current != null)
            {
                this.dispatcher = Application.Current.Dispatcher;
            }
        }

        #endregion

        #region Implementation of ICollection

        public object SyncRoot => this.syncRoot;

        /// <summary>
        /// Returns the writer-side list itself, not itemsTemp; changes made through it go past
        /// Synchronize and raise no notifications.
        /// </summary>
        public IList<T> Items => this.items;

        //Indicates whether the current thread may work with the collection directly
        private bool IsDirectAccessAllowed()
        {
            return this.dispatcher == null || this.dispatcher.CheckAccess();
        }

        #endregion

        #region Implementation of IEnumerable

        public IEnumerator<T> GetEnumerator()
        {
            // The GUI thread enumerates itemsTemp, so what it reads matches the notifications it
            // has had; other threads enumerate items. The enumerator is the List<T> one, so it
            // throws if that list changes during enumeration.
            if (this.dispatcher != null && this.dispatcher.CheckAccess())
            {
                return this.itemsTemp.GetEnumerator();
            }

            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Implementation of ICollection

        /// <summary>
        /// items is changed under syncRoot, so writers on several threads are applied one at a
        /// time.
        /// </summary>
        public virtual void Add(T item)
        {
            lock (this.syncRoot)
            {
                this.items.Add(item);
                // The change is recorded after items is updated and while the lock is still held,
                // so queue order matches the order in which items was changed.
                this.Synchronize(new PendingChange(MessageType.Add, item));
            }
        }

        public virtual bool Remove(T item)
        {
            lock (this.syncRoot)
            {
                bool success = this.items.Remove(item);
                this.Synchronize(new PendingChange(MessageType.Remove, item));
                return success;
            }
        }

        int IList.Add(object value)
        {
            // The returned index is Count - 1 read after the add, from whichever list Count picks
            // for the calling thread.
            this.Add((T)value);
            return this.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return this.Contains((T)value);
        }

        public virtual void Clear()
        {
            lock (this.syncRoot)
            {
                this.items.Clear();
                this.Synchronize(new PendingChange(MessageType.Clear));
            }
        }

        int IList.IndexOf(object value)
        {
            return this.IndexOf((T)value);
        }

        void IList.Insert(int index, object value)
        {
            this.Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            this.Remove((T)value);
        }

        /// <summary>
        /// Contains and IndexOf read items on every thread, while Count, the indexer and
        /// enumeration read itemsTemp on the GUI thread.
        /// </summary>
        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            List<T> source = this.dispatcher != null && this.dispatcher.CheckAccess() ? this.itemsTemp : this.items;
            source.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            var source = this.dispatcher != null && this.dispatcher.CheckAccess() ? this.itemsTemp : this.items;

            T[] typedArray = array as T[];
            if (typedArray == null)
            {
                // An array that is not T[] must be an object[]; any other array type fails this
                // cast with InvalidCastException. The copy runs without taking syncRoot.
                object[] objects = (object[])array;

                foreach (T item in source)
                {
                    objects[index++] = item;
                }
            }
            else
            {
                source.CopyTo(typedArray, index);
            }
        }

        public int Count
        {
            get
            {
                // For example, a worker has added three items whose changes are still queued: on
                // the GUI thread Count returns the old itemsTemp count, while on other threads it
                // already includes the three.
                var source = this.dispatcher != null && this.dispatcher.CheckAccess() ? this.itemsTemp : this.items;
                int count = source.Count;
                return count;
            }
        }

        object ICollection.SyncRoot => this.SyncRoot;

        bool ICollection.IsSynchronized => true;

        public bool IsReadOnly => false;

        bool IList.IsFixedSize => false;

        #endregion

        #region Implementation of IList

        public int IndexOf(T item)
        {
            return this.items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            lock (this.syncRoot)
            {
                this.items.Insert(index, item);
                this.Synchronize(new PendingChange(MessageType.Insert, index, item));
            }
        }

        public void RemoveAt(int index)
        {
            lock (this.syncRoot)
            {
                this.items.RemoveAt(index);
                // No value is sent, because ProcessMessage reads the removed item from itemsTemp
                // at the same index once earlier queued changes have been replayed before it.
                this.Synchronize(new PendingChange(MessageType.RemoveAt, index, default(T)));
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }

            set
            {
                this[index] = (T)value;
            }
        }

        public T this[int index]
        {
            get
            {
                var source = this.dispatcher != null && this.dispatcher.CheckAccess() ? this.itemsTemp : this.items;
                T item = source[index];
                return item;
            }

            set
            {
                // Writing by index always throws, for IList callers too.
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Off the GUI thread the change is queued and a timer is started if none is running; on
        /// the GUI thread it is applied at once unless earlier changes are still waiting, and with
        /// no dispatcher it is applied at once.
        /// </summary>
        private void Synchronize(PendingChange message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Off the GUI thread the change is queued under syncRoot. A timer is created only when
            // neither a flush nor a timer is active, and both places that create one check under
            // the lock, so at most one timer exists. A change queued during a flush is picked up
            // by the finally block in FlushQueue.
            if (this.dispatcher != null && !this.dispatcher.CheckAccess())
            {
                bool lockAcquired = false;
                try
                {
                    object temp = this.SyncRoot;
                    // Callers already hold syncRoot. Monitor is re-entrant, so this nested Enter
                    // succeeds on the same thread.
                    Monitor.Enter(temp, ref lockAcquired);
                    this.queue.Enqueue(message);

                    if (this.isFlushing || this.timer != null)
                    {
                        return;
                    }

                    this.timer = new Timer(this.FlushQueue, null, this.messagePublicationFrequency, this.messagePublicationFrequency);
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(this.SyncRoot);
                    }
                }
            }
            else
            {
                lock (this.syncRoot)
                {
                    // On the GUI thread a change must not overtake ones still waiting, so it joins
                    // the queue whenever any are queued or a flush or timer is active. For
                    // example, two worker adds are queued and the GUI thread inserts at 0: the
                    // insert is queued third and replayed after them.
                    if (this.dispatcher != null && (this.queue.Count > 0 || this.isFlushing || this.timer != null))
                    {
                        this.queue.Enqueue(message);
                        return;
                    }
                }

                // Runs on the GUI thread, or on any thread when there is no dispatcher, while the
                // caller still holds syncRoot, so the event handlers run inside that lock.
                this.ProcessMessage(message);
            }
        }

        //Invoked by the timer regularly to publish the changes that have been posted to the queue
        private void FlushQueue(object state)
        {
            PendingChange[] temp;
            Action action = null;

            bool lockAcquired = false;
            try
            {
                Monitor.Enter(this.SyncRoot, ref lockAcquired);

                // Timer callbacks run on pool threads and can overlap. A tick that finds a flush
                // in progress returns and leaves the queue for a later tick.
                if (this.isFlushing)
                {
                    return;
                }

                this.isFlushing = true;
                // The queue is copied and cleared under the lock, so changes arriving after this
                // point wait for the next tick instead of joining this batch.
                temp = this.queue.ToArray();
                this.queue.Clear();
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(this.SyncRoot);
                }
            }

            if (this.needUiReset)
            {
                this.needUiReset = false;
                this.timer.Change(this.messagePublicationFrequency, this.messagePublicationFrequency);
            }

            try
            {
                //Publish the items in the queue
                if (temp.Length > 0)
                {
                    if (action == null)
                    {
                        // The batch is replayed in queue order within one action, so the changes
                        // of a tick are applied together.
                        action = () =>
                        {
                            foreach (var message in temp)
                            {
                                this.ProcessMessage(message);
                            }
                        };
                    }

                    if (this.dispatcher != null)
                    {
                        // With a dispatcher the batch is handed to GuiAsync; without one it is
                        // applied on this timer thread.
                        this.dispatcher.GuiAsync(action);
                    }
                    else
                    {
                        action.Invoke();
                    }
                }
                else
                {
                    //Acquire a lock to prevent new messages from coming in while the timer is stopped
                    bool lockAcquired2 = false;

                    try
                    {
                        Monitor.Enter(this.SyncRoot, ref lockAcquired2);
                        // An empty tick disposes the timer; the null check covers a tick that
                        // finds it already gone. A change queued after the snapshot is not lost,
                        // because the finally block starts a new timer whenever the queue is not
                        // empty.
                        if (this.timer == null)
                        {
                            return;
                        }

                        this.timer.Dispose();
                        this.timer = null;
                    }
                    finally
                    {
                        if (lockAcquired2)
                        {
                            Monitor.Exit(this.SyncRoot);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from replaying without a dispatcher, or from handing the batch over, are
                // logged, and a timer that still exists keeps ticking.
                LoggerHelper.LogError(this, string.Empty, ex);
            }
            finally
            {
                bool lockAcquired2 = false;
                try
                {
                    Monitor.Enter(this.SyncRoot, ref lockAcquired2);
                    // Cleared on every path after the snapshot, including the return for an
                    // already disposed timer, so later ticks and Synchronize see the flush as
                    // over.
                    this.isFlushing = false;
                    if (this.queue.Count > 0 && this.timer == null)
                    {
                        this.timer = new Timer(this.FlushQueue, null, this.messagePublicationFrequency, this.messagePublicationFrequency);
                    }
                }
                finally
                {
                    if (lockAcquired2)
                    {
                        Monitor.Exit(this.SyncRoot);
                    }
                }
            }
        }

        //Applies a message to the items seen by the GUI thread and raises the change notifications
        private void ProcessMessage(PendingChange message)
        {
            // Each case changes itemsTemp before raising events, so handlers that read the
            // collection see the state their event describes.
            switch (message.Type)
            {
                case MessageType.Add:
                    this.itemsTemp.Add(message.Value);
                    this.OnItemAdded(message.Value);
                    break;
                case MessageType.Remove:
                    // The index is taken before removing, so the event reports where the item
                    // stood; with itemsTemp [a, b, c], removing b reports index 1.
                    int idx = this.itemsTemp.IndexOf(message.Value);
                    this.itemsTemp.Remove(message.Value);
                    this.OnItemRemoved(message.Value, idx);
                    break;
                case MessageType.Clear:
                    this.itemsTemp.Clear();
                    this.OnCleared();
                    break;
                case MessageType.Insert:
                    this.itemsTemp.Insert(message.Index, message.Value);
                    this.OnItemInserted(message.Index, message.Value);
                    break;
                case MessageType.RemoveAt:
                    // The item is read before removal so the Remove event can carry it.
                    T item = this.itemsTemp[message.Index];
                    this.itemsTemp.RemoveAt(message.Index);
                    this.OnItemRemoved(item, message.Index);
                    break;
                default:
                    // Reached only by a value outside the five declared message types.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private enum MessageType
        {
            Add = 0,
            Insert = 1,
            Remove = 2,
            RemoveAt = 3,
            Clear = 4
        }

        private sealed class PendingChange
        {
            #region Constructors

            /// <summary>
            /// Used for Clear, which needs neither an index nor a value.
            /// </summary>
            public PendingChange(MessageType type)
            {
                this.Type = type;
            }

            public PendingChange(MessageType type, int index, T value)
            {
                this.Type = type;
                this.Index = index;
                this.Value = value;
            }

            public PendingChange(MessageType type, T value)
            {
                // A null value is rejected here, so Add(null) and Remove(null) on the collection
                // throw ArgumentNullException.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.Type = type;
                this.Value = value;
            }

            #endregion

            #region Properties

            public MessageType Type { get; private set; }

            public int Index { get; private set; }

            public T Value { get; private set; }

            #endregion
        }

        #endregion

        #region Implementation of INotifyCollectionChanged

        /// <summary>
        /// Uses the same compare-and-retry update as PropertyChanged: the new delegate list is
        /// built from a snapshot and written only if the field still holds that snapshot.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.collectionChangedEvent;
                    newHandler =
                        (NotifyCollectionChangedEventHandler)
                        Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref this.collectionChangedEvent, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.collectionChangedEvent;
                    newHandler =
                        (NotifyCollectionChangedEventHandler)
                        Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref this.collectionChangedEvent, newHandler, oldHandler) != oldHandler);
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler eh = this.collectionChangedEvent;
            // The field is read once into a local, so an unsubscribe on another thread between the
            // null check and the call cannot leave a null delegate to invoke.
            eh?.Invoke(this, e);
        }

        private void OnItemAdded(T item)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // The new item is already last in itemsTemp, so its index is Count - 1; appending to
            // [a, b] reports index 2.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.itemsTemp.Count - 1));
        }

        private void OnItemInserted(int index, T item)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        private void OnItemRemoved(T item, int index)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        private void OnCleared()
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Clear is announced as a Reset, which carries no item list.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.propertyChangedEvent;
                    newHandler =
                        (PropertyChangedEventHandler)
                        Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref this.propertyChangedEvent, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.propertyChangedEvent;
                    newHandler =
                        (PropertyChangedEventHandler)
                        Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref this.propertyChangedEvent, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Reads the handler field once, as OnCollectionChanged does; sender is passed through so
        /// the overloads below can report this collection.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler eh = this.propertyChangedEvent;
            eh?.Invoke(sender, e);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(this, e);
        }

        /// <summary>
        /// Convenience for derived classes: wraps the name in PropertyChangedEventArgs and raises
        /// it with this collection as sender.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
