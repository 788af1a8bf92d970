namespace QUARORIO.PrinterProfile
{
	public partial class PrinterProfileMixed
	{
		/// <summary>
		/// Drops the state that belongs to a loaded profile.
		/// </summary>
		private void FreeData()
		{
			m_mxcProfile = null;
		}
	}
}
