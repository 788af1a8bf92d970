/*
 * A COM-visible front end that forwards profiling, ink limiting, paper tint and printer
 * linearisation calls to a CalibrateNxN, while keeping its own ProfilingContext for each instance.
 * A client built with the public constructor owns a fresh calibration and must be loaded through
 * Init. A client built internally wraps an already initialised calibration, which may be shared,
 * and rejects Init. GetLinearisationInterface stores a channel mapping that later GetNoOfChannels
 * and GetLinearisationValue calls use. Dispose releases the context and drops the calibration
 * reference without disposing the calibration.
 */
#region Using Directives

using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Xml;
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;

#endregion

namespace cp_mxc
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("24AC3F3E-B79F-4d2b-A50C-B98D45FBFE2D")]
    public class CaliNxNClient : IProfileNxN, ICalibrationNxN,IPrinterLinFactory, IInkLimiter,IPrinterLinearisation, IPaperTone, IDisposable
	{
        /// <summary>
        /// May be the same instance for several clients the factory hands out; ReferSameCaliAs
        /// compares it.
        /// </summary>
        private CalibrateNxN _caliToUse;
        /// <summary>
        /// Per-client scratch state, a line buffer and the linearisation switch, passed into every
        /// Profile call.
        /// </summary>
        private ProfilingContext _context;
        /// <summary>
        /// True only when built by the public constructor; decides whether Init may run.
        /// </summary>
        private bool _standalone;
        /// <summary>
        /// Null until GetLinearisationInterface runs; then one entry per Channel element, holding
        /// the index GetIndexOfUnmanagedChannel returned for that channel's Id.
        /// </summary>
        private int[] _channelsMapping;

        #region IDisposable Member

        #region IDisposable Pattern implementation

        /// <summary>
        /// Only the context is disposed; the calibration may be referenced by other clients, so it
        /// is just dropped.
        /// </summary>
        private void Cleanup()
        {
            _caliToUse = null;
            if (null != _context)
            {
                _context.Dispose();
            }
            _context = null;
            _channelsMapping = null;            
        }
  
      /// <summary>
      /// Standard implemenation of the IDisposable pattern. If you have a 
      /// derived class with its own cleanup, overload Dispose(Boolean) in 
      /// the derived class.
      /// </summary>
         [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
          if ( disposing ) 
          {
            Cleanup();   
          }
          else   
          {
             //protect against a leak if dispose isn't called
            Cleanup();   
          }
        }
   
        /// <summary>
        /// Calls Dispose(Boolean) passing True to initiate
        /// deterministic cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
   
            // now that we've performed deterministic cleanup, prevent the 
            // finalization code from running (which is non-deterministic)
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Pattern Implementation

        #endregion

        /// <summary>
        /// Standalone client: owns a new, unloaded calibration that an Init overload must load
        /// before Profile or any query is used.
        /// </summary>
        public CaliNxNClient()
		{
            _context = new ProfilingContext();
            _caliToUse = new CalibrateNxN();
            _standalone = true;
            _channelsMapping = null;
        }

        /// <summary>
        /// Wraps a calibration the factory has already initialised, so the Init overloads throw for
        /// this client.
        /// </summary>
        internal CaliNxNClient(CalibrateNxN caliToUse)
        {
            _context = new ProfilingContext();
            _caliToUse = caliToUse;
            _standalone = false;
            _channelsMapping = null;
        }

        virtual public void Init(String fName)
        {
            this.Init(fName,mxcEngines.eng16bit3D_default);
        }

        virtual public void Init(Profile cali, mxcEngines iEngine)
        {
            if (_standalone == true)
            {
                _caliToUse.Init(cali, iEngine);
            }
            else
            {
                // Init on a wrapped calibration is refused: the HRESULT is converted to its
                // matching managed exception and thrown.
                Marshal.ThrowExceptionForHR(unchecked((int)0x8000FFFF));
            }
        }

        virtual public void Init(String fName,mxcEngines iEngine)
        {
            if (_standalone == true)
            {
                _caliToUse.Init(fName,iEngine);
            }
            else
            {
                Marshal.ThrowExceptionForHR(unchecked((int)0x8000FFFF));
            }
        }

        virtual public void Init(Profile cali)
        {
            this.Init(cali,mxcEngines.eng16bit3D_default);
        }

        /// <summary>
        /// Callers must pass non-negative counts, since they are converted to UInt32 for the
        /// calibration.
        /// </summary>
        virtual unsafe public void Profile(Int32 pixelInLine, Int32 inTotalPixels, Int32 outTotalPixels,ushort* pwInput,ushort *pwOutput)
        {
            _caliToUse.Profile((UInt32)pixelInLine,(UInt32)inTotalPixels,(UInt32)outTotalPixels,pwInput,pwOutput,_context);
        }

        virtual unsafe public void Profile(UInt32 pixelInLine, UInt32 inTotalPixels, UInt32 outTotalPixels, ushort* pInput, ushort* pOutput)
        {
            _caliToUse.Profile(pixelInLine,inTotalPixels,outTotalPixels,pInput,pOutput,_context);
        }

        /// <summary>
        /// Expects XML shaped as Channels/Channel/Id. If the Channels root or an Id child is
        /// missing, SelectSingleNode returns null and the call throws. Each Id is resolved in
        /// document order, the result replaces any earlier mapping, and this object is returned as
        /// the linearisation interface.
        /// </summary>
        virtual public void GetLinearisationInterface(String channelMap, out IPrinterLinearisation linInterface)
        {
            // Cleared first, so a parse failure leaves no mapping from an earlier call.
            _channelsMapping = null;
            XmlDocument m_xmldoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the string are not fetched.
            m_xmldoc.XmlResolver = null;
            m_xmldoc.LoadXml(channelMap);

            XmlNodeList chNodeList = m_xmldoc.SelectSingleNode("Channels").SelectNodes("Channel");

            _channelsMapping = new int[chNodeList.Count];

            for (int x = 0; x < chNodeList.Count; x++)
            {
                String name = chNodeList.Item(x).SelectSingleNode("Id").InnerText;
                _channelsMapping[x] = _caliToUse.GetIndexOfUnmanagedChannel(name);
            }
            linInterface = this;
        }

        virtual public void GetInkLimit(ref Boolean useInkLimit, ref double inkLimit)
        {
            _caliToUse.GetInkLimit(ref useInkLimit,ref inkLimit);
        }

        virtual public void UseOptimizedInkLimiting(ref Boolean useOptimized)
        {
            _caliToUse.UseOptimizedInkLimiting(ref useOptimized);
        }

        virtual public void GetInkLimiterTacAndWeights(int weightCount, ref double tac, ref double[] pWeights)
        {
            _caliToUse.GetInkLimiterTacAndWeights(weightCount,ref tac,ref pWeights);
        }

        /// <summary>
        /// Only this client's context changes, so other clients sharing the calibration keep their
        /// own setting.
        /// </summary>
        virtual public void TurnLinearisationOnOff([MarshalAs(UnmanagedType.U1)] bool on)
        {
            _context.UsePrinterLin=on;
        }

        /// <summary>
        /// After GetLinearisationInterface this is the number of mapped channels; before it, the
        /// calibration's managed plus unmanaged channels.
        /// </summary>
        virtual public void GetNoOfChannels(out int noOfChannels)
        {
            if (_channelsMapping != null)
            {
                noOfChannels = _channelsMapping.Length;
            }
            else
            {
                noOfChannels=_caliToUse.GetNumberOfChannels();
            }
        }

        virtual public void GetLinearisationValue(int noOfChannels, double x, double[] results)
        {
            // The stored mapping is null if GetLinearisationInterface was never called, and the
            // calibration then uses the channels in plain order.
            _caliToUse.GetLinearisationValue(_channelsMapping, noOfChannels, x, results); 
        }

        virtual public void RemovePaperTint()
        {
            _caliToUse.RemovePaperTint();
        }

        virtual public void SetPaperTintSimulation([MarshalAs(UnmanagedType.U1)] bool tintSim)
        {
            _caliToUse.SetPaperTintSimulation(tintSim);
        }

        /// <summary>
        /// Compares references: true when both clients wrap the same CalibrateNxN instance, as when
        /// the factory reuses a cached calibration. otherFrontend must not be null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean ReferSameCaliAs(CaliNxNClient otherFrontend)
        {
            if (_caliToUse == otherFrontend._caliToUse)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }
        
    }
}
