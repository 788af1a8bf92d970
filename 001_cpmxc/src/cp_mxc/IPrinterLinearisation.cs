/*
 * Imported COM interface for a printer linearisation that can be switched on or off, reports its
 * channel count and fills per-channel values for one input.
 */
using System;
using System.Runtime.InteropServices;

namespace cp_mxc
{

	[ComImport,
	ComVisible( true ),
	InterfaceType( ComInterfaceType.InterfaceIsIUnknown ),
	Guid("0BA8156F-3DF6-49c6-BAE0-0B3DFA97A2A9")]
	public interface IPrinterLinearisation
	{
		void TurnLinearisationOnOff( [ In, MarshalAs( UnmanagedType.Bool ) ] bool on );
		void GetNoOfChannels( out int noOfChannels );
		/// <summary>
		/// results is marshalled in both directions, with its length taken from noOfChannels, the
		/// first parameter.
		/// </summary>
		void GetLinearisationValue( [ In ] int noOfChannels, [ In ]  double x, [ In ] [ Out ]  [ MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 ) ] double[] results );
	}

}
