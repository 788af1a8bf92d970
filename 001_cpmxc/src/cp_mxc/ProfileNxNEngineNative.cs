/*
 * Converts lines of 16-bit pixels through tables held in native memory blocks. Init samples the
 * colour engine at every combination of grid levels into a 16-bit table, sets up the black
 * engine's block and fills the printer linearisation tables. Profile then interpolates each
 * pixel's managed channels from that table, hands the whole line to the black engine, and copies
 * the input channels after C, M, Y, K into the output. Profile reads the pointers that Init
 * stores, so Init must run first.
 */
using System;
using System.Linq;
using QUARORIO.ColorManagement.Profile;
using quarorioCaliRaster;

namespace cp_mxc
{
    partial class ProfileNxNEngine
    {
        ~ProfileNxNEngine()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the colour table from the grid's nodes, the black engine and the printer
        /// linearisation tables.
        /// </summary>
        public unsafe void Init(IInitCalBlack pICalblack, IInitEngine pIEngine, Profile cali)
        {
            calibration = cali;
            // This cast throws InvalidCastException when pIEngine is not a CalibrateNxN. It is
            // needed for the channel count and the linearisation values.
            CalibrateNxN calibrate = (CalibrateNxN)pIEngine;
            int colors = cali.OutCS.Channels;
            // colors is the number of managed channels stored per table node, and channels is the
            // number of linearisation tables to fill.
            int channels = calibrate.GetNumberOfChannels();
            // The black engine's rows have eight lanes, one of them for the K level.
            if (colors > 7 || channels > Lins.Channels)
            {
                throw new ArgumentException("The engine holds at most 7 managed and 8 output channels");
            }

            double[][] axes = new double[3][];
            for (int d = 0; d < 3; d++)
            {
                // Each axis holds the distinct index levels of all grid nodes in that dimension,
                // sorted in ascending order, which the segment search in ProfileColor relies on.
                // For example, nodes at C 0, 50 and 100 give axis[0] = {0, 50, 100}.
                axes[d] = cali.Grid.AllFulcrums.Select(f => f.Index.Values[d]).Distinct().OrderBy(v => v).ToArray();
            }
            // The table has an entry for every combination of axis levels. A 5×5×5 grid gives 125
            // nodes and 15 positions.
            int nodes = axes[0].Length * axes[1].Length * axes[2].Length;
            int positions = axes[0].Length + axes[1].Length + axes[2].Length;
            // The size is in bytes: the header, then 2 bytes for each position and each value.
            // With 125 nodes, 15 positions and 4 colours, that is the header plus 2 × (15 + 500) =
            // 1,030 bytes.
            CEngineSIMDNxNBase* engine = (CEngineSIMDNxNBase*)Module1.NewBlock((uint)(sizeof(CEngineSIMDNxNBase) + 2 * (positions + nodes * colors)));
            engine->Channels = colors;
            // Positions start right after the header, and Values start right after the last
            // position, all inside the one block.
            engine->Positions = (ushort*)(engine + 1);
            engine->Values = engine->Positions + positions;
            ushort* position = engine->Positions;
            for (int d = 0; d < 3; d++)
            {
                // Nodes[d] lets ProfileColor step from one axis's levels to the next within
                // Positions.
                engine->Nodes[d] = axes[d].Length;
                foreach (double v in axes[d])
                {
                    *position++ = To16Bit(v);
                }
            }
            ushort* value = engine->Values;
            // C is outermost and Y innermost, so values are written in the same order as the node
            // index that ProfileColor computes.
            foreach (double c in axes[0])
            {
                foreach (double m in axes[1])
                {
                    foreach (double y in axes[2])
                    {
                        // Each node is sampled in percent, and output must hold at least colors
                        // values.
                        double[] output = pIEngine.profile(new double[] { c, m, y });
                        for (int channel = 0; channel < colors; channel++)
                        {
                            *value++ = To16Bit(output[channel]);
                        }
                    }
                }
            }
            pEngine = (IEngineSIMDNxN*)engine;

            // The colour count is written at its byte offset before InitializeBlack runs, so it is
            // already in place when the block is filled.
            CCalBlackSIMD* calBlack = (CCalBlackSIMD*)Module1.NewBlock(CCalBlackSIMD.Size);
            *(int*)((nint)calBlack + CCalBlackSIMD.ColorCount) = colors;
            Module1.InitializeBlack(calBlack, pICalblack);
            pEngineCalBlack = (IEngineCalBlack*)calBlack;

            lin = Module1.GetLinsInstance();
            ushort* table = (ushort*)lin;
            double[] results = new double[channels];
            for (int level = 0; level < 65536; level++)
            {
                // Each 16-bit level becomes a percentage (65535 / 655.35 = 100). Each channel's
                // result is stored at channel × 65536 + level, the layout that Profile indexes.
                calibrate.GetLinearisationValue(null, channels, level / 655.35, results);
                for (int channel = 0; channel < channels; channel++)
                {
                    table[channel * 65536 + level] = To16Bit(results[channel]);
                }
            }
        }

        /// <summary>
        /// Converts pixelInLine pixels of inTotalPixels channels (C, M, Y, then K when there is a
        /// fourth) into outTotalPixels channels: the managed channels, then the input's channels
        /// after C, M, Y, K.
        /// </summary>
        public unsafe void Profile(uint pixelInLine, uint inTotalPixels, uint outTotalPixels, ushort* pInput, ushort* pOutput, ProfilingContext context)
        {
            CEngineSIMDNxNBase* engine = (CEngineSIMDNxNBase*)pEngine;
            CCalBlackSIMD* calBlack = (CCalBlackSIMD*)pEngineCalBlack;
            // When the context turns printer linearisation off, the null pointer is passed to
            // ProcessPixels, and the copy loop below then copies input levels unchanged.
            ushort* linearisation = context.UsePrinterLin ? (ushort*)lin : null;
            for (uint pixel = 0; pixel < pixelInLine; pixel++)
            {
                // Pixels are interleaved, so pixel p starts at p × inTotalPixels in the input and
                // at p × outTotalPixels in the output.
                ProfileColor(engine, pInput + pixel * inTotalPixels, pOutput + pixel * outTotalPixels);
            }

            *(int*)((nint)calBlack + CCalBlackSIMD.InputStride) = (int)inTotalPixels;
            *(int*)((nint)calBlack + CCalBlackSIMD.KChannel) = inTotalPixels > 3 ? 3 : -1;
            *(int*)((nint)calBlack + CCalBlackSIMD.OutputStride) = (int)outTotalPixels;
            // The strides and the K channel are written before ProcessPixels; K is channel 3 only
            // when a pixel has more than three input channels, and -1 otherwise. context.Init runs
            // before its line buffer is requested.
            context.Init(pixelInLine);
            Module1.ProcessPixels(calBlack, pInput, context.GetLineBuffer(), pOutput, pixelInLine, engine->Channels, linearisation);

            for (uint pixel = 0; pixel < pixelInLine; pixel++)
            {
                ushort* input = pInput + pixel * inTotalPixels;
                ushort* output = pOutput + pixel * outTotalPixels;
                // Copying stops when either the output or the input runs out of channels. With 5
                // managed channels, 6 input and 7 output channels, inputs 4 and 5 land in outputs
                // 5 and 6.
                for (int channel = engine->Channels, source = 4; channel < outTotalPixels && source < inTotalPixels; channel++, source++)
                {
                    // The table is chosen by the output channel, and the 16-bit input level
                    // indexes it directly.
                    output[channel] = linearisation == null ? input[source] : linearisation[channel * 65536 + input[source]];
                }
            }
            // The finalizers free the native blocks and the line buffer, so this object and the
            // context must outlive the loops above.
            GC.KeepAlive(this);
            GC.KeepAlive(context);
        }

        /// <summary>
        /// Trilinear interpolation of the colour table at the pixel's C, M and Y levels.
        /// </summary>
        private static unsafe void ProfileColor(CEngineSIMDNxNBase* engine, ushort* input, ushort* output)
        {
            int* lower = stackalloc int[3];
            double* fraction = stackalloc double[3];
            ushort* axis = engine->Positions;
            for (int d = 0; d < 3; d++)
            {
                int n = engine->Nodes[d];
                int j = 0;
                // The search stops at the last segment, so levels outside the axis are held by the
                // clamp below. With axis 0, 32768, 65535 and level 49152, it gives j = 1 and a
                // fraction of about 0.5.
                while (j < n - 2 && input[d] > axis[j + 1])
                {
                    j++;
                }
                lower[d] = j;
                // When n is 1, the check skips axis[j + 1], which would lie past this axis.
                fraction[d] = n == 1 ? 0 : Math.Clamp((input[d] - axis[j]) / (double)(axis[j + 1] - axis[j]), 0, 1);
                axis += n;
            }
            int colors = engine->Channels;
            double* sum = stackalloc double[colors];
            // Each of the eight cube corners takes the lower or upper node on each axis according
            // to one bit. Its weight is the product of fraction or 1 − fraction across the axes,
            // so the eight weights sum to 1.
            for (int corner = 0; corner < 8; corner++)
            {
                double weight = 1;
                int node = 0;
                for (int d = 0; d < 3; d++)
                {
                    int bit = (corner >> d) & 1;
                    weight *= bit == 1 ? fraction[d] : 1 - fraction[d];
                    // Math.Min keeps the upper node at index 0 on a single-level axis, and the
                    // index grows with C slowest, matching the Values layout.
                    node = node * engine->Nodes[d] + Math.Min(lower[d] + bit, engine->Nodes[d] - 1);
                }
                ushort* values = engine->Values + node * colors;
                for (int channel = 0; channel < colors; channel++)
                {
                    sum[channel] += weight * values[channel];
                }
            }
            for (int channel = 0; channel < colors; channel++)
            {
                // Adding 0.5 before the cast rounds to the nearest level.
                output[channel] = (ushort)(sum[channel] + 0.5);
            }
        }

        private static ushort To16Bit(double percent)
        {
            // 50 percent gives 32,767.5 + 0.5 = 32,768. 100 gives 65,535.5, which is clamped to
            // 65,535, and negative percentages clamp to 0.
            return (ushort)Math.Clamp(percent * 655.35 + 0.5, 0, 65535);
        }
    }
}
