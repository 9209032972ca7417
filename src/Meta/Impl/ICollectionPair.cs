/*
 * Pairs a read-only collection view with factories for transactional updaters. The generic form,
 * covariant in T, adds a typed updater factory for any meta object type U.
 */
using System;
using Meta.Iface;

namespace Meta.Impl
{
	internal interface ICollectionPair
	{
		bool IsReferenced { get; }
		IMetaCollectionInstance ReadOnly { get; }
		ITransactionalListUpdater NewTransactionUpdater();
		Func<ITransactionalListUpdater> TransactionUpdaterProvider { get; }
	}
	internal interface ICollectionPair<out T> : ICollectionPair where T : class, IMetaObjectInstance
	{
		ITransactionalListUpdater<U> NewTransactionUpdater<U>() where U : class, IMetaObjectInstance;
	}
}
