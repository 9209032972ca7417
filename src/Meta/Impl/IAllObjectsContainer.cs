/*
 * Exposes every held object of type T, or only those of a subtype U.
 */
using Meta.Iface;

namespace Meta.Impl
{
	internal interface IAllObjectsContainer<T> where T : class, IMetaObjectInstance
	{
		IMetaEnumerable<T> AllObjects { get; }
		IMetaEnumerable<U> GetAllObjectsOfType<U>() where U : class, T;
	}
}
