/*
 * Builds and applies a black-calibration table for 16-bit pixel data, and holds the module-level
 * startup, shutdown, lock and exit-list state around it. One of the InitializeBlack variants fills
 * a table once, calling the IInitCalBlack callbacks for each of the 65536 input levels to store an
 * 8-lane black row and per-channel limits. ProcessPixels then runs ApplyBlackProfile, which copies
 * each pixel's black row into an 8-ushort scratch slot, followed by ApplyBlackLimit, which caps
 * each output channel and adds that row to it. Initialize counts the domain and keeps the current
 * load step as a message in a GCHandle root, so that a failure can be reported and undone by
 * Cleanup. DomainUnload later runs the exit callbacks once and resets the process when the last
 * domain leaves, while the exit lists share a lock object that the first AddLockReference creates
 * and that is freed when its count returns to zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using quarorioCaliRaster;

internal partial class Module1
{
	/// <summary>
	/// Each static here is a fixed-address value type, so its address stays the same for the life
	/// of the process and native code may keep pointers to it.
	/// </summary>
	[FixedAddressValueType]
	internal static CppSupport.NativeState nativeStateA;

	[FixedAddressValueType]
	internal static CppSupport.NativeBuffer nativeBufferA;

	[FixedAddressValueType]
	internal static CppSupport.NativeBuffer nativeBufferB;

	[FixedAddressValueType]
	internal static CppSupport.NativeBuffer nativeBufferC;

	[FixedAddressValueType]
	internal static CppSupport.NativeState nativeStateB;

	[FixedAddressValueType]
	internal static CrtSupport.Progress initializedVtables;

	/// <summary>
	/// The first DomainUnload to pass the Interlocked.Exchange test sets this to 1, so unload
	/// callbacks run at most once until ResetUninitializationStarted clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitializationStarted;

	[FixedAddressValueType]
	internal static CrtSupport.Progress initializedNative;

	/// <summary>
	/// DomainUnload does nothing while this is zero; ResetInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int isInitialized;

	[FixedAddressValueType]
	internal static CrtSupport.Progress initializedPerProcess;

	[FixedAddressValueType]
	internal static bool nativeEntered;

	[FixedAddressValueType]
	internal static CrtSupport.Progress initializedPerAppDomain;

	/// <summary>
	/// Together with __onexitbegin_app_domain this marks the app-domain exit list; when both hold
	/// the same value the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw value of the GCHandle for the lock object; null means no lock exists, and GetLock then
	/// returns null.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Number of AddLockReference calls not yet matched by RemoveLockReference; the lock handle is
	/// freed when this returns to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Stored encoded by EncodePointer, so it must pass through DecodePointer before it is used as
	/// an address.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer within the same process; the exit-list pointers kept in the static
	/// fields are read back through it.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe F32vec4* ConstructF32vec4(F32vec4* vector);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyEngine3x6(CEngineSIMD3x6* engine);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe Iu16vec8* ConstructIu16vec8(Iu16vec8* vector);

	/// <summary>
	/// Returns the address of lane index inside the vector; InitializeBlackFast writes its 16-bit
	/// limits through this pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ushort* Iu16vec8Element(Iu16vec8* vector, int index);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe F32vec8* ConstructF32vec8(F32vec8* vector);

	/// <summary>
	/// Returns the address of a float lane; InitializeBlackCompatible stores its limits through it.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float* F32vec8Element(F32vec8* vector, int index);

	/// <summary>
	/// First pass of ProcessPixels: for each of dwPixel pixels it reads the K value from the
	/// interleaved input, picks that K level's 8-lane black row from the table and writes the row
	/// to an 8-ushort slot in pTemp, so pTemp must hold 8 * dwPixel values. The stride, the K
	/// channel index and the colour count come from fields stored inside calBlack.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void ApplyBlackProfile(CCalBlackSIMD* calBlack, ushort* pInput, ushort* pTemp, uint dwPixel)
	{
		int stride = *(int*)((nint)calBlack + CCalBlackSIMD.InputStride);
		int kChannel = *(int*)((nint)calBlack + CCalBlackSIMD.KChannel);
		int colors = *(int*)((nint)calBlack + CCalBlackSIMD.ColorCount);
		for (uint pixel = 0; pixel < dwPixel; pixel++)
		{
			// Without a K channel the pixel takes the row of K level 0.
			int k = kChannel < 0 ? 0 : pInput[pixel * stride + kChannel];
			// Rows are 16 bytes (8 ushorts) and start 16 bytes into the table; K level 3 reads
			// bytes 64 to 79, the same place SetProfileBlack wrote for input 3.
			ushort* row = (ushort*)(16 * k + 16 + (nint)calBlack);
			for (int lane = 0; lane < 8; lane++)
			{
				pTemp[lane] = row[lane];
			}
			// The K level travels to ApplyBlackLimit in the lane after the last colour.
			pTemp[colors] = (ushort)k;
			pTemp += 8;
		}
	}

	/// <summary>
	/// Second pass: reads each pixel's black row and K level from pTemp and changes the output
	/// channels in place. numColors must equal the colour count that ApplyBlackProfile used, or k
	/// is read from the wrong lane.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void ApplyBlackLimit(CCalBlackSIMD* calBlack, ushort* pTemp, ushort* pOutput, uint dwPixel, int numColors, ushort* linearisation)
	{
		int stride = *(int*)((nint)calBlack + CCalBlackSIMD.OutputStride);
		// Limits are stored channel by channel, 65536 doubles per channel indexed by K level, in
		// the layout that InitializeBlack writes.
		double* limits = (double*)((nint)calBlack + CCalBlackSIMD.Limits);
		for (uint pixel = 0; pixel < dwPixel; pixel++)
		{
			ushort* black = pTemp + 8 * pixel;
			ushort* output = pOutput + pixel * stride;
			int k = black[numColors];
			for (int channel = 0; channel < numColors; channel++)
			{
				// The colour is capped at this K level's limit, then the black row is added.
				double value = Math.Min(output[channel], limits[channel * 65536 + k] * 65535.0) + black[channel];
				// Clamps to 65535 and rounds. For example, output 50000, limit 0.6 and black 10000
				// give min(50000, 39321) + 10000 = 49321.
				output[channel] = (ushort)(Math.Min(value, 65535.0) + 0.5);
				if (linearisation != null)
				{
					// Optional per-channel curve of 65536 entries, indexed by the value just
					// written.
					output[channel] = linearisation[channel * 65536 + output[channel]];
				}
			}
		}
	}

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* LocalFree(void* block);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* block, uint size);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteSized(void* block, uint size);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.exception* CopyException(std.exception* exception, std.exception* other);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyException(std.exception* exception);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe cp_mxc.Lins* GetLinsInstance()
	{
		// The memory comes from NewBlock and is neither cleared nor constructed; release it with
		// DestroyLins, which frees it through the matching DeleteBlock.
		return (cp_mxc.Lins*)NewBlock((uint)sizeof(cp_mxc.Lins));
	}

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void DestroyLins(cp_mxc.Lins* lin)
	{
		DeleteBlock(lin);
	}

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int GetSseVersion();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _aligned_malloc(uint size, uint alignment);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void* NewBlock(uint size)
	{
		// AllocHGlobal throws OutOfMemoryException on failure rather than returning null; blocks
		// must be freed with DeleteBlock.
		return Marshal.AllocHGlobal((nint)size).ToPointer();
	}

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe void DeleteBlock(void* block)
	{
		Marshal.FreeHGlobal((nint)block);
	}

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* NewArray(uint size);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* block);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _aligned_free(void* block);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	internal static unsafe double GetInkPercentage(CEngineSIMDNxNBase* engine, int value, int maximum)
	{
		// The result depends on value alone and is capped at 100: value 50 gives about 78.4, while
		// 64 gives about 100.4 and is cut to 100.
		double percent = (double)value * 1.5686274509803924;
		if (percent > 100.0)
		{
			percent = 100.0;
		}
		return percent;
	}

	internal static unsafe void ProcessPixels(CCalBlackSIMD* calBlack, ushort* pInput, ushort* pTemp, ushort* pOutput, uint dwPixel, int numColors, ushort* linearisation)
	{
		// Order matters: the limit pass reads the rows and K levels that the profile pass has just
		// left in pTemp.
		ApplyBlackProfile(calBlack, pInput, pTemp, dwPixel);
		ApplyBlackLimit(calBlack, pTemp, pOutput, dwPixel, numColors, linearisation);
	}

	/// <summary>
	/// Fills the table for every input level from 0 to 65535 by asking pICalBlack for a black
	/// profile and a limit list at that level expressed as a percentage, so each callback runs
	/// 65536 times. The profile array is reused, so a callback that returns fewer than 8 values
	/// leaves the remaining lanes from the previous level, and more than 8 makes CopyTo throw.
	/// </summary>
	internal static unsafe void InitializeBlack(CCalBlackSIMD* calBlack, IInitCalBlack pICalBlack)
	{
		double[] profile = new double[8];
		int input = 0;
		CCalBlackSIMD* limitColumn = (CCalBlackSIMD*)((nint)calBlack + CCalBlackSIMD.Limits);
		int channel;
		double[] limits;
		CCalBlackSIMD* limitEntry;
		do
		{
			// Maps the 16-bit level to a percentage: 0 gives 0, 65535 gives 100 and 32768 gives
			// about 50.0008.
			double percent = (double)input / 655.35;
			pICalBlack.profileBlack(percent).CopyTo(profile, 0);
			SetProfileBlack(calBlack, input, profile[0], profile[1], profile[2], profile[3], profile[4], profile[5], profile[6], profile[7]);
			limits = pICalBlack.limitBlack(percent);
			channel = 0;
			if (0 < limits.GetLength(0))
			{
				limitEntry = limitColumn;
				do
				{
					*(double*)limitEntry = limits[channel];
					channel++;
					// 524288 bytes is 65536 doubles, one channel's full column, so channel c at
					// level k lands where ApplyBlackLimit reads limits[c * 65536 + k].
					limitEntry = (CCalBlackSIMD*)((nint)limitEntry + 524288);
				}
				while (channel < limits.GetLength(0));
			}
			input++;
			// Moves one double along every column for the next input level.
			limitColumn = (CCalBlackSIMD*)((nint)limitColumn + 8);
		}
		while (input < 65536);
	}

	/// <summary>
	/// Stores the eight percentages as 16-bit values in the row for in1, rounding out * 655.35, so
	/// 25 becomes 16384 and 100 becomes 65535. Only the low 16 bits are kept, so values just above
	/// 100 wrap to small numbers instead of clamping.
	/// </summary>
	internal static unsafe void SetProfileBlack(CCalBlackSIMD* calBlack, int in1, double out0, double out1, double out2, double out3, double out4, double out5, double out6, double out7)
	{
		ushort* ptr = (ushort*)(16 * in1 + 16 + (nint)calBlack);
		*(short*)ptr = (short)((uint)(out0 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out1 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out2 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out3 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out4 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out5 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out6 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out7 * 655.35 + 0.5) & 0xFFFF);
	}

	/// <summary>
	/// Same loop as InitializeBlack for the compatible layout. Rows are written by
	/// SetProfileBlackCompatible, and the limits are kept per input level as one 32-byte group of
	/// eight floats starting at byte 1048640, instead of per-channel columns of doubles.
	/// </summary>
	internal static unsafe void InitializeBlackCompatible(CCalBlackSIMD_Compatible* calBlack, IInitCalBlack pICalBlack)
	{
		double[] profile = new double[8];
		int input = 0;
		CCalBlackSIMD_Compatible* limitEntry = (CCalBlackSIMD_Compatible*)((nint)calBlack + 1048640);
		int channel;
		double[] limits;
		do
		{
			double percent = (double)input / 655.35;
			pICalBlack.profileBlack(percent).CopyTo(profile, 0);
			SetProfileBlackCompatible(calBlack, input, profile[0], profile[1], profile[2], profile[3], profile[4], profile[5], profile[6], profile[7]);
			limits = pICalBlack.limitBlack(percent);
			channel = 0;
			if (0 < limits.GetLength(0))
			{
				do
				{
					double limit = limits[channel];
					*F32vec8Element((F32vec8*)limitEntry, channel) = (float)limit;
					channel++;
				}
				while (channel < limits.GetLength(0));
			}
			input++;
			// 32 bytes is one group of eight floats, so the limits for level k start at byte
			// 1048640 + 32 * k.
			limitEntry = (CCalBlackSIMD_Compatible*)((nint)limitEntry + 32);
		}
		while (input < 65536);
	}

	/// <summary>
	/// Writes the same 16-byte row format as SetProfileBlack, with the same rounding and the same
	/// 16-bit wrap.
	/// </summary>
	internal static unsafe void SetProfileBlackCompatible(CCalBlackSIMD_Compatible* calBlack, int in1, double out0, double out1, double out2, double out3, double out4, double out5, double out6, double out7)
	{
		ushort* ptr = (ushort*)(16 * in1 + 16 + (nint)calBlack);
		*(short*)ptr = (short)((uint)(out0 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out1 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out2 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out3 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out4 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out5 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out6 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out7 * 655.35 + 0.5) & 0xFFFF);
	}

	/// <summary>
	/// Fast layout: for each input level the limits are rounded to 16 bits (limit * 65535 + 0.5, so
	/// 0.6 becomes 39321) and packed into one 16-byte group of eight lanes from byte 1048640 on.
	/// After the limits, the lane at the colour count read from byte 1048600 is set to 0xFFFF.
	/// </summary>
	internal static unsafe void InitializeBlackFast(CCalBlackSIMD_fast* calBlack, IInitCalBlack pICalBlack)
	{
		double[] profile = new double[8];
		int input = 0;
		CCalBlackSIMD_fast* colorCount = (CCalBlackSIMD_fast*)((nint)calBlack + 1048600);
		CCalBlackSIMD_fast* limitEntry = (CCalBlackSIMD_fast*)((nint)calBlack + 1048640);
		double[] limits;
		do
		{
			double percent = (double)input / 655.35;
			pICalBlack.profileBlack(percent).CopyTo(profile, 0);
			SetProfileBlackFast(calBlack, input, profile[0], profile[1], profile[2], profile[3], profile[4], profile[5], profile[6], profile[7]);
			limits = pICalBlack.limitBlack(percent);
			int channel = 0;
			if (0 < limits.GetLength(0))
			{
				do
				{
					double limit = limits[channel];
					*(short*)Iu16vec8Element((Iu16vec8*)limitEntry, channel) = (short)((uint)(limit * 65535.0 + 0.5) & 0xFFFF);
					channel++;
				}
				while (channel < limits.GetLength(0));
			}
			*(short*)Iu16vec8Element((Iu16vec8*)limitEntry, *(int*)colorCount) = -1;
			input++;
			limitEntry = (CCalBlackSIMD_fast*)((nint)limitEntry + 16);
		}
		while (input < 65536);
	}

	/// <summary>
	/// The same row writer for the fast layout, with the same scaling and 16-bit wrap.
	/// </summary>
	internal static unsafe void SetProfileBlackFast(CCalBlackSIMD_fast* calBlack, int in1, double out0, double out1, double out2, double out3, double out4, double out5, double out6, double out7)
	{
		ushort* ptr = (ushort*)(16 * in1 + 16 + (nint)calBlack);
		*(short*)ptr = (short)((uint)(out0 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out1 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out2 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out3 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out4 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out5 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out6 * 655.35 + 0.5) & 0xFFFF);
		ptr++;
		*(short*)ptr = (short)((uint)(out7 * 655.35 + 0.5) & 0xFFFF);
	}

	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// Keeps both the first failure and the one raised while cleaning up after it.
		throw new CrtSupport.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new CrtSupport.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtSupport.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		// Handlers added here are called by ModuleUninitializer; InitializeUninitializer uses this
		// to hook up DomainUnload.
		CrtSupport.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal static unsafe Guid ToManagedGuid(_GUID* guid)
	{
		// Reads the native GUID layout: a 32-bit field at byte 0, two 16-bit fields at bytes 4 and
		// 6, and eight single bytes at bytes 8 to 15, all in the machine's byte order.
		return new Guid((uint)*(int*)guid, *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True for any DllMain reason above 1, so the process-detach (0) and process-attach (1)
		// reasons both count as not safe.
		return __scrt_native_dllmain_reason > 1u;
	}

	[SecuritySafeCritical]
	internal static unsafe int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool NeedsInitialization()
	{
		// Returns true at once when the module is uninitialized and ec is false. Otherwise it
		// needs the native state still uninitialized, ej false and the native startup state
		// uninitialized.
		if (!IsModuleUninitialized() || ec)
		{
			return IsNativeUninitialized() && !ej && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
		}
		else
		{
			return true;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeInitialized()
	{
		return nativeInitialized;
	}

	internal static void ResetInitialized()
	{
		isInitialized = 0;
	}

	internal static void ResetUninitializationStarted()
	{
		uninitializationStarted = 0;
	}

	internal static void ResetNativeEntered()
	{
		nativeEntered = false;
	}

	internal static void ResetPerAppDomain()
	{
		initializedPerAppDomain = CrtSupport.Progress.NotStarted;
	}

	internal static void ResetPerProcess()
	{
		initializedPerProcess = CrtSupport.Progress.NotStarted;
	}

	internal static void ResetVtables()
	{
		initializedVtables = CrtSupport.Progress.NotStarted;
	}

	internal static void ResetNative()
	{
		initializedNative = CrtSupport.Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal static unsafe void InitializeDefaultAppDomain(CrtSupport.LanguageSupport* support)
	{
		// The root string is set before the step runs so that, if the step throws, the handler in
		// Initialize reports this message.
		SetRootString((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		FinishPerAppDomain();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void InitializeUninitializer(CrtSupport.LanguageSupport* support)
	{
		SetRootString((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
		// Once this is registered, unloading the domain runs DomainUnload.
		RegisterModuleUninitializer(DomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal static unsafe int NativeExitCallback(void* cookie)
	{
		// Runs the registered exit callbacks first. Only when native startup happened here does it
		// also call _cexit and return the startup state to uninitialized, so a second call skips
		// that part.
		_exit_callback();
		ec = false;
		if (nativeStartedHere)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			nativeStartedHere = false;
		}
		ej = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void DomainUnload(object sender, EventArgs args)
	{
		// The exchange lets only the first caller through, even if unload is signalled more than
		// once or on several threads.
		if (isInitialized != 0 && Interlocked.Exchange(ref uninitializationStarted, 1) == 0)
		{
			// The domain count is decremented before the callbacks run, so the domain that drops
			// it to zero also resets process-wide state after running them.
			bool last = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (last)
			{
				ResetProcess();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static unsafe void Cleanup(CrtSupport.LanguageSupport* support, Exception innerException)
	{
		// Undoes the domainCount increment that Initialize made before the failed load; anything
		// thrown here is rethrown together with the original failure.
		try
		{
			bool last = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (last)
			{
				ResetProcess();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal static unsafe CrtSupport.LanguageSupport* ConstructLanguageSupport(CrtSupport.LanguageSupport* support)
	{
		// The language support block begins with a GCHandle root for the load-failure message; it
		// must be constructed before Initialize and freed with DestructLanguageSupport.
		AllocateRoot((gcroot*)support);
		return support;
	}

	[SecurityCritical]
	internal static unsafe void DestructLanguageSupport(CrtSupport.LanguageSupport* support)
	{
		FreeRoot((gcroot*)support);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void Initialize(CrtSupport.LanguageSupport* support)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetRootString((gcroot*)support, "The C++ module failed to load.\n");
			// The increment sits in the finally block of a constrained region, so a thread abort
			// cannot fall between the increment and setting flag; flag then tells the handlers
			// whether Cleanup has a count to undo.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				flag = true;
			}
			// Later load steps overwrite the root string, so the message thrown below names the
			// step that failed.
			InitializeModule(support);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				Cleanup(support, innerException);
			}
			ThrowModuleLoadException(GetRootString((gcroot*)support), innerException);
		}
		catch
		{
			if (flag)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetRootString((gcroot*)support), null);
		}
	}

	[SecuritySafeCritical]
	internal static unsafe string GetRootString(gcroot* root)
	{
		// The root holds the handle as a 32-bit int, which is widened back into an IntPtr here.
		IntPtr ptr = new IntPtr(*(int*)root);
		GCHandle fromIntPtr = GCHandle.FromIntPtr(ptr);
		return (string)fromIntPtr.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe gcroot* SetRootString(gcroot* root, string target)
	{
		IntPtr ptr = new IntPtr(*(int*)root);
		GCHandle fromIntPtr = GCHandle.FromIntPtr(ptr);
		fromIntPtr.Target = target;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeRoot(gcroot* root)
	{
		IntPtr ptr = new IntPtr(*(int*)root);
		GCHandle fromIntPtr = GCHandle.FromIntPtr(ptr);
		// Zeroing the slot after Free marks the root as empty.
		fromIntPtr.Free();
		*(int*)root = 0;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe gcroot* AllocateRoot(gcroot* root)
	{
		// A normal handle with a null target; SetRootString fills in the target later.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)root = (int)handle;
		return root;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ValueType GetLock()
	{
		// Returns the GCHandle boxed, not its target; returns null when no handle is stored.
		if (lockHandle != null)
		{
			IntPtr ptr = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(ptr);
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void SetLock(object value)
	{
		// Clears the old handle value without freeing it, then lets AllocateLockHandle store a
		// handle for value.
		lockHandle = null;
		AllocateLockHandle(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		// The first reference creates the lock object and restarts the count from zero.
		if (!IsLockInitialized())
		{
			SetLock(new object());
			lockCount = 0;
		}
		lockCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveLockReference()
	{
		// Each RemoveLockReference must follow a matching AddLockReference; the handle is freed
		// when the last reference is released.
		lockCount--;
		if (lockCount == 0)
		{
			FreeLockHandle();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockReference();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void UninitializeLock()
	{
		RemoveLockReference();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			// 128 bytes are allocated and the size is recorded as 32 entries. Begin and end hold
			// the same encoded pointer, which means an empty list. The method returns 0 when the
			// lock is not available.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 even when the lock is not available, leaving the
		// list fields unchanged.
		if (InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof(CrtSupport.ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetModuleHandle();
		// The pointer value is treated as a metadata token in this module and resolved to the
		// method's native entry point.
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
