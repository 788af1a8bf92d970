// Stand-in for the colour-management library's Fulcrum (QUARORIO.ColorManagement): one node of a
// table, with its position, its values and the target and measured Lab colours there.
using System;
using System.Xml.Serialization;

namespace QUARORIO.ColorManagement
{
    public class Fulcrum
    {
        public enum Measures { L, a, b, KInChanL }

        public enum MeasureType { FileMeasures }

        public ColorValue Index;
        public ColorValue Value;
        public Lab Target;
        public Lab Current;

        // Values of the table's extra channels (white) at this node.
        [XmlAttribute]
        public double[] Extra;

        public Fulcrum()
        {
        }

        public Fulcrum(Fulcrum other)
        {
            Index = new ColorValue(other.Index.Definition, (double[])other.Index.Values.Clone());
            Value = new ColorValue(other.Value.Definition, (double[])other.Value.Values.Clone());
            Target = other.Target;
            Current = other.Current;
            Extra = other.Extra == null ? null : (double[])other.Extra.Clone();
        }

        public Fulcrum(ColorSpaceDefinition indexCS, ColorSpaceDefinition valueCS, double[] indexValues)
        {
            Index = new ColorValue(indexCS, indexValues);
            Value = new ColorValue(valueCS, new double[valueCS.Channels]);
        }

        public double this[ColorSpaceDefinition.Inks ink]
        {
            get { return Value[ink]; }
            set { Value[ink] = value; }
        }

        // L, a and b are the measured (Current) colour; KInChanL is its lightness difference to
        // the target.
        public double this[Measures measure]
        {
            get
            {
                switch (measure)
                {
                    case Measures.L: return Current.L;
                    case Measures.a: return Current.a;
                    case Measures.b: return Current.b;
                    default: return Current.L - Target.L;
                }
            }
            set
            {
                switch (measure)
                {
                    case Measures.L: Current.L = value; break;
                    case Measures.a: Current.a = value; break;
                    case Measures.b: Current.b = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(measure));
                }
            }
        }
    }
}
