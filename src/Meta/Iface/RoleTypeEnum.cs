/*
 * Marks each role as either containment or reference.
 */
using System.Runtime.InteropServices;

namespace Meta.Iface
{
	[ComVisible(false)]
	public enum RoleTypeEnum
	{
		Containment = 0,
		Reference = 1,
	}
}
