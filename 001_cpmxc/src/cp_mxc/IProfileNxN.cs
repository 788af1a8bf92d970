/*
 * COM contract for an N-by-N colour profile: Init loads it from a file, and Profile converts a
 * buffer of 16-bit input samples into a 16-bit output buffer, using the given line width and total
 * input and output counts.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true), 
	Guid("0EC4CB7A-C99F-4480-B9FF-45605D64CEAA"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProfileNxN
    {
		void Init([MarshalAs(UnmanagedType.BStr)] string fName);

		unsafe void Profile(uint pixelInLine,
							uint inTotalPixels,uint outTotalPixels,
						    ushort* pInput, 
						    ushort* pOutput);
    }

    public enum mxcEngines : int
    {
        eng16bit3D_default = 1,

        eng16bit3D_original = 57345,

        eng16bit3D_favorPrecision = 40961,

        eng16bit3D_favorSpeed = 45057,

        eng16bit3D_originalFast = 61441,

    }
}
