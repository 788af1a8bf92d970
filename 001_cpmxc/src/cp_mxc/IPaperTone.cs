/*
 * COM contract for paper tint handling: removing the paper tint, and switching tint simulation on
 * or off, with the flag passed as a single byte.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	
[ComVisibleAttribute(true), 
Guid("2BD61B91-EB15-4341-B621-0B79416E1518"),
InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	
	public interface IPaperTone
	{
		[return: MarshalAs(UnmanagedType.I4)]
		void RemovePaperTint();

		void SetPaperTintSimulation([MarshalAs(UnmanagedType.U1)] bool tintSim);
	};
}
