using System;
using quarorio.Diagnostics;

namespace MXEngineMXProfileMixed
{
    /// <summary>
    /// Same shape as QUARORIO.PrinterProfile.ProcessingException but in this namespace, so the two
    /// are distinct types and a catch for one does not catch the other.
    /// </summary>
    public class ProcessingException : System.ApplicationException
    {
        //
        // Summary:
        //     Initializes a new instance of the ProcessingException class with a specified
        //     error message and a reference to the inner managed exception that is the cause
        //     of this exception.
        public ProcessingException(string message, Exception innerManaged) : base(message, innerManaged) { }

        //
        // Summary:
        //     Initializes a new instance of the ProcessingException class with the message of
        //     the inner unmanaged exception followed by the given suffix.
        public unsafe ProcessingException(UnmanagedException* inner, string suffix)
            : base(new string(NativeMethods.t_Exception_getMessage(inner)) + suffix)
        { }

        //
        // Summary:
        //     Initializes a new instance of the ProcessingException class with the message of
        //     the inner unmanaged exception.
        public unsafe ProcessingException(UnmanagedException* inner)
            : base(new string(NativeMethods.t_Exception_getMessage(inner))) { }

        //
        // Summary:
        //     Initializes a new instance of the ProcessingException class with a specified
        //     error message.
        public ProcessingException(string message) : base(message) { }

        //
        // Summary:
        //     Initializes a new instance of the ProcessingException class
        public ProcessingException() : base() { }
    }
}
