// Stand-in for the colour-management library's Akima interpolation
// (QUARORIO.ColorManagement.Interpolation); hands on to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace QUARORIO.ColorManagement.Interpolation
{
    /// <summary>
    /// Akima spline through sorted points, linear below five points. Built on first use, so an
    /// empty one may be made for an absent ink.
    /// </summary>
    public class Akima
    {
        private readonly double[] x;
        private readonly double[] y;
        private IInterpolation spline;

        public Akima(double[] x, double[] y)
        {
            this.x = x;
            this.y = y;
        }

        public double f1(double value)
        {
            if (spline == null)
            {
                spline = x.Length < 5 ? LinearSpline.InterpolateSorted(x, y) : CubicSpline.InterpolateAkimaSorted(x, y);
            }
            return spline.Interpolate(value);
        }
    }

    public class AkimaLab
    {
        private readonly Akima L, a, b;

        public AkimaLab(double[] x, Lab[] values)
        {
            L = new Akima(x, values.Select(v => v.L).ToArray());
            a = new Akima(x, values.Select(v => v.a).ToArray());
            b = new Akima(x, values.Select(v => v.b).ToArray());
        }

        public Lab f(double value)
        {
            return new Lab(L.f1(value), a.f1(value), b.f1(value));
        }
    }
}
