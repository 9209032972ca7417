/*
 * Gives untyped, name-based access to the roles of a meta object. Each public method looks up the
 * role descriptor by name and closes one of the private generic helpers over the role's OwnerType,
 * plus its InterfaceType where needed, through a GenericMethodCache. It then invokes that helper
 * by reflection, and the helper casts the descriptor to the typed role interface and does the
 * work. ForEachChild walks containment children level by level with DirectChildRoleVisitor. The
 * static cache fields are filled once from the helpers' names, so renaming a helper breaks its
 * lookup.
 */
using Meta.Impl;
using Meta.Iface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Meta.Helper
{
    public static class MetaObjectExtensions
    {
        /// <summary>
        /// Returns the first element that satisfies match, or default(T) when none does. The
        /// predicate stops running at the first hit.
        /// </summary>
        public static T Find<T>(this IMetaCollectionInstance<T> collection, Predicate<T> match)
        {
            var matching = collection.Where(t => match(t));
            return matching.FirstOrDefault();
        }

        /// <summary>
        /// Breadth-first walk: each pass visits the direct children of every object queued by the
        /// previous pass, starting from startObj alone. levels caps the depth, and startObj itself
        /// is never passed to action. With levels = 0 the loop body never runs.
        /// </summary>
        public static void ForEachChild(this IMetaObjectInstance startObj, Action<IMetaObjectInstance> action, uint levels = 1)
        {
            var currentLevelObjects = Enumerable.Repeat(startObj, 1);

            uint level = 0;
            while (level < levels && currentLevelObjects.Any())
            {
                // uint.MaxValue means no depth limit. In that case level stays 0, so every child
                // is queued and the walk ends only when a pass finds no children.
                if (levels < uint.MaxValue)
                {
                    ++level;
                }
                var nextLevelObjects = new List<IMetaObjectInstance>();
                Action<IMetaObjectInstance> nextLevelAction = child =>
                    {
                        // Children found on the last allowed level still reach action but are not
                        // queued. Example with levels = 2: pass one sets level to 1 and queues the
                        // direct children. Pass two sets level to 2 and visits the grandchildren
                        // without queuing them, so the loop then ends.
                        if (level < levels)
                        {
                            nextLevelObjects.Add(child);
                        }
                        action(child);
                    };

                foreach (IMetaObjectInstance obj in currentLevelObjects)
                {
                    new DirectChildRoleVisitor(obj, nextLevelAction).VisitAllRoles();
                }

                // Swapping in the new list rather than appending keeps each pass to exactly one
                // depth.
                currentLevelObjects = nextLevelObjects;
            }
        }

        /// <summary>
        /// Only optional roles work here. The helper casts the descriptor to IMetaRIOptionalObject,
        /// so any other role fails with InvalidCastException, which Invoke surfaces wrapped in a
        /// TargetInvocationException.
        /// </summary>
        public static void SetSpecified(this IMetaObjectInstance obj, string roleName, bool value)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sSetValueSpecifiedInternalMethod.GetGenericMethod(roleInfo.OwnerType);
            method.Invoke(null, new object[] { obj, roleInfo, value });
        }

        public static bool IsSpecified(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetValueSpecifiedInternalMethod.GetGenericMethod(roleInfo.OwnerType);
            return (bool)method.Invoke(null, new object[] { obj, roleInfo });
        }

        /// <summary>
        /// The helper is closed over the role's declared InterfaceType, not over RoleType. The
        /// result is only cast to RoleType afterwards, so RoleType can be any type that the stored
        /// value converts to.
        /// </summary>
        public static RoleType GetValue<RoleType>(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (RoleType)method.Invoke(null, new object[] { obj, roleInfo });
        }

        public static object GetValue(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return method.Invoke(null, new object[] { obj, roleInfo });
        }

        /// <summary>
        /// value is passed untyped. Reflection checks it against the role's InterfaceType when
        /// invoking, and a value of the wrong type throws ArgumentException before the helper runs.
        /// </summary>
        public static void SetValue(this IMetaObjectInstance obj, string roleName, object value)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sSetValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            method.Invoke(null, new object[] { obj, roleInfo, value });
        }

        /// <summary>
        /// Reads the role as a collection of its InterfaceType. The final cast succeeds at least
        /// when RoleType equals that InterfaceType.
        /// </summary>
        public static IMetaCollectionInstance<RoleType> GetCollectionValue<RoleType>(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetCollectionValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (IMetaCollectionInstance<RoleType>)method.Invoke(null, new object[] { obj, roleInfo });
        }

        public static IEnumerable<IMetaObjectInstance> GetCollectionValue(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetCollectionValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (IEnumerable<IMetaObjectInstance>)method.Invoke(null, new object[] { obj, roleInfo });
        }

        /// <summary>
        /// For callers that only enumerate. No element type is assumed, so any collection role
        /// works.
        /// </summary>
        public static IEnumerable GetCollectionValueRaw(this IMetaObjectInstance obj, string roleName)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sGetCollectionValueInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (IEnumerable)method.Invoke(null, new object[] { obj, roleInfo });
        }

        /// <summary>
        /// Succeeds only for descriptors that implement IMetaRIRoleTypes; others throw
        /// InvalidCastException.
        /// </summary>
        public static Type[] RoleTypesFor(this IMetaObjectInstance obj, string roleName)
        {
            IMetaRI roleInfo = GetRoleInfo(obj, roleName);
            return RoleTypesFor(roleInfo);
        }

        /// <summary>
        /// Forwards to MetaObjectInstance.New, which looks for a parameterless method named "New"
        /// plus roleName that returns interfaceType. obj must derive from MetaObjectInstance.
        /// </summary>
        public static IMetaObjectInstance New(this IMetaObjectInstance obj, string roleName, Type interfaceType)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sNewInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (IMetaObjectInstance)method.Invoke(null, new object[] { obj, roleInfo, interfaceType });
        }

        /// <summary>
        /// Like New, but it resolves an "AddNew" plus roleName method on the object's interface.
        /// </summary>
        public static IMetaObjectInstance AddNew(this IMetaObjectInstance obj, string roleName, Type interfaceType)
        {
            var roleInfo = GetRoleInfo(obj, roleName);

            var method = sAddNewInternalMethod.GetGenericMethod(roleInfo.OwnerType, roleInfo.InterfaceType);
            return (IMetaObjectInstance)method.Invoke(null, new object[] { obj, roleInfo, interfaceType });
        }

        /// <summary>
        /// Scans MetaAllRoles linearly for an exact name match. With several matches the first
        /// wins, and an unknown name makes First throw InvalidOperationException.
        /// </summary>
        private static IMetaRI GetRoleInfo(IMetaObjectInstance obj, string roleName)
        {
            var rolesWithName = obj.MetaAllRoles.Where(r => r.Name == roleName);
            var roleInfo = rolesWithName.First();
            return roleInfo;
        }

        private static void SetValueSpecifiedInternal<BaseType>(BaseType obj, IMetaRI roleInfo, bool value)
            where BaseType : IMetaObjectInstance
        {
            var specialInfo = (IMetaRIOptionalObject<BaseType>)roleInfo;
            specialInfo.SetSpecified(obj, value);
        }

        private static bool GetValueSpecifiedInternal<BaseType>(BaseType obj, IMetaRI roleInfo)
            where BaseType : IMetaObjectInstance
        {
            var specialInfo = (IMetaRIOptionalObject<BaseType>)roleInfo;
            return specialInfo.IsSpecified(obj);
        }

        /// <summary>
        /// BaseType is the role's OwnerType, so this cast matches the generic arguments the
        /// descriptor was declared with.
        /// </summary>
        private static RoleType GetValueInternal<BaseType, RoleType>(BaseType obj, IMetaRI roleInfo)
            where BaseType : IMetaObjectInstance
        {
            var valueInfo = (IMetaRIHasValue<BaseType, RoleType>)roleInfo;
            return valueInfo.GetValue(obj);
        }

        private static void SetValueInternal<BaseType, RoleType>(BaseType obj, IMetaRI roleInfo, RoleType value)
            where BaseType : IMetaObjectInstance
        {
            var valueInfo = (IMetaRIHasSetValue<BaseType, RoleType>)roleInfo;
            valueInfo.SetValue(obj, value);
        }

        private static IMetaCollectionInstance<RoleType> GetCollectionValueInternal<BaseType, RoleType>(BaseType obj, IMetaRI roleInfo)
            where BaseType : IMetaObjectInstance
        {
            var valueInfo = (IMetaRIHasValue<BaseType, IMetaCollectionInstance<RoleType>>)roleInfo;
            return valueInfo.GetValue(obj);
        }

        private static Type[] RoleTypesFor(IMetaRI roleInfo)
        {
            var typeInfo = (IMetaRIRoleTypes)roleInfo;
            return typeInfo.RoleTypes();
        }


        /// <summary>
        /// The double cast goes through the interface because C# cannot cast a type parameter
        /// straight to an unrelated class. It throws if obj does not derive from
        /// MetaObjectInstance.
        /// </summary>
        private static RoleType NewInternal<BaseType, RoleType>(BaseType obj, IMetaRI roleInfo, Type interfaceType)
            where BaseType : IMetaObjectInstance
        {
            var impl = (MetaObjectInstance)(IMetaObjectInstance)obj;
            return (RoleType)impl.New(roleInfo.Name, interfaceType);
        }

        private static RoleType AddNewInternal<BaseType, RoleType>(BaseType obj, IMetaRI roleInfo, Type interfaceType)
            where BaseType : IMetaObjectInstance
        {
            var impl = (MetaObjectInstance)(IMetaObjectInstance)obj;
            return (RoleType)impl.AddNew(roleInfo.Name, interfaceType);
        }

        /// <summary>
        /// Open generic definitions, looked up by name once when the class initializes. Each cache
        /// then holds one closed method per distinct list of type arguments.
        /// </summary>
        private static GenericMethodCache sSetValueSpecifiedInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("SetValueSpecifiedInternal", BindingFlags.Static | BindingFlags.NonPublic));
        private static GenericMethodCache sGetValueSpecifiedInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("GetValueSpecifiedInternal", BindingFlags.Static | BindingFlags.NonPublic));

        private static GenericMethodCache sGetValueInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("GetValueInternal", BindingFlags.Static | BindingFlags.NonPublic));
        private static GenericMethodCache sSetValueInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("SetValueInternal", BindingFlags.Static | BindingFlags.NonPublic));

        private static GenericMethodCache sGetCollectionValueInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("GetCollectionValueInternal", BindingFlags.Static | BindingFlags.NonPublic));

        private static GenericMethodCache sNewInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("NewInternal", BindingFlags.Static | BindingFlags.NonPublic));
        private static GenericMethodCache sAddNewInternalMethod = new GenericMethodCache(typeof(MetaObjectExtensions).GetMethod("AddNewInternal", BindingFlags.Static | BindingFlags.NonPublic));
    }
}
