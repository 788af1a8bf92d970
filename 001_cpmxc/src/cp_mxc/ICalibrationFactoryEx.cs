/*
 * Extends the factory contract with a call that also takes a paper-tint simulation flag, passed as
 * one byte, when creating the client.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("DAB38E82-119A-485A-A6CD-E5D78CDADD05"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationFactoryEx : ICalibrationFactory
	{
		void GetCalibrationInterfaceEx([MarshalAs(UnmanagedType.BStr)] string profilePathName, [MarshalAs(UnmanagedType.U1)] bool paperTintSimulation, ref ICalibrationNxN iCalibrationClient);
	}
}
