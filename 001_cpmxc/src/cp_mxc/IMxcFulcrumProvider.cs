/*
 * Reads fulcrum points from a profile given by path: GetFulcrumCount gives the number of points,
 * and GetFulcrumAtIndex writes one point's C, M, Y, L, a and b values through caller-supplied
 * pointers.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[
	ComVisibleAttribute(true), 
	Guid("CC439308-5FFE-4361-BA97-685A851C4BA4"), 
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IMxcFulcrumProvider
	{
		[return: MarshalAs(UnmanagedType.I4)]
		void InitProfile([MarshalAs(UnmanagedType.BStr)] string profilePath);
		
		[return: MarshalAs(UnmanagedType.I4)]
		int GetFulcrumCount();

		[return: MarshalAs(UnmanagedType.I4)]
		unsafe void GetFulcrumAtIndex(int index, double* C, double* M, double* Y, double* L, double* a, double* b);
	}
}
