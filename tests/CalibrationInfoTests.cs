/*
 * Checks what CalibrationFactory and MxcFulcrumProvider report about a calibration file without
 * converting any pixels: its colour spaces, an XML summary and the grid points.
 */
using System.Xml;
using cp_mxc;
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;
using Xunit;

namespace Tests
{
    public class CalibrationInfoTests
    {
        [Fact]
        public void GivesTheColorSpaces()
        {
            // The ref arguments start at 0 so that every value asserted below must have been
            // filled in by GetColorSpaces.
            ColorSpaceDefinition.ColorSpaceTypes inCS = 0, outCS = 0;
            int inChannels = 0, outChannels = 0;
            new CalibrationFactory().GetColorSpaces(Sample.File, ref inCS, ref inChannels, ref outCS, ref outChannels);

            Assert.Equal(ColorSpaceDefinition.ColorSpaceTypes.CMYK, inCS);
            Assert.Equal(4, inChannels);
            Assert.Equal(ColorSpaceDefinition.ColorSpaceTypes.CMYKOG, outCS);
            Assert.Equal(6, outChannels);
        }

        [Fact]
        public void GivesTheInfoXmlWithTheDefaultOrTheFilesSpec()
        {
            Profile profile = Sample.Load();
            profile.MeasureDeviceSpecification = "<Spec Device=\"i1\" />";
            // A copy of the sample that carries its own device specification, for comparison with
            // the sample, which has none.
            string withSpec = Sample.Save(profile);
            string info = null, infoWithSpec = null;
            new CalibrationFactory().GetCalibrationInfoXml(Sample.File, ref info);
            new CalibrationFactory().GetCalibrationInfoXml(withSpec, ref infoWithSpec);

            XmlDocument document = new XmlDocument();
            document.LoadXml(info);
            XmlElement root = document.DocumentElement;
            // Without a specification in the file, the summary's root is the default specification
            // for fakeDevice.
            Assert.Equal("fakeDevice", root.GetAttribute("DeviceType"));
            Assert.Equal("250", root["SpotColorTAC"].InnerText);
            Assert.Equal("4", root["InChannelsCount"].InnerText);
            Assert.Equal("6", root["OutChannelsCount"].InnerText);
            Assert.Equal("CMYK", root["InChannelsColorSpace"].InnerText);
            Assert.Equal(((int)ColorSpaceDefinition.ColorSpaceTypes.CMYKOG).ToString(), root["OutChannelsColorSpaceAsInt"].InnerText);
            document.LoadXml(infoWithSpec);
            // The file's own specification becomes the root, so its Device attribute shows, while
            // the channel elements are still added to it.
            Assert.Equal("i1", document.DocumentElement.GetAttribute("Device"));
            Assert.Equal("CMYKOG", document.DocumentElement["OutChannelsColorSpace"].InnerText);
        }

        [Fact]
        public unsafe void ListsTheGridPoints()
        {
            MxcFulcrumProvider provider = new MxcFulcrumProvider();
            provider.InitProfile(Sample.File);
            double c, m, y, L, a, b;
            // The grid is stored with C varying slowest, so index 5 = 0 × 9 + 1 × 3 + 2 is the
            // node C 0, M 50, Y 100.
            provider.GetFulcrumAtIndex(5, &c, &m, &y, &L, &a, &b);

            // 27 points make a 3 × 3 × 3 grid.
            Assert.Equal(27, provider.GetFulcrumCount());
            Assert.Equal(new double[] { 0, 50, 100, 72, 25, 73 }, new double[] { c, m, y, L, a, b });
        }
    }
}
