/*
 * Describes the roles of meta-object interfaces and turns reflected properties and methods into
 * delegates. RIBase holds a role's name, interface type, role kind and occurrence bounds, and
 * compares role infos by those values. It passes per-type extra data to an RIAdditionalInfos
 * cache. The sealed helper classes each look up a member on BaseType through MetaObjectInstance by
 * naming convention, once, when Create or the constructor runs. They expose that member as a
 * getter, setter, "Specified" flag, typed creation function or collection add/remove delegate.
 * Helper turns a failed lookup or signature check into a MetaClassException and dispatches
 * specialized visitors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Meta.Iface;

namespace Meta.Impl
{
    internal class Helper{
	
        /// <summary>
        /// Fails when a reflection lookup returned null, so a missing member is reported when the
        /// role info is built and not on first use.
        /// </summary>
        internal static void checkNotNull<BaseType>(object checkObj, string name) {
            checkState<BaseType>(checkObj != null, name);
        }

        /// <summary>
        /// The message always says "not found", even when the condition is a signature check, as in
        /// RICollection.Create.
        /// </summary>
        internal static void checkState<BaseType>(bool condition, string name) {
            if (!condition)
                throw new MetaClassException(String.Concat("property '", name, "' not found at interface '", typeof(BaseType).Name, "'."));
        }

        /// <summary>
        /// The cast requires roleInfo to be an RIBase; any other IMetaRI implementation throws
        /// InvalidCastException here.
        /// </summary>
        internal static Ret Accept<Ret>(ISpecializedRoleInfoVisitor<Ret> visitor, IMetaRI roleInfo) {
            var roleInstance = (RIBase)roleInfo;
            return roleInstance.Accept(visitor);
        }
    }

    /// <summary>
    /// Builds per-type extras lazily from caller-supplied factories. Each extra is built at most
    /// once and then read from the cache.
    /// </summary>
    internal class RIAdditionalInfos {
	
        /// <summary>
        /// Factories keyed by the type they build, each stored as a Func&lt;T&gt; boxed to object.
        /// This dictionary is also the lock object for every method of the class.
        /// </summary>
        private IDictionary<Type, System.Object> mAdditionalInfoFuncs;
        private ConcurrentDictionary<Type, System.Object> mAdditionalInfos = new ConcurrentDictionary<Type, System.Object>();

        public RIAdditionalInfos(IDictionary<Type, System.Object> additionalInfos) {
            mAdditionalInfoFuncs = additionalInfos;
        }

        public T GetAdditionalInfo<T>() {
            // The result is cached per type, so the factory runs at most once. If no factory is
            // registered, default(T) is cached and returned. The lock keeps a second reader from
            // running the factory again, or from caching default(T) once it has been removed.
            lock (mAdditionalInfoFuncs) {
                // The factory found under typeof(T) must be a Func<T>, otherwise the cast below
                // throws InvalidCastException.
                return (T)mAdditionalInfos.GetOrAdd(typeof(T), t2 => {
                    T additionalInfo = default(T);
                    System.Object obj;
                    if (mAdditionalInfoFuncs.TryGetValue(t2, out obj)) {
                        var gen = (Func<T>)obj;
                        additionalInfo = gen();
                        // The factory is removed once it has run, so the closure can be released.
                        mAdditionalInfoFuncs.Remove(t2); // Free resources from closure
                    }
                    return additionalInfo;
                });
            }
        }

        /// <summary>
        /// The factory replaces any earlier one for T, and a value already cached for T (a cached
        /// default included) is dropped, so the next read runs the new factory.
        /// </summary>
        public void AddAdditionalInfo<T>(Func<T> additionalInfoBuilderFunc) {
            System.Object obj;
            lock (mAdditionalInfoFuncs) {
                mAdditionalInfoFuncs[typeof(T)] = additionalInfoBuilderFunc;
                mAdditionalInfos.TryRemove(typeof(T), out obj);
            }
        }

        /// <summary>
        /// Afterwards T reads as default(T).
        /// </summary>
        public void RemoveAdditionalInfo<T>() {
            System.Object obj;
            lock (mAdditionalInfoFuncs) {
                mAdditionalInfoFuncs.Remove(typeof(T));
                mAdditionalInfos.TryRemove(typeof(T), out obj);
            }
        }
    }
    /// <summary>
    /// Abstract base for role infos. The descriptive values are set once in the constructor and
    /// only read afterwards.
    /// </summary>
    internal abstract class RIBase : IMetaRI
    {

        #region Constructor

        /// <summary>
        /// The generic subclass sets this to typeof(BaseType) in its constructor.
        /// </summary>
        public abstract Type OwnerType { get; internal set;}

        /// <summary>
        /// Bounds rule: minOccurs must be 0 or more, and maxOccurs must be -1 or at least 1. For
        /// example, (0, -1) and (1, 1) are accepted, while (0, 0) and (-1, 1) throw
        /// MetaClassException.
        /// </summary>
        public RIBase(String name, Type interfaceType, bool multipleInterfaceTypes, RoleTypeEnum roleType, int minOccurs, int maxOccurs, RIAdditionalInfos additionalInfos)
        {
            if (minOccurs < 0) throw new MetaClassException("minOccurs must not be negative.");
            if ((maxOccurs < 1) && (maxOccurs != -1)) throw new MetaClassException("maxOccurs must be >= 1.");

            this.Name = name;
            this.InterfaceType = interfaceType;
            this.MultipleInterfaceTypes = multipleInterfaceTypes;
            this.RoleType = roleType;
            this.MinOccurs = minOccurs;
            this.MaxOccurs = maxOccurs;
            mAdditionalInfos = additionalInfos;
        }
        #endregion

        
        #region Internal

        /// <summary>
        /// Called through Helper.Accept, which first casts an IMetaRI to RIBase.
        /// </summary>
        internal abstract Ret Accept<Ret>(ISpecializedRoleInfoVisitor<Ret> visitor);

        #endregion


        #region IMetaRI Members

        public String Name { get; private set; }

        public Type InterfaceType { get; private set; }

        public bool MultipleInterfaceTypes { get; private set; }

        public RoleTypeEnum RoleType { get; private set; }

        public int MinOccurs { get; private set; }

        public int MaxOccurs { get; private set; }

        public abstract void Accept(IMetaRIVisitor visitor);

        #endregion

        /// <summary>
        /// Not used by Equals or GetHashCode, so two equal role infos can carry different extras.
        /// </summary>
        private RIAdditionalInfos mAdditionalInfos;

        /// <summary>
        /// XORs the hashes of the same six values Equals compares, so equal instances hash alike.
        /// Name and InterfaceType must not be null here. Because an int hashes to itself, MinOccurs
        /// 1 and MaxOccurs 1 cancel each other out under XOR. That only makes hashes collide;
        /// Equals still decides.
        /// </summary>
        public override int GetHashCode()
        {
            //source: http://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode
            int hash = 31;
            hash = hash ^ Name.GetHashCode();
            hash = hash ^ InterfaceType.GetHashCode();
            hash = hash ^ MultipleInterfaceTypes.GetHashCode();
            hash = hash ^ RoleType.GetHashCode();
            hash = hash ^ MinOccurs.GetHashCode();
            hash = hash ^ MaxOccurs.GetHashCode();
            return hash;
        }

        /// <summary>
        /// OwnerType, the concrete subclass and the extras are not compared. Two role infos of
        /// different generic subclasses with the same six values are therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RIBase;
            if (other == null) return false;

            if (Name                  != other.Name)                  return false;
            if (InterfaceType         != other.InterfaceType)         return false;
            if (MultipleInterfaceTypes != other.MultipleInterfaceTypes) return false;
            if (RoleType              != other.RoleType)              return false;
            if (MinOccurs             != other.MinOccurs)             return false;
            if (MaxOccurs             != other.MaxOccurs)             return false;

            return true;
        }

        /// <summary>
        /// All three extras methods forward to the RIAdditionalInfos passed in at construction.
        /// </summary>
        public T GetAdditionalInfo<T>()
        {
            return mAdditionalInfos.GetAdditionalInfo<T>();
        }

        public void AddAdditionalInfo<T>(Func<T> additionalInfoBuilderFunc)
        {
            mAdditionalInfos.AddAdditionalInfo(additionalInfoBuilderFunc);
        }

        public void RemoveAdditionalInfo<T>()
        {
            mAdditionalInfos.RemoveAdditionalInfo<T>();
        }
    }

    /// <summary>
    /// The type parameter RoleType is the role's interface type and becomes InterfaceType. It is
    /// separate from the inherited RoleType property, which holds the RoleTypeEnum passed as
    /// roleType.
    /// </summary>
    internal abstract class RIBase<BaseType, RoleType>
        : RIBase, IMetaRI<BaseType, RoleType>
        where BaseType : IMetaObjectInstance
    {
        public override Type OwnerType { get; internal set; }

        public RIBase(String name, bool multipleInterfaceTypes, RoleTypeEnum roleType, int minOccurs, int maxOccurs, RIAdditionalInfos additionalInfos) 
            : base(name, typeof(RoleType), multipleInterfaceTypes, roleType, minOccurs, maxOccurs, additionalInfos)
        {
            this.OwnerType = typeof(BaseType);
        }

        #region IMetaRI Members
        
        /// <summary>
        /// The visitor receives this instance typed as RIBase&lt;BaseType, RoleType&gt;.
        /// </summary>
        public override void Accept(IMetaRIVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion
    }

    /// <summary>
    /// Wraps a readable property of BaseType whose type is ValueType as a typed getter delegate.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RIHasValue<BaseType, ValueType> 
        : IMetaRIHasValue<BaseType, ValueType>
        where BaseType : IMetaObjectInstance
    {
        public Func<BaseType, ValueType> GetValue { get; internal set; }

        public static RIHasValue<BaseType, ValueType> Create(String propertyName)
        {
            var roleProperty = MetaObjectInstance.GetProperty(typeof(BaseType), propertyName, typeof(ValueType));
            Helper.checkNotNull<BaseType>(roleProperty, propertyName);

            return new RIHasValue<BaseType, ValueType>()
                       {
                           GetValue = obj => (ValueType) roleProperty.GetValue(obj, null),
                       };
        }
    }

    /// <summary>
    /// Setter counterpart of RIHasValue, looked up with the same name and value type.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RIHasSetValue<BaseType, ValueType>
        where BaseType : IMetaObjectInstance
    {
        public Action<BaseType, ValueType> SetValue { get; internal set; }

        public static RIHasSetValue<BaseType, ValueType> Create(String propertyName)
        {
            var roleProperty = MetaObjectInstance.GetProperty(typeof(BaseType), propertyName, typeof(ValueType));
            Helper.checkNotNull<BaseType>(roleProperty, propertyName);

            return new RIHasSetValue<BaseType, ValueType>()
                       {
                           SetValue = (obj, value) => roleProperty.SetValue(obj, value, null),
                       };
        }
    }

    [ComVisible(false)]
    internal sealed class RIOptionalObject<BaseType>
        : IMetaRIOptionalObject<BaseType>
        where BaseType : IMetaObjectInstance
    {
        public Func<BaseType, bool> IsSpecified { get; internal set; }

        public Action<BaseType, bool> SetSpecified { get; internal set; }

        public static RIOptionalObject<BaseType> Create(String propertyName)
        {
            // Uses the "<name>Specified" convention: for propertyName "Price" the bool property
            // "PriceSpecified" is looked up, and the error message names that derived property.
            var roleProperty = MetaObjectInstance.GetProperty(typeof(BaseType), propertyName + "Specified", typeof(bool));
            Helper.checkNotNull<BaseType>(roleProperty, propertyName + "Specified");

            return new RIOptionalObject<BaseType>()
                       {
                           IsSpecified = obj => (bool) roleProperty.GetValue(obj, null),
                           SetSpecified = (obj, specified) => roleProperty.SetValue(obj, specified, null),
                       };
        }
    }

    /// <summary>
    /// Creates role objects of a requested concrete type, using one creation function per allowed
    /// type.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RIRoleTypes<BaseType, RoleType>
        : IMetaRIRoleTypes<BaseType, RoleType>
        where BaseType : IMetaObjectInstance
        where RoleType : IMetaObjectInstance
    {
        public Func<BaseType, Type, RoleType> NewAs { get; internal set; }
        public Func<Type[]> RoleTypes { get; internal set; }

        public RIRoleTypes(Type[] roleTypes, IDictionary<Type, Func<BaseType, RoleType>> newAsFunctions)
        {
            // Each call returns the array passed to the constructor, not a copy.
            RoleTypes = () => roleTypes;
            NewAs = (obj, type) =>
            {
                Func<BaseType, RoleType> method;
                // The requested type must be assignable to RoleType and have a non-null entry in
                // newAsFunctions. An unrelated type, an unknown type or a null entry all fall
                // through to the exception below. A null type passes IsAssignableFrom as false,
                // and then type.Name throws NullReferenceException.
                if (typeof(RoleType).IsAssignableFrom(type) && newAsFunctions.TryGetValue(type, out method))
                {
                    if (method != null)
                        return method(obj);
                }

                throw new MetaClassException(String.Concat("No creation method for '",
                    type.Name, "' found at interface '",
                    typeof(BaseType).Name, "'."));
            };
        }
    }

    /// <summary>
    /// Wraps collection add, create and remove methods of BaseType that follow the
    /// AddNew/Add/Remove plus role-name convention.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RICollection<BaseType, RoleType>
        where BaseType : IMetaObjectInstance
    {
        public Func<BaseType, RoleType> AddNew { get; internal set; }

        public Action<BaseType, RoleType> Add { get; internal set; }

        public Action<BaseType, RoleType> Remove { get; internal set; }

        public static RICollection<BaseType, RoleType> Create(String roleName)
        {
            // Accepts either AddNew<role> or Add<role>. If both exist, which one is used depends
            // on what GetMethod returns.
            var roleMethod = MetaObjectInstance.GetMethod(typeof(BaseType), checkMethod => {
                return checkMethod.Name.Equals("AddNew" + roleName) || checkMethod.Name.Equals("Add" + roleName);
            });

            var removeMethod = MetaObjectInstance.GetMethod(typeof(BaseType), checkMethod => checkMethod.Name.Equals("Remove" + roleName));

            var result = new RICollection<BaseType, RoleType>();
    
            if (roleMethod != null)
            {
                var roleMethodParameters = roleMethod.GetParameters();
                // A parameterless method becomes AddNew and a single-parameter method becomes Add.
                // A single parameter of type Type, or two or more parameters, leave both delegates
                // null without an error.
                if (roleMethodParameters.Length == 0)
                {
                    // The return type must be RoleType exactly; a subtype or supertype throws
                    // MetaClassException.
                    Helper.checkState<BaseType>(roleMethod.ReturnType == typeof(RoleType), roleName);
                    result.AddNew = obj => (RoleType)roleMethod.Invoke(obj, null);
                }
                else if (roleMethodParameters.Length == 1 && roleMethodParameters[0].ParameterType != typeof(Type))
                {
                    Helper.checkState<BaseType>(roleMethodParameters[0].ParameterType == typeof(RoleType), roleName);
                    result.Add = (obj, value) => roleMethod.Invoke(obj, new object[] { value });
                }
            }

            if (removeMethod != null)
            {
                var removeMethodParameters = removeMethod.GetParameters();
                // Remove is set only for exactly one parameter of type RoleType. Any other
                // signature leaves it null without an error.
                if (removeMethodParameters.Length == 1 && removeMethodParameters[0].ParameterType == typeof(RoleType))
                {
                    result.Remove = (obj, value) => removeMethod.Invoke(obj, new object[] { value });
                }
            }

            // Each delegate may be null, so callers must check before invoking. For example, role
            // "Item" with only AddNewItem() and no RemoveItem yields AddNew set and both Add and
            // Remove null.
            return result;
        }
    }
    
}
