/*
 * Extends ObservableCollection<T> so that each change notification reaches every subscriber on
 * that subscriber's own thread, and lets a batch of adds or removes go out as one Reset.
 * CollectionChanged subscriptions are kept in a private field. OnCollectionChanged walks that
 * field one handler at a time and marshals through a Dispatcher when the handler's target is, or
 * weakly references, a DispatcherObject. isSupressNotification makes OnCollectionChanged drop
 * events while it is set; the batch methods, Suspend, Resume and Refresh change or read it under
 * disposeLock.
 */
namespace OBVENO.Common.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using OBVENO.Common.Logging;

    public class ThreadSafeObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        #region events

        /// <summary>
        /// Subscriptions go to collectionChanged rather than the base event, so they are raised
        /// only by this class's OnCollectionChanged. Both accessors update the field without a
        /// lock: they build the new delegate list from a snapshot and retry whenever another thread
        /// swapped the field between the read and the CompareExchange.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.collectionChanged;
                    newHandler =
                        (NotifyCollectionChangedEventHandler)
                        Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.collectionChanged, newHandler, oldHandler) != oldHandler);

            }

            remove
            {
                NotifyCollectionChangedEventHandler oldHandler;
                NotifyCollectionChangedEventHandler newHandler;
                do
                {
                    oldHandler = this.collectionChanged;
                    newHandler =
                        (NotifyCollectionChangedEventHandler)
                        Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.collectionChanged, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion

        #region Fields

        private readonly object disposeLock = new object();

        /// <summary>
        /// While true, OnCollectionChanged returns without raising anything, both for single
        /// changes and for Refresh.
        /// </summary>
        private bool isSupressNotification;
        private NotifyCollectionChangedEventHandler collectionChanged;

        #endregion

        #region Constructors

        public ThreadSafeObservableCollection()
        {
        }

        public ThreadSafeObservableCollection(List<T> list)
            : base(list)
        {
        }

        public ThreadSafeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        #endregion

        #region Implementation of INotifyCollectionChanged

        /// <summary>
        /// Appends each item through InsertItem, whose own notifications the flag drops, then
        /// raises a single Reset. An empty sequence still raises Reset. If enumerating or inserting
        /// throws, finally clears the flag but the Reset is skipped, so items added before the
        /// failure go unannounced. The flag is false afterwards, which also ends an earlier
        /// Suspend.
        /// </summary>
        public void Add(IEnumerable<T> items)
        {
            lock (this.disposeLock)
            {
                this.isSupressNotification = true;
                try
                {
                    foreach (var item in items)
                    {
                        this.InsertItem(this.Count, item);
                    }
                }
                finally
                {
                    this.isSupressNotification = false;
                }

                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void Remove(IEnumerable<T> items)
        {
            lock (this.disposeLock)
            {
                this.isSupressNotification = true;
                try
                {
                    foreach (var item in items)
                    {
                        // Collection<T>.Remove takes out the first equal item and skips items not
                        // present, so a value listed twice removes two occurrences.
                        base.Remove(item);
                    }
                }
                finally
                {
                    this.isSupressNotification = false;
                }

                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Nothing is raised by Suspend or Resume; Resume only lets later changes through, and
        /// Refresh is the way to announce what happened in between.
        /// </summary>
        public void Suspend()
        {
            lock (this.disposeLock)
            {
                this.isSupressNotification = true;
            }
        }

        public void Resume()
        {
            lock (this.disposeLock)
            {
                this.isSupressNotification = false;
            }
        }

        public void Refresh()
        {
            lock (this.disposeLock)
            {
                if (this.isSupressNotification)
                {
                    return;
                }

                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Blocks handlers from changing the collection while it is being raised, those run
            // through a dispatcher included.
            using (this.BlockReentrancy())
            {
                if (this.isSupressNotification)
                {
                    return;
                }

                NotifyCollectionChangedEventHandler eh = this.collectionChanged;
                if (eh == null)
                {
                    return;
                }

                // Each handler is invoked separately, so one that throws or belongs to another
                // thread doesn't stop the rest.
                var delegates = eh.GetInvocationList()
                    .OfType<NotifyCollectionChangedEventHandler>();

                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    try
                    {
                        Action action = null;
                        DispatcherObject dispatcherObject = handler.Target as DispatcherObject;

                        if (dispatcherObject == null)
                        {
                            // A handler whose target is a WeakReference is marshalled to the
                            // dispatcher of the referenced object, as long as that object is still
                            // alive and is a DispatcherObject.
                            WeakReference wr = handler.Target as WeakReference;
                            if (wr != null)
                            {
                                dispatcherObject = wr.Target as DispatcherObject;
                            }
                        }

                        if (dispatcherObject == null)
                        {
                            // Handlers with no target, such as static ones, run on the raising
                            // thread. A target whose type name contains this text is sent to the
                            // application dispatcher, and any other target runs on the raising
                            // thread.
                            if (handler.Target != null && handler.Target.GetType().Name.Contains("BindingListCollectionView"))
                            {
                                Application.Current.Dispatcher.Invoke(
                                    action = () => handler(this, e));
                            }
                            else
                            {
                                handler(this, e);
                            }
                        }
                        else
                        {
                            // Run before the change returns, so the handler reads the collection
                            // as e describes it and no later change runs beside it.
                            dispatcherObject.Dispatcher.Invoke(() =>
                            {
                                // Exceptions thrown inside the dispatched call are swallowed here,
                                // so they never reach the logging below.
                                try
                                {
                                    handler(this, e);
                                }
                                catch
                                {
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and moves on to the next handler, so a failing
                        // subscriber or dispatcher call never undoes or stops the change itself.
                        Logger.LogDebug("Collection changed {{{0}}}", ex);
                    }
                }
            }
        }

        #endregion
    }
}
