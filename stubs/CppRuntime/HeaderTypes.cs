// Stand-in for the Windows, Intel intrinsics and C++ header types that Module1 names. They are
// opaque here: nothing reads their fields. Compiled into cp_mxc.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct F32vec4
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct F32vec8
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Iu16vec8
{
}

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct exception
	{
	}
}
