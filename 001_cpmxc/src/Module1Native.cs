using cp_mxc;

internal partial class Module1
{
	// Release the engine's native blocks; a null pointer releases nothing.
	internal static unsafe void deleteEngineProfileNxN(IEngineSIMDNxN* engine)
	{
		DeleteBlock(engine);
	}

	internal static unsafe void deleteEngineProfileCalBlack(IEngineCalBlack* engine)
	{
		DeleteBlock(engine);
	}

	internal static unsafe void freeLin(Lins* lin)
	{
		DestroyLins(lin);
	}
}
