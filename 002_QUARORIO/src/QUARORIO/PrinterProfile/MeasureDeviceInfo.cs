/*
 * Data holder carrying a measurement device type as one string.
 */
using System;

namespace QUARORIO.PrinterProfile
{
    public class MeasureDeviceInfo
    {
        public String MeasurementDeviceType;
    }
}
