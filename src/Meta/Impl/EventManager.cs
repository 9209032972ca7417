/*
 * Routes change-event registrations into a per-tree store. An EventRegistrator fixes a level and
 * forwards each For call to the property or collection container of its EventManager. The returned
 * EventRegistratorFinal runs a caller's action against the notifier for that instance and level
 * while holding the shared lock, so work on a notifier never interleaves with the containers'
 * bookkeeping.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using Meta.Iface;

namespace Meta.Impl
{
    /// <summary>
    /// Holds the registrations for the change events of one tree. Both containers share one lock
    /// object, so registration and notification of instances and collections serialize on it.
    /// </summary>
    internal class EventManager
    {
        /// <summary>
        /// Notifiers for property changes, keyed by object instance; the collection container below
        /// is keyed by collection instance.
        /// </summary>
        internal readonly EventDelegatesContainer<IMetaObjectInstance, INotifyPropertyChanged, NotifyPropertyChangedDelegator> mInstancePropertyChanged;
        internal readonly EventDelegatesContainer<IMetaCollectionInstance, INotifyCollectionChanged, NotifyCollectionChangedDelegator> mCollectionInstanceChanged;

        public EventManager()
        {
            object sharedLock = new object();
            mInstancePropertyChanged   = new EventDelegatesContainer<IMetaObjectInstance, INotifyPropertyChanged, NotifyPropertyChangedDelegator>(sharedLock);
            mCollectionInstanceChanged = new EventDelegatesContainer<IMetaCollectionInstance, INotifyCollectionChanged, NotifyCollectionChangedDelegator>(sharedLock);
        }
    }

    /// <summary>
    /// Every registration made through one registrator uses the same level, which sets that
    /// notifier's position in the ordered per-instance list.
    /// </summary>
    internal class EventRegistrator : IEventRegistrator
    {
        private EventManager mEventManager;
        private int mLevel;

        public EventRegistrator(EventManager eventManager, int level)
        {
            mEventManager = eventManager;
            mLevel        = level;
        }

        public IEventRegistratorFinal<INotifyPropertyChanged> For(IMetaObjectInstance instance)
        {
            return mEventManager.mInstancePropertyChanged.For(instance, mLevel);
        }

        public IEventRegistratorFinal<INotifyCollectionChanged> For(IMetaCollectionInstance instance)
        {
            return mEventManager.mCollectionInstanceChanged.For(instance, mLevel);
        }
    }

    /// <summary>
    /// Pairs a single notifier with the lock of the container that produced it.
    /// </summary>
    internal class EventRegistratorFinal<T> : IEventRegistratorFinal<T>
    {
        internal readonly object mLock;
        private T notify;

        public EventRegistratorFinal(object sharedLock, T notify)
        {
            mLock = sharedLock;
            this.notify = notify;
        }

        /// <summary>
        /// The action runs under the shared lock. Every For call and every list snapshot in the
        /// tree waits until it finishes.
        /// </summary>
        public void Do(Action<T> action)
        {
            lock(mLock)
            {
                action(notify);
            }
        }
    }
}
