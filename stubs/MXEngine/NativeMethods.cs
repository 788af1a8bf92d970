// Stand-in for the native printer-profile engine that QUARORIO.PrinterProfile was linked with:
// only the entry points and types its callers use. The engine itself is not rebuilt; an engine
// object here is an empty block of native memory.
using System;
using System.Runtime.InteropServices;

namespace quarorio.Diagnostics
{
    /// <summary>
    /// A native exception: its UTF-16 message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnmanagedException
    {
        public char* Message;
    }
}

namespace QUARORIO.MXEngine.CPMX
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct IPrinterProfile
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct t_labResult
    {
        public double L, a, b, X, Y, Z, Lum;
    }

    // 14 doubles, 112 bytes, in the order PrinterProfileMixed copies them.
    [StructLayout(LayoutKind.Sequential)]
    public struct t_Statistic
    {
        public double Avg, Max, Min, L, a, b, X, Y, Z, deltaL, deltaa, deltab, deltaE, deltaH;
    }
}

public static unsafe class NativeMethods
{
    public static QUARORIO.MXEngine.CPMX.IPrinterProfile* t_PrinterProfile_construct()
    {
        return (QUARORIO.MXEngine.CPMX.IPrinterProfile*)t_malloc((uint)sizeof(QUARORIO.MXEngine.CPMX.IPrinterProfile));
    }

    public static void* t_malloc(uint size)
    {
        return Marshal.AllocHGlobal((IntPtr)size).ToPointer();
    }

    public static void t_free(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    // Native objects owned by std and boost wrappers; this stand-in hands none out.
    public static void t_delete(uint p)
    {
    }

    public static void t_releaseSharedPointer(void* pointer)
    {
    }

    public static char* t_Exception_getMessage(quarorio.Diagnostics.UnmanagedException* exception)
    {
        return exception->Message;
    }
}
