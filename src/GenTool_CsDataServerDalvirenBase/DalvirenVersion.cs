/*
 * Lists the file format versions a file reference can carry. Member integer values follow
 * declaration order, which differs from version-number order, so comparing two values numerically
 * does not compare versions.
 */
using Meta.Iface;

namespace GenTool_CsDataServerDalvirenBase {
	public enum DalvirenVersion {
		v03_00_00,
		v03_00_01,
		v03_00_02,
		v03_01_00,
		v04_00_00_Gardezo_1,
		v03_00_04,
		v03_01_02,
		v03_00_06,
		v03_01_04,
		v03_01_04_Gardezo_2,
		v04_00_01_Partial,
		v03_01_04_Gardezo_3,
		v03_01_04_Gardezo_4,
		v03_01_05,
		v03_02_01,
		v03_02_02,
		v04_00_01,
		v04_00_02,
		v04_00_03,
		v04_01_01,
		v04_01_02,
		v03_00_07,
		v03_02_03,
		v04_01_03,
		v04_02_01,
		v04_02_02,
		v04_03_00,
		v04_03_00_00042,
		v04_03_00_00043,
		v04_03_01_00044,
	}
}
