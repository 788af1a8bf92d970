/*
 * Holds one loaded calibration profile and the engine built for it, and answers the queries the
 * client front end forwards. Init reads or accepts a Profile and removes the paper tint when tint
 * simulation is off. It then creates a ProfileNxNEngine and initialises it with this object as
 * both its IInitEngine and its IInitCalBlack source. The tint flag must be set before Init for it
 * to take effect. GetIndexOfUnmanagedChannel, GetNumberOfChannels and GetLinearisationValue throw
 * InvalidOperationException when no profile is loaded.
 */
using System;
using System.Runtime.InteropServices;
using QUARORIO.ColorManagement;
using QUARORIO.ColorManagement.Profile;

namespace cp_mxc
{
    class CalibrateNxN : IInitEngine, IInitCalBlack, IInkLimiter, IPaperTone
    {
        private Profile _calibration       = null;

        /// <summary>
        /// Created anew on each Init and null until the first one, so Profile needs a prior Init.
        /// </summary>
        private IProfileNxNEngine engine   = null;

        /// <summary>
        /// Defaults to true, which keeps the tint; when false, Init strips the tint from the loaded
        /// profile.
        /// </summary>
        private Boolean _paperTintSimulation;
       
        private Profile calibration
        {
            set { _calibration = value; }
            get { return _calibration; }
        }

        public CalibrateNxN()
        {
            _paperTintSimulation = true;
        }

	    #region virtual public methods

        /// <summary>
        /// Subtracts the first fulcrum's ink values from every fulcrum and clamps the result at 0,
        /// for all inks except black and spot1. Example: a paper tint of cyan 3 turns a fulcrum
        /// cyan of 10 into 7, and a fulcrum cyan of 2 into 0.
        /// </summary>
        virtual public void RemovePaperTint()
        {
            //evaluate the paper tint
            //the first fulcrum holds the paper tint
            Fulcrum paperTint = new Fulcrum(calibration.Grid.AllFulcrums[0]);
            foreach(Fulcrum fulcrum in calibration.Grid.AllFulcrums)
            {
                foreach(ColorSpaceDefinition.Inks ink in calibration.OutCS.AllInks)
                {
                    switch (ink)
                    {
                        case ColorSpaceDefinition.Inks.black:
                        case ColorSpaceDefinition.Inks.spot1:
                                break;
                        default:
                        {
                            double tempValue=fulcrum[ink];
                            tempValue -= paperTint[ink];
                            if(tempValue<0.0D)
                            {
                                tempValue=0.0D;
                            }
                            fulcrum[ink]=tempValue;
                            break;
                        }
                    }
                }
            }
        }

        virtual public void SetPaperTintSimulation([MarshalAs(UnmanagedType.U1)] bool tintSim)
        {
            _paperTintSimulation = tintSim;
        }

        virtual public void Init(Profile cali,mxcEngines iEngine)
        {
	        calibration = cali;

            // Removal runs before the engine is created, so the engine is initialised with the
            // tint-free profile.
            if (_paperTintSimulation == false)
            {
                cali.RemovePaperTint();
            }

	        engine = new ProfileNxNEngine(iEngine);
	        // The engine calls back into this object for the colour table and black handling, so the
	        // calibration must be assigned first.
	        engine.Init(this, this, calibration);
        }

        virtual public void Init(String fName, mxcEngines iEngine)
        {
            // If reading throws, the exception propagates and the earlier calibration and engine
            // stay assigned.
            calibration = (new ProfileSerializer()).ReadProfile(fName);

            if(_paperTintSimulation==false)
            {
                calibration.RemovePaperTint();
            }

            engine = new ProfileNxNEngine(iEngine);
            engine.Init(this, this, calibration);
        }

        virtual public void Init(String fName)
        {
            this.Init(fName, mxcEngines.eng16bit3D_default);
        }

        virtual public void GetInkLimit(ref Boolean useInkLimit,ref double inkLimit)
        {
            useInkLimit=calibration.UseInkLimitForProfiling;
	        inkLimit=calibration.InkLimitProfiling;
        }

        virtual public void UseOptimizedInkLimiting(ref Boolean useOptimized)
        {
            useOptimized = (calibration.InkLimitingMethod == QUARORIO.ColorManagement.Profile.Profile.InkLimitingMethodType.Optimized); 
        }

        /// <summary>
        /// Copies the first weightCount weights into the caller's array. Both that array and the
        /// profile's weight list must hold at least weightCount entries, or indexing throws. A
        /// count of zero copies nothing and only sets tac.
        /// </summary>
        virtual public void GetInkLimiterTacAndWeights(int weightCount,ref double tac, ref double[] pWeights)
        {
            for (int index = 0; index < weightCount; index++)
		        pWeights[index] = calibration.InkLimiterWeights[index];
	        
	        tac=calibration.OptimizedInkLimiterTAC;
        }

        virtual unsafe public void Profile(uint pixelInLine, uint inTotalPixels, uint outTotalPixels, ushort *pInput, ushort *pOutput,ProfilingContext context)
        {
            engine.Profile(pixelInLine,inTotalPixels,outTotalPixels,pInput,pOutput,context);
        }

        virtual public double[] profile(double[] @in)
        {
            return this.calibration.Grid.Profile(@in);
        }

        /// <summary>
        /// Wraps the value in a one-element array because the black curve's Profile takes an array.
        /// </summary>
        virtual public double[] profileBlack(double @in)
        {
            double[] input = new double[1];
            input[0] = @in;
            return this.calibration.CalBlack.Profile(input);
        }

        /// <summary>
        /// Returns eight per-channel limits in the range 0 to 1. Without black-axis reduction every
        /// limit is 1; with it, only the non-black inks are reduced.
        /// </summary>
        virtual public double[] limitBlack(double @in)
        {
            double[] inklimit = new double[8];

            // Reduction applies only when the profile has reduction entries and black-axis
            // reduction is on; otherwise all eight limits stay 1.
            if (this.calibration.InkReductionList.Count != 0 && this.calibration.BlackAxisInkReduction)
            {
                int blackLimitIndex = 0;

                // Black and the channels without a reduction entry keep the full limit.
                for (int x = 0; x < 8; x++)
                    inklimit[x] = 1;

                foreach (ColorSpaceDefinition.Inks ink in this.calibration.OutCS.AllInks)
                {
                    // Reduction entries must follow the order of the non-black inks in AllInks.
                    // blackLimitIndex advances only for those inks, so the list needs at least as
                    // many entries as there are non-black inks, and a colour mismatch throws.
                    if (ink != ColorSpaceDefinition.Inks.black)
                    {
                        // The channel number indexes the eight-entry array, so it must be below 8.
                        int channel = this.calibration.OutCS.Ink2ChannelNo(ink);

                        InkLimitProperties limitProp = calibration.InkReductionList[blackLimitIndex];
                        if (limitProp.Color != ink)
                        {
                            throw(new ApplicationException(
                                      String.Format("Ink Reduction failed: probably caused by currupt MXC Cali. Expected: '{1}' in MXC: '{0}'", limitProp.Color.ToString(),ink.ToString())));
                        }

                        // Example: a reduction curve result of 80 for this input becomes a limit
                        // of 0.8 after the division below.
                        double resInklimit = limitProp.profileInkLimit(@in);

                        resInklimit = resInklimit / 100.0;  /* weird but true, ink reduction see's a min of 0 a max of 100 all other componentes 
                                                               are implemented with maxInk=1 */
                        inklimit[channel] = resInklimit;

                        blackLimitIndex++;
                    }
                }
            }
            else
            {
                for (int x = 0; x < 8; x++)
                    inklimit[x] = 1;
            }

            return inklimit;
        }

        public int GetIndexOfUnmanagedChannel(string name)
        {
            Profile p = calibration;
            if (p == null)
            {
                throw new InvalidOperationException();
            }
            return p.GetIndexOfUnmanagedChannel(name);
        }

        public int GetNumberOfChannels()
        {
            Profile p = calibration;
            if (p == null)
            {
                throw new InvalidOperationException();
            }
            // Managed channels of the output curves plus unmanaged channels; for example, 4
            // process channels and 2 unmanaged channels give 6.
            return p.OutCurves.CS.Channels + p.UnmanagedChannels.Length;
        }

        /// <summary>
        /// Maps x in 0..100 through the linearisation correction and then the output curves,
        /// writing one result for each requested channel into results, which needs noOfChannels
        /// entries. Without a mapping, result i comes from channel i. With a mapping, a
        /// non-negative entry m selects channel OutCurves.CS.Channels + m, and a negative entry
        /// falls back to channel i. Example: 4 managed channels and the mapping {1, -1} give
        /// channel 5 for result 0 and channel 1 for result 1.
        /// </summary>
        public void GetLinearisationValue(int[] channelsMapping, int noOfChannels, double x, double[] results)
        {
            if(this.calibration==null)
            {
                throw new InvalidOperationException();
            }

            int mapCount = GetNumberOfChannels();

            // Rejects asking for more channels than exist, a mapping longer than the channel
            // count, and, when a mapping is set, more requested channels than mapped ones.
            if (noOfChannels > mapCount)
            {
                throw new ArgumentException();
            }

            int noOfMapping;

            if (channelsMapping == null)
            {
                noOfMapping = 0;
            }
            else
            {
                noOfMapping = channelsMapping.Length;
            }

            if (noOfMapping > mapCount)
            {
                throw new ArgumentException();
            }

            if (noOfMapping > 0 && noOfChannels > noOfMapping)
            {
                throw new ArgumentException();
            }

            // Out-of-range x, such as -1 or 100.5, throws ArgumentException without writing any
            // result.
            if (x >= 0.0 && x <= 100.00)
            {
                // setup linearisation
                double[] input = {x};
                double[] lin = this.calibration.LinCorr.Profile(input);

                for (int index = 0; index < noOfChannels; index++)
                {
                    int channel;
                    if (noOfMapping > 0 && channelsMapping[index] >= 0)   //-1 means unmanaged channel without mapping
                    {
                        channel = this.calibration.OutCurves.CS.Channels + channelsMapping[index];
                    }
                    else
                    {
                        channel = index;
                    }
                    // Each channel takes its own entry of the linearisation output, passes it
                    // through the output curves and keeps only the same channel of the returned
                    // array.
                    double[] temp =this.calibration.OutCurves.Profile(lin[channel]);
                    results[index] = temp[channel];
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }
        #endregion

    }
}
