/*
 * COM-visible calibration contract: a calibration is opened from a file, fed measured CMYK and Lab
 * records, recalculated from them, queried for average and maximum colour and black delta E, and
 * saved to a new file.
 */
using System;
using System.Runtime.InteropServices;
namespace cp_mxc
{
[ComVisible(true),
Guid("63459822-7A8D-43a3-BC87-F8D9B2B6909A"),
InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	
        public interface ICalculateCalibration
        {
		[return:  MarshalAs(UnmanagedType.I4)]
		void Open([MarshalAs(UnmanagedType.BStr)] string fName);
		
		[return: MarshalAs(UnmanagedType.I4)]
		void SaveAs([MarshalAs(UnmanagedType.BStr)] string fName);

		[return:  MarshalAs(UnmanagedType.I4)]
		void SetCurrentValues(Int32 nCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] _labResult[] pResults);

		[return:  MarshalAs(UnmanagedType.I4)]
		void CalcFromCurrentValues();

		[return:  MarshalAs(UnmanagedType.I4)]
		void GetDeltaE( ref double aveColor, ref double maxColor, ref double aveBlack, ref double maxBlack );
	}
}
