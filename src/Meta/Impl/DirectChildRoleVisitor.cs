/*
 * Hands each direct child held in an object's containment roles to a callback. VisitAllRoles
 * passes every containment role of the item to Helper.Accept with this visitor. The single-object
 * and object-collection Visit methods read the child or children and call the action for each
 * non-null one, while the simple and primitive overloads do nothing. ForEachChild creates one
 * visitor per object on each level.
 */
using System;
using System.Linq;
using Meta.Iface;

namespace Meta.Impl
{
    class DirectChildRoleVisitor : ISpecializedRoleInfoVisitor<object>
    {
        /// <summary>
        /// The object whose children are visited. It stays fixed for the visitor's lifetime.
        /// </summary>
        private IMetaObjectInstance mItem;
        private Action<IMetaObjectInstance> mAction;

        public DirectChildRoleVisitor(IMetaObjectInstance item, Action<IMetaObjectInstance> action)
        {
            mItem = item;
            mAction = action;
        }

        public void VisitAllRoles()
        {
            foreach (IMetaRI ri in mItem.MetaAllRoles)
            {
                // Only Containment roles are dispatched; roles of any other type are skipped.
                if (ri.RoleType == RoleTypeEnum.Containment)
                {
                    Helper.Accept(this, ri);
                }
            }
        }

        /// <summary>
        /// Casts the stored item to whichever owner type the role was declared for. A mismatch
        /// throws InvalidCastException.
        /// </summary>
        public BaseType GetItem<BaseType>() where BaseType : IMetaObjectInstance
        {
            return (BaseType)mItem;
        }

        public object Visit<BaseType, RawType, ValueType>(IMetaRIMetaObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
            where BaseType : IMetaObjectInstance
            where RawType : BaseType
            where ValueType : IMetaObjectInstance
        {
            // A null riOptional marks a mandatory role, which is read directly. An optional role
            // is read only while it is flagged as specified.
            if (riOptional == null || riOptional.IsSpecifiedRaw(GetItem<RawType>()))
            {
                ValueType innerItem = roleInfo.GetValueRaw(GetItem<RawType>());
                if (innerItem != null)
                {
                    mAction(innerItem);
                }
            }
            return null;
        }

        public object Visit<BaseType, RawType, ValueType>(IMetaRIMetaCollectionRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIRoleTypes<BaseType, ValueType> riTypes)
            where BaseType : IMetaObjectInstance
            where RawType : BaseType
            where ValueType : IMetaObjectInstance
        {
            // Null entries in the collection are skipped rather than passed to the action.
            foreach (ValueType child in roleInfo.GetValue(GetItem<BaseType>()))
            {
                if (child != null)
                {
                    mAction(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Roles of this kind never reach the action. Returning null only satisfies the visitor's
        /// object result type.
        /// </summary>
        public object Visit<BaseType, RawType, ValueType>(IMetaRISimpleObjectRaw<BaseType, RawType, ValueType> roleInfo, IMetaRIOptionalObjectRaw<BaseType, RawType> riOptional)
            where BaseType : IMetaObjectInstance
            where RawType : BaseType
        {
            return null;
        }


        public object Visit<BaseType, RawType, ValueType>(IMetaRISimpleCollectionRaw<BaseType, RawType, ValueType> roleInfo)
            where BaseType : IMetaObjectInstance
            where RawType : BaseType
        {
            return null;
        }

        public object Visit<BaseType, RawType, ValueType>(IMetaRIPrimitiveCollectionRaw<BaseType, RawType, ValueType> roleInfo)
            where BaseType : IMetaObjectInstance
            where RawType : BaseType
        {
            return null;
        }
    }
}
