/*
 * A COM-visible factory that hands out calibration clients and reports information about
 * calibration profile files. A request for a client first looks in the process-wide RefList cache,
 * keyed by path, file times and paper tint flag. On a miss it loads a new CalibrateNxN from the
 * file, registers it in the cache and wraps it in a CaliNxNClient, so clients asking for the same
 * unchanged file can share one calibration. Cache errors other than running out of memory are
 * ignored, which only loses the reuse. GetCalibrationInfoXml builds an XML description from the
 * profile's measurement device specification, adding spot colour TAC, channel counts and colour
 * spaces.
 */
#region Using Directives

using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using QUARORIO.ColorManagement.Profile;
using QUARORIO.ColorManagement;
using System.Xml;

#endregion

namespace cp_mxc
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("2F95C004-2D3F-4ce0-8DC5-A89D3E88A098")]
    public partial class CalibrationFactory :IDisposable, ICalibrationFactory, ICalibrationFactoryEx, ICalibrationInfo,ICalibrationPaperTint, ICalibrationInfoXml
    {
        /// <summary>
        /// Tint setting used by GetCalibrationInterface; it changes through SetPaperTintSimulation
        /// or a cache miss in GetCalibrationInterfaceEx.
        /// </summary>
        protected Boolean _paperTintSimulation;

        public CalibrationFactory()
        {
            _paperTintSimulation = true;
        }

        public virtual void SetPaperTintSimulation([MarshalAs(UnmanagedType.U1)] bool tintSim)
        {
            _paperTintSimulation = tintSim;
        }

        /// <summary>
        /// Reads the profile from the path on every call, without the cache, and passes it to the
        /// Profile overload.
        /// </summary>
        public virtual void GetColorSpaces(string profilePathName,
                                           ref ColorSpaceDefinition.ColorSpaceTypes inCS,
                                           ref int inChannels,
                                           ref ColorSpaceDefinition.ColorSpaceTypes outCS,
                                           ref int outChannels)
        {
            Profile profile = (new ProfileSerializer()).ReadProfile(profilePathName);

            GetColorSpaces(profile, ref  inCS, ref  inChannels, ref  outCS, ref  outChannels);
        }
            
        public virtual void GetCalibrationInterface(
            string profilePathName,
            ref ICalibrationNxN iCalibrationClient)
        {
            CalibrateNxN calibration;

            CalibrateNxN newCalibration = null;
            // Every RefList shares the one static list, so this lookup sees entries added by any
            // earlier call.
            RefList list = new RefList();

            calibration = null;
            try
            {
                // Dead and stale entries are pruned before the lookup, so a rewritten file is not
                // served from the cache.
                list.CheckList();
                calibration = list.GetEntry(profilePathName, _paperTintSimulation);
            }
            catch (OutOfMemoryException mem)
            {
                throw mem;
            }
            catch (Exception)
            {
            }

            // Null covers a plain miss, an entry whose calibration was collected, and a lookup
            // that threw.
            if (calibration == null)
            {
                // create CalibrateNxN with FileProfile
                newCalibration = new CalibrateNxN();

                // The flag must be set before Init, which reads it when deciding whether to strip
                // the tint. Errors from Init propagate, and nothing is cached.
                newCalibration.SetPaperTintSimulation(_paperTintSimulation);
                newCalibration.Init(profilePathName);
                
                try
                {
                    // The entry holds only a weak reference, so it stays usable while some client
                    // keeps this calibration alive.
                    list.AddEnty(new RefEntry(ref newCalibration, profilePathName, _paperTintSimulation));
                }
                catch (OutOfMemoryException mem)
                {
                    throw mem;
                }
                catch (Exception)
                {
                }

                calibration = newCalibration;
            }

            // Built with the internal constructor, so the returned client rejects Init.
            iCalibrationClient = new CaliNxNClient(calibration);
        }

        /// <summary>
        /// Same flow as GetCalibrationInterface, but with an explicit tint flag for the lookup and
        /// for a newly loaded calibration.
        /// </summary>
        public virtual void GetCalibrationInterfaceEx(
                string profilePathName,
                [MarshalAs(UnmanagedType.U1)] bool paperTintSimulation,
                ref ICalibrationNxN iCalibrationClient)
        {
            CalibrateNxN calibration;

            CalibrateNxN newCalibration = null;
            RefList list = new RefList();

            calibration = null;
            try
            {
                list.CheckList();
                calibration = list.GetEntry(profilePathName, paperTintSimulation);
            }
            catch (OutOfMemoryException mem)
            {
                throw mem;
            }
            catch (Exception)
            {
            }

            if (calibration == null)
            {
                // create CalibrateNxN with FileProfile
                newCalibration = new CalibrateNxN();

                // The factory's own flag changes only on a cache miss, and later
                // GetCalibrationInterface calls then use this value.
                _paperTintSimulation = paperTintSimulation;
                newCalibration.SetPaperTintSimulation(paperTintSimulation);
                newCalibration.Init(profilePathName);
                
                try
                {
                    list.AddEnty(new RefEntry(ref newCalibration, profilePathName, paperTintSimulation));
                }
                catch (OutOfMemoryException mem)
                {
                    throw mem;
                }
                catch (Exception)
                {
                }

                calibration = newCalibration;
            }

            iCalibrationClient = new CaliNxNClient(calibration);
        }

        /// <summary>
        /// Reads the profile fresh from the file rather than from the cache.
        /// </summary>
        public virtual void GetCalibrationInfoXml(string profilePathName, ref string caliInfoXml)
        {
            string specString = null;

            Profile profile = (new ProfileSerializer()).ReadProfile(profilePathName);

            specString = string.Empty;
            // The ref output is set to empty before throwing, replacing whatever the caller passed
            // in.
            if (profile == null)
            {
                caliInfoXml = string.Empty;
                throw new ArgumentException();
            }

            // get info from profile, if this hasn't been set, get default values
            specString = profile.MeasureDeviceSpecification;
            if (specString.Length == 0)
            {
                // profile doesn't have values for MDS, GetStorageString assigns correct values for MeasureDeviceSpecification
                //      and for SpotColorTAC
                // get this values from there
                if (false == MeasureDeviceSpecManaged.GetStorageString(DeviceType.fakeDevice, out specString))
                {
                    // couln't get specInfo, something is wrong with regestry
                    throw new ArgumentException();
                }
            }

            // create new xmlDocument with specific info
            XmlDocument xmlSpecDoc = new XmlDocument();
            xmlSpecDoc.XmlResolver = null;
            // The specification string must be well-formed XML with a root element, or LoadXml
            // throws.
            xmlSpecDoc.LoadXml(specString);
            XmlNode xmlSpecRoot = xmlSpecDoc.DocumentElement;

            // Append SpotColorTAC, Bug #3871
            XmlElement xmlSpotTAC = xmlSpecDoc.CreateElement("SpotColorTAC");
            // Assigned as InnerXml, so the TAC's text is parsed as XML content rather than
            // escaped.
            xmlSpotTAC.InnerXml = profile.SpotColorTAC.ToString();
            xmlSpecRoot.AppendChild(xmlSpotTAC);

            int outChannels = 0;
            int inChannels = 0;
            ColorSpaceDefinition.ColorSpaceTypes inSpace, outSpace;

            // Start values for the ref arguments filled in below.
            inSpace = ColorSpaceDefinition.ColorSpaceTypes.rgb;
            outSpace = ColorSpaceDefinition.ColorSpaceTypes.rgb;

            // get channels count and color spaces
            GetColorSpaces(profile, ref inSpace, ref inChannels, ref outSpace, ref outChannels);

            // fill new elements into the document
            xmlSpecRoot.AppendChild(xmlSpecDoc.CreateElement("InChannelsCount")).InnerText = Convert.ToString(inChannels);
            xmlSpecRoot.AppendChild( xmlSpecDoc.CreateElement("OutChannelsCount")).InnerText = Convert.ToString(outChannels);
            
            // for protocol version 3: add descriptive color spaces
            xmlSpecRoot.AppendChild( xmlSpecDoc.CreateElement("InChannelsColorSpace")).InnerText = Convert.ToString(inSpace);
            // Each colour space is written twice: by its enum name and by its underlying integer
            // value.
            xmlSpecRoot.AppendChild( xmlSpecDoc.CreateElement("InChannelsColorSpaceAsInt")).InnerText = Convert.ToString((int)inSpace);

            xmlSpecRoot.AppendChild(xmlSpecDoc.CreateElement("OutChannelsColorSpace")).InnerText = Convert.ToString(outSpace);
            xmlSpecRoot.AppendChild(xmlSpecDoc.CreateElement("OutChannelsColorSpaceAsInt")).InnerText = Convert.ToString((int)outSpace);

            // The root now holds its original content followed by the appended elements, in the
            // order they were added.
            caliInfoXml = xmlSpecDoc.OuterXml;
        }

	    #region IDisposable Pattern implementation

        /// <summary>
	    /// Standard implemenation of the IDisposable pattern. If you have a 
	    /// derived class with its own cleanup, overload Dispose(Boolean) in 
	    /// the derived class.
	    /// </summary>

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// Calls Dispose(Boolean) passing True to initiate
        /// deterministic cleanup.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) is empty here; the cache list is static, so disposing a factory
            // releases nothing.
            Dispose(true);

            // now that we've performed deterministic cleanup, prevent the 
            // finalization code from running (which is non-deterministic)
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Pattern Implementation
    }
}
