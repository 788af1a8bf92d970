using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("10936FF8-366A-445D-ABA0-599E73D0CFBA"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ILinearizer
	{
		/// <summary>
		/// Fills nResults samples at 0 to 100 percent: per c, m and y column, the measured ramp's
		/// value whose Lab lies nearest to the target ramp's Lab there.
		/// </summary>
		void linearize(int nTargets, _labResult[] targets, int nMeasured, _labResult[] measured, int nResults, _labResult[] results);
	}
}
