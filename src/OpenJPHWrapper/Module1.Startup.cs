/*
 * Holds module-wide start-up state and the shutdown path for the at-exit function lists.
 * Initialization runs the per-process at-exit setup at most once, guarded by NeedsInitialization.
 * Shutdown calls RunExitList, which runs the registered entries newest first and then frees the
 * list. EnterMonitor and ExitMonitor keep a lock held across calls by parking a GCHandle to the
 * locked object in the single HandleSlot.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
	internal static uint LogByteAlignmentA;

	internal static uint LogByteAlignmentB;

	internal static uint LogByteAlignmentC;

	internal static uint LogByteAlignmentD;

	internal static uint LogByteAlignmentE;

	internal static uint LogByteAlignmentF;

	internal static bool ProcessExiting;

	internal static bool InitializedPerProcess;

	internal static int LoadCount;

	internal static bool OwnsNativeStartup;

	internal static bool InitializedNative;

	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static ulong __exit_list_size;

	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	// The module keeps per-process state (its at-exit list) and has no native initializers
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasPerProcess()
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasNative()
	{
		return false;
	}

	internal static void InitializeDefaultDomain()
	{
		// Prevents the per-process at-exit setup from running twice.
		if (NeedsInitialization())
		{
			_initatexit_m();
			InitializedPerProcess = true;
		}
	}

	internal unsafe static void Initialize(LanguageSupport* s)
	{
		InitAppDomainOrFail(s);
		_initatexit_app_domain();
		RegisterUnloadEventsOrFail(s);
		UnloadRequested = 1;
	}

	internal unsafe static void UninitializeDefaultDomain()
	{
		RunExitCallbackAndReset(null);
	}

	internal unsafe static void EnterMonitor(object value)
	{
		// The handle keeps the object reachable until ExitMonitor frees it. There is only one
		// slot, so calls must pair up and must not nest.
		HandleSlot = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
		Monitor.Enter(value);
	}

	internal static object GetHandleValue()
	{
		return GetModuleHandleValue();
	}

	internal unsafe static void ExitMonitor()
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(HandleSlot));
		Monitor.Exit(handle.Target);
		handle.Free();
		HandleSlot = null;
	}

	internal unsafe static void RunExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		// A null begin means nothing was registered, so nothing is run or freed.
		if (begin != null)
		{
			begin = (delegate*<void>*)DecodePointer(begin);
			end = (delegate*<void>*)DecodePointer(end);
			// The pre-decrement walks from the last entry back to begin, so handlers run in
			// reverse order of registration, and each pointer is decoded before it is called.
			while (--end >= begin)
			{
				((delegate*<void>)DecodePointer(*end))();
			}
			Marshal.FreeHGlobal(new IntPtr(begin));
		}
	}

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
		__onexitbegin_app_domain = null;
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(__onexitbegin_m, __onexitend_m);
		// Clearing begin makes any second call a no-op.
		__onexitbegin_m = null;
	}
}
