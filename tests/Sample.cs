using System;
using System.IO;
using System.Linq;
using cp_mxc;
using QUARORIO.ColorManagement.Profile;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The example's sample calibration (CMYK in, CMYKOG out, a "Varnish" unmanaged channel) and
    /// helpers to convert pixels through a client.
    /// </summary>
    static class Sample
    {
        public static readonly string File = Path.Combine(AppContext.BaseDirectory, "sample-calibration.xml");

        public static Profile Load()
        {
            return new ProfileSerializer().ReadProfile(File);
        }

        // Saves a changed calibration to a new temporary file.
        public static string Save(Profile profile)
        {
            string path = Path.GetTempFileName();
            new ProfileSerializer().SaveProfile(path, profile);
            return path;
        }

        public static ushort To16Bit(double percent)
        {
            return (ushort)(percent * 655.35 + 0.5);
        }

        // Converts pixels given as channel percentages, inChannels per pixel.
        public static unsafe ushort[] Convert(IProfileNxN client, int inChannels, int outChannels, params double[] percents)
        {
            ushort[] input = percents.Select(To16Bit).ToArray();
            ushort[] output = new ushort[input.Length / inChannels * outChannels];
            fixed (ushort* pInput = input, pOutput = output)
            {
                client.Profile((uint)(input.Length / inChannels), (uint)inChannels, (uint)outChannels, pInput, pOutput);
            }
            return output;
        }

        // Each output value lies within 1 of the expected percentage in 16 bits.
        public static void AssertPercent(ushort[] actual, int offset, params double[] expected)
        {
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.InRange(actual[offset + i], To16Bit(expected[i]) - 1, To16Bit(expected[i]) + 1);
            }
        }
    }
}
