/*
 * Plain data record describing a printer profile: color spaces, type codes, paper tint per CMYK
 * channel, validity flags, per-device sharper-dots flags, special inks and auxiliary strings.
 */
namespace QUARORIO.PrinterProfile
{
    public class ProfileData
    {
        public int CheckSum;
        public string InputColorSpace;
        public string OutputColorSpace;
        public int PurposeType;
        public int ProfileType;
        public bool IsValidSer;
        public string DeviceType;
        public double PaperTintC;
        public double PaperTintM;
        public double PaperTintY;
        public double PaperTintK;
        public bool SharperDotsEX900;
        public bool SharperDotsCnIpfX400;
        public bool SharperDotsRlVsi;
        public string[] SpecialInks;
        public bool IsValidCali;
        public bool UsePrinterCali;
        public string Extension;
        public string ChartGroup;
        public string InfoXml;
        public double SpotColorTAC;

        /// <summary>
        /// SpecialInks starts as an empty array rather than null, and DeviceType starts as
        /// "UNKNOWN". The other assignments repeat field defaults, and unassigned strings stay
        /// null.
        /// </summary>
        public ProfileData()
        {
            SpecialInks = new string[0];
            UsePrinterCali = false;
            CheckSum = 0;
            SharperDotsCnIpfX400 = false;
            SharperDotsEX900 = false;
            SharperDotsRlVsi = false;
            DeviceType = "UNKNOWN";
        }
    }
}
