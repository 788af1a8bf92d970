/*
 * Loads a profile from a file and exposes its grid fulcrums one at a time to unmanaged callers.
 * InitProfile must run first, and GetFulcrumCount then bounds the indices passed to
 * GetFulcrumAtIndex. For each fulcrum, the caller receives its cyan, magenta and yellow indices
 * and its L, a, b target.
 */
using System;
using System.Runtime.InteropServices;
using QUARORIO.ColorManagement.Profile;
using QUARORIO.ColorManagement;

namespace cp_mxc
{
    [Guid("FEE794D9-5942-4004-8B40-A2CC6A8D8245")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MxcFulcrumProvider : IMxcFulcrumProvider
    {
        private Profile _profile;

        public virtual void  InitProfile(string profilePath)
        {
            ProfileSerializer ser = new ProfileSerializer();
            _profile=ser.ReadProfile(profilePath);
        }
        
        public virtual int  GetFulcrumCount()
        {
            return _profile.Grid.AllFulcrums.Length;
        }
        
        /// <summary>
        /// index must lie in 0..GetFulcrumCount()-1, and each pointer must point at writable
        /// storage for one double.
        /// </summary>
        unsafe public virtual void  GetFulcrumAtIndex(int index, double* C, double* M, double* Y, double* L, double* a, double* b)
        {
            Fulcrum fullcrum=_profile.Grid.AllFulcrums[index];
            *C=fullcrum.Index[ColorSpaceDefinition.Inks.cyan];
            *Y=fullcrum.Index[ColorSpaceDefinition.Inks.yellow];
            *M=fullcrum.Index[ColorSpaceDefinition.Inks.magenta];
            *L=fullcrum.Target.L;
            *a = fullcrum.Target.a;
            *b = fullcrum.Target.b;
        }
    }
}
