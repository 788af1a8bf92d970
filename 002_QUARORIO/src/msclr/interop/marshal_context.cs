/*
 * Manages unmanaged memory created while marshalling to native code. marshal_context keeps a list
 * of objects and, when disposed, disposes each one that implements IDisposable.
 * UnicodeStringMarshaler allocates a UTF-16 copy of a string and hands its pointer to the caller
 * until disposal frees it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    // This is basically a stack object for memory based resources used by the
    // marshalling context.
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        /// <summary>
        /// Static flag initialized to true; nothing here changes it.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Walks the list in insertion order; entries that are not IDisposable are skipped, not
        /// removed.
        /// </summary>
        private void ReleaseResources()
        {
            for (LinkedList<object>.Enumerator it = _clean_up_list.GetEnumerator(); it.MoveNext();)
            {
                IDisposable disposable = it.Current as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Resources are released only when disposing is true.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    // default context node
    internal class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void FreeBuffer()
        {
            NativeMethods.t_free((void*)_ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            FreeBuffer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// Writes the allocated pointer into the caller's slot. A null string gives IntPtr.Zero,
        /// which FreeString then skips.
        /// </summary>
        public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
        {
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        private void FreeString()
        {
            if (_ip != IntPtr.Zero)
                Marshal.FreeHGlobal(_ip);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            FreeString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
