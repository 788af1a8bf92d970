/*
 * Placeholder type with only a parameterless constructor and no state.
 */
namespace MXEngineMXProfileMixed
{
    public class ProfileTools
    {
        public ProfileTools()
        {
        }
    }
}
