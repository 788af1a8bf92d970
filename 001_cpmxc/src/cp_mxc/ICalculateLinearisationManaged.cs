/*
 * Adds managed-only statistics calls that fill Fulcrum arrays for a full linearisation or for one
 * ink's prelinearisation part.
 */
using QUARORIO.ColorManagement;


namespace cp_mxc
{
  public interface ICalculateLinearisationManaged : ICalculateLinearisationEx
  {
    void getLinStatistic(int nCount, _labResult[] pResults, ref Fulcrum[] statistic);

    void getPrelinPartStatistic(int inkType, int nCount, _labResult[] pResults, ref Fulcrum[] statistic);
  }
}
