/*
 * Integer-backed enumeration of data source kinds, with Undefiend as zero.
 */
namespace Branelor.CardioFileIO {

	public enum enDataSource:int {
		Undefiend = 0,
		Simulator,
		PCI,
		USB,
	};
}
