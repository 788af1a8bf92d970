/*
 * Imports a COM factory that, given a channel map string, returns a printer linearisation
 * interface through an out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[Guid("3FDEB02C-8F2C-4e0d-81AA-684E3E9F351A")]
	[ComVisible( true )]
	internal interface IPrinterLinFactory
	{
			 void GetLinearisationInterface([MarshalAs(UnmanagedType.BStr)] string channelMap,out IPrinterLinearisation linInterface);

	};
}
