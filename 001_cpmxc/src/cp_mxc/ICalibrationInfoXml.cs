/*
 * Declares a COM contract that returns, through a ref BSTR parameter, calibration information as
 * XML for a profile path.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("4656BFF7-C05D-4562-BD92-C8F48BAC1B43"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationInfoXml
	{
		void GetCalibrationInfoXml([MarshalAs(UnmanagedType.BStr)] string profilePathName, [MarshalAs(UnmanagedType.BStr)] ref string caliInfoXml);
	}
}
