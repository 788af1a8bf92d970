// Stand-in for the colour-management library's colour spaces, colour values and Lab colours
// (QUARORIO.ColorManagement), with only the members that cp_mxc and QUARORIO.PrinterProfile use.
using System;
using System.Xml.Serialization;

namespace QUARORIO.ColorManagement
{
    /// <summary>
    /// A colour space: its type and its ordered ink list, one channel per ink, as the file gives them.
    /// </summary>
    public class ColorSpaceDefinition
    {
        public enum ColorSpaceTypes
        {
            rgb, Gray, CMY, CMYK, CMYKOG, CMYKOGV, CMYRGB, CMYVBRGG,
            Spot_Colors, Pantone_Colors, Opacity_Metrics, EmbossingData, StandardColor
        }

        // C, M, Y, K, CS9 (white) and CS10 are the slots that the linearisation writes.
        public enum Inks
        {
            cyan, magenta, yellow, black, orange, green, violet, red, blue, spot1,
            C, M, Y, K, CS9, CS10
        }

        [XmlAttribute]
        public ColorSpaceTypes ColorSpaceType;

        [XmlAttribute]
        public Inks[] AllInks;

        public int Channels
        {
            get { return AllInks.Length; }
        }

        public int Ink2ChannelNo(Inks ink)
        {
            return Array.IndexOf(AllInks, ink);
        }
    }

    /// <summary>
    /// Channel values in a colour space, addressed by position or by ink.
    /// </summary>
    public class ColorValue
    {
        [XmlIgnore]
        public ColorSpaceDefinition Definition;

        [XmlAttribute]
        public double[] Values;

        public ColorValue()
        {
        }

        public ColorValue(ColorSpaceDefinition definition, double[] values)
        {
            Definition = definition;
            Values = values;
        }

        public ColorSpaceDefinition.ColorSpaceTypes CS
        {
            get { return Definition.ColorSpaceType; }
        }

        public double this[ColorSpaceDefinition.Inks ink]
        {
            get { return Values[Definition.Ink2ChannelNo(ink)]; }
            set { Values[Definition.Ink2ChannelNo(ink)] = value; }
        }
    }

    /// <summary>
    /// A CIELAB colour; 0, 0, 0 stands for "not measured".
    /// </summary>
    public struct Lab
    {
        [XmlAttribute]
        public double L;
        [XmlAttribute]
        public double a;
        [XmlAttribute]
        public double b;

        public Lab(double L, double a, double b)
        {
            this.L = L;
            this.a = a;
            this.b = b;
        }

        // CIE 1976 colour difference.
        public static double DeltaE(Lab first, Lab second)
        {
            double dL = first.L - second.L, da = first.a - second.a, db = first.b - second.b;
            return Math.Sqrt(dL * dL + da * da + db * db);
        }

        public bool IsValid()
        {
            return L != 0 || a != 0 || b != 0;
        }
    }
}
