// Stand-in for the C++ runtime's start-up state that Module1 names (the CRT's native start-up
// flags, the lock handle helpers and the exit callbacks). Compiled into cp_mxc. Nothing starts
// the C++ start-up code here: there is no native runtime for it to start.
using System;
using System.Runtime.InteropServices;

namespace CppSupport
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct NativeState
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct NativeBuffer
	{
	}
}

namespace CrtSupport
{
	internal enum Progress
	{
		NotStarted,
		Started,
		Finished
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
	}

	internal class ThisModule
	{
	}
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct gcroot
{
}

internal enum __scrt_native_startup_state
{
	uninitialized,
	initializing,
	initialized
}

internal partial class Module1
{
	internal static bool nativeInitialized;
	internal static bool ec;
	internal static bool nativeStartedHere;
	internal static bool ej;
	internal static int domainCount;
	internal static uint __exit_list_size;
	internal static unsafe delegate*<void>* __onexitbegin_m;
	internal static unsafe delegate*<void>* __onexitend_m;
	internal static uint __scrt_native_dllmain_reason;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	// True while this module has not been initialized yet.
	internal static bool IsModuleUninitialized()
	{
		return isInitialized == 0;
	}

	// True while the native half has not been started.
	internal static bool IsNativeUninitialized()
	{
		return !nativeInitialized;
	}

	internal static void FinishPerAppDomain()
	{
		initializedPerAppDomain = CrtSupport.Progress.Finished;
	}

	internal static unsafe void InitializeModule(CrtSupport.LanguageSupport* support)
	{
		InitializeDefaultAppDomain(support);
		InitializeUninitializer(support);
		isInitialized = 1;
	}

	internal static void ResetProcess()
	{
		ResetPerProcess();
		ResetNative();
	}

	internal static unsafe void AllocateLockHandle(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal static unsafe object GetLockObject()
	{
		return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
	}

	internal static unsafe void FreeLockHandle()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
			lockHandle = null;
		}
	}

	// No exit callbacks can be registered with this stand-in, so there are none to run.
	internal static void _app_exit_callback()
	{
	}

	internal static void _exit_callback()
	{
	}
}
