using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace quarorioCaliRaster
{
    /// <summary>
    /// The black engine: a 16-byte header, the black curve's row of eight 16-bit outputs for each
    /// 16-bit K level, the engine's own fields, then one plane of 65,536 double limits per channel
    /// for eight channels (Module1.InitializeBlack fills rows and planes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 5242944)]
    [NativeCppClass]
    internal struct CCalBlackSIMD
    {
        // Byte offsets of what the black profile and black limit passes share.
        public const int InputStride = 0;
        public const int KChannel = 4;
        public const int OutputStride = 8;
        public const int ColorCount = 1048600;
        public const int Limits = 1048640;
        public const uint Size = 5242944;
    }

    /// <summary>
    /// Black engine layout with the limits as one record of eight floats per K level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 3145792)]
    [NativeCppClass]
    internal struct CCalBlackSIMD_Compatible
    {
    }

    /// <summary>
    /// Black engine layout with the limits as one record of eight 16-bit values per K level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 2097216)]
    [NativeCppClass]
    internal struct CCalBlackSIMD_fast
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct CEngineSIMD3x6
    {
    }

    /// <summary>
    /// The colour engine: the C, M, Y table of the managed channels as 16-bit values, with the
    /// nodes' 16-bit levels on each axis. Positions and Values point into the same block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [NativeCppClass]
    internal unsafe struct CEngineSIMDNxNBase
    {
        public int Channels;
        public fixed int Nodes[3];
        // The node levels of the C axis, then the M axis, then the Y axis.
        public ushort* Positions;
        // Row-major over the nodes (C slowest), Channels values per node.
        public ushort* Values;
    }
}
