/*
 * A COM-hidden standalone CaliNxNClient that adds no behaviour.
 */
using System.Runtime.InteropServices;

namespace cp_mxc
{
    [ComVisible(false)]
    public class Calibrate3x7 : CaliNxNClient
    {
        public Calibrate3x7()
            :base()
        {
        }
    }
}
