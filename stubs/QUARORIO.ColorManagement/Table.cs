// Stand-in for the colour-management library's Table (QUARORIO.ColorManagement): a grid of
// fulcrums over the input channels, stored row-major (the first input channel varies slowest),
// with multilinear interpolation between the nodes.
using System;
using System.Linq;
using System.Xml.Serialization;

namespace QUARORIO.ColorManagement
{
    /// <summary>
    /// Link sets each fulcrum's colour spaces and collects, for each input channel, the sorted
    /// distinct node positions that both indexers and Profile rely on. The int[] indexer flattens
    /// coordinates against the axis lengths, and the double[] indexer first matches each coordinate
    /// to a node within 0.005. Profile clamps the input and finds the node below it and the
    /// fraction to the next node. It then sums the 2^n corner values by weight, so on axes 0, 50,
    /// 100 an input of 25 takes half of node 0 and half of node 50.
    /// </summary>
    public class Table
    {
        public ColorSpaceDefinition InCS;
        public ColorSpaceDefinition OutCS;

        // The managed colour space of a table of output curves.
        public ColorSpaceDefinition CS;

        [XmlAttribute]
        public ColorSpaceDefinition.Inks[] ExtraChannels;

        public Fulcrum[] AllFulcrums;

        private double[][] axes;

        /// <summary>
        /// The position of each fulcrum of a 1-D table.
        /// </summary>
        [XmlIgnore]
        public double[] Index
        {
            get { return AllFulcrums.Select(f => f.Index.Values[0]).ToArray(); }
        }

        public Fulcrum this[int[] gridIndex]
        {
            get
            {
                int flat = 0;
                for (int d = 0; d < axes.Length; d++)
                {
                    flat = flat * axes[d].Length + gridIndex[d];
                }
                return AllFulcrums[flat];
            }
        }

        public Fulcrum this[double[] position]
        {
            get
            {
                int[] index = GetIndex(position);
                if (index == null)
                {
                    throw new ArgumentException("No fulcrum at this position");
                }
                return this[index];
            }
        }

        /// <summary>
        /// Links the fulcrums to the table's colour spaces and collects the node positions.
        /// </summary>
        internal void Link()
        {
            foreach (Fulcrum f in AllFulcrums)
            {
                f.Index.Definition = InCS;
                f.Value.Definition = OutCS;
            }
            axes = new double[InCS.Channels][];
            for (int d = 0; d < axes.Length; d++)
            {
                axes[d] = AllFulcrums.Select(f => f.Index.Values[d]).Distinct().OrderBy(v => v).ToArray();
            }
        }

        /// <summary>
        /// The grid index of the node at this position (to 2 decimals), or null.
        /// </summary>
        public int[] GetIndex(double[] position)
        {
            int[] index = new int[axes.Length];
            for (int d = 0; d < axes.Length; d++)
            {
                index[d] = Array.FindIndex(axes[d], v => Math.Abs(v - position[d]) < 0.005);
                if (index[d] < 0)
                {
                    return null;
                }
            }
            return index;
        }

        public double[] Profile(double input)
        {
            return Profile(new double[] { input });
        }

        public double[] Profile(double[] input)
        {
            int dims = axes.Length;
            int[] lower = new int[dims];
            double[] frac = new double[dims];
            for (int d = 0; d < dims; d++)
            {
                double[] axis = axes[d];
                double v = Math.Min(Math.Max(input[d], axis[0]), axis[axis.Length - 1]);
                int j = 0;
                while (j < axis.Length - 2 && v > axis[j + 1])
                {
                    j++;
                }
                lower[d] = j;
                frac[d] = axis.Length == 1 ? 0 : (v - axis[j]) / (axis[j + 1] - axis[j]);
            }
            double[] result = new double[OutCS.Channels];
            for (int corner = 0; corner < (1 << dims); corner++)
            {
                double weight = 1;
                int[] index = new int[dims];
                for (int d = 0; d < dims; d++)
                {
                    int bit = (corner >> d) & 1;
                    weight *= bit == 1 ? frac[d] : 1 - frac[d];
                    index[d] = Math.Min(lower[d] + bit, axes[d].Length - 1);
                }
                if (weight == 0)
                {
                    continue;
                }
                double[] values = this[index].Value.Values;
                for (int c = 0; c < result.Length; c++)
                {
                    result[c] += weight * values[c];
                }
            }
            return result;
        }

        public double GetExtraChannelValue(int channel, int fulcrum)
        {
            return AllFulcrums[fulcrum].Extra[channel];
        }

        public void SetExtraChannelValue(int channel, int fulcrum, double value)
        {
            AllFulcrums[fulcrum].Extra[channel] = value;
        }
    }
}
