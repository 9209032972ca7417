/*
 * Fluent builders that collect delegates and settings for a role description, then produce it with
 * Build. Each With method returns BuilderType, so a derived builder keeps its own type across
 * chained calls. The meta-object builder can switch to a multiple-interfaces builder that adds
 * creation delegates keyed by Type. The simple builder adds primitive add and remove-by-index.
 * Most accessors come in pairs, one taking BaseType and a Raw one taking RawType, which the
 * constraints require to derive from BaseType.
 */
using System;
using System.Runtime.InteropServices;
using Meta.Iface;

namespace Meta.Impl
{
	[ComVisible(false)]
	internal interface IBaseRoleInfoBuilder<BaseType, RawType, RoleType, BuilderType>
		where BaseType : IMetaObjectInstance
		where RawType : BaseType
	{
		BuilderType WithName(string name);
		BuilderType WithType(RoleTypeEnum roleType);
		/// <summary>
		/// No ordering or range check is made between minOccurs and maxOccurs.
		/// </summary>
		BuilderType WithMultiplicity(int minOccurs, int maxOccurs);
		BuilderType WithGetValue(Func<BaseType, RoleType> getValueFunc);
		BuilderType WithSetValue(Action<BaseType, RoleType> setValueAction);
		BuilderType WithGetValueRaw(Func<RawType, RoleType> getValueFunc);
		BuilderType WithSetValueRaw(Action<RawType, RoleType> setValueAction);
		BuilderType WithGetValueCollection(Func<BaseType, IMetaCollectionInstance<RoleType>> getValueCollectionFunc);
		/// <summary>
		/// The non-raw add delegate returns a RoleType, while WithAddRaw takes an Action with no
		/// result.
		/// </summary>
		BuilderType WithAdd(Func<BaseType, RoleType> addFunc);
		BuilderType WithRemove(Action<BaseType, RoleType> removeAction);
		BuilderType WithAddRaw(Action<RawType, RoleType> addFunc);
		BuilderType WithRemoveRaw(Action<RawType, RoleType> removeAction);
		BuilderType WithGetOptional(Func<BaseType, bool> getOptionalFunc);
		BuilderType WithSetOptional(Action<BaseType, bool> setOptionalFunc);
		BuilderType WithGetOptionalRaw(Func<RawType, bool> getOptionalFunc);
		BuilderType WithSetOptionalRaw(Action<RawType, bool> setOptionalFunc);
		/// <summary>
		/// The info is given as a factory delegate of type T rather than as a ready value.
		/// </summary>
		BuilderType WithAdditionalInfo<T>(Func<T> additionalInfoBuilderFunc);
		/// <summary>
		/// The result is typed only on BaseType and RoleType, so RawType does not appear in the
		/// built description.
		/// </summary>
		IMetaRI<BaseType, RoleType> Build();
	}

	[ComVisible(false)]
	internal interface IRoleInfoBuilder<BaseType, RawType, RoleType> : IBaseRoleInfoBuilder<BaseType, RawType, RoleType, IRoleInfoBuilder<BaseType, RawType, RoleType>>
		where BaseType : IMetaObjectInstance
		where RawType : BaseType
		where RoleType : IMetaObjectInstance
	{
		/// <summary>
		/// The base With methods on the returned builder return IRoleInfoBuilder, so a chain that
		/// calls them loses access to WithNewAs and WithNewAsForType.
		/// </summary>
		IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithMultipleInterfaces();
	}

	[ComVisible(false)]
	internal interface ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> : IBaseRoleInfoBuilder<BaseType, RawType, RoleType, ISimpleRoleInfoBuilder<BaseType, RawType, RoleType>>
		where BaseType : IMetaObjectInstance
		where RawType : BaseType
	{
		/// <summary>
		/// Primitive removal goes by index, while WithRemove takes the value itself.
		/// </summary>
		ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithAddPrimitive(Action<BaseType, RoleType> addPrimitiveFunc);
		ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithRemovePrimitiveByIndex(Action<BaseType, int> removePrimitiveByIndexAction);
		ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithAddPrimitiveRaw(Action<RawType, RoleType> addPrimitiveRawFunc);
		ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithRemovePrimitiveByIndexRaw(Action<RawType, int> removePrimitiveByIndexRawAction);
	}

	[ComVisible(false)]
	internal interface IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> : IRoleInfoBuilder<BaseType, RawType, RoleType>
		where BaseType : IMetaObjectInstance
		where RawType : BaseType
		where RoleType : IMetaObjectInstance
	{
		/// <summary>
		/// The delegate receives the requested Type as an argument, whereas WithNewAsForType ties a
		/// delegate to one fixed Type.
		/// </summary>
		IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithNewAs(Func<BaseType, Type, RoleType> newAsFunc);
		IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithNewAsForType(Type type, Func<BaseType, RoleType> newAsFunc);
	}
}
