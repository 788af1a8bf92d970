/*
 * Keeps a process-wide stack of cleanup handlers and runs them when the current application domain
 * unloads or the process exits. Code registers through AddHandler on the single static instance,
 * whose constructor subscribes one callback to both events.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtSupport
{
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

        [SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new Object();
			_ModuleUninitializer = new ModuleUninitializer();
		}
	
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eh = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eh;
            AppDomain.CurrentDomain.ProcessExit += eh;
        }

	    [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
		{
            lock (@lock)
			{
                // Enumerating a Stack yields the most recently pushed handler first, so cleanup
                // runs in reverse registration order; holding the shared lock keeps AddHandler
                // from pushing meanwhile.
                foreach (EventHandler handler in this)
				{
                    handler(source, arguments);
				}
			}
		}
	}
}
