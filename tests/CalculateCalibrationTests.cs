/*
 * Drives CalculateCalibration over the sample calibration and checks the tables it recalculates
 * against values worked out by hand from the sample's ramps and targets. Each test opens its own
 * calculation, feeds it measurements or edits, and then reads the changed tables back through
 * GetProfile.
 */
using System;
using System.IO;
using System.Linq;
using cp_mxc;
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;
using Xunit;
using Inks = QUARORIO.ColorManagement.ColorSpaceDefinition.Inks;

namespace Tests
{
    public class CalculateCalibrationTests
    {
        /// <summary>
        /// Builds one measurement row from ink percentages and the Lab that was read for them.
        /// </summary>
        private static _labResult Patch(double c, double m, double y, double k, Lab lab)
        {
            return new _labResult { c = c, m = m, y = y, k = k, L = lab.L, a = lab.a, b = lab.b };
        }

        // The sample's orange ramp (column c) and green ramp (column m) at ink s.
        private static Lab Orange(double s)
        {
            // Each ink unit moves the colour by (-0.25, 0.5, 0.6), so two orange points s apart
            // lie s times the length of that vector apart, which is the step used in the
            // linearisation test.
            return new Lab(95 - 0.25 * s, 0.5 * s, -2 + 0.6 * s);
        }

        private static Lab Green(double s)
        {
            return new Lab(95 - 0.3 * s, -0.6 * s, -2 + 0.2 * s);
        }

        // The sample's white target at x is L = 20 + 0.7x; this white prints only 0.8 of it. The
        // patches are K-only, at K = 100 - white.
        private static _labResult[] WhiteRamp()
        {
            // For example, white 50 prints at K = 50 with L = 48, which is the target for 40: the
            // ink has to reach 50 to look like 40.
            return new double[] { 0, 25, 50, 75, 100 }.Select(w => Patch(0, 0, 0, 100 - w, new Lab(20 + 0.56 * w, 0, 1))).ToArray();
        }

        private static CalculateCalibration Open()
        {
            CalculateCalibration calculation = new CalculateCalibration();
            calculation.Open(Sample.File);
            return calculation;
        }

        [Fact]
        public void SavesAndReopensACalibration()
        {
            CalculateCalibration calculation = Open();
            // An edited value is saved, so the round trip has to carry a change and not only what
            // the sample file already held.
            calculation.GetProfile().Grid.AllFulcrums[13][Inks.cyan] = 33.3;
            string path = Path.GetTempFileName();
            calculation.SaveAs(path);
            CalculateCalibration again = new CalculateCalibration();
            again.Open(path);

            Fulcrum fulcrum = again.GetProfile().Grid.AllFulcrums[13];
            Assert.Equal(33.3, fulcrum[Inks.cyan]);
            // The targets and a LinCorr row are compared as well, so the rest of the fulcrum and a
            // second table must also survive the save.
            Assert.Equal(calculation.GetProfile().Grid.AllFulcrums[13].Target, fulcrum.Target);
            Assert.Equal(calculation.GetProfile().LinCorr.AllFulcrums[7].Value.Values, again.GetProfile().LinCorr.AllFulcrums[7].Value.Values);
        }

        // Paper's target is 95, 0, -2; grid node C = 50 targets 82.5, -15, -22 and black K = 50
        // targets L = 55.
        [Fact]
        public void RecalculatesTheCalibrationFromMeasurements()
        {
            CalculateCalibration calculation = Open();
            Profile profile = calculation.GetProfile();
            _labResult[] patches =
            {
                Patch(0, 0, 0, 0, new Lab(94, 0, -2)),
                Patch(50, 0, 0, 0, new Lab(85, -12, -18)),
                Patch(30, 0, 0, 0, new Lab(50, 50, 50)),
                Patch(0, 0, 0, 50, new Lab(60, 0, -1.5)),
            };
            // Of the four patches, the one at C = 30 is not a grid node (nodes lie at 0, 50 and
            // 100), so no delta includes its far-off colour.
            calculation.SetCurrentValues(patches.Length, patches);
            double aveColor = 0, maxColor = 0, aveBlack = 0, maxBlack = 0;
            calculation.GetDeltaE(ref aveColor, ref maxColor, ref aveBlack, ref maxBlack);
            calculation.CalcFromCurrentValues();

            // C = 50 was measured (2.5, 3, 4) away from its target, which is 0.2 of (12.5, 15,
            // 20), about 5.59. The paper is 1 L off, so the colour average is taken over these
            // two.
            double offTarget = 0.2 * Math.Sqrt(12.5 * 12.5 + 15 * 15 + 20 * 20);
            Assert.Equal((1 + offTarget) / 2, aveColor, 9);
            Assert.Equal(offTarget, maxColor, 9);
            // The black figures are the K-only paper patch (ΔE 1) and K = 50 measured at L 60
            // against 55 (ΔE 5), which average to 3.
            Assert.Equal(3, aveBlack, 9);
            Assert.Equal(5, maxBlack, 9);
            // Against paper (95, 0, -2) the target lies 27.95 away and the measurement 22.36 away,
            // a factor of 1.25. Applied to the node's 47, 1, 3, this gives 58.75, 1.25, 3.75.
            Assert.Equal(new[] { 58.75, 1.25, 3.75 }, profile.Grid[new double[] { 50, 0, 0 }].Value.Values.Take(3).Select(v => Math.Round(v, 9)));
            // The paper fulcrum keeps its 2, 1, 3 even though it was measured 1 L off.
            Assert.Equal(new[] { 2.0, 1, 3 }, profile.Grid.AllFulcrums[0].Value.Values.Take(3));
            // The black at K = 50 (45) is scaled by (95 - 55) / (95 - 60) = 40 / 35, about 51.43.
            Assert.Equal(45 * 40 / 35.0, profile.CalBlack[new double[] { 50 }][Inks.black], 9);
        }

        [Fact]
        public void RecalculatesTheLinearisationOfExtraInks()
        {
            CalculateCalibration calculation = Open();
            double[] steps = { 0, 25, 50, 75, 100 };
            // Orange reaches each target only at 1.25 times the ink; green prints as targeted.
            _labResult[] patches = steps.Select(s => Patch(s, 0, 0, 0, Orange(s / 1.25)))
                .Concat(steps.Select(s => Patch(0, s, 0, 0, Green(s)))).ToArray();
            calculation.CalcNewLin(patches.Length, patches);
            double average = 0, maximum = 0;
            calculation.getDeltaE(patches.Length, patches, ref average, ref maximum);
            Fulcrum[] statistic = null;
            calculation.getLinStatistic(patches.Length, patches, ref statistic);

            Fulcrum[] linCorr = calculation.GetProfile().LinCorr.AllFulcrums;
            for (int i = 0; i <= 10; i++)
            {
                // Orange needs 1.25 times the ink, so fulcrum i (10i %) gets 12.5i, which reaches
                // the cap of 100 from fulcrum 8 on. Green prints as targeted and stays at 10i.
                Assert.Equal(Math.Min(12.5 * i, 100), linCorr[i][Inks.M], 6);
                Assert.Equal(10 * i, linCorr[i][Inks.K], 6);
            }
            // Patches between linearisation fulcrums (25, 75) are left out.
            double step = Math.Sqrt(0.25 * 0.25 + 0.5 * 0.5 + 0.6 * 0.6);
            // The orange patch at ink 50 measures Orange(40), 10 step from its target, and the one
            // at 100 measures Orange(80), 20 step away, giving an average of 15 and a maximum of
            // 20.
            Assert.Equal(15 * step, average, 9);
            Assert.Equal(20 * step, maximum, 9);
            Assert.Equal(4, statistic.Length);
            // The first entry is orange at ink 50: its corrected value 62.5 = 1.25 × 50, its
            // target, and the colour it actually printed.
            Assert.Equal(62.5, statistic[0].Value[Inks.M], 6);
            Assert.Equal(Orange(50), statistic[0].Target);
            Assert.Equal(Orange(40), statistic[0].Current);

            Assert.True(calculation.ValidTargetValuesExist());
            // A single cleared target is enough for ValidTargetValuesExist to report false.
            linCorr[3].Target = new Lab();
            Assert.False(calculation.ValidTargetValuesExist());
        }

        [Fact]
        public void RecalculatesTheWhiteLinearisation()
        {
            CalculateCalibration calculation = Open();
            Table linCorr = calculation.GetProfile().LinCorr;
            int white = calculation.GetProfile().GetIndexOfWhite();
            calculation.CalcLinForInk((int)Inks.CS9, 5, WhiteRamp());

            // Fulcrum 4 (40 %) targets L 48, which this white reaches at 50 (20 + 0.56 × 50).
            // Fulcrum 9 would need 112.5 and is capped at 100.
            Assert.Equal(50, linCorr.GetExtraChannelValue(white, 4), 6);
            Assert.Equal(100, linCorr.GetExtraChannelValue(white, 9), 6);
            // The current L at fulcrum 4 is the white's print at 40: 20 + 0.56 × 40 = 42.4.
            Assert.Equal(42.4, linCorr.AllFulcrums[4].Current.L, 6);

            double average = 0, maximum = 0;
            calculation.getDeltaL((int)Inks.CS9, 5, WhiteRamp(), ref average, ref maximum);
            // The target and the measurement differ by 0.14w, so at w = 0, 25, 50, 75, 100 the
            // deltas are 0, 3.5, 7, 10.5, 14, giving a mean of 7 and a maximum of 14.
            Assert.Equal(7, average, 6);
            Assert.Equal(14, maximum, 6);

            calculation.setWhiteLinear();
            // setWhiteLinear puts fulcrum 4 back to its own position, 40.
            Assert.Equal(40, linCorr.GetExtraChannelValue(white, 4));
            Fulcrum[] statistic = null;
            calculation.getPrelinPartStatistic((int)Inks.CS9, 5, WhiteRamp(), ref statistic);
            // The statistic returned is exactly the LinCorr fulcrums, in the same order.
            Assert.Equal(linCorr.AllFulcrums, statistic);

            // With no extra channels, GetIndexOfWhite gives -1 and CalcLinForInk must throw.
            linCorr.ExtraChannels = null;
            Assert.Throws<ArgumentException>(() => calculation.CalcLinForInk((int)Inks.CS9, 5, WhiteRamp()));
        }

        [Fact]
        public void TakesTheBaseLinearisationFromAnotherFileOrMakesItLinear()
        {
            Profile other = Sample.Load();
            // Three places are changed in the other file so that each can show whether setBaseLin
            // takes it: a LinCorr value, a gamut step and a grid value.
            other.LinCorr.AllFulcrums[5][Inks.M] = 77;
            other.GamutCMYO.Steps[2] = new Lab(70, 20, 20);
            other.Grid.AllFulcrums[13][Inks.cyan] = 1;
            CalculateCalibration calculation = Open();
            Profile profile = calculation.GetProfile();
            double cyan = profile.LinCorr.AllFulcrums[5][Inks.cyan];
            calculation.setBaseLin(Sample.Save(other));

            Assert.Equal(77, profile.LinCorr.AllFulcrums[5][Inks.M]);
            Assert.Equal(new Lab(70, 20, 20), profile.GamutCMYO[0, 0, 0, 2]);
            // The grid is not taken from the other file.
            Assert.NotEqual(1, profile.Grid.AllFulcrums[13][Inks.cyan]);

            calculation.setRGBLinear();
            // setRGBLinear sets M and K to the identity (50 at fulcrum 5) but leaves cyan at the
            // value it had before setBaseLin.
            Assert.Equal(50, profile.LinCorr.AllFulcrums[5][Inks.M]);
            Assert.Equal(50, profile.LinCorr.AllFulcrums[5][Inks.K]);
            Assert.Equal(cyan, profile.LinCorr.AllFulcrums[5][Inks.cyan]);
        }

        [Fact]
        public void RemovesThePaperTintFromTheGrid()
        {
            CalculateCalibration calculation = Open();
            calculation.RemovePaperTint();

            // Subtracting paper from itself zeroes all six channels of fulcrum 0.
            Assert.Equal(new double[6], calculation.GetProfile().Grid.AllFulcrums[0].Value.Values);
            // Node (50, 0, 100) holds 47, 1, 98, 0, 0, 15. Taking away the paper's 2, 1, 3, 0, 0,
            // 0 gives 45, 0, 95, 0, 0, 15.
            Assert.Equal(new[] { 45.0, 0, 95, 0, 0, 15 }, calculation.GetProfile().Grid[new double[] { 50, 0, 100 }].Value.Values);
        }
    }
}
