#region Using Directives

using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

#endregion

namespace cp_mxc
{
    partial class ProfileNxNEngine : IProfileNxNEngine, IDisposable
    {
        private unsafe IEngineSIMDNxN* pEngine;
        private unsafe IEngineCalBlack* pEngineCalBlack;
        private unsafe Lins* lin;

        private QUARORIO.ColorManagement.Profile.Profile calibration;
        mxcEngines usedEngine;

	    #region private unsafe methods 

        /// <summary>
        /// Frees the three native objects and nulls the pointers so that a repeat call passes null.
        /// </summary>
        private unsafe void Cleanup()
        {
            Module1.deleteEngineProfileNxN(pEngine);
            Module1.deleteEngineProfileCalBlack(pEngineCalBlack);
            Module1.freeLin(lin);

	        pEngine = null;
            pEngineCalBlack = null;
            lin = null;
        }

        #endregion //Unsafe Methods

        #region Constructors and Destructors

        unsafe public ProfileNxNEngine(mxcEngines iEngine)
        {
	        pEngine = null;
            pEngineCalBlack = null;
            lin = null;
            usedEngine = iEngine;
        }

        #endregion //Constructors and Destructors
     
	    #region IDisposable Pattern implementation
	    /// <summary>
	    /// Standard implemenation of the IDisposable pattern. If you have a 
	    /// derived class with its own cleanup, overload Dispose(Boolean) in 
	    /// the derived class.
	    /// </summary>
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing)
        {
	        // Native objects are released on both paths, an explicit Dispose and the finalizer.
	        Cleanup();   
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion //IDisposable Pattern implementation
    }
}
