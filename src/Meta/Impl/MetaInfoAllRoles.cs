/*
 * Lazily builds, once per instance, a read-only list of a meta type's roles. Each base class's
 * roles come first, followed by the static role fields that GetAllRoles finds on
 * MetaInfoAllRolesType, with duplicates removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Meta.Helper;
using Meta.Iface;

namespace Meta.Impl
{
  [System.Runtime.InteropServices.ComVisible(false)]
  internal class MetaInfoAllRoles<MetaInfoAllRolesType, BaseMetaInfoAllRoles> : IMetaInfoAllRoles
    where BaseMetaInfoAllRoles : IMetaInfoAllRoles
  {
    private object mLock = new Object();
    private BaseMetaInfoAllRoles[] mBaseClasses;
    private ICollection<IMetaRI> mMetaAllRoles;

    public MetaInfoAllRoles(BaseMetaInfoAllRoles[] baseClasses)
    {
      mBaseClasses = baseClasses;
    }

    public ICollection<IMetaRI> MetaAllRoles
    {
      get
      {
        // Double-checked locking: the outer test skips the lock once the list exists, and the
        // inner test stops two threads from both building it.
        if (mMetaAllRoles == null)
        {
          lock(mLock)
          {
            if (mMetaAllRoles == null)
            {
              // GetValue(null) reads static fields. Distinct keeps the first occurrence, so a role
              // inherited from a base class keeps its base-class position. A null base array
              // throws here.
              mMetaAllRoles = mBaseClasses.
                Select(bc => bc.MetaAllRoles).
                SelectMany(i => i).
                Concat(
                typeof(MetaInfoAllRolesType).GetAllRoles().
                Select(fieldInfo => (IMetaRI)fieldInfo.GetValue(null))).Distinct().ToList().AsReadOnly();
            }
          }
        }
        return mMetaAllRoles;
      }
    }
  }
}
