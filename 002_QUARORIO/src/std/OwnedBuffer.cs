/*
 * Opaque 8-byte native value. DestroyBuffer reads a 32-bit word at byte offset 4 and passes it to
 * t_delete unless it is zero.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct OwnedBuffer
    {
        public static unsafe void DestroyBuffer(OwnedBuffer* buffer)
        {
            uint data = *(uint*)((byte*)buffer + 4);
            if (data != 0u)
                NativeMethods.t_delete(data);
        }
    }
}
