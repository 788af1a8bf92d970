/*
 * Converts four CMYK pixels through the calibration file named on the command line, first without
 * and then with printer linearisation. It prints the colour spaces, the 16-bit results and the
 * calibration info XML, then creates a PrinterProfileMixed and prints its statistic size.
 */
using System;
using System.IO;
using cp_mxc;
using QUARORIO.ColorManagement;
using QUARORIO.PrinterProfile;

namespace Example
{
    /// <summary>
    /// Converts a few CMYK pixels through a calibration file and shows what both libraries report.
    /// </summary>
    class Program
    {
        static unsafe int Main(string[] args)
        {
            // The program exits with 2 when there is no argument, the argument is empty, or no
            // file exists there.
            if (args.Length == 0 || args[0].Length == 0 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <calibration file>");
                return 2;
            }
            string file = Path.GetFullPath(args[0]);

            CalibrationFactory factory = new CalibrationFactory();
            ICalibrationNxN calibration = null;
            factory.GetCalibrationInterface(file, ref calibration);
            // This cast throws InvalidCastException if the factory returns another ICalibrationNxN
            // type. The client is needed for Profile and for switching linearisation.
            CaliNxNClient client = (CaliNxNClient)calibration;

            ColorSpaceDefinition.ColorSpaceTypes inCS = 0, outCS = 0;
            int inChannels = 0, outChannels = 0;
            // outChannels sets the output buffer's size and stride below.
            factory.GetColorSpaces(file, ref inCS, ref inChannels, ref outCS, ref outChannels);
            Console.WriteLine("in: {0}, {1} channels; out: {2}, {3} channels", inCS, inChannels, outCS, outChannels);

            // C, M, Y, K in percent.
            double[,] pixels = { { 0, 0, 0, 0 }, { 50, 0, 100, 0 }, { 25, 25, 25, 0 }, { 0, 0, 0, 100 } };
            int count = pixels.GetLength(0);
            ushort[] input = new ushort[count * 4];
            ushort[] output = new ushort[count * outChannels];
            for (int i = 0; i < input.Length; i++)
            {
                // i / 4 picks the pixel and i % 4 the channel. For example, 50 percent becomes 50
                // × 655.35 + 0.5 = 32,768.
                input[i] = (ushort)(pixels[i / 4, i % 4] * 655.35 + 0.5);
            }
            foreach (bool linearisation in new bool[] { false, true })
            {
                client.TurnLinearisationOnOff(linearisation);
                // fixed pins both arrays, so the pointers stay valid while Profile runs.
                fixed (ushort* pInput = input, pOutput = output)
                {
                    // The input stride of 4 and the output stride of outChannels match the layouts
                    // of both buffers.
                    client.Profile((uint)count, 4u, (uint)outChannels, pInput, pOutput);
                }
                Console.WriteLine(linearisation ? "with printer linearisation:" : "converted:");
                for (int p = 0; p < count; p++)
                {
                    Console.WriteLine("  CMYK {0,3} {1,3} {2,3} {3,3} % -> {4}", pixels[p, 0], pixels[p, 1], pixels[p, 2], pixels[p, 3],
                        string.Join(" ", new ArraySegment<ushort>(output, p * outChannels, outChannels)));
                }
            }

            string info = null;
            factory.GetCalibrationInfoXml(file, ref info);
            Console.WriteLine("info: " + info);
            // The client is disposed after its last use.
            client.Dispose();

            using (PrinterProfileMixed printerProfile = new PrinterProfileMixed())
            {
                Console.WriteLine("statistic size: " + printerProfile.GetStatisticSize());
            }
            return 0;
        }
    }
}
