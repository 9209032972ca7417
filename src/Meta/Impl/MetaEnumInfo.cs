/*
 * Generic type pairing an enum with its meta-info type; it declares no members of its own.
 */
using Meta.Iface;

namespace Meta.Impl
{
  [System.Runtime.InteropServices.ComVisible(false)]
  internal class MetaEnumInfo<EnumType, MetaEnumInfoType> : IMetaEnumInfo<EnumType>
  {
  }
}
