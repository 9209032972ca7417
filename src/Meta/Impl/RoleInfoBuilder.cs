/*
 * Fluent builders that collect a role's settings and, in Build, pick the matching role-info class.
 * Name, role type, occurrence bounds and accessors are fields inherited from BaseRoleInfoBuilder.
 * Each With... call stores one value and returns the builder, so calls chain. Build picks a
 * collection class when MaxOccurs is above one or negative, an optional class when MinOccurs is
 * zero, and a single-value class otherwise. The static RoleInfoBuilder factories create the two
 * builder kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Meta.Iface;


namespace Meta.Impl
{
  //
  // SimpleRoleInfo
  //
  class SimpleRoleInfoBuilder<BaseType, RawType, RoleType> : BaseRoleInfoBuilder<BaseType, RawType, RoleType, ISimpleRoleInfoBuilder<BaseType, RawType, RoleType>>, ISimpleRoleInfoBuilder<BaseType, RawType, RoleType>
    where BaseType : IMetaObjectInstance
    where RawType : BaseType
  {
    private Action<BaseType, RoleType> mAddPrimitiveFunc;
    /// <summary>
    /// Whether this is non-null is the only thing that makes Build choose RIPrimitiveCollection
    /// over RISimpleCollection.
    /// </summary>
    private Action<BaseType, int> mRemovePrimitiveByIndexAction;


    private Action<RawType, RoleType> mAddPrimitiveRawFunc;
    private Action<RawType, int> mRemovePrimitiveByIndexRawAction;

    /// <summary>
    /// Returns the builder as its fluent interface, so methods in the base builder can hand back
    /// this concrete interface type.
    /// </summary>
    override protected ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> GetThis()
    {
      return this;
    }

    public override IMetaRI<BaseType, RoleType> Build()
    {
      // A negative MaxOccurs takes the collection path just like a value above one. For example,
      // MaxOccurs -1 or 5 gives a collection, while MaxOccurs 1 with MinOccurs 0 gives
      // RIOptionalSimpleObject.
      if (mMaxOccurs > 1 || mMaxOccurs < 0)
      {
        // Only the by-index remove delegate decides this. Setting just WithAddPrimitiveRaw or
        // WithRemovePrimitiveByIndexRaw still yields RISimpleCollection.
        if (mRemovePrimitiveByIndexAction != null)
        {
          return new RIPrimitiveCollection<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueCollectionFunc, mAddPrimitiveFunc, mRemovePrimitiveByIndexAction, mAddPrimitiveRawFunc, mRemovePrimitiveByIndexRawAction, new RIAdditionalInfos(mAdditionalInfos));
        }

        // This variant gets the add delegates and the raw remove action but no by-index removal.
        return new RISimpleCollection<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueCollectionFunc, mAddPrimitiveFunc, mAddFunc, mAddRawFunc, mRemoveRawAction, new RIAdditionalInfos(mAdditionalInfos));
      }

      // MaxOccurs is 0 or 1 here. MinOccurs 0 selects the optional class, which also receives the
      // optional-state getters and setters.
      if (mMinOccurs == 0)
      {
        return new RIOptionalSimpleObject<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mSetValueAction, mGetValueRawFunc, mSetValueRawAction, mGetOptionalFunc, mSetOptionalFunc, mGetOptionalRawFunc, mSetOptionalRawFunc, new RIAdditionalInfos(mAdditionalInfos));
      }
      else
      {
        return new RISimpleObject<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mSetValueAction, mGetValueRawFunc, mSetValueRawAction, new RIAdditionalInfos(mAdditionalInfos));
      }
    }

    public ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithAddPrimitive(Action<BaseType, RoleType> addPrimitiveFunc)
    {
      mAddPrimitiveFunc = addPrimitiveFunc;
      return GetThis();
    }

    public ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithRemovePrimitiveByIndex(Action<BaseType, int> removePrimitiveByIndexAction)
    {
      mRemovePrimitiveByIndexAction = removePrimitiveByIndexAction;
      return GetThis();
    }

    public ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithAddPrimitiveRaw(Action<RawType, RoleType> addPrimitiveRawFunc)
    {
      mAddPrimitiveRawFunc = addPrimitiveRawFunc;
      return GetThis();
    }

    public ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> WithRemovePrimitiveByIndexRaw(Action<RawType, int> removePrimitiveByIndexRawAction)
    {
      mRemovePrimitiveByIndexRawAction = removePrimitiveByIndexRawAction;
      return GetThis();
    }
  }



  class RoleInfoBuilder<BaseType, RawType, RoleType> : BaseRoleInfoBuilder<BaseType, RawType, RoleType, IRoleInfoBuilder<BaseType, RawType, RoleType>>, IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType>
    where BaseType : IMetaObjectInstance
    where RawType : BaseType
    where RoleType : IMetaObjectInstance
  {
    /// <summary>
    /// Types are kept in registration order, and this order becomes the role's type list.
    /// </summary>
    private List<Type> mInterfaceTypes = new List<Type>();
    /// <summary>
    /// Maps each registered type to the factory that creates an instance of it.
    /// </summary>
    private Dictionary<Type, Func<BaseType, RoleType>> mNewAsFunctions = new Dictionary<Type, Func<BaseType, RoleType>>();


    override protected IRoleInfoBuilder<BaseType, RawType, RoleType> GetThis()
    {
      return this;
    }

    /// <summary>
    /// The multi-type variants are used only for Containment roles with at least one type registered
    /// through WithNewAsForType. In every other case the registered types are ignored.
    /// </summary>
    public override IMetaRI<BaseType, RoleType> Build()
    {
      RIRoleTypes<BaseType, RoleType> roleTypes = null;
      if (mRoleType == RoleTypeEnum.Containment && mInterfaceTypes.Count > 0)
      {
        // RIRoleTypes receives a copy of the type list and the factory dictionary itself. It
        // supplies the NewAs and RoleTypes passed to the multi-type classes below.
        roleTypes = new RIRoleTypes<BaseType, RoleType>(mInterfaceTypes.ToArray(), mNewAsFunctions);
      }

      // This is the same collection test as in SimpleRoleInfoBuilder: MaxOccurs above one or
      // negative.
      if (mMaxOccurs > 1 || mMaxOccurs < 0)
      {
        if (roleTypes != null)
        {
          // The multi-type collection receives roleTypes.NewAs in place of mAddFunc.
          return new RIMetaCollectionMultTypes<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueCollectionFunc, roleTypes.NewAs, mRemoveAction, mAddRawFunc, mRemoveRawAction, roleTypes.RoleTypes, new RIAdditionalInfos(mAdditionalInfos));
        }
        else
        {
          return new RIMetaCollectionSingleType<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueCollectionFunc, mAddFunc, mRemoveAction, mAddRawFunc, mRemoveRawAction, new RIAdditionalInfos(mAdditionalInfos));
        }
      }

      if (mMinOccurs == 0)
      {
        if (roleTypes != null)
        {
          return new RIOptionalMetaObjectMultTypes<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mGetValueRawFunc, mSetValueRawAction, mGetOptionalFunc, mSetOptionalFunc, mGetOptionalRawFunc, mSetOptionalRawFunc, roleTypes.NewAs, roleTypes.RoleTypes, new RIAdditionalInfos(mAdditionalInfos));
        }
        else
        {
          return new RIOptionalMetaObjectSingleType<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mGetValueRawFunc, mSetValueRawAction, mGetOptionalFunc, mSetOptionalFunc, mGetOptionalRawFunc, mSetOptionalRawFunc, new RIAdditionalInfos(mAdditionalInfos));
        }
      }
      else
      {
        // This is the required single object case, with MaxOccurs 0 or 1. For example, a
        // Containment role with MinOccurs 1, MaxOccurs 1 and two registered types gives
        // RIMetaObjectMultTypes.
        if (roleTypes != null)
        {
          return new RIMetaObjectMultTypes<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mGetValueRawFunc, mSetValueRawAction, roleTypes.NewAs, roleTypes.RoleTypes, new RIAdditionalInfos(mAdditionalInfos));
        }
        else
        {
          return new RIMetaObjectSingleType<BaseType, RawType, RoleType>(mName, mRoleType, mMinOccurs, mMaxOccurs, mGetValueFunc, mGetValueRawFunc, mSetValueRawAction, new RIAdditionalInfos(mAdditionalInfos));
        }
      }
    }

    public IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithNewAs(Func<BaseType, Type, RoleType> newAsFunc)
    {
      return this;
    }

    public IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithNewAsForType(Type type, Func<BaseType, RoleType> newAsForTypeFunc)
    {
      mInterfaceTypes.Add(type);
      // Registering the same type twice makes Dictionary.Add throw ArgumentException.
      mNewAsFunctions.Add(type, newAsForTypeFunc);
      return this;
    }

    public IRoleInfoMultipleInterfacesBuilder<BaseType, RawType, RoleType> WithMultipleInterfaces()
    {
      return this;
    }
  }




  [System.Runtime.InteropServices.ComVisible(false)]
  internal sealed class RoleInfoBuilder
  {
    /// <summary>
    /// RoleType is unconstrained here, unlike in newRoleBuilder, which requires
    /// IMetaObjectInstance.
    /// </summary>
    public static ISimpleRoleInfoBuilder<BaseType, RawType, RoleType> newSimpleRoleBuilder<BaseType, RawType, RoleType>()
      where BaseType : IMetaObjectInstance
      where RawType : BaseType
    {
      return new SimpleRoleInfoBuilder<BaseType, RawType, RoleType>();
    }

    /// <summary>
    /// Role values must implement IMetaObjectInstance, which the multi-type containment support
    /// relies on.
    /// </summary>
    public static IRoleInfoBuilder<BaseType, RawType, RoleType> newRoleBuilder<BaseType, RawType, RoleType>()
      where BaseType : IMetaObjectInstance
      where RawType : BaseType
      where RoleType : IMetaObjectInstance
    {
      return new RoleInfoBuilder<BaseType, RawType, RoleType>();
    }
  }
}
