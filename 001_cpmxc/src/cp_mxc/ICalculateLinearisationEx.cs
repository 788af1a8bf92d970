/*
 * Extends the linearisation contract with per-ink work: computing a linearisation for one ink
 * type, reporting average and maximum delta L for that ink, and a white reset.
 */
using System;
using System.Runtime.InteropServices;

namespace cp_mxc
{
    [ComVisibleAttribute(true),
    Guid("086CE7E1-AA0C-40ea-B8AF-0A0ACFA51B34"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICalculateLinearisationEx : ICalculateLinearisation
    {
        [return: MarshalAs(UnmanagedType.I4)]
        void CalcLinForInk(Int32 inkType, Int32 nCount, [ In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] _labResult[] pResults);

        [return: MarshalAs(UnmanagedType.I4)]
        void getDeltaL(Int32 inkType, Int32 nCount, [ In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] _labResult[] pResults, ref double avgdL, ref double maxdL);

        [return: MarshalAs(UnmanagedType.I4)]
        void setWhiteLinear();	
    }
}
