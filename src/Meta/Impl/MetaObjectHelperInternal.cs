/*
 * Lists a type's role descriptors: the public static fields, including those declared on base
 * classes, whose type implements IMetaRI.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Meta.Iface;

namespace Meta.Impl
{
    internal static class MetaObjectHelperInternal
    {
        #region Methods

        public static IEnumerable<FieldInfo> GetAllRoles(this System.Type implType)
        {
            return implType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                           .Where(field => typeof(IMetaRI).IsAssignableFrom(field.FieldType));
        }

        #endregion
    }
}
