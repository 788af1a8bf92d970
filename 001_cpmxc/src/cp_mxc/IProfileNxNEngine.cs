/*
 * Internal engine counterpart of the profile contract, set up with black-calibration and engine
 * callbacks plus a calibration profile, then converting 16-bit pixel buffers with a
 * ProfilingContext.
 */
using QUARORIO.ColorManagement.Profile;

namespace cp_mxc
{
    interface IProfileNxNEngine
    {
        void Init(IInitCalBlack pICalblack, IInitEngine pIEngine, Profile cali);

        unsafe void Profile(uint pixelInLine,
                            uint inTotalPixels, uint outTotalPixels,
                            ushort* pInput, ushort* pOutput, ProfilingContext context );
    }
}
