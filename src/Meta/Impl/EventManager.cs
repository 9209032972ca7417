using System;
using System.ComponentModel;
using System.Collections.Specialized;
using Meta.Iface;

namespace Meta.Impl
{
    /// <summary>
    /// Binds one level to the manager's containers. The overload picks the property or the
    /// collection container by instance kind.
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

    internal class EventRegistratorFinal<T> : IEventRegistratorFinal<T>
    {
        internal readonly object mLock;
        private T notify;

        public EventRegistratorFinal(object l, T notify)
        {
            mLock = l;
            this.notify = notify;
        }

        /// <summary>
        /// The action runs under the shared lock, so attaching and detaching handlers serialize
        /// with For and ForEachLevelNotify.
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
