/*
 * Converts CMYK pixel lines through CaliNxNClient and checks the 16-bit output against the
 * sample's grid, black curve, ink limits and linearisation. It also covers how the factory shares
 * calibrations, the printer-linearisation interface and paper-tint removal. The expected
 * percentages are traced from the formulas given in the comment above the first test.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using cp_mxc;
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;
using Xunit;

namespace Tests
{
    public class PixelConversionTests
    {
        // The sample's grid gives C, M, Y (%) -> 2 + 0.9C, 1 + 0.85M, 3 + 0.95Y, 0, 0.3 min(M, Y),
        // 0.3 min(C, Y); its black curve at K = 100 adds 10, 8, 8, 90, 0, 0.
        [Fact]
        public void ConvertsPixelLinesThroughTheCalibration()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            // Three pixels: C50 Y100, C25 Y100, and K100 alone.
            double[] line = { 50, 0, 100, 0, 25, 0, 100, 0, 0, 0, 0, 100 };
            ushort[] output = Sample.Convert(client, 4, 6, line);

            // C50 Y100 gives 47, 1, 98, 0, 0.3 × min(0, 100) = 0, and 0.3 × min(50, 100) = 15.
            Assert.Equal(new ushort[] { Sample.To16Bit(47), Sample.To16Bit(1), Sample.To16Bit(98), 0, 0, Sample.To16Bit(15) }, output[0..6]);
            // C25 gives 2 + 22.5 = 24.5 and 0.3 × 25 = 7.5, with the other channels as in the
            // first pixel.
            Sample.AssertPercent(output, 6, 24.5, 1, 98, 0, 0, 7.5);
            // K100 alone is paper (2, 1, 3, 0, 0, 0) plus the black curve's 10, 8, 8, 90, 0, 0.
            Sample.AssertPercent(output, 12, 12, 9, 11, 90, 0, 0);

            // A Calibrate3x7 built from the same profile with the 3D favour-speed engine must give
            // the very same ushort output.
            Calibrate3x7 calibrate = new Calibrate3x7();
            calibrate.Init(Sample.Load(), mxcEngines.eng16bit3D_favorSpeed);
            Assert.Equal(output, Sample.Convert(calibrate, 4, 6, line));
        }

        [Fact]
        public void CapsColourAtTheBlackLimit()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            // At K = 100 the sample limits cyan to 60 %: min(92, 60) + 10.
            Sample.AssertPercent(Sample.Convert(client, 4, 6, 100, 0, 0, 100), 0, 70);

            // The reduction list holds no black, so the grid's own black is not limited.
            Profile profile = Sample.Load();
            // Every grid node gets black 20, so even a K = 0 pixel should show 20 in channel 3.
            foreach (Fulcrum fulcrum in profile.Grid.AllFulcrums)
            {
                fulcrum[ColorSpaceDefinition.Inks.black] = 20;
            }
            CaliNxNClient withBlack = new CaliNxNClient();
            withBlack.Init(profile);
            Sample.AssertPercent(Sample.Convert(withBlack, 4, 6, 0, 0, 0, 0), 3, 20);
        }

        [Fact]
        public void ConvertsALineLongerThanTheOneBefore()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            // A one-pixel line is converted first, so the longer line that follows must not depend
            // on the length of the line before it.
            ushort[] first = Sample.Convert(client, 4, 6, 0, 0, 0, 100);
            ushort[] line = Sample.Convert(client, 4, 6, 50, 50, 50, 0, 20, 40, 60, 50, 0, 0, 0, 100);

            // The third pixel of the long line has to match the one-pixel result exactly, and the
            // second has to match its own separate conversion.
            Assert.Equal(first, line[12..18]);
            Assert.Equal(Sample.Convert(client, 4, 6, 20, 40, 60, 50), line[6..12]);
            // Without a K channel the pixel takes no black.
            Assert.Equal(line[0..6], Sample.Convert(client, 3, 6, 50, 50, 50));
        }

        [Fact]
        public void DisposingAClientTwiceIsHarmless()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            client.Dispose();
            // The second Dispose must throw nothing.
            Assert.Null(Record.Exception(() => client.Dispose()));
        }

        [Fact]
        public void FactorySharesOneCalibrationPerFileAndTintSetting()
        {
            string file = Sample.Save(Sample.Load());
            CalibrationFactory factory = new CalibrationFactory();
            ICalibrationNxN first = null, second = null, untinted = null, rewritten = null;
            factory.GetCalibrationInterface(file, ref first);
            factory.GetCalibrationInterface(file, ref second);
            // The same file with the tint setting false must give a different calibration from the
            // two default requests.
            factory.GetCalibrationInterfaceEx(file, false, ref untinted);
            CaliNxNClient client = (CaliNxNClient)first;

            Assert.True(client.ReferSameCaliAs((CaliNxNClient)second));
            Assert.False(client.ReferSameCaliAs((CaliNxNClient)untinted));
            // An interface handed out by the factory refuses a second Init with a COMException.
            Assert.Throws<COMException>(() => first.Init(Sample.File));

            new ProfileSerializer().SaveProfile(file, Sample.Load());
            // The file is rewritten with the same content and its write time is moved a minute
            // ahead. After that, the factory must give a new calibration, yet one that converts
            // alike.
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
            factory.GetCalibrationInterfaceEx(file, true, ref rewritten);
            Assert.False(client.ReferSameCaliAs((CaliNxNClient)rewritten));
            Assert.Equal(Sample.Convert(first, 4, 6, 50, 0, 100, 0), Sample.Convert(rewritten, 4, 6, 50, 0, 100, 0));
        }

        // The sample's linearisation of Varnish is 0.8x and its output curve 0.9x.
        [Fact]
        public void GivesAndAppliesThePrinterLinearisation()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            // Five inputs, the fifth being Varnish at 50, into seven outputs.
            ushort[] off = Sample.Convert(client, 5, 7, 50, 0, 100, 0, 50);
            IPrinterLinearisation linearisation;
            client.GetLinearisationInterface("<Channels><Channel><Id>Varnish</Id></Channel></Channels>", out linearisation);
            int channels;
            linearisation.GetNoOfChannels(out channels);
            double[] results = new double[2];

            Assert.Equal(1, channels);
            linearisation.GetLinearisationValue(1, 50, results);
            // 50 × 0.8 × 0.9 = 36.
            Assert.Equal(36, results[0], 9);
            // Inputs above 100 % and channel numbers beyond the one requested channel are rejected
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => linearisation.GetLinearisationValue(1, 100.5, results));
            Assert.Throws<ArgumentException>(() => linearisation.GetLinearisationValue(2, 50, results));

            // While linearisation is off, Varnish passes through at 50 %.
            Assert.Equal(Sample.To16Bit(50), off[6]);
            linearisation.TurnLinearisationOnOff(true);
            ushort[] on = Sample.Convert(client, 5, 7, 50, 0, 100, 0, 50);
            CaliNxNClient unmapped = new CaliNxNClient();
            unmapped.Init(Sample.File);
            double[] expected = new double[6];
            // 65535 is 100 %, so off[0] / 655.35 is cyan's unlinearised percentage, which is
            // passed to a second client's GetLinearisationValue.
            unmapped.GetLinearisationValue(6, off[0] / 655.35, expected);
            // With linearisation on, cyan must come out as that linearised value, and Varnish as
            // 36.
            Assert.Equal(Sample.To16Bit(expected[0]), on[0]);
            Assert.NotEqual(off[0], on[0]);
            Sample.AssertPercent(on, 6, 36);
        }

        [Fact]
        public void GivesTheInkLimits()
        {
            CaliNxNClient client = new CaliNxNClient();
            client.Init(Sample.File);
            bool useInkLimit = false, optimized = false;
            double inkLimit = 0, tac = 0;
            double[] weights = new double[6];
            // Each value starts different from what the sample holds, so every assert below shows
            // a value that was read.
            client.GetInkLimit(ref useInkLimit, ref inkLimit);
            client.UseOptimizedInkLimiting(ref optimized);
            client.GetInkLimiterTacAndWeights(6, ref tac, ref weights);

            Assert.True(useInkLimit);
            Assert.Equal(280, inkLimit);
            Assert.True(optimized);
            Assert.Equal(300, tac);
            // One weight for each of the six output channels.
            Assert.Equal(new double[] { 1, 1, 1, 1.2, 0.8, 0.8 }, weights);
        }

        [Fact]
        public void RemovesThePaperTint()
        {
            CaliNxNClient client = new CaliNxNClient();
            // Paper-tint simulation is switched off before Init, so a paper pixel converts to all
            // zeros.
            client.SetPaperTintSimulation(false);
            client.Init(Sample.File);
            ushort[] output = Sample.Convert(client, 4, 6, 0, 0, 0, 0, 50, 0, 100, 0);
            Assert.Equal(new ushort[6], output[0..6]);
            // This is 47 - 2, 1 - 1, 98 - 3, and the rest unchanged: the same result as removing
            // the tint in CalculateCalibration.
            Sample.AssertPercent(output, 6, 45, 0, 95, 0, 0, 15);

            Profile profile = Sample.Load();
            CaliNxNClient tinted = new CaliNxNClient();
            tinted.Init(profile);
            tinted.RemovePaperTint();
            // RemovePaperTint changes the Profile object passed to Init, as the profile's own grid
            // shows afterwards.
            Assert.Equal(45, profile.Grid[new double[] { 50, 0, 100 }][ColorSpaceDefinition.Inks.cyan], 9);
        }

        [Fact]
        public void RefusesAnInkReductionListOutOfOrder()
        {
            Profile profile = Sample.Load();
            // Reversing the sample's ink-reduction list is enough for Init to throw
            // ApplicationException.
            profile.InkReductionList.Reverse();
            Assert.Throws<ApplicationException>(() => new CaliNxNClient().Init(profile));
        }
    }
}
