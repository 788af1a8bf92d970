using System.Runtime.InteropServices;

namespace cp_mxc
{
	[ComVisibleAttribute(true),
	Guid("B618B08F-66DD-4FB6-A3D1-47A5CAA98CE1"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInkLimiter
	{
		void GetInkLimit(ref bool useInkLimit, ref double inkLimit);

		void UseOptimizedInkLimiting(ref bool useOptimized);

		/// <summary>
		/// pWeights must already hold at least weightCount elements.
		/// </summary>
		void GetInkLimiterTacAndWeights(int weightCount, ref double tac, ref double[] pWeights);
	}
}
