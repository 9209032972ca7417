/*
 * Describes clear, add and remove on a list as a transaction commit action. The generic form,
 * contravariant in T, adds typed Add and Remove overloads.
 */
using GenTool_CsDataServerDalvirenBase;
using Meta.Iface;

namespace Meta.Impl
{
	internal interface ITransactionalListUpdater : ITransactionCommitAction
	{
		void Clear();
		void Add(IMetaObjectInstance item);
		void Remove(IMetaObjectInstance item);
	}
	internal interface ITransactionalListUpdater<in T> : ITransactionalListUpdater
	{
		void Add(T item);
		void Remove(T item);
	}
}
