/*
 * Memoizes closed generic methods built from one open generic method, keyed by lists of type
 * arguments that are compared element by element. A lookup first tries the concurrent dictionary
 * without locking and takes the lock only to build a missing entry. The delegator classes defined
 * alongside hold the event subscribers of one notifier slot. They raise those subscribers through
 * the shared Events helper, turning a role name or a collection action into the matching event
 * arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using Meta.Iface;
using Meta.Impl;
using System.Collections;

namespace Meta.Impl
{
    internal sealed class GenericMethodCache
    {
        private MethodInfo mBaseMethod;
        /// <summary>
        /// Arrays compare by reference by default. The custom comparer is what lets a fresh params
        /// array find an earlier entry with the same types.
        /// </summary>
        private ConcurrentDictionary<Type[], MethodInfo> mGenericMethods = new ConcurrentDictionary<Type[], MethodInfo>(new TypeArrayEqualityComparer());

        public GenericMethodCache(MethodInfo baseMethod)
        {
            mBaseMethod = baseMethod;
        }

        /// <summary>
        /// MakeGenericMethod throws ArgumentException when the number of type arguments is wrong or
        /// a constraint is not met, and in that case nothing is cached.
        /// </summary>
        public MethodInfo GetGenericMethod(params Type[] typeArguments)
        {
            MethodInfo method;
            if (!mGenericMethods.TryGetValue(typeArguments, out method))
            {
                lock (mGenericMethods)
                {
                    // Checked again under the lock so two threads racing on a new key do not both
                    // make it. The read outside the lock is safe on the concurrent dictionary.
                    if (!mGenericMethods.TryGetValue(typeArguments, out method))
                    {
                        method = mBaseMethod.MakeGenericMethod(typeArguments);
                        mGenericMethods.TryAdd(typeArguments, method);
                    }
                }
            }

            return method;
        }

        private class TypeArrayEqualityComparer : IEqualityComparer<Type[]>
        {
            /// <summary>
            /// True only for the same length and the same Type object at each position. Order
            /// matters, so [A, B] differs from [B, A].
            /// </summary>
            public bool Equals(Type[] x, Type[] y)
            {
                if (x.Length != y.Length)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < x.Length; i++)
                    {
                        if (x[i] != y[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// An empty array hashes to 17. One type with hash code 5 gives 17 * 23 + 5 = 396. Each
            /// further type multiplies by 23 again before adding, so order affects the hash just as
            /// it affects equality.
            /// </summary>
            public int GetHashCode(Type[] obj)
            {
                int hash = 17;
                for (int i = 0; i < obj.Length; i++)
                {
                    hash = hash * 23 + obj[i].GetHashCode();
                }
                return hash;
            }
        }
    }
}

namespace Meta.Impl
{
    /// <summary>
    /// Raise sends PropertyChanged with the role name as the property name and passes the sender
    /// through unchanged.
    /// </summary>
    internal class NotifyPropertyChangedDelegator : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Raise(object sender, string roleName)
        {
            GenTool_CsDataServerDalvirenBase.Events.Events.RaisePropertyChanged(PropertyChanged, sender, new PropertyChangedEventArgs(roleName));
        }
    }

    /// <summary>
    /// The two Raise overloads differ only in whether the item's index goes into the event
    /// arguments.
    /// </summary>
    internal class NotifyCollectionChangedDelegator : INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Raise(object sender, NotifyCollectionChangedAction action, object item)
        {
            GenTool_CsDataServerDalvirenBase.Events.Events.RaiseCollectionChanged(CollectionChanged, sender, new NotifyCollectionChangedEventArgs(action, item));
        }

        public void Raise(object sender, NotifyCollectionChangedAction action, object item, int index)
        {
            GenTool_CsDataServerDalvirenBase.Events.Events.RaiseCollectionChanged(CollectionChanged, sender, new NotifyCollectionChangedEventArgs(action, item, index));
        }
    }
}
