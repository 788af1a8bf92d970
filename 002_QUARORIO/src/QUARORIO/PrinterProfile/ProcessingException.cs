using System;
using quarorio.Diagnostics;
using QUARORIO.MXEngine.CPMX;

namespace QUARORIO.PrinterProfile
{
    /// <summary>
    /// Application exception for profile processing failures, built either from a managed message
    /// or from the text of a native exception.
    /// </summary>
    public class ProcessingException : System.ApplicationException
    {
        //
        // Summary:
        //     Initializes a new instance of the QUARORIO.PrinterProfile.ProcessingException class with a
        //     specified error message and a reference to the inner managed exception that is
        //     the cause of this exception.
        //
        // Parameters:
        //   message:
        //     The error message that explains the reason for the exception
        //
        //   innerManaged:
        //     The exception that is the cause of the current exception.
        public ProcessingException(string message, Exception innerManaged) : base(message, innerManaged) { }

        //
        // Summary:
        //     Initializes a new instance of the QUARORIO.PrinterProfile.ProcessingException class with a
        //     specified error message and a reference to the inner exception that is the cause
        //     of this exception.
        //
        // Parameters:
        //   inner:
        //     Pointer to inner unmanaged exception that is the cause of the current exception
        //
        //   suffix:
        //     The error message that explains the reason for the exception
        public unsafe ProcessingException(UnmanagedException* inner, string suffix)
            : base(new string(NativeMethods.t_Exception_getMessage(inner)) + suffix)
        { }


        //
        // Summary:
        //     Initializes a new instance of the QUARORIO.PrinterProfile.ProcessingException class with a
        //     reference to the inner unmanaged exception that is the cause of this exception.
        //
        // Parameters:
        //   inner:
        //     Pointer to inner unmanaged exception that is the cause of the current exception
        public unsafe ProcessingException(UnmanagedException* inner)
            : base(new string(NativeMethods.t_Exception_getMessage(inner))) { }

        //
        // Summary:
        //     Initializes a new instance of the QUARORIO.PrinterProfile.ProcessingException class with a
        //     specified error message.
        //
        // Parameters:
        //   message:
        //     The error message that explains the reason for the exception
        public ProcessingException(string message) : base(message) { }

        //
        // Summary:
        //     Initializes a new instance of the QUARORIO.PrinterProfile.ProcessingException class
        public ProcessingException() : base() { }
    }
}
