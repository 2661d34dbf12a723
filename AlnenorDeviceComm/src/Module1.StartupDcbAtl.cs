/*
 * Connects native module startup and teardown to the managed runtime, and provides raw-pointer
 * accessors over a serial-port control block and a few small wrapper types. Startup runs through
 * InitInstanceList, _Initialize and Thunk. Thunk keeps a failure message in a GCHandle held in the
 * first 32-bit word of a LanguageSupport block and counts runtime attachments in
 * __runtime_attachment_refcount. Teardown through ThunkUnhandledException and UnhookThunk undoes
 * that count and runs the exit callbacks. A reference-counted lock object backs the managed
 * critical sections and the at-exit list setup. The CDcb accessors read and write bytes and bit
 * fields at fixed offsets, so all of them depend on one layout, and pointers are stored as 32-bit
 * ints throughout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using ATL;
using AlnenorDeviceComm;

internal unsafe partial class Module1
{
	/// <summary>
	/// Fills a two-word record: word 0 gets the AfxIsModuleDll result and word 1 the instance
	/// handle. InternalDllMain gets reason 1 (process attach) only when word 0 is non-zero.
	/// UninitInstanceList reads both words back, so the record must stay intact until it runs.
	/// </summary>
	internal static PostDllMain* InitInstanceList(PostDllMain* initializer)
	{
		*(int*)initializer = 0;
		*(int*)initializer = AfxIsModuleDll();
		HINSTANCE__* val = AfxGetInstanceHandleHelper();
		*((int*)initializer + 1) = (int)val;
		if (*(int*)initializer != 0)
		{
			InternalDllMain(val, 1u, 0);
		}
		return initializer;
	}

	/// <summary>
	/// Sends reason 0 (process detach) with the handle that InitInstanceList saved, and only in the
	/// case where that call also sent the attach.
	/// </summary>
	internal static void UninitInstanceList(PostDllMain* uninitializer)
	{
		if (*(int*)uninitializer != 0)
		{
			InternalDllMain((HINSTANCE__*)(*((int*)uninitializer + 1)), 0u, 0);
		}
	}

	/// <summary>
	/// Attach and detach both go to RawDllMain with a null instance handle; the record passed in is
	/// returned untouched.
	/// </summary>
	internal static PostRawDllMain* InitAttachList(PostRawDllMain* initializer)
	{
		RawDllMain((HINSTANCE__*)0, 1u, 0);
		return initializer;
	}

	internal static void UninitDetachList(PostRawDllMain* uninitializer)
	{
		RawDllMain((HINSTANCE__*)0, 0u, 0);
	}

	internal static void _Initialize()
	{
		// The attach runs now, and registering _Uninitialize with _atexit_m makes the matching
		// reason-0 call run at exit.
		RawDllMain((HINSTANCE__*)0, 1u, 0);
		_atexit_m((delegate*<void>)(&_Uninitialize));
	}

	internal static void _Uninitialize()
	{
		RawDllMain((HINSTANCE__*)0, 0u, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanUnload()
	{
		int result;
		// A reason of uint.MaxValue means DllMain has recorded no reason yet; any other value, 0
		// and 1 included, allows unloading.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFinalExitProcess()
	{
		// Reason 0 is the process-detach value and 1 the process-attach value, the same values
		// this code passes to InternalDllMain and RawDllMain.
		return __native_dllmain_reason == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitialProcessAttach()
	{
		return __native_dllmain_reason == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		int result;
		// Same test as CanUnload, but on __native_vcclrit_reason.
		if (__native_vcclrit_reason == uint.MaxValue)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode2()
	{
		// Returns false in one case only: DllMain has recorded reason 0 or 1 and
		// __native_vcclrit_reason is still uint.MaxValue. Example: dllmain reason 1 with vcclrit
		// unset gives result 1, num2 0, num 0, so false; a dllmain reason of uint.MaxValue gives
		// true at once.
		int result;
		if (__native_dllmain_reason == uint.MaxValue)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		int result2;
		if (result == 0)
		{
			result2 = 1;
		}
		else
		{
			int num2;
			if (__native_vcclrit_reason == uint.MaxValue)
			{
				num2 = 0;
			}
			else
			{
				num2 = 1;
			}
			if (num2 != 0)
			{
				result2 = 1;
			}
			else
			{
				int num;
				// Reasons other than attach (1) and detach (0) give true.
				if (__native_dllmain_reason != 1 && __native_dllmain_reason != 0)
				{
					num = 1;
				}
				else
				{
					num = 0;
				}
				result2 = num;
			}
		}
		return result2 != 0;
	}

	internal static int KeepAliveStub(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeToCallExit()
	{
		int result;
		// True while per-process state exists but is not initialized, or while native state
		// exists, is not initialized and native startup is still in the uninitialized state. Each
		// half is skipped when its Has... check returns false.
		if ((HasPerProcessState() && !__per_process_initialized) || (HasNativeState() && !__native_initialized && __native_startup_state == __enative_startup_state.__uninitialized))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsClientExit()
	{
		return __is_attached_to_runtime;
	}

	internal static void ClearModuleExitingFlag()
	{
		__module_exiting = 0;
	}

	internal static void ClearProcessExitingFlag()
	{
		// Resets the flag that ThunkUnhandledException swaps to 1, so the exit work can run again
		// after this.
		__module_unexpected = 0;
	}

	internal static void ClearProcessDetachCallback()
	{
		__dest_os_proc_detach_callback = false;
	}

	internal static void SetModuleNotInitialized2()
	{
		// Each of these four resets one progress state to NotStarted.
		__m_native_state = Progress.State.NotStarted;
	}

	internal static void SetModuleNotInitialized()
	{
		__m_initialize_state = Progress.State.NotStarted;
	}

	internal static void SetModuleNotEnlisted()
	{
		__m_enlist_state = Progress.State.NotStarted;
	}

	internal static void SetUnloadingProcessNotDetachable()
	{
		__m_process_detach_state = Progress.State.NotStarted;
	}

	internal static void InitError1(LanguageSupport* This)
	{
		// The message is stored before ExitDomain, so a later GetFailureMessage on the same block
		// returns this text.
		SetFailureMessage((HANDLE*)This, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ExitDomain();
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void ThunkInitError(LanguageSupport* This)
	{
		// The message is stored before ThunkUnhandledException is registered for the unload event,
		// so a throw from the registration is reported with this text.
		SetFailureMessage((HANDLE*)This, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new EventHandler(ThunkUnhandledException));
	}

	internal static void FinalExitWork()
	{
		_app_exit_callback();
	}

	internal static int UnhookThunk(void* cookie)
	{
		// Order matters here. The exit callback runs first, and then per-process state is marked
		// uninitialized. _cexit runs only when __must_cleanup_CRT is set, and clearing that flag
		// makes a second call skip it.
		_exit_callback();
		__per_process_initialized = false;
		if (__must_cleanup_CRT)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			__must_cleanup_CRT = false;
		}
		__native_initialized = false;
		return 0;
	}

	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	internal static void ThunkUnhandledException(object source, EventArgs arguments)
	{
		// Acts only while __module_exiting is non-zero. Interlocked.Exchange sets
		// __module_unexpected to 1 and returns the old value, so of several concurrent or repeated
		// calls only the first, which sees 0, goes on.
		if (__module_exiting == 0 || Interlocked.Exchange(ref __module_unexpected, 1) != 0)
		{
			return;
		}
		// Decrementing and then comparing tells whether this was the last attachment. With a count
		// of 1 it drops to 0, and UnhookFromRuntime runs after the app exit callback.
		bool lastAttachment = Interlocked.Decrement(ref __runtime_attachment_refcount) == 0;
		FinalExitWork();
		if (lastAttachment)
		{
			UnhookFromRuntime();
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	internal static void TripThunkUnhandledException(LanguageSupport* This, Exception innerException)
	{
		// Gives back the attachment count that Thunk took when initialization failed. Any
		// exception thrown by this cleanup is wrapped together with the original one;
		// innerException is null when the original throw was not an Exception.
		try
		{
			bool lastAttachment = Interlocked.Decrement(ref __runtime_attachment_refcount) == 0;
			FinalExitWork();
			if (lastAttachment)
			{
				UnhookFromRuntime();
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

	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	internal static void Thunk(LanguageSupport* This)
	{
		bool flag = false;
		// The empty try with the increment in its finally forms a constrained region. The
		// increment and the setting of flag finish together, so the catch blocks undo the count
		// only when it was really taken.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The message is set before any step that can fail, so the catch blocks always find a
			// string. Later steps may replace it with a more specific one.
			SetFailureMessage((HANDLE*)This, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref __runtime_attachment_refcount);
				flag = true;
			}
			InitializeLanguageSupport(This);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				TripThunkUnhandledException(This, ex);
			}
			// Thrown after the cleanup, carrying whichever message was stored last.
			ThrowModuleLoadException(GetFailureMessage((HANDLE*)This), ex);
		}
		catch
		{
			// This block catches throws of non-Exception objects, so there is no inner exception
			// to pass on.
			if (flag)
			{
				TripThunkUnhandledException(This, null);
			}
			ThrowModuleLoadException(GetFailureMessage((HANDLE*)This), null);
		}
	}

	internal static LanguageSupport* lsAssociateThisToManagedThunk(LanguageSupport* This)
	{
		Associate((HANDLE*)This);
		return This;
	}

	internal static void lsFreeThunkGCHandle(LanguageSupport* This)
	{
		DissociateThisFromThunk((HANDLE*)This);
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static HANDLE* Associate(HANDLE* This)
	{
		// The handle starts with a null target. Its IntPtr is cut to 32 bits and kept in the first
		// word of This; SetFailureMessage, GetFailureMessage and DissociateThisFromThunk all
		// rebuild the handle from that word.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)This = (int)handle.ToPointer();
		return This;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void DissociateThisFromThunk(HANDLE* This)
	{
		// Frees the handle and zeroes the word. After this the block has no handle, so Associate
		// must run again before the message accessors are used.
		IntPtr intPtr = new IntPtr(*(int*)This);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)This = 0;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static HANDLE* SetFailureMessage(HANDLE* This, string msg)
	{
		IntPtr intPtr = new IntPtr(*(int*)This);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Replaces the handle's target; the previous message is dropped.
		gCHandle.Target = msg;
		return This;
	}

	internal static string GetFailureMessage(HANDLE* This)
	{
		IntPtr intPtr = new IntPtr(*(int*)This);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Null if no message has been set since Associate.
		return (string)gCHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static ValueType getException()
	{
		// __my_exception holds a GCHandle as a raw pointer. When it is set, the handle itself is
		// returned boxed, not its target; otherwise the result is null.
		if (__my_exception != null)
		{
			IntPtr intPtr = new IntPtr(__my_exception);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void setException(object value)
	{
		// Clears the stored handle pointer and passes the object to SetLockObject, the same store
		// that isExceptionValid and the lock methods read.
		__my_exception = null;
		SetLockObject(value);
	}

	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool isExceptionValid()
	{
		int result;
		if (GetLockObject() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void InitializeExceptionObject()
	{
		// Reference-counted. The first call, or a call after the object has been freed, creates a
		// fresh lock object and restarts the count at 0, and the increment below makes it 1.
		// Example: two calls leave the count at 2, and only the second UninitializeExceptionObject
		// frees the object.
		if (!isExceptionValid())
		{
			object value = new object();
			__my_exception = null;
			SetLockObject(value);
			__m_lock_count = 0;
		}
		__m_lock_count++;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void UninitializeExceptionObject()
	{
		// Each call must match one InitializeExceptionObject; the object is freed when the count
		// reaches 0.
		__m_lock_count--;
		if (__m_lock_count == 0)
		{
			FreeLockObject();
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void LockManagedCriticalSection()
	{
		// Monitor.Enter throws if GetLockObject returns null. Each Enter must be paired with
		// UnlockManagedCriticalSection on the same thread.
		Monitor.Enter(GetLockObject());
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void UnlockManagedCriticalSection()
	{
		Monitor.Exit(GetLockObject());
	}

	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AttemptAutoCriticalSectionLock()
	{
		// Enters the monitor only when a lock object exists; the result tells the caller whether
		// an unlock is owed.
		bool result = false;
		if (isExceptionValid())
		{
			Monitor.Enter(GetLockObject());
			result = true;
		}
		return result;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AttemptAutoCriticalSectionUnlock()
	{
		bool result = false;
		if (isExceptionValid())
		{
			Monitor.Exit(GetLockObject());
			result = true;
		}
		return result;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AttemptAutoCriticalSectionLockNoNew()
	{
		// No monitor is entered here. The call adds one reference to the lock object, creating it
		// if needed, and reports whether the object now exists.
		InitializeExceptionObject();
		return isExceptionValid();
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void UninitializeExceptionObjectNoDelete()
	{
		// Counts down exactly as UninitializeExceptionObject does.
		__m_lock_count--;
		if (__m_lock_count == 0)
		{
			FreeLockObject();
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		// The result is 1 only when the lock object is available and the list was set up, and 0
		// otherwise.
		int result = 0;
		if (AttemptAutoCriticalSectionLockNoNew())
		{
			// 128 bytes hold 32 four-byte entries, which matches __exit_list_size. Begin and end
			// start equal, meaning an empty list, and both hold the encoded pointer, so readers
			// must decode it.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static int _initatexit_app_domain()
	{
		// Sets up the app-domain list the same way, but returns 1 whether or not the setup
		// happened.
		if (AttemptAutoCriticalSectionLockNoNew())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static ModuleHandle GetCurrentModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static delegate*<void*> GetFunctionPointerFromToken(delegate*<void*> methodToken)
	{
		ModuleHandle currentModuleHandle = GetCurrentModuleHandle();
		// The pointer's value is taken as a metadata method token and resolved in the module that
		// declares ThisModule. The method's native entry point is returned as the function
		// pointer.
		RuntimeMethodHandle runtimeMethodHandle = currentModuleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	internal static _DCB* GetDCBAddress(CDcb* This)
	{
		// The control block starts 32 bytes into the object. The baud-rate int at 36, the flag
		// word at 40 and the bytes at 50, 51 and 52 all fall inside it, so an offset change has to
		// move all of them together.
		return (_DCB*)((byte*)This + 32);
	}

	/// <summary>
	/// Writes 7, 2 and 2 into the byte-size, parity and stop-bit bytes;
	/// CDcb_xSetPortFramingDefaultSettings writes 8, 0 and 0 to the same three bytes.
	/// </summary>
	internal static void CDcb_xSetPortControlValuesToSafeState(CDcb* This)
	{
		*((sbyte*)This + 50) = 7;
		*((sbyte*)This + 51) = 2;
		*((sbyte*)This + 52) = 2;
	}

	internal static void CDcb_xSetPortFramingDefaultSettings(CDcb* This)
	{
		*((sbyte*)This + 50) = 8;
		*((sbyte*)This + 51) = 0;
		*((sbyte*)This + 52) = 0;
	}

	internal static byte CDcb_GetByteSize(CDcb* This)
	{
		return *((byte*)This + 50);
	}

	internal static void CDcb_PutByteSize(CDcb* This, byte newval)
	{
		*((byte*)This + 50) = newval;
	}

	internal static byte CDcb_GetParity(CDcb* This)
	{
		return *((byte*)This + 51);
	}

	internal static void CDcb_PutParity(CDcb* This, byte newval)
	{
		*((byte*)This + 51) = newval;
	}

	internal static byte CDcb_GetStopBits(CDcb* This)
	{
		return *((byte*)This + 52);
	}

	internal static void CDcb_PutStopBits(CDcb* This, byte newval)
	{
		*((byte*)This + 52) = newval;
	}

	internal static int CDcb_GetBaudRate(CDcb* This)
	{
		// A 32-bit int at byte 36 of the object, which is 4 bytes into the _DCB.
		return *(int*)((byte*)This + 36);
	}

	internal static void CDcb_PutBaudRate(CDcb* This, int newval)
	{
		*(int*)((byte*)This + 36) = newval;
	}

	internal static void CDcb_PutUseHardwareFctRTS(CDcb* This, int newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -3) | ((newval & 1) << 1);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareFctRTS(CDcb* This)
	{
		// Each getter shifts the word right without sign extension and tests the low bit. That is
		// bit 1 here, bit 3 for DSRRTS, bit 2 for CTS, bit 9 for DSR and bit 8 for CD.
		return ((*((int*)This + 10) >>> 1) & 1) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareDSRRTS(CDcb* This)
	{
		return ((*((int*)This + 10) >>> 3) & 1) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareFctCTS(CDcb* This)
	{
		return ((*((int*)This + 10) >>> 2) & 1) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareFctDSR(CDcb* This)
	{
		return ((*((int*)This + 10) >>> 9) & 1) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareFctCD(CDcb* This)
	{
		return ((*((int*)This + 10) >>> 8) & 1) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseHardwareFct(CDcb* This)
	{
		int result;
		// True only when bits 9 and 8 are both set; CDcb_PutUseHardwareFct writes the same value
		// into both.
		if (CDcb_GetUseHardwareFctDSR(This) && CDcb_GetUseHardwareFctCD(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	internal static void CDcb_PutUseHardwareFctDSRRTS(CDcb* This, int newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -9) | ((newval & 1) << 3);
	}

	internal static void CDcb_PutUseHardwareFctCTS(CDcb* This, int newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -5) | ((newval & 1) << 2);
	}

	internal static void CDcb_PutUseHardwareFctDSR(CDcb* This, int newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -513) | ((newval & 1) << 9);
	}

	internal static void CDcb_PutUseHardwareFctCD(CDcb* This, int newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -257) | ((newval & 1) << 8);
	}

	internal static void CDcb_PutUseHardwareFct(CDcb* This, int newval)
	{
		CDcb_PutUseHardwareFctDSR(This, newval);
		CDcb_PutUseHardwareFctCD(This, newval);
	}

	internal static void CDcb_xSetRTSControlToDisableValue(CDcb* This)
	{
		// Writing any RTS mode also clears the UseRTSControl flag, the int at byte 8. When that
		// flag is wanted, CDcb_xSetUseRTSControl must be called after the mode is set.
		CDcb_PutRTSControl(This, 0);
		*((int*)This + 2) = 0;
	}

	internal static void CDcb_xSetRTSControlToEnableValue(CDcb* This)
	{
		CDcb_PutRTSControl(This, 1);
		*((int*)This + 2) = 0;
	}

	internal static void CDcb_xSetRTSControlToHandshakeValue(CDcb* This)
	{
		CDcb_PutRTSControl(This, 2);
		*((int*)This + 2) = 0;
	}

	internal static void CDcb_xSetRTSControlToToggleValue(CDcb* This)
	{
		CDcb_PutRTSControl(This, 3);
		*((int*)This + 2) = 0;
	}

	internal static void CDcb_xSetUseRTSControl(CDcb* This)
	{
		*((int*)This + 2) = 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetRTSControlIsDisable(CDcb* This)
	{
		int result;
		// Modes 0 to 3 are the values written by the disable, enable, handshake and toggle setters
		// above.
		if (CDcb_GetRTSControl(This) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetRTSControlIsEnable(CDcb* This)
	{
		int result;
		if (CDcb_GetRTSControl(This) == 1)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetRTSControlIsHandshake(CDcb* This)
	{
		int result;
		if (CDcb_GetRTSControl(This) == 2)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetRTSControlIsToggle(CDcb* This)
	{
		int result;
		if (CDcb_GetRTSControl(This) == 3)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseRTSControl(CDcb* This)
	{
		return *((int*)This + 2) != 0;
	}

	internal static void CDcb_xSetDTRControlToDisableValue(CDcb* This)
	{
		// Follows the RTS pattern: the mode lives in bits 4 and 5, the flag is the int at byte 12,
		// and every mode setter clears that flag.
		CDcb_PutDTRControl(This, 0);
		*((int*)This + 3) = 0;
	}

	internal static void CDcb_xSetDTRControlToEnableValue(CDcb* This)
	{
		CDcb_PutDTRControl(This, 1);
		*((int*)This + 3) = 0;
	}

	internal static void CDcb_xSetDTRControlToHandshakeValue(CDcb* This)
	{
		CDcb_PutDTRControl(This, 2);
		*((int*)This + 3) = 0;
	}

	internal static void CDcb_xSetUseDTRControl(CDcb* This)
	{
		*((int*)This + 3) = 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetDTRControlIsDisable(CDcb* This)
	{
		int result;
		if (CDcb_GetDTRControl(This) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetDTRControlIsEnable(CDcb* This)
	{
		int result;
		if (CDcb_GetDTRControl(This) == 1)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetDTRControlIsHandshake(CDcb* This)
	{
		int result;
		if (CDcb_GetDTRControl(This) == 2)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseDTRControl(CDcb* This)
	{
		return *((int*)This + 3) != 0;
	}

	internal static void CDcb_PutDSRFlowControl(CDcb* This, int newval)
	{
		// Sets bit 3, then chooses DTR mode 2 (handshake) for a non-zero value or 1 (enable) for
		// zero. Either mode setter clears the UseDTRControl flag, so both outcomes leave that flag
		// at 0.
		CDcb_PutUseHardwareFctDSRRTS(This, newval);
		if (newval != 0)
		{
			CDcb_xSetDTRControlToHandshakeValue(This);
		}
		else
		{
			CDcb_xSetDTRControlToEnableValue(This);
		}
	}

	internal static void CDcb_PutCTSFlowControl(CDcb* This, int newval)
	{
		// The CTS counterpart: bit 2 plus RTS mode 2 or 1, which also clears the UseRTSControl
		// flag.
		CDcb_PutUseHardwareFctCTS(This, newval);
		if (newval != 0)
		{
			CDcb_xSetRTSControlToHandshakeValue(This);
		}
		else
		{
			CDcb_xSetRTSControlToEnableValue(This);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetDSRFlowControl(CDcb* This)
	{
		int result;
		// True only when both parts written by CDcb_PutDSRFlowControl are in place; a later change
		// of DTR mode makes it false.
		if (CDcb_GetUseHardwareDSRRTS(This) && CDcb_GetDTRControlIsHandshake(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetCTSFlowControl(CDcb* This)
	{
		int result;
		if (CDcb_GetUseHardwareFctCTS(This) && CDcb_GetRTSControlIsHandshake(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetUseRTSAndDTRControl(CDcb* This)
	{
		int result;
		if (CDcb_GetUseRTSControl(This) && CDcb_GetUseDTRControl(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetNoFlowControl(CDcb* This)
	{
		int result;
		// True only when neither the software nor the hardware flow-control getter reports flow
		// control.
		if (!CDcb_GetSWFlowControl(This) && !CDcb_GetHWFlowControl(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetDSRSensitivity(CDcb* This)
	{
		int result;
		// True exactly when hardware flow control is off.
		if (!CDcb_GetHWFlowControl(This))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	internal static byte CDcb_GetRTSControl(CDcb* This)
	{
		// The RTS mode takes two bits, 12 and 13; masking with 3 keeps the result in the range 0
		// to 3.
		return (byte)((*((int*)This + 10) >>> 12) & 3);
	}

	internal static void CDcb_PutRTSControl(CDcb* This, byte newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -12289) | ((newval & 3) << 12);
	}

	internal static byte CDcb_GetDTRControl(CDcb* This)
	{
		return (byte)((*((int*)This + 10) >>> 4) & 3);
	}

	internal static void CDcb_PutDTRControl(CDcb* This, byte newval)
	{
		*((int*)This + 10) = (*((int*)This + 10) & -49) | ((newval & 3) << 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetPortReady(CDcb* This)
	{
		// Port-ready and close-pending are single bytes at 73 and 72, outside the framing bytes;
		// any non-zero byte reads as true.
		return *((sbyte*)This + 73) != 0;
	}

	internal static void CDcb_PutPortReady(CDcb* This, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(bool*)((byte*)This + 73) = value;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDcb_GetClosePortPending(CDcb* This)
	{
		return *((sbyte*)This + 72) != 0;
	}

	internal static void CDcb_PutClosePortPending(CDcb* This, [MarshalAs(UnmanagedType.U1)] bool val)
	{
		*(bool*)((byte*)This + 72) = val;
	}

	internal static CPort* CPortMan_GetCurrentPort(CPortMan* This)
	{
		// The current port pointer is kept as a 32-bit int at byte 80 of the manager.
		return (CPort*)*(int*)((byte*)This + 80);
	}

	internal static void CPortMan_ForceUpdate(CPortMan* This)
	{
		// Re-applies the settings by calling CPortMan_SetCommPortEx with zero arguments and the
		// final flag set to true.
		CPortMan_SetCommPortEx(This, 0, 0u, 0u, true);
	}

	internal static int GetCurrentSetting(CComboBox* combo, uint dwCurrentSetting)
	{
		// This and the four methods below pass the combo box and setting unchanged to the
		// CPortManGui versions.
		return CPortManGui_GetCurrentSetting(combo, dwCurrentSetting);
	}

	internal static int GetCurrentSetting1(CComboBox* combo, uint dwCurrentSetting)
	{
		return CPortManGui_GetCurrentSetting1(combo, dwCurrentSetting);
	}

	internal static int GetCurrentSetting2(CComboBox* combo, uint dwCurrentSetting)
	{
		return CPortManGui_GetCurrentSetting2(combo, dwCurrentSetting);
	}

	internal static int GetCurrentSetting3(CComboBox* combo, uint dwCurrentSetting)
	{
		return CPortManGui_GetCurrentSetting3(combo, dwCurrentSetting);
	}

	internal static int GetReceivedCount(CComboBox* combo, uint dwCurrentSetting)
	{
		return CPortManGui_GetReceivedCount(combo, dwCurrentSetting);
	}

	internal static void CPortManGui_ForceUpdate(CPortManGui* This)
	{
		CPortManGui_SetCommPortEx(This, 0, 0u, 0u, true);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CMessageDetails_IsExternResponse(CMessageDetails* This)
	{
		int result;
		// The message kind is the int at byte 16 (index 4). A value of 2 tests as an external
		// response, 3 as unsolicited and 5 as no response; any other value makes all three tests
		// false.
		if (*((int*)This + 4) == 2)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CMessageDetails_IsExternUnsolicited(CMessageDetails* This)
	{
		int result;
		if (*((int*)This + 4) == 3)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CMessageDetails_IsExternNoResponse(CMessageDetails* This)
	{
		int result;
		if (*((int*)This + 4) == 5)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDeviceComm_IsLastMessageExternResponse(CDeviceComm* This)
	{
		// The device keeps its last message details as a 32-bit pointer at byte 332, which must
		// point at a CMessageDetails before any of these three calls.
		return CMessageDetails_IsExternResponse((CMessageDetails*)*(int*)((byte*)This + 332));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDeviceComm_IsLastMessageExternNoResponse(CDeviceComm* This)
	{
		return CMessageDetails_IsExternNoResponse((CMessageDetails*)*(int*)((byte*)This + 332));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CDeviceComm_IsLastMessageExternUnsolicited(CDeviceComm* This)
	{
		return CMessageDetails_IsExternUnsolicited((CMessageDetails*)*(int*)((byte*)This + 332));
	}

	internal static void* Malloc(uint nSize)
	{
		return @new(nSize);
	}

	internal static int _AfxInitManaged()
	{
		return 0;
	}

	internal static void Free(void* p)
	{
		delete(p);
	}

	internal static void DeleteObject(CObject* pOb)
	{
	}

	internal static void CheckHR(int hr)
	{
		// One HRESULT value becomes a memory exception and every other value an OLE exception. The
		// method throws for every input, so callers invoke it only after a failure is known, as
		// AttachCopy does for negative results.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		else
		{
			AfxThrowOleException(hr);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CAutoPtr* Assign(CAutoPtr* This, CAutoPtr* lp)
	{
		AutoPtrXferReference((CAutoPtrBase*)This, *(int*)lp);
		return This;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CAutoVectorPtr* Assign(CAutoVectorPtr* This, CAutoVectorPtr* lp)
	{
		AttachCommon((CAutoVectorPtrBase*)This, (IUnknown*)*(int*)lp);
		return This;
	}

	internal static void Detach(CAutoVectorPtrBase* This)
	{
		AutoVecDetach((CAutoVectorPtrHelper*)This);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CComBSTR* Assign(CComBSTR* This, CComBSTR* src)
	{
		// The held string is freed after the copy is taken, so assigning a string to itself still works.
		int previous = *(int*)This;
		*(int*)This = (int)CopyBSTR(src);
		SysFreeString(previous);
		// A null copy is treated as an error only when the source held a string; a null source
		// leaves This null without a throw.
		if (!IsBadString(src) && IsBadString(This))
		{
			CheckHR(-2147024882);
		}
		return This;
	}

	internal static char* CopyBSTR(CComBSTR* This)
	{
		char* result;
		if (IsBadString(This))
		{
			result = null;
		}
		else if (*(int*)This != 0)
		{
			// Copying by byte length keeps the source's exact length, embedded zero characters
			// included.
			result = SysAllocStringByteLen(*(int*)This, SysStringByteLen(*(int*)This));
		}
		else
		{
			result = SysAllocStringByteLen(0, 0u);
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsBadString(CComBSTR* This)
	{
		int result;
		if (*(int*)This == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CComVariant* Assign(CComVariant* This, CComVariant* varSrc)
	{
		// VariantCopy clears the content held before it copies.
		AttachCopy(This, (tagVARIANT*)varSrc);
		return This;
	}

	internal static int InternalCopy(CComVariant* This, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)This, pSrc);
	}

	internal static void AttachCopy(CComVariant* This, tagVARIANT* pSrc)
	{
		int hr = InternalCopy(This, pSrc);
		// On a failed copy, the variant's first 16-bit field is set to 10 (the error type) and the
		// failing HRESULT goes into the value field at byte 8; CheckHR then throws.
		if (hr < 0)
		{
			*(short*)This = 10;
			*((int*)This + 2) = hr;
			CheckHR(hr);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CFileTimeSpan* AssignSpan(CFileTimeSpan* This, CFileTimeSpan* span)
	{
		*(long*)This = *(long*)span;
		return This;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CArchive* AssignRef(CArchive* This, CArchive* arSrc)
	{
		PoisonLargeMemoryAllocations((CFile*)((byte*)This + 20));
		return This;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CDumpContext* AssignRef(CDumpContext* This, CDumpContext* dcSrc)
	{
		return This;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CPointer* Assign(CPointer* This, CPointer* cp)
	{
		AttachRef((CPtrArray*)This, (CPtrArray*)cp);
		return This;
	}

	internal static CAutoVectorPtrBase* AttachCommon(CAutoVectorPtrBase* This, IUnknown* pp)
	{
		AutoVecXfer((CAutoVectorPtrHelper*)This, pp);
		return This;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static CPtrArray* AttachRef(CPtrArray* This, CPtrArray* cp)
	{
		*(int*)This = *(int*)cp;
		// The pointer word is copied first and Reference is then called on this object, so both
		// objects share the same pointer.
		Reference(This);
		return This;
	}

	internal static void UnlockBuffer(CPtrArray* This)
	{
		PerformUnlockBuffer(This);
	}

	internal static void Append(CMessageFifoA* This, CMessageDetails* newString)
	{
		// Messages are appended through the CObArray Add of the FIFO.
		Add((CObArray*)This, newString);
	}
}
