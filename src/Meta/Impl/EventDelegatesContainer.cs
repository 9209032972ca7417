/*
 * Keeps, for each watched instance, a list of notifier objects ordered by ascending level, guarded
 * by a lock that may be shared with other containers. For finds or inserts the notifier for one
 * instance and level and wraps it in a registrator that runs actions under the same lock.
 * ForEachLevelNotify copies an instance's list under the lock and then hands each level and
 * notifier to a callback outside it, highest level first.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Meta.Iface;

namespace Meta.Impl
{
    /// <summary>
    /// N is the concrete notifier created on demand through new(); callers only see it as I.
    /// </summary>
    internal class EventDelegatesContainer<K, I, N> where N : I, new()
    {
        /// <summary>
        /// Supplied by the owner so that several containers can serialize on one object.
        /// </summary>
        internal readonly object mLock;

        // Access to mDelegates needs to be protected by the mLock
        protected Dictionary<K, List<KeyValuePair<int, N>>> mDelegates
            = new Dictionary<K, List<KeyValuePair<int, N>>>();

        public EventDelegatesContainer(object sharedLock)
        {
            mLock = sharedLock;
        }

        public IEventRegistratorFinal<I> For(K instance, int level)
        {
            N notify;
            List<KeyValuePair<int, N>> levelNotify;
            lock (mLock)
            {
                if (!mDelegates.TryGetValue(instance, out levelNotify))
                {
                    // Most instances are expected to register on a single level, so the list
                    // starts with room for one entry.
                    levelNotify = new List<KeyValuePair<int, N>>(1);
                    mDelegates.Add(instance, levelNotify);
                }

                notify = GetOrCreateNotify(levelNotify, level);
            }

            return new EventRegistratorFinal<I>(mLock, notify);
        }

        /// <summary>
        /// Keeps the list sorted by level. Example: with keys [0, 2] and level 1, the scan stops at
        /// index 1 because 2 is not below 1; the key there is not 1, so a new notifier is inserted,
        /// giving [0, 1, 2]. Asking for level 2 afterwards stops at index 2 and reuses the existing
        /// notifier.
        /// </summary>
        private static N GetOrCreateNotify(List<KeyValuePair<int, N>> levelNotify, int level)
        {
            N notify;
            int i;
            // The empty body is intended: the scan only advances i to the first entry whose key is
            // not below level.
            for (i = 0; (i < levelNotify.Count) && (levelNotify[i].Key < level); ++i)
            {
            }

            if ((i < levelNotify.Count) && (levelNotify[i].Key == level))
            {
                notify = levelNotify[i].Value;
            }
            else
            {
                notify = new N();
                levelNotify.Insert(i, new KeyValuePair<int, N>(level, notify));
            }
            return notify;
        }

        internal void ForEachLevelNotify(K instance, Action<int, N> action)
        {
            KeyValuePair<int, N>[] levelNotify;
            lock (mLock)
            {
                List<KeyValuePair<int, N>> internalLevelNotify;
                if (mDelegates.TryGetValue(instance, out internalLevelNotify))
                {
                    levelNotify = internalLevelNotify.ToArray();
                }
                else
                {
                    // An unknown instance yields an empty array, so the callback never runs.
                    levelNotify = new KeyValuePair<int, N>[0];
                }
            }

            // Reverse makes higher levels run first. Running the callbacks on the copy lets other
            // threads register while they execute.
            foreach(KeyValuePair<int, N> kvp in levelNotify.Reverse())
            {
                action(kvp.Key, kvp.Value);
            }
        }

    }
}
