/*
 * Declares a COM contract that turns paper-tint simulation on or off, passing the flag as one
 * byte.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("6F605951-ECC3-4033-862E-0D6B4C7CCE3D"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationPaperTint
	{
		void SetPaperTintSimulation([MarshalAs(UnmanagedType.U1)] bool tintSim);
	}
}
