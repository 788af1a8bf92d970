// Stand-in for the colour-management library's calibration file (QUARORIO.ColorManagement.Profile):
// the Profile, how it is read and saved (XML of this stand-in's own classes), and the helpers
// that recalculate it from measurements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MathNet.Numerics.Interpolation;

namespace QUARORIO.ColorManagement.Profile
{
    /// <summary>
    /// Holds a calibration as four tables, five extra-ink gamut ramps and the ink-limit settings.
    /// ProfileSerializer reads and writes the whole profile through one shared XmlSerializer.
    /// Tables can be indexed or interpolated only after Link has given them their colour spaces and
    /// node axes, so ReadProfile links right after deserializing. CalibrationCalculator works in
    /// place: Scale multiplies each value of every fulcrum after the first that has a valid target
    /// and measurement, using the grid's first target as paper for both tables, and clamps the
    /// result to 0–100. Deltas averages only such fulcrums and leaves 0 when there are none.
    /// </summary>
    public class Profile
    {
        public enum InkLimitingMethodType { Standard, Optimized }

        public ColorSpaceDefinition InCS;
        public ColorSpaceDefinition OutCS;

        // C, M, Y in percent -> the managed channels in percent.
        public Table Grid;
        // K in percent -> the managed channels in percent.
        public Table CalBlack;
        // 0-100 -> one value per channel, managed then unmanaged.
        public Table LinCorr;
        public Table OutCurves;

        public Gamut GamutCMYR;
        public Gamut GamutCMYO;
        public Gamut GamutCMYG;
        public Gamut GamutCMYB;
        public Gamut GamutCMYV;

        public bool UseInkLimitForProfiling;
        public double InkLimitProfiling;
        public InkLimitingMethodType InkLimitingMethod;
        public double[] InkLimiterWeights;
        public double OptimizedInkLimiterTAC;
        public List<InkLimitProperties> InkReductionList = new List<InkLimitProperties>();
        public bool BlackAxisInkReduction;
        public string[] UnmanagedChannels = new string[0];
        public string MeasureDeviceSpecification = string.Empty;
        public double SpotColorTAC;

        public int GetIndexOfUnmanagedChannel(string name)
        {
            return Array.IndexOf(UnmanagedChannels, name);
        }

        public int GetIndexOfWhite()
        {
            return LinCorr.ExtraChannels == null ? -1 : Array.IndexOf(LinCorr.ExtraChannels, ColorSpaceDefinition.Inks.CS9);
        }

        /// <summary>
        /// Subtracts the paper's ink values (the grid's first fulcrum) from every grid fulcrum,
        /// black and spot1 left alone, clamped at 0.
        /// </summary>
        public void RemovePaperTint()
        {
            double[] paper = (double[])Grid.AllFulcrums[0].Value.Values.Clone();
            foreach (Fulcrum fulcrum in Grid.AllFulcrums)
            {
                for (int c = 0; c < paper.Length; c++)
                {
                    ColorSpaceDefinition.Inks ink = Grid.OutCS.AllInks[c];
                    if (ink != ColorSpaceDefinition.Inks.black && ink != ColorSpaceDefinition.Inks.spot1)
                    {
                        fulcrum.Value.Values[c] = Math.Max(0, fulcrum.Value.Values[c] - paper[c]);
                    }
                }
            }
        }

        internal void Link()
        {
            Grid.Link();
            CalBlack.Link();
            LinCorr.Link();
            OutCurves.Link();
        }
    }

    public class ProfileSerializer
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Profile));

        public Profile ReadProfile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                Profile profile = (Profile)serializer.Deserialize(stream);
                profile.Link();
                return profile;
            }
        }

        public void SaveProfile(string path, Profile profile)
        {
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, profile);
            }
        }
    }

    /// <summary>
    /// An extra ink's target ramp: the Lab of each ink step, printed alone (C = M = Y = 0).
    /// </summary>
    public class Gamut
    {
        [XmlAttribute]
        public double[] InkSteps;

        public Lab[] Steps;

        public Lab this[int c, int m, int y, int step]
        {
            get
            {
                if (c != 0 || m != 0 || y != 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(c), "Only the ramp at C = M = Y = 0 is held");
                }
                return Steps[step];
            }
        }
    }

    /// <summary>
    /// The limit of one ink (0-100) along the black axis, linear between its points.
    /// </summary>
    public class InkLimitProperties
    {
        [XmlAttribute]
        public ColorSpaceDefinition.Inks Color;

        [XmlAttribute]
        public double[] Black;

        [XmlAttribute]
        public double[] Limit;

        public double profileInkLimit(double k)
        {
            k = Math.Min(Math.Max(k, Black[0]), Black[Black.Length - 1]);
            return LinearSpline.InterpolateSorted(Black, Limit).Interpolate(k);
        }
    }

    public class ProfileModifier
    {
        private readonly Profile profile;

        public ProfileModifier(Profile profile)
        {
            this.profile = profile;
        }

        public void ResetMeasureValuesInGrid(Fulcrum.MeasureType type)
        {
            foreach (Fulcrum fulcrum in profile.Grid.AllFulcrums)
            {
                fulcrum.Current = new Lab();
            }
            foreach (Fulcrum fulcrum in profile.CalBlack.AllFulcrums)
            {
                fulcrum.Current = new Lab();
            }
        }
    }

    public class CalibrationCalculator
    {
        private readonly Profile profile;

        public CalibrationCalculator(Profile profile)
        {
            this.profile = profile;
        }

        // Scales each grid fulcrum by how far its target lies from paper against how far it printed.
        public void FromCurrentsStaticRGB()
        {
            Scale(profile.Grid, (paper, f) => Lab.DeltaE(paper, f.Target) / Lab.DeltaE(paper, f.Current));
        }

        public void BlackFromCurrentsLightnessOnly()
        {
            Scale(profile.CalBlack, (paper, f) => (paper.L - f.Target.L) / (paper.L - f.Current.L));
        }

        private void Scale(Table table, Func<Lab, Fulcrum, double> factor)
        {
            Lab paper = profile.Grid.AllFulcrums[0].Target;
            for (int i = 1; i < table.AllFulcrums.Length; i++)
            {
                Fulcrum fulcrum = table.AllFulcrums[i];
                if (fulcrum.Target.IsValid() && fulcrum.Current.IsValid())
                {
                    double f = factor(paper, fulcrum);
                    double[] values = fulcrum.Value.Values;
                    for (int c = 0; c < values.Length; c++)
                    {
                        values[c] = Math.Min(100, Math.Max(0, values[c] * f));
                    }
                }
            }
        }

        public void Deltas(out double aveColor, out double maxColor, out double aveBlack, out double maxBlack)
        {
            Deltas(profile.Grid, out aveColor, out maxColor);
            Deltas(profile.CalBlack, out aveBlack, out maxBlack);
        }

        private static void Deltas(Table table, out double average, out double maximum)
        {
            average = maximum = 0;
            int count = 0;
            foreach (Fulcrum fulcrum in table.AllFulcrums)
            {
                if (fulcrum.Target.IsValid() && fulcrum.Current.IsValid())
                {
                    double delta = Lab.DeltaE(fulcrum.Target, fulcrum.Current);
                    average += delta;
                    maximum = Math.Max(maximum, delta);
                    count++;
                }
            }
            if (count != 0)
            {
                average /= count;
            }
        }

        public void RemovePaperTone()
        {
            profile.RemovePaperTint();
        }
    }

    public enum DeviceType { fakeDevice }

    public static class MeasureDeviceSpecManaged
    {
        /// <summary>
        /// The default measure-device specification for a device type.
        /// </summary>
        public static bool GetStorageString(DeviceType type, out string spec)
        {
            spec = "<MeasureDeviceSpecification DeviceType=\"" + type + "\" />";
            return true;
        }
    }
}
