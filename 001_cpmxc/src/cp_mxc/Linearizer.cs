using System;
using System.Linq;
using QUARORIO.ColorManagement;

namespace cp_mxc
{
    /// <summary>
    /// Linearises one ink ramp per c, m and y column: for each sample, the measured ramp's value
    /// whose colour lies nearest to the target ramp's colour there, so an ink that prints too
    /// light gets more of it.
    /// </summary>
    class Linearizer : ILinearizer
    {
        public void linearize(int nTargets, _labResult[] targets, int nMeasured, _labResult[] measured, int nResults, _labResult[] results)
        {
            for (int column = 0; column < 3; column++)
            {
                double[] targetX, measuredX;
                Lab[] targetLab, measuredLab;
                Ramp(nTargets, targets, column, out targetX, out targetLab);
                Ramp(nMeasured, measured, column, out measuredX, out measuredLab);
                // A column without a ramp in both lists stays 0.
                if (!targetX.Any(v => v > 0) || !measuredX.Any(v => v > 0))
                {
                    continue;
                }
                for (int i = 0; i < nResults; i++)
                {
                    Lab target = At(targetX, targetLab, 100.0 * i / (nResults - 1));
                    results[i].L = target.L;
                    results[i].a = target.a;
                    results[i].b = target.b;
                    double value = Nearest(measuredX, measuredLab, target);
                    switch (column)
                    {
                        case 0: results[i].c = value; break;
                        case 1: results[i].m = value; break;
                        default: results[i].y = value; break;
                    }
                }
            }
        }

        /// <summary>
        /// The patches of one column's ramp, sorted by that column's value: the other columns and
        /// k are 0, so the 0 patch belongs to every ramp.
        /// </summary>
        private static void Ramp(int count, _labResult[] patches, int column, out double[] x, out Lab[] labs)
        {
            _labResult[] ramp = patches.Take(count).Where(p => p.k == 0 && (column == 0 || p.c == 0) && (column == 1 || p.m == 0) && (column == 2 || p.y == 0)).ToArray();
            x = ramp.Select(p => column == 0 ? p.c : column == 1 ? p.m : p.y).ToArray();
            labs = ramp.Select(p => new Lab(p.L, p.a, p.b)).ToArray();
            Array.Sort(x, labs);
        }

        // The ramp's colour at x, linear between its patches and held at its ends.
        private static Lab At(double[] x, Lab[] labs, double value)
        {
            int j = 0;
            while (j < x.Length - 2 && value > x[j + 1])
            {
                j++;
            }
            if (x.Length == 1)
            {
                return labs[0];
            }
            double span = x[j + 1] - x[j];
            double t = span > 0 ? Math.Clamp((value - x[j]) / span, 0, 1) : 0;
            return new Lab(labs[j].L + t * (labs[j + 1].L - labs[j].L), labs[j].a + t * (labs[j + 1].a - labs[j].a), labs[j].b + t * (labs[j + 1].b - labs[j].b));
        }

        // The ramp's value whose colour, linear between its patches, lies nearest (delta E) to target.
        private static double Nearest(double[] x, Lab[] labs, Lab target)
        {
            double best = double.MaxValue, result = x[0];
            for (int j = 0; j + 1 < x.Length; j++)
            {
                double dL = labs[j + 1].L - labs[j].L, da = labs[j + 1].a - labs[j].a, db = labs[j + 1].b - labs[j].b;
                double length = dL * dL + da * da + db * db;
                double t = length > 0 ? Math.Clamp(((target.L - labs[j].L) * dL + (target.a - labs[j].a) * da + (target.b - labs[j].b) * db) / length, 0, 1) : 0;
                double distance = Lab.DeltaE(target, new Lab(labs[j].L + t * dL, labs[j].a + t * da, labs[j].b + t * db));
                if (distance < best)
                {
                    best = distance;
                    result = x[j] + t * (x[j + 1] - x[j]);
                }
            }
            return result;
        }
    }
}
