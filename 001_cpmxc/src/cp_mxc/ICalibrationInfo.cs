/*
 * Declares a COM contract that reports a profile file's input and output colour-space types and
 * their channel counts through four ref parameters.
 */
using System.Runtime.InteropServices;
using QUARORIO.ColorManagement;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("256781D1-1BCB-4420-BBFE-00B782DDA14A"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICalibrationInfo
	{
		void GetColorSpaces([MarshalAs(UnmanagedType.BStr)] string profilePathName,
			ref ColorSpaceDefinition.ColorSpaceTypes inCS, ref int inChannels,
			ref ColorSpaceDefinition.ColorSpaceTypes outCS, ref int outChannels);
	}
}
