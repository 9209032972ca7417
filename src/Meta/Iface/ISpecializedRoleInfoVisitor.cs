/*
 * Declares a visitor returning Ret with one Visit overload per role kind: single simple object,
 * single meta object, and simple, primitive or meta collection. Single-object overloads also
 * receive the optional-object view. Meta overloads receive the role-types view and require
 * ValueType to be an IMetaObjectInstance.
 */
using System;

namespace Meta.Iface
{
	// High-level role mgmt
	internal interface ISpecializedRoleInfoVisitor<Ret>
	{
		// Single Objects
		Ret Visit<BaseType, RawType, ValueType>(IMetaRISimpleObjectRaw<BaseType, RawType, ValueType> roleInfo,
			IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional) where BaseType : IMetaObjectInstance where RawType : BaseType;
		/// <summary>
		/// Unlike the simple-object overload, ValueType must be an IMetaObjectInstance here, which
		/// is why riTypes can be typed on it.
		/// </summary>
		Ret Visit<BaseType, RawType, ValueType>(IMetaRIMetaObjectRaw<BaseType, RawType, ValueType> roleInfo,
			IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional,
			IMetaRIRoleTypes<BaseType, ValueType> riTypes) where BaseType : IMetaObjectInstance where RawType : BaseType where ValueType : IMetaObjectInstance;

		// Collections
		Ret Visit<BaseType, RawType, ValueType>(IMetaRISimpleCollectionRaw<BaseType, RawType, ValueType> roleInfo) where BaseType : IMetaObjectInstance where RawType : BaseType;
		/// <summary>
		/// Like the simple collection overload, this one receives no extra view, so callers pass
		/// only roleInfo.
		/// </summary>
		Ret Visit<BaseType, RawType, ValueType>(IMetaRIPrimitiveCollectionRaw<BaseType, RawType, ValueType> roleInfo) where BaseType : IMetaObjectInstance where RawType : BaseType;
		Ret Visit<BaseType, RawType, ValueType>(IMetaRIMetaCollectionRaw<BaseType, RawType, ValueType> roleInfo,
			IMetaRIRoleTypes<BaseType, ValueType> riTypes) where BaseType : IMetaObjectInstance where RawType : BaseType where ValueType : IMetaObjectInstance;
	}
}
