/*
 * Wraps a role-info object and lets derived modifiers read, add, remove or replace typed
 * additional info on it before Apply hands it back. Every additional-info call goes through a cast
 * to RIBase, so when the wrapped object is not an RIBase, reads give default and writes do
 * nothing.
 */
using System;
using System.Collections.Generic;
using Meta.Iface;
using Meta.Impl;

namespace GenTool_CsDataServerDomDalviren4.Iface.Const
{
    #region Internal Base Class

    [System.Runtime.InteropServices.ComVisible(false)]
    abstract internal class RoleInfoModifierInternalBase<BaseType, RoleType>
        where BaseType : IMetaObjectInstance
        where RoleType : IMetaObjectInstance
    {
        protected IMetaRI<BaseType, RoleType> RoleInfo { get; private set; }

        internal RoleInfoModifierInternalBase(IMetaRI<BaseType, RoleType> roleInfo)
        {
            this.RoleInfo = roleInfo;
        }

        /// <summary>
        /// Returns the wrapped instance; overrides can change it first.
        /// </summary>
        public virtual IMetaRI<BaseType, RoleType> Apply()
        {
            return this.RoleInfo;
        }

        protected T GetAdditionalInfo<T>()
        {
            var roleInfoBase = this.RoleInfo as RIBase;
            if (roleInfoBase == null)
            {
                return default(T);
            }
            return roleInfoBase.GetAdditionalInfo<T>();
        }
        protected void AddAdditionalInfo<T>(Func<T> additionalInfo)
        {
            (this.RoleInfo as RIBase)?.AddAdditionalInfo(additionalInfo);
        }
        protected void RemoveAdditionalInfo<T>()
        {
            (this.RoleInfo as RIBase)?.RemoveAdditionalInfo<T>();
        }

        /// <summary>
        /// Will not disturb the existing object if its current value already equals the required value.
        /// </summary>
        protected void SetAdditionalInfo<TObject, TValue>(TValue defaultValue, TValue requiredValue, Func<TObject, TValue> getCurrentValue, Func<TObject> createObjectWithValue)
            where TObject : class
        {
            var ai = this.GetAdditionalInfo<TObject>();
            // A stored object whose value differs from the required one is removed and ai cleared,
            // so the next step can add a replacement.
            if (ai != null && Comparer<TValue>.Default.Compare(getCurrentValue(ai), requiredValue) != 0)
            {
                this.RemoveAdditionalInfo<TObject>();
                ai = null;
            }

            // Adds only when the required value is not the default; for example, stored 5,
            // required 0, default 0 removes the object and adds nothing, so absence means default.
            if (Comparer<TValue>.Default.Compare(requiredValue, defaultValue) != 0 && ai == null)
            {
                this.AddAdditionalInfo(createObjectWithValue);
            }
        }
    }
    #endregion Internal Base Class
}
