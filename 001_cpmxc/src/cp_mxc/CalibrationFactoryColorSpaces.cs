/*
 * Reads a loaded profile's input and output colour-space types and channel counts into four ref
 * parameters. Each channel count is the length of that colour space's ink list, so a space with
 * five inks reports 5.
 */
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;

namespace cp_mxc
{
    public partial class CalibrationFactory
    {
        public virtual void GetColorSpaces(Profile profile,
                                           ref ColorSpaceDefinition.ColorSpaceTypes inCS,
                                           ref int inChannels,
                                           ref ColorSpaceDefinition.ColorSpaceTypes outCS,
                                           ref int outChannels)
        {
            inCS = profile.InCS.ColorSpaceType;
            inChannels = profile.InCS.Channels;
            outCS = profile.OutCS.ColorSpaceType;
            outChannels = profile.OutCS.Channels;
        }
    }
}
