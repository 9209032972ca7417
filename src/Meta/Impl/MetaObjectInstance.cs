/*
 * Base class for model objects arranged in an ownership tree. Each object records its Owner, its
 * Root and the role descriptor it occupies, and the internal set and remove helpers keep those
 * links. Removing a child first detaches its whole containment subtree through the
 * AllChildrenRemover visitor and marks the child disposed. DeleteAndRemoveFromOwner uses the
 * Remover visitor to take this object out of its owner's role. The reflection helpers search
 * InterfaceType and every interface it inherits for members by name prefix, which is how New and
 * AddNew find the generated creation methods.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Meta.Iface;
using System.Xml.Serialization;

namespace Meta.Impl
{
    [ComVisible(false)]
    public abstract class MetaObjectInstance : IMetaObjectInstance
    {
        /// <summary>
        /// The default InterfaceType, used by types that do not override it.
        /// </summary>
        private static readonly Type sInterfaceType = typeof(IMetaObjectInstance);

        private bool mDisposed = false;


        public abstract ICollection<IMetaRI> MetaAllRoles { get; }


        #region IMetaObjectInstance Members

        [XmlIgnore]
        public virtual bool Disposed
        {
            get { return mDisposed; }
            protected set
            {
                // Throws whenever the object is already disposed, whatever value is assigned, so
                // disposal is one-way and can happen only once.
                if (mDisposed) throw new MetaClassException("Object is already disposed.");
                mDisposed = value;
            }
        }

        [XmlIgnore]
        public virtual IMetaObjectRoot Root { get; protected set; }

        [XmlIgnore]
        public virtual IMetaObjectInstance Owner { get; protected set; }

        /// <summary>
        /// Reads the manager from Root. A detached object with a null Root therefore throws
        /// NullReferenceException here.
        /// </summary>
        [XmlIgnore]
        internal virtual EventManager EventManager { get { return ((MetaObjectInstance)Root).EventManager; } }

        [XmlIgnore]
        public string OwnerRole
        {
            get
            {
                // Null when the object sits in no role, as for a root or a detached object.
                if (this.OwnerRoleInfo == null) return null;
                return this.OwnerRoleInfo.Name;
            }
        }

        /// <summary>
        /// The private setter is still reachable from the helpers below, since they are members of
        /// this class acting on other instances.
        /// </summary>
        [XmlIgnore]
        public IMetaRI OwnerRoleInfo { get; private set; }

        /// <summary>
        /// The reflection lookups below search this interface and its bases. Left at the default,
        /// they see only IMetaObjectInstance's members.
        /// </summary>
        [XmlIgnore]
        public virtual Type InterfaceType { get { return sInterfaceType; } }

        #endregion


        #region Helper

        internal void setChildOwnerInfo(IMetaObjectInstance child, IMetaRI role)
        {
            if (child != null)
            {
                // A child already owned by another object is rejected. Being owned by this object
                // again is accepted and just refreshes Root and role.
                if ((child.Owner != null) && (child.Owner != this)) throw new MetaClassException("Owner could not be set twice.");
                setChildOwnerInfoRaw(child, role);
            }
        }

        internal void removeChildOwnerInfo(IMetaObjectInstance child)
        {
            // An unowned child also fails this check, because its Owner is null.
            if (child.Owner != this) throw new MetaClassException("It is not a child object of this object.");

            // The visitor treats the child as the parent, so it clears the child's own containment
            // roles.
            var allChildrenRemover = new AllChildrenRemover(child);

            IEnumerable<IMetaRI> allChildRoles = child.MetaAllRoles;
            foreach (var item in allChildRoles)
            {
                if (item.RoleType == RoleTypeEnum.Containment)
                {
                    Helper.Accept<Object>(allChildrenRemover, item);
                }
            }

            ((MetaObjectInstance)child).Disposed = true;
            // The child's links are cleared only after its subtree has been processed and it has
            // been marked disposed.
            removeChildOwnerInfoRaw(child);
        }

        /// <summary>
        /// Performs no checks and updates only the child itself; its descendants keep whatever Root
        /// they had.
        /// </summary>
        internal void setChildOwnerInfoRaw(IMetaObjectInstance child, IMetaRI role)
        {
            ((MetaObjectInstance)child).Owner = this;
            ((MetaObjectInstance)child).Root = Root;
            ((MetaObjectInstance)child).OwnerRoleInfo = role;
        }

        internal void removeChildOwnerInfoRaw(IMetaObjectInstance child)
        {
            ((MetaObjectInstance)child).Owner = null;
            ((MetaObjectInstance)child).Root = null;
            ((MetaObjectInstance)child).OwnerRoleInfo = null;
        }

        /// <summary>
        /// Leaves Root untouched, so the child stays in its tree while its owner and role change.
        /// </summary>
        internal void setChildOwnerInfoRawWithoutRootForMove(IMetaObjectInstance child, IMetaRI role)
        {
            ((MetaObjectInstance)child).Owner = this;
            ((MetaObjectInstance)child).OwnerRoleInfo = role;
        }

        internal void removeChildOwnerInfoRawWithoutRootForMove(IMetaObjectInstance child)
        {
            ((MetaObjectInstance)child).Owner = null;
            ((MetaObjectInstance)child).OwnerRoleInfo = null;
        }

        /// <summary>
        /// Both links must be set before the owner's role can be found, hence the two guards that
        /// throw MetaClassException.
        /// </summary>
        public void DeleteAndRemoveFromOwner()
        {
            if (this.Owner == null) throw new MetaClassException("Object not contained in model.");
            if (this.OwnerRoleInfo == null) throw new MetaClassException("Object not has no valid role information.");

            // The visitor's outcome depends on the kind of role this object occupies in its owner.
            Helper.Accept<Object>(new Remover(Owner, this), this.OwnerRoleInfo);
        }

        #endregion

        #region Helper
        protected static Type[] GetReturnTypesForMethods(Type interfaceType, string methodName)
        {
            return GetReturnTypesForMethods(interfaceType, methodName, 0);
        }

        /// <summary>
        /// Example: interfaceType IA, methodName "New" and paramCount 0 collect the return type of
        /// every parameterless method whose name starts with "New", on IA and all its base
        /// interfaces. Duplicates are kept.
        /// </summary>
        protected static Type[] GetReturnTypesForMethods(Type interfaceType, string methodName, int paramCount)
        {
            var allReturnTypes = new[] { interfaceType }.Concat(interfaceType.GetInterfaces()).Select(
                type => GetReturnTypesForMethodsOfInterface(type, methodName, paramCount)
            );

            return allReturnTypes.SelectMany(type => type).ToArray();
        }

        private static IEnumerable<Type> GetReturnTypesForMethodsOfInterface(Type interfaceType, string methodName, int paramCount)
        {
            var returnTypes = interfaceType.GetMethods()
                .Where(method => method.Name.StartsWith(methodName) && method.GetParameters().Length == paramCount)
                .Select(method => method.ReturnType);

            return returnTypes;
        }

        /// <summary>
        /// Built with a child as mParent so that it strips that child's own containment children
        /// before the child is disposed.
        /// </summary>
        private class AllChildrenRemover
            : ISpecializedRoleInfoVisitor<Object>
        {
            private IMetaObjectInstance mParent;

            public AllChildrenRemover(IMetaObjectInstance parent)
            {
                 mParent = parent;
            }

            #region ISpecializedRoleInfoVisitor<Object> Members

            public Object Visit<BaseType, RawType, ValueType>(IMetaRISimpleObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                return null;
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRISimpleCollectionRaw<BaseType, RawType, ValueType> roleInfo)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                return null;
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIPrimitiveCollectionRaw<BaseType, RawType, ValueType> roleInfo)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                return null;
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIMetaObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
                where ValueType : IMetaObjectInstance
            {
                if (riOptional != null)
                {
                    // An optional single child is dropped by clearing its Specified flag. A
                    // mandatory one cannot be emptied, so it stays in the detached parent and only
                    // its own subtree is detached.
                    riOptional.SetSpecified((BaseType)mParent, false);
                }
                else
                {
                    // The mandatory child goes through removeChildOwnerInfo on mParent, which
                    // recurses into its subtree, disposes it and clears its links.
                    ValueType child = roleInfo.GetValueRaw((RawType)mParent);
                    if (child != null)
                    {
                        ((MetaObjectInstance)mParent).removeChildOwnerInfo(child);
                    }
                }

                return null;
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIMetaCollectionRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
                where ValueType : IMetaObjectInstance
            {
                // The items are copied first so that the Remove calls do not change the sequence
                // being enumerated.
                List<ValueType> objCol = new List<ValueType>(roleInfo.GetValue((BaseType)mParent));
                foreach (var item in objCol)
                {
                    roleInfo.Remove((BaseType)mParent, item);
                }

                return null;
            }

            #endregion
        }


        /// <summary>
        /// Removes mChild from the given role of mParent. A collection role drops the entry and an
        /// optional single role clears Specified. A mandatory single role throws
        /// MetaClassException, and the simple and primitive roles throw NotSupportedException.
        /// </summary>
        private class Remover
            : ISpecializedRoleInfoVisitor<Object>
        {
            private IMetaObjectInstance mParent;
            private IMetaObjectInstance mChild;

            public Remover(IMetaObjectInstance parent, IMetaObjectInstance child)
            {
                mParent = parent;
                mChild = child;
            }

            #region ISpecializedRoleInfoVisitor<Object> Members

            public Object Visit<BaseType, RawType, ValueType>(IMetaRISimpleObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                throw new NotSupportedException();
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRISimpleCollectionRaw<BaseType, RawType, ValueType> roleInfo)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                throw new NotSupportedException();
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIPrimitiveCollectionRaw<BaseType, RawType, ValueType> roleInfo)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
            {
                throw new NotSupportedException();
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIMetaObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
                where ValueType : IMetaObjectInstance
            {
                if (riOptional != null)
                {
                    riOptional.SetSpecified((BaseType)mParent, false);
                }
                else
                {
                    // ERROR: can not remove object under a mandatory role; only removal via the 'delete' method is allowed
                    throw new MetaClassException("Object is mandatory in parent and could not be removed.");
                }

                return null;
            }

            public Object Visit<BaseType, RawType, ValueType>(IMetaRIMetaCollectionRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
                where BaseType : IMetaObjectInstance
                where RawType : BaseType
                where ValueType : IMetaObjectInstance
            {
                // The cast to ValueType fails if mChild is not of the collection's element type.
                roleInfo.Remove((BaseType)mParent, (ValueType)mChild);

                return null;
            }

            #endregion
        }
        #endregion


        #region Useful Methods


        /// <summary>
        /// Example: role "Item" with interfaceType IFoo looks for a parameterless method named
        /// NewItem, or one starting with NewItemAs, that returns exactly IFoo.
        /// </summary>
        internal IMetaObjectInstance New(string role, Type interfaceType)
        {
            return CallNewOrAddNew<IMetaObjectInstance>("New" + role, interfaceType, null);
        }

        internal IMetaObjectInstance AddNew(string role, Type interfaceType)
        {
            return CallNewOrAddNew<IMetaObjectInstance>("AddNew" + role, interfaceType, null);
        }


        /// <summary>
        /// Needs a void method with this exact name and as many parameters as are supplied. A
        /// missing method gives MetaClassException.
        /// </summary>
        private void CallRemove(string methodName, object[] parameters)
        {
            var method = GetMethod(checkMethod =>
            {
                var result = (checkMethod.ReturnType == typeof(void));
                if (result) result = (checkMethod.GetParameters().Length == parameters.Length);
                if (result) result = checkMethod.Name.Equals(methodName);
                return result;
            });

            if (method == null)
                throw new MetaClassException(String.Concat("method '", methodName, "' not found at interface '", InterfaceType.Name, "'."));

            method.Invoke(this, parameters);
        }


        private T CallNewOrAddNew<T>(string methodName, Type returnType, object[] parameters)
        {
            // Example: a returnType of string with T being IMetaObjectInstance fails here, before
            // any lookup.
            if (!typeof(T).IsAssignableFrom(returnType))
                throw new MetaClassException(String.Concat("Returntype '", returnType.Name, "' of method '", methodName, "' at interface '", InterfaceType.Name, "' must derive from 'IMetaObjectInstance'."));

            var method = GetMethod(checkMethod =>
            {
                var result = (checkMethod.ReturnType == returnType);
                if (result) result = (checkMethod.GetParameters().Length == 0);
                // The exact name or the name followed by "As" is accepted. Among several matches
                // the first found wins, searching the interface's own methods before inherited
                // ones.
                if (result) result = checkMethod.Name.Equals(methodName) || checkMethod.Name.StartsWith(methodName + "As");
                return result;
            });

            if (method == null)
                throw new MetaClassException(String.Concat("method '", methodName, "' not found at interface '", InterfaceType.Name, "'."));

            // parameters is null here, which Invoke accepts for a method with no parameters.
            return (T)method.Invoke(this, parameters);
        }


        internal PropertyInfo GetProperty(string propertyName, Type propertyType)
        {
            return MetaObjectInstance.GetProperty(InterfaceType, propertyName, propertyType);
        }

        internal static PropertyInfo GetProperty(Type interfaceType, string propertyName, Type propertyType)
        {
            // Matches by name prefix and by a property type assignable to propertyType. The first
            // match wins, and null is returned when none matches.
            var properties = GetAll<PropertyInfo>(interfaceType, i => i.GetProperties(), property => property.Name.StartsWith(propertyName) && propertyType.IsAssignableFrom(property.PropertyType));
            return properties.FirstOrDefault();
        }


        internal MethodInfo GetMethod(Func<MethodInfo, bool> predicate)
        {
            return MetaObjectInstance.GetMethod(InterfaceType, predicate);
        }

        internal static MethodInfo GetMethod(Type interfaceType, Func<MethodInfo, bool> predicate)
        {
            var methods = GetAll<MethodInfo>(interfaceType, i => i.GetMethods(), predicate);
            // Null when no method satisfies the predicate; the callers above turn that into a
            // MetaClassException.
            return methods.FirstOrDefault();
        }


        internal static IEnumerable<T> GetAll<T>(Type interfaceType, Func<Type, IEnumerable<T>> selector, Func<T, bool> predicate)
        {
            // GetMethods and GetProperties on an interface leave out members of its base
            // interfaces, so each inherited interface is searched too. The interface's own members
            // come first.
            var all = new[] { interfaceType }.Concat(interfaceType.GetInterfaces()).SelectMany(selector);
            return all.Where(predicate);
        }


        #endregion
    }
}
