using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using System.Collections;

namespace CrtSupport
{
    // This type provides a common implementation of the DomainUnload and ProcessExit handlers required
    // for module unloading.  It does so in a stack-based way so that modules are unloaded in the right
    // order. It is a bit complicated, especially given the need to avoid locking during finalization.
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Guards the handler stack, which both registration and unload touch.
        /// </summary>
        static object _lock;

        // This is initialized the first time any static member on the class is accessed
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecurityCriticalAttribute]
        static ModuleUninitializer()
        {
            _lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        // The private constructor is executed after any option external consumer-invoked
        // initialization (i.e. .cctor within the same assembly as us).
        [SecuritySafeCriticalAttribute]
        private ModuleUninitializer()
        {
            // One handler serves both unload and process exit, so the registered cleanups run on
            // whichever event fires.
            EventHandler h = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += h;
            AppDomain.CurrentDomain.ProcessExit += h;
        }

        // Some consumers of ModuleUninitializer may require some work to be done before the actual
        // uninitialization occurs.  Such work can be delegated to the Uninitializer by calling
        // AddHandler with the appropriate value.  AddHandler takes care of setting up the relevant
        // events.
        [SecuritySafeCriticalAttribute]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // Acquire the lock to protect the LIFO stack from potential data races.
                // Note that we mitigate any potential deadlock race during finalization where
                // exit is not called from an uninterruptible context as follows:
                // - finalization is prepared so that no CERs will be need to run and that
                //   constrained execution will be skipped entirely (see SingletonDomainUnload()).
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);

                // Register the cleanup delegate in a LIFO queue.
                RuntimeHelpers.PrepareDelegate(handler);
                // Pushing builds a LIFO order: the last handler registered is the first to run.
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        // Run the uninitializers in the right order - it's a LIFO queue
        [PrePrepareMethod]
        [SecurityCriticalAttribute]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // Acquire the lock to protect the LIFO stack from potential data races.
                // Note that we mitigate any potential deadlock race during finalization where
                // exit is not called from an uninterruptible context as follows:
                // - finalization is prepared so that no CERs will be need to run and that
                //   constrained execution will be skipped entirely (see SingletonDomainUnload()).
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);

                // Stack enumeration runs from top to bottom, so handlers run in reverse
                // registration order; handlers stay on the stack and would run again if both
                // events fire.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
    }
}
