using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace cp_mxc
{
    /// <summary>
    /// The colour engine as ProfileNxNEngine holds it; it points at a
    /// quarorioCaliRaster.CEngineSIMDNxNBase.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct IEngineSIMDNxN
    {
    }

    /// <summary>
    /// The black engine as ProfileNxNEngine holds it; it points at a quarorioCaliRaster.CCalBlackSIMD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct IEngineCalBlack
    {
    }

    /// <summary>
    /// The printer linearisation: for each of up to eight output channels, a table of 65,536
    /// 16-bit values, one per 16-bit input level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1048576)]
    [NativeCppClass]
    internal struct Lins
    {
        public const int Channels = 8;
    }
}
