/*
 * Per-client profiling state: a 16-byte aligned native line buffer of eight ushorts per pixel that
 * grows on demand, plus the printer linearisation switch. Init sizes the buffer before
 * GetLineBuffer is used. Dispose frees the buffer, or the finalizer does if Dispose is never
 * called.
 */
#region Using Directives

using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.CSharp;
using System;
using System.Runtime.ExceptionServices;

#endregion

namespace cp_mxc
{
    [ComVisible(false)]
	internal class ProfilingContext : IDisposable
    {
        private unsafe ushort* pLineBuffer;
        /// <summary>
        /// Capacity in pixels, not bytes; 0 when no buffer is held.
        /// </summary>
        private uint lineBufferSize;
        public bool UsePrinterLin;
        #region Private Unsafe Methods

        unsafe void FreeAllocations()
        {
	        Module1._aligned_free(pLineBuffer);
	        pLineBuffer = null;
	        lineBufferSize = 0;
        }

        #endregion //Unsafe Methods

        #region Constructors and Destructors

        public unsafe ProfilingContext()
        {
	        pLineBuffer = null;
	        lineBufferSize = 0;
	        UsePrinterLin = false;
        }

        ~ProfilingContext()
        {
            Dispose(false);
        }

        #endregion //Constructors and Destructors

        #region Public Unsafe Methods

        /// <summary>
        /// Reallocates only when the buffer is missing or too small, so it never shrinks and its
        /// old contents are not kept. Example: pixelInLine 100 allocates 2*8*100 = 1600 bytes; a
        /// later call with 50 keeps that buffer, and one with 120 frees it and allocates 1920
        /// bytes.
        /// </summary>
        public unsafe void Init(uint pixelInLine)
        {
	        ushort *	tBuff = pLineBuffer;
	        if (tBuff == null || lineBufferSize < pixelInLine)
	        {
		        if (tBuff != null)
			        Module1._aligned_free(tBuff);
		        pLineBuffer = (ushort*) Module1._aligned_malloc((uint)(sizeof(ushort) * 8 * pixelInLine),16);
		        lineBufferSize = pixelInLine;
	        }
        }

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public unsafe ushort * GetLineBuffer()
        {
	        return pLineBuffer;
        }

        #endregion //Unsafe Methods

        #region IDisposable Pattern implementation

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
	        if ( disposing )    
	        {
		        FreeAllocations();
	        }
	        else
	        {
		        //protect against a leak if dispose isn't called
		        FreeAllocations();
	        }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion //IDisposable Pattern implementation
    }
}
