/*
 * Opaque 8-byte native value whose Destroy passes its address to t_releaseSharedPointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace boost
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct SharedPointer
    {
        public static unsafe void Destroy(SharedPointer* pointer)
        {
            NativeMethods.t_releaseSharedPointer(pointer);
        }
    }
}
