/*
 * Declares the COM-visible measurement record and linearisation contract. Each _labResult pairs
 * CMYK ink values with a measured Lab colour, laid out sequentially so native callers see the
 * fields in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace cp_mxc
{
	[StructLayoutAttribute(LayoutKind.Sequential)]
[ComVisibleAttribute(true), 
Guid("1AD21A36-DDB9-4EBE-A591-EC89CB6C7616")]
	public struct _labResult
	{
		public double c;
		public double m;
		public double y;
		public double k;
		public double L;
		public double a;
		public double b;
    };
	
[ComVisibleAttribute(true),
Guid("78058887-0511-4231-8F07-14F186004C41"),
InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	
	public interface ICalculateLinearisation
	{
		
		[return: MarshalAs(UnmanagedType.I4)]
		void CalcNewLin(Int32 nCount, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] _labResult[] pResults);
		[return: MarshalAs(UnmanagedType.I4)]
		void setBaseLin([MarshalAs(UnmanagedType.BStr)] string fName);

		[return: MarshalAs(UnmanagedType.I4)]
		void setRGBLinear();

		[return: MarshalAs(UnmanagedType.I4)]
		void getDeltaE(Int32 nCount, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] _labResult[] pResults, ref double avgdE, ref double maxdE);
	};
}
