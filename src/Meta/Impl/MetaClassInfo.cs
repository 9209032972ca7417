/*
 * Class meta-info that hands its role list to a MetaInfoAllRoles built from the base classes. That
 * object merges the base roles with the role fields of MetaClassInfoType on first access.
 */
using System.Collections.Generic;

using Meta.Iface;

namespace Meta.Impl
{
  [System.Runtime.InteropServices.ComVisible(false)]
  internal class MetaClassInfo<InterfaceType, MetaClassInfoType> : IMetaClassInfo<InterfaceType>
  {
    MetaInfoAllRoles<MetaClassInfoType, IMetaClassInfo> mMetaAllRoles;

    public MetaClassInfo(IMetaClassInfo[] baseClasses)
    {
      mMetaAllRoles = new MetaInfoAllRoles<MetaClassInfoType, IMetaClassInfo>(baseClasses);
    }

    public ICollection<IMetaRI> MetaAllRoles
    {
      get
      {
        return mMetaAllRoles.MetaAllRoles;
      }
    }
  }
}
