/*
 * Defines role-info objects that each describe one role of a meta object instance as a set of
 * delegates: getters and setters, collection add and remove operations, presence flags for
 * optional roles, and a factory plus a Type list for roles that accept several types. Each
 * constructor forwards name, role kind and multiplicity to RIBase and stores its delegates
 * unchanged. Consumers learn which kind they hold through Accept, which calls the matching visitor
 * overload and passes the same object again, or null, for the optional and role-types views.
 * BaseRoleInfoBuilder collects the same delegates through chained With calls and leaves building
 * the concrete object to its subclasses.
 */
using System;
using System.Collections.Generic;

namespace Meta.Impl
{
    /// <summary>
    /// Role info for a collection of meta objects whose elements may be of several Types. It is
    /// also its own role-types view, so Accept can hand the visitor both at once.
    /// </summary>
    internal sealed class RIMetaCollectionMultTypes<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaCollectionRaw<BaseType, RawType, RoleType>,
    		Iface.IMetaRIRoleTypes<BaseType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        #region IMetaRIMetaCollectionRaw<BaseType, RawType, RoleType> Members

        public Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> GetValue { get; internal set; }
        public Func<BaseType, RoleType> AddNew { get; private set; }
        /// <summary>
        /// Takes the owner and a Type, so the caller chooses which of the types from RoleTypes to
        /// create. This is the creation path for the multi-type collection.
        /// </summary>
        public Func<BaseType, Type, RoleType> NewAs { get; internal set; }
        public Action<BaseType, RoleType> Remove { get; internal set; }
        /// <summary>
        /// The Raw delegates take RawType rather than BaseType, so they can only be called with the
        /// narrower owner type. The other delegates accept any BaseType.
        /// </summary>
        public Action<RawType, RoleType> AddRaw { get; internal set; }
        public Action<RawType, RoleType> RemoveRaw { get; internal set; }

        #endregion

        #region IMetaRIRoleTypes<BaseType, RoleType> Members

        /// <summary>
        /// A function rather than an array, so the Type list is produced each time it is invoked
        /// and can be built lazily by whoever supplies it.
        /// </summary>
        public Func<Type[]> RoleTypes { get; internal set; }

        #endregion

        /// <summary>
        /// Takes no addNew argument, because new elements come from newAs. The true passed to
        /// RIBase is what all three multi-type variants pass; the single-type and simple variants
        /// pass false.
        /// </summary>
        public RIMetaCollectionMultTypes(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> getValue,
			Func<BaseType, Type, RoleType> newAs,
			Action<BaseType, RoleType> remove,
			Action<RawType, RoleType> addRaw,
			Action<RawType, RoleType> removeRaw,
			Func<Type[]> roleTypes,
            RIAdditionalInfos additionalInfos)
            : base(name, true, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            // Delegates are stored as given. A null one is kept without complaint and fails only
            // when something invokes it.
            this.GetValue = getValue;
            this.NewAs = newAs;
            this.Remove = remove;
            this.AddRaw = addRaw;
            this.RemoveRaw = removeRaw;
            this.RoleTypes = roleTypes;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // The visitor receives this object twice, once as the role info and once as its
            // role-types view. A multi-type collection always passes a non-null role-types
            // argument, so the visitor can offer the Type list for NewAs.
            return visitor.Visit(this, this);
        }
    }


    /// <summary>
    /// Collection of meta objects with one fixed element type. Creation takes no Type argument, and
    /// Accept reports no role-types view.
    /// </summary>
    internal sealed class RIMetaCollectionSingleType<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaCollectionRaw<BaseType, RawType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        /// <summary>
        /// Takes the same arguments as the multi-type collection, except that addNew replaces newAs
        /// and roleTypes. The base receives false.
        /// </summary>
        public RIMetaCollectionSingleType(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> getValue,
			Func<BaseType, RoleType> addNew,
			Action<BaseType, RoleType> remove,
			Action<RawType, RoleType> addRaw,
			Action<RawType, RoleType> removeRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.AddNew = addNew;
            this.Remove = remove;
            this.AddRaw = addRaw;
            this.RemoveRaw = removeRaw;
        }

        #region IMetaRIMetaCollectionRaw<BaseType, RawType, RoleType> Members

        public Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> GetValue { get; internal set; }
        public Func<BaseType, RoleType> AddNew { get; internal set; }
        public Action<BaseType, RoleType> Remove { get; internal set; }
        public Action<RawType, RoleType> AddRaw { get; internal set; }
        public Action<RawType, RoleType> RemoveRaw { get; internal set; }

        #endregion

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // Passing null for the role-types argument, not a different overload, tells the
            // visitor that this collection has one fixed role type, so one visitor method serves
            // both variants.
            return visitor.Visit(this, null);
        }
    }

    /// <summary>
    /// Collection whose RoleType is not constrained to IMetaObjectInstance, unlike the meta
    /// collections, so it can hold plain values. It offers Add for an existing value as well as
    /// AddNew, but has no non-raw Remove.
    /// </summary>
    internal sealed class RISimpleCollection<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRISimpleCollectionRaw<BaseType, RawType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
    {
        public RISimpleCollection(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> getValue,
			Action<BaseType, RoleType> add,
			Func<BaseType, RoleType> addNew,
			Action<RawType, RoleType> addRaw,
			Action<RawType, RoleType> removeRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.Add = add;
            this.AddNew = addNew;
            this.AddRaw = addRaw;
            this.RemoveRaw = removeRaw;
        }

        #region IMetaRISimpleCollectionRaw<BaseType, RawType, RoleType> Members

        public Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> GetValue { get; internal set; }
        public Action<BaseType, RoleType> Add { get; internal set; }
        public Func<BaseType, RoleType> AddNew { get; internal set; }
        public Action<RawType, RoleType> AddRaw { get; internal set; }
        public Action<RawType, RoleType> RemoveRaw { get; internal set; }

        #endregion

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // The overload is chosen at compile time from this class's own type, so no extra
            // arguments are needed to tell it apart from the other collection kinds.
            return visitor.Visit(this);
        }
    }


    /// <summary>
    /// Collection of values that are removed by position rather than by value. New items are always
    /// passed in whole through Add or AddRaw, since there is no AddNew.
    /// </summary>
    internal sealed class RIPrimitiveCollection<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIPrimitiveCollectionRaw<BaseType, RawType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
    {
        public RIPrimitiveCollection(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> getValue,
			Action<BaseType, RoleType> add,
			Action<BaseType, int> removeByIndex,
			Action<RawType, RoleType> addRaw,
			Action<RawType, int> removeByIndexRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.Add = add;
            this.RemoveByIndex = removeByIndex;
            this.AddRaw = addRaw;
            this.RemoveByIndexRaw = removeByIndexRaw;
        }

        #region IMetaRIPrimitiveCollectionRaw<BaseType, RawType, RoleType> Members

        public Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> GetValue { get; internal set; }
        public Action<BaseType, RoleType> Add { get; internal set; }
        /// <summary>
        /// Removal is by index, which lets the caller pick one of several equal values. Range
        /// checking is left to the supplied delegate.
        /// </summary>
        public Action<BaseType, int> RemoveByIndex { get; internal set; }
        public Action<RawType, RoleType> AddRaw { get; internal set; }
        public Action<RawType, int> RemoveByIndexRaw { get; internal set; }

        #endregion

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // Same single-argument form as the simple collection; the primitive-collection
            // interface type selects its own overload.
            return visitor.Visit(this);
        }
    }

    /// <summary>
    /// Optional single meta object that may be one of several types. It implements the meta-object,
    /// optional and role-types views itself, and Accept passes all three.
    /// </summary>
    internal sealed class RIOptionalMetaObjectMultTypes<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaObjectRaw<BaseType, RawType, RoleType>,
    		Iface.IMetaRIOptionalObjectRaw<BaseType, RawType>,
    		Iface.IMetaRIRoleTypes<BaseType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }
        /// <summary>
        /// IsSpecified and SetSpecified read and write a presence flag for the owner, kept apart
        /// from GetValue and GetValueRaw.
        /// </summary>
        public Func<BaseType, bool> IsSpecified { get; internal set; }
        public Action<BaseType, bool> SetSpecified { get; internal set; }
        public Func<RawType, bool> IsSpecifiedRaw { get; internal set; }
        public Action<RawType, bool> SetSpecifiedRaw { get; internal set; }
        /// <summary>
        /// There is no value setter taking BaseType. A new value comes from NewAs with a chosen
        /// Type, while SetValueRaw writes one directly on a RawType owner.
        /// </summary>
        public Func<BaseType, Type, RoleType> NewAs { get; internal set; }

        #region IMetaRIRoleTypes<BaseType, RoleType> Members

        public Func<Type[]> RoleTypes { get; internal set; }

        #endregion

        public RIOptionalMetaObjectMultTypes(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
			Func<BaseType, bool> isSpecified,
			Action<BaseType, bool> setSpecified,
			Func<RawType, bool> isSpecifiedRaw,
			Action<RawType, bool> setSpecifiedRaw,
			Func<BaseType, Type, RoleType> newAs,
			Func<Type[]> roleTypes,
            RIAdditionalInfos additionalInfos)
            : base(name, true, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
            this.IsSpecified = isSpecified;
            this.SetSpecified = setSpecified;
            this.IsSpecifiedRaw = isSpecifiedRaw;
            this.SetSpecifiedRaw = setSpecifiedRaw;
            this.NewAs = newAs;
            this.RoleTypes = roleTypes;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // Arguments are in the order role, optional view, role-types view; here the same
            // object fills all three.
            return visitor.Visit(this, this, this);
        }
    }


    /// <summary>
    /// Optional meta object of one fixed type: the multi-type version without NewAs and RoleTypes,
    /// and with false passed to the base.
    /// </summary>
    internal sealed class RIOptionalMetaObjectSingleType<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaObjectRaw<BaseType, RawType, RoleType>,
    		Iface.IMetaRIOptionalObjectRaw<BaseType, RawType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }
        public Func<BaseType, bool> IsSpecified { get; internal set; }
        public Action<BaseType, bool> SetSpecified { get; internal set; }
        public Func<RawType, bool> IsSpecifiedRaw { get; internal set; }
        public Action<RawType, bool> SetSpecifiedRaw { get; internal set; }

        public RIOptionalMetaObjectSingleType(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
			Func<BaseType, bool> isSpecified,
			Action<BaseType, bool> setSpecified,
			Func<RawType, bool> isSpecifiedRaw,
			Action<RawType, bool> setSpecifiedRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
            this.IsSpecified = isSpecified;
            this.SetSpecified = setSpecified;
            this.IsSpecifiedRaw = isSpecifiedRaw;
            this.SetSpecifiedRaw = setSpecifiedRaw;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // Null in the third position marks a single role type, the same way the single-type
            // collection reports it.
            return visitor.Visit(this, this, null);
        }
    }


    /// <summary>
    /// Required meta object of several possible types. It has no presence flag, so it does not
    /// implement the optional view.
    /// </summary>
    internal sealed class RIMetaObjectMultTypes<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaObjectRaw<BaseType, RawType, RoleType>,
    		Iface.IMetaRIRoleTypes<BaseType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }
        public Func<BaseType, Type, RoleType> NewAs { get; internal set; }

        #region IMetaRIRoleTypes<BaseType, RoleType> Members

        public Func<Type[]> RoleTypes { get; internal set; }

        #endregion

        public RIMetaObjectMultTypes(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
			Func<BaseType, Type, RoleType> newAs,
			Func<Type[]> roleTypes,
            RIAdditionalInfos additionalInfos)
            : base(name, true, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
            this.NewAs = newAs;
            this.RoleTypes = roleTypes;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // The optional argument is null because this role is always present, so the visitor
            // must not call IsSpecified or SetSpecified on it. The role-types argument is non-null
            // because creation goes through NewAs with a chosen Type.
            return visitor.Visit(this, null, this);
        }
    }


    /// <summary>
    /// Required meta object with one fixed type, offering only read access by BaseType plus raw get
    /// and set.
    /// </summary>
    internal sealed class RIMetaObjectSingleType<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRIMetaObjectRaw<BaseType, RawType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where RoleType : Iface.IMetaObjectInstance
    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }

        public RIMetaObjectSingleType(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // Both extra views are null: the role is neither optional nor multi-typed.
            return visitor.Visit(this, null, null);
        }
    }

    /// <summary>
    /// Optional simple value. Unlike the meta-object roles it has SetValue on BaseType, and its
    /// RoleType carries no IMetaObjectInstance constraint.
    /// </summary>
    internal sealed class RIOptionalSimpleObject<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRISimpleObjectRaw<BaseType, RawType, RoleType>,
    		Iface.IMetaRIOptionalObjectRaw<BaseType, RawType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Action<BaseType, RoleType> SetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }
        public Func<BaseType, bool> IsSpecified { get; internal set; }
        public Action<BaseType, bool> SetSpecified { get; internal set; }
        public Func<RawType, bool> IsSpecifiedRaw { get; internal set; }
        public Action<RawType, bool> SetSpecifiedRaw { get; internal set; }

        public RIOptionalSimpleObject(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Action<BaseType, RoleType> setValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
			Func<BaseType, bool> isSpecified,
			Action<BaseType, bool> setSpecified,
			Func<RawType, bool> isSpecifiedRaw,
			Action<RawType, bool> setSpecifiedRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.SetValue = setValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
            this.IsSpecified = isSpecified;
            this.SetSpecified = setSpecified;
            this.IsSpecifiedRaw = isSpecifiedRaw;
            this.SetSpecifiedRaw = setSpecifiedRaw;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // This two-argument overload takes the simple-object view and the optional view;
            // passing this as the second argument marks the value as optional.
            return visitor.Visit(this, this);
        }
    }

    /// <summary>
    /// Required simple value with get and set on both BaseType and RawType.
    /// </summary>
    internal sealed class RISimpleObject<BaseType, RawType, RoleType>
    	: RIBase<BaseType, RoleType>,
    		Iface.IMetaRISimpleObjectRaw<BaseType, RawType, RoleType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType

    {
        public Func<BaseType, RoleType> GetValue { get; internal set; }
        public Action<BaseType, RoleType> SetValue { get; internal set; }
        public Func<RawType, RoleType> GetValueRaw { get; internal set; }
        public Action<RawType, RoleType> SetValueRaw { get; internal set; }

        public RISimpleObject(
			string name, Iface.RoleTypeEnum roleType, int minOccurs, int maxOccurs,
			Func<BaseType, RoleType> getValue,
			Action<BaseType, RoleType> setValue,
			Func<RawType, RoleType> getValueRaw,
			Action<RawType, RoleType> setValueRaw,
            RIAdditionalInfos additionalInfos)
			: base(name, false, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.GetValue = getValue;
            this.SetValue = setValue;
            this.GetValueRaw = getValueRaw;
            this.SetValueRaw = setValueRaw;
        }

        internal override Ret Accept<Ret>(Iface.ISpecializedRoleInfoVisitor<Ret> visitor)
        {
            // A null optional view marks this simple value as always present, on the same Visit
            // overload as the optional simple object.
            return visitor.Visit(this, null);
        }
    }


    /// <summary>
    /// Fluent builder base. Each With method stores its argument in a field and returns GetThis(),
    /// so calls can be chained in any order before Build. BuilderType names the concrete builder,
    /// which keeps the chain typed as the subclass.
    /// </summary>
    internal abstract class BaseRoleInfoBuilder<BaseType, RawType, RoleType, BuilderType>
		: IBaseRoleInfoBuilder<BaseType, RawType, RoleType, BuilderType>
		where BaseType : Iface.IMetaObjectInstance
		where RawType : BaseType
		where BuilderType : class, IBaseRoleInfoBuilder<BaseType, RawType, RoleType, BuilderType>
    {
        /// <summary>
        /// Fields are protected so that subclass Build methods can read them. Delegate fields stay
        /// null unless their With method was called.
        /// </summary>
        protected string mName;
        protected Iface.RoleTypeEnum mRoleType;
        /// <summary>
        /// Both bounds stay 0 unless WithMultiplicity sets them.
        /// </summary>
        protected int mMinOccurs;
        protected int mMaxOccurs;
        protected Func<BaseType, RoleType> mGetValueFunc = null;
        protected Action<BaseType, RoleType> mSetValueAction = null;
        protected Func<RawType, RoleType> mGetValueRawFunc = null;
        protected Action<RawType, RoleType> mSetValueRawAction = null;
        protected Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> mGetValueCollectionFunc = null;
        /// <summary>
        /// Holds the function passed to WithAdd. It returns a new RoleType, the same shape as
        /// AddNew on the role infos.
        /// </summary>
        protected Func<BaseType, RoleType> mAddFunc = null;
        protected Action<BaseType, RoleType> mRemoveAction = null;
        protected Action<RawType, RoleType> mAddRawFunc = null;
        protected Action<RawType, RoleType> mRemoveRawAction = null;
        /// <summary>
        /// Presence-flag delegates in BaseType and RawType forms, matching IsSpecified,
        /// SetSpecified and their Raw forms on the optional role infos.
        /// </summary>
        protected Func<BaseType, bool> mGetOptionalFunc = null;
        protected Action<BaseType, bool> mSetOptionalFunc = null;
        protected Func<RawType, bool> mGetOptionalRawFunc = null;
        protected Action<RawType, bool> mSetOptionalRawFunc = null;

        /// <summary>
        /// Keyed by each info's Type, with the Func&lt;T&gt; stored as object. The function itself
        /// is kept, not its result, so it runs only if something calls it later.
        /// </summary>
        protected Dictionary<Type, object> mAdditionalInfos = new Dictionary<Type, object>();


        /// <summary>
        /// Each subclass returns itself here. This lets the base methods return the concrete
        /// builder type without a cast.
        /// </summary>
        protected abstract BuilderType GetThis();
		/// <summary>
		/// Build is left to subclasses and returns the role info through the IMetaRI interface.
		/// </summary>
		public abstract Iface.IMetaRI<BaseType, RoleType> Build();

        /// <summary>
        /// Calling a With method again overwrites the earlier value; only WithAdditionalInfo adds
        /// an entry instead of replacing one.
        /// </summary>
        public BuilderType WithName(string name)
        {
            mName = name;
            return GetThis();
        }
        public BuilderType WithGetValue(Func<BaseType, RoleType> getValueFunc)
        {
            mGetValueFunc = getValueFunc;
            return GetThis();
        }
        public BuilderType WithSetValue(Action<BaseType, RoleType> setValueAction)
        {
            mSetValueAction = setValueAction;
            return GetThis();
        }
        public BuilderType WithGetValueRaw(Func<RawType, RoleType> getValueRawFunc)
        {
            mGetValueRawFunc = getValueRawFunc;
            return GetThis();
        }
        public BuilderType WithSetValueRaw(Action<RawType, RoleType> setValueRawAction)
        {
            mSetValueRawAction = setValueRawAction;
            return GetThis();
        }
        public BuilderType WithGetValueCollection(Func<BaseType, Iface.IMetaCollectionInstance<RoleType>> getValueCollectionFunc)
        {
            mGetValueCollectionFunc = getValueCollectionFunc;
            return GetThis();
        }
        public BuilderType WithAdd(Func<BaseType, RoleType> addFunc)
        {
            mAddFunc = addFunc;
            return GetThis();
        }
        public BuilderType WithRemove(Action<BaseType, RoleType> removeAction)
        {
            mRemoveAction = removeAction;
            return GetThis();
        }
        public BuilderType WithAddRaw(Action<RawType, RoleType> addRawFunc)
        {
            mAddRawFunc = addRawFunc;
            return GetThis();
        }
        public BuilderType WithRemoveRaw(Action<RawType, RoleType> removeRawAction)
        {
            mRemoveRawAction = removeRawAction;
            return GetThis();
        }
        public BuilderType WithGetOptional(Func<BaseType, bool> getOptionalFunc)
        {
            mGetOptionalFunc = getOptionalFunc;
            return GetThis();
        }
        public BuilderType WithSetOptional(Action<BaseType, bool> setOptionalFunc)
        {
            mSetOptionalFunc = setOptionalFunc;
            return GetThis();
        }
        public BuilderType WithGetOptionalRaw(Func<RawType, bool> getOptionalRawFunc)
        {
            mGetOptionalRawFunc = getOptionalRawFunc;
            return GetThis();
        }
        public BuilderType WithSetOptionalRaw(Action<RawType, bool> setOptionalRawFunc)
        {
            mSetOptionalRawFunc = setOptionalRawFunc;
            return GetThis();
        }
        public BuilderType WithType(Iface.RoleTypeEnum roleType)
        {
            mRoleType = roleType;
            return GetThis();
        }
        /// <summary>
        /// Sets both bounds in one call, e.g. WithMultiplicity(0, 1) gives mMinOccurs 0 and
        /// mMaxOccurs 1.
        /// </summary>
        public BuilderType WithMultiplicity(int minOccurs, int maxOccurs)
        {
            mMinOccurs = minOccurs;
            mMaxOccurs = maxOccurs;
            return GetThis();
        }
        public BuilderType WithAdditionalInfo<T>(Func<T> additionalInfoBuilderFunc)
        {
            // Dictionary.Add throws ArgumentException if an info of the same T was already added,
            // so each info type can be given only once per builder.
            mAdditionalInfos.Add(typeof(T), additionalInfoBuilderFunc);
            return GetThis();
        }
    }

}
