/*
 * Declares the calibration client's COM identity, adding no members to IProfileNxN.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("852D0043-A7EC-4ECE-AE88-1D15D4F5FC9C"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationNxN : IProfileNxN
	{
	}
}
