/*
 * Declares a COM contract that returns, through a ref parameter, a calibration client for a
 * profile path.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("4312B865-5862-4FCC-93FB-9F8737B53E94"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationFactory
	{
		void GetCalibrationInterface([MarshalAs(UnmanagedType.BStr)] string profilePathName, ref ICalibrationNxN iCalibrationClient);
	}
}
