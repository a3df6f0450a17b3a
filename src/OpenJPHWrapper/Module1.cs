/*
 * Exposes three native entry points, Create, Compress and Decompress, and hands their work to
 * Allocate, Encode and Decode, over a set of openjph imports for codestreams, size and coding
 * parameters, and memory files. The rest manages module load and unload. InitLanguageSupport
 * counts the load in LoadCount and stores a stage message in a GCHandle-backed block, so a failure
 * can be reported with the text of the stage reached. OnUnloadRequested and HandleUnloadFailure
 * undo the count and run the exit callbacks. AcquireLock and ReleaseLock form a depth-counted lock
 * around the at-exit tables, whose begin pointers are stored encoded. AllocateLanguageSupport must
 * run before InitLanguageSupport, and FreeLanguageSupport pairs with it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;
using ojph;

internal partial class Module1
{
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// The at-exit begin pointers are stored through EncodePointer, so any code that reads them
	/// must pass them through DecodePointer before dereferencing.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Flipped from 0 to 1 with Interlocked.Exchange in OnUnloadRequested, so its unload body runs
	/// at most once until ResetShutdownFlag clears the flag.
	/// </summary>
	[FixedAddressValueType]
	internal static int ShutdownFlag;

	[FixedAddressValueType]
	internal static Progress ExitProgress;

	[FixedAddressValueType]
	internal static Progress UnloadProgress;

	/// <summary>
	/// OnUnloadRequested does nothing while this is zero; ResetUnloadRequested returns it to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int UnloadRequested;

	[FixedAddressValueType]
	internal static bool HasStarted;

	[FixedAddressValueType]
	internal static Progress RegistrationProgress;

	[FixedAddressValueType]
	internal static Progress InitProgress;

	/// <summary>
	/// The end pointer starts equal to the begin pointer, which marks an empty app-domain exit
	/// table.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Holds a raw GCHandle value or null; GetModuleHandleValue converts it only when non-null, and
	/// ResetHandleValue clears it.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* HandleSlot;

	/// <summary>
	/// Counts nested AcquireLock calls; ReleaseLock calls ExitMonitor only when the count drops
	/// back to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int LockDepth;

	/// <summary>
	/// Slot capacity of the app-domain table: 32 entries in 256 bytes, that is 8 bytes per function
	/// pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Used only as CountLeadingZerosA(64): 64 has its single set bit at position 6, so the result
	/// is 25, and the caller turns it into a log2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint CountLeadingZerosA(uint p0);

	/// <summary>
	/// These imports are resolved against the openjph library by name with the cdecl convention,
	/// and SetLastError keeps the native error code readable through Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* malloc(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern sbyte* strrchr(sbyte* p0, int p1);

	/// <summary>
	/// Like the C library call, the result is the count of whole items read, not of bytes, so a
	/// short read shows as a value below p2.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int fseek(_iobuf* p0, int p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern int fclose(_iobuf* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern message_error* GetMessageError();

	/// <summary>
	/// Two ReleaseBuffer overloads: one takes a size argument along with the pointer, the other
	/// takes the pointer alone.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void ReleaseBuffer(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReleaseBuffer(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern uint CountLeadingZerosB(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern uint CountLeadingZerosC(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint CountLeadingZerosD(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int tolower(int p0);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReadInfile(mem_infile* p0, byte* p1, ulong p2);

	/// <summary>
	/// Takes the caller's mem_outfile storage and returns a pointer of the same type;
	/// CreateCodestream follows the same pattern, and DestroyCodestream is the matching teardown
	/// for a codestream.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern mem_outfile* CreateOutfile(mem_outfile* p0);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void CloseOutfile(mem_outfile* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void SetOutfileBuffer(mem_outfile* p0, ulong p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	/// <summary>
	/// The point* argument is storage supplied by the caller for the point result, the same pattern
	/// GetImageOffset, GetSizeParams and GetCodingParams use with their last argument.
	/// </summary>
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern point* GetImageExtent(param_siz* p0, point* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern point* GetImageOffset(param_siz* p0, point* p1);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetComponentCount(param_siz* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern uint GetComponentDepth(param_siz* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsComponentSigned(param_siz* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern codestream* CreateCodestream(codestream* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void DestroyCodestream(codestream* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern line_buf* ExchangeLine(codestream* p0, line_buf* p1, uint* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void ReadHeaderFrom(codestream* p0, infile_base* p1);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetTileCount(codestream* p0, uint p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void StartCodestream(codestream* p0);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern line_buf* PullLine(codestream* p0, uint* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void FinishCodestream(codestream* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern param_siz* GetSizeParams(codestream* p0, param_siz* p1);

	/// <summary>
	/// Unlike the other openjph imports, this one sets no last error; Create is its only caller
	/// here.
	/// </summary>
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* Allocate(ulong p0);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern uint CountLeadingZerosE(uint p0);

	/// <summary>
	/// The setter takes the point by value, while GetImageExtent takes and returns a point through
	/// pointers.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetImageExtent(param_siz* p0, point p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetComponentCount(param_siz* p0, uint p1);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetComponentSubsampling(param_siz* p0, uint p1, point* p2, uint p3, [MarshalAs(UnmanagedType.U1)] bool p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void SetPlanarMode(codestream* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void SetOutputPath(codestream* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetCodestreamFlags(codestream* p0, [MarshalAs(UnmanagedType.U1)] bool p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SetRelaxedMode(codestream* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// The comment_exchange pointer is passed together with a uint, which is presumably the number
	/// of entries it points to.
	/// </summary>
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void WriteHeaders(codestream* p0, outfile_base* p1, comment_exchange* p2, uint p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void FlushCodestream(codestream* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern param_cod* GetCodingParams(codestream* p0, param_cod* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetDecompositionLevels(param_cod* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void SetBlockDimensions(param_cod* p0, uint p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetProgressionOrder(param_cod* p0, sbyte* p1);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetReversible(param_cod* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal unsafe static extern void SetTransform(param_cod* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern uint CountLeadingZerosF(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void** __current_exception_context();

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void terminate();

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void** __current_exception();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	internal static extern void _cexit();

	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("openjph", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void abort();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Computes log2 of 64 as 31 minus its leading-zero count: 31 − 25 = 6. The B through F
	/// variants do the same with their own counting import and store into their own field.
	/// </summary>
	internal static void InitLogByteAlignmentA()
	{
		LogByteAlignmentA = 31u - CountLeadingZerosA(64u);
	}

	internal unsafe static void ReleaseImageOut(image_out_base* s)
	{
	}

	internal static void InitLogByteAlignmentB()
	{
		LogByteAlignmentB = 31u - CountLeadingZerosB(64u);
	}

	internal static void InitLogByteAlignmentC()
	{
		LogByteAlignmentC = 31u - CountLeadingZerosC(64u);
	}

	internal static void InitLogByteAlignmentD()
	{
		LogByteAlignmentD = 31u - CountLeadingZerosD(64u);
	}

	/// <summary>
	/// Exported under the name Decompress for native callers. It forwards every argument unchanged
	/// to Decode and adds no checks, so the buffer returned and the size written through
	/// decompressedSize are whatever Decode produces.
	/// </summary>
	[UnmanagedCallersOnly(EntryPoint = "Decompress")]
	internal unsafe static byte* Decompress(OpenJPHWrapper* wrapper, byte* compressedData, ulong dataSize, sbyte* photometricInterpretation, uint planarConfig, ulong* decompressedSize)
	{
		return Decode(wrapper, compressedData, dataSize, photometricInterpretation, planarConfig, decompressedSize);
	}

	internal static void InitLogByteAlignmentE()
	{
		LogByteAlignmentE = 31u - CountLeadingZerosE(64u);
	}

	internal unsafe static void ReleaseImageIn(image_in_base* s)
	{
	}

	/// <summary>
	/// Exported as Compress. The image geometry and format arrive as plain uints (isSigned
	/// included, not a bool) and go to Encode unchanged, which fills compressedSize.
	/// </summary>
	[UnmanagedCallersOnly(EntryPoint = "Compress")]
	internal unsafe static byte* Compress(OpenJPHWrapper* wrapper, byte* uncompressedData, ulong dataSize, sbyte* photometricInterpretation, uint width, uint height, uint bitDepth, uint isSigned, uint planarConfig, ulong* compressedSize)
	{
		return Encode(wrapper, uncompressedData, dataSize, photometricInterpretation, width, height, bitDepth, isSigned, planarConfig, compressedSize);
	}

	internal static void InitLogByteAlignmentF()
	{
		LogByteAlignmentF = 31u - CountLeadingZerosF(64u);
	}

	/// <summary>
	/// Exported as Create. It asks Allocate for a one-byte block and returns Allocate's result as
	/// is, null included.
	/// </summary>
	[UnmanagedCallersOnly(EntryPoint = "Create")]
	internal unsafe static void* Create()
	{
		return Allocate(1uL);
	}

	/// <summary>
	/// nestedException can be null when the second failure was not a System.Exception, as in the
	/// bare catch of HandleUnloadFailure.
	/// </summary>
	internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowLoadFailure(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowLoadFailure(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds the handler to the module uninitializer; RegisterUnloadEventsOrFail uses it to hook
	/// OnUnloadRequested.
	/// </summary>
	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Returns false when __scrt_native_dllmain_reason is 0 or 1 and true for any other value; for
	/// example, a reason of 2 yields true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint num = __scrt_native_dllmain_reason;
		return num != 0 && num != 1;
	}

	/// <summary>
	/// Ignores cookie and always returns 0.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int ExitCallbackStub(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when either part still needs setup. Example: HasPerProcess true with
	/// InitializedPerProcess false gives true without checking the native part; otherwise the
	/// native part counts only while its startup state is still uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool NeedsInitialization()
	{
		return (HasPerProcess() && !InitializedPerProcess) || (HasNative() && !InitializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_state_uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessExiting()
	{
		return ProcessExiting;
	}

	/// <summary>
	/// This helper and the Clear methods below each return one piece of load or unload state to its
	/// starting value.
	/// </summary>
	internal static void ResetUnloadRequested()
	{
		UnloadRequested = 0;
	}

	internal static void ResetShutdownFlag()
	{
		ShutdownFlag = 0;
	}

	internal static void ClearStarted()
	{
		HasStarted = false;
	}

	internal static void ClearRegistrationProgress()
	{
		RegistrationProgress = Progress.Uninitialized;
	}

	internal static void ClearExitProgress()
	{
		ExitProgress = Progress.Uninitialized;
	}

	internal static void ClearInitProgress()
	{
		InitProgress = Progress.Uninitialized;
	}

	internal static void ClearUnloadProgress()
	{
		UnloadProgress = Progress.Uninitialized;
	}

	/// <summary>
	/// The stage message is written into the handle before InitializeDefaultDomain runs. If that
	/// call throws, a catch that reads the handle, as InitLanguageSupport does, reports this text.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitAppDomainOrFail(LanguageSupport* s)
	{
		SetHandleTarget((OpaqueBlock8*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	/// <summary>
	/// The message is set before the handler is registered, so a failure during registration is
	/// reported with this stage's text.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void RegisterUnloadEventsOrFail(LanguageSupport* s)
	{
		SetHandleTarget((OpaqueBlock8*)s, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnUnloadRequested);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Order matters: the exit callback runs before any flag is cleared. Native teardown through
	/// _cexit happens only when OwnsNativeStartup is set, and the startup state goes back to
	/// uninitialized. After this, NeedsInitialization can report true again. Always returns 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int RunExitCallbackAndReset(void* cookie)
	{
		_exit_callback();
		InitializedPerProcess = false;
		if (OwnsNativeStartup)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_state_uninitialized;
			OwnsNativeStartup = false;
		}
		InitializedNative = false;
		return 0;
	}

	/// <summary>
	/// Runs only if an unload was requested and this caller is the first to swap ShutdownFlag from
	/// 0. Example: with LoadCount 1, the decrement gives 0, so last is true and the default domain
	/// is uninitialized after the app exit callback has run.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnUnloadRequested(object A_0, EventArgs A_1)
	{
		if (UnloadRequested != 0 && Interlocked.Exchange(ref ShutdownFlag, 1) == 0)
		{
			bool last = Interlocked.Decrement(ref LoadCount) == 0;
			RunAppExitCallback();
			if (last)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Undoes the LoadCount increment after a failed load, using the same decrement, callback and
	/// uninitialize order as OnUnloadRequested. A second failure here is raised as a nested load
	/// exception carrying the original one, with null for throws that are not System.Exception.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void HandleUnloadFailure(LanguageSupport* s, Exception innerException)
	{
		try
		{
			bool last = Interlocked.Decrement(ref LoadCount) == 0;
			RunAppExitCallback();
			if (last)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedLoadFailure(innerException, ex);
		}
		catch
		{
			ThrowNestedLoadFailure(innerException, null);
		}
	}

	/// <summary>
	/// Stores a fresh GCHandle in the block's first 8 bytes; SetHandleTarget and GetHandleTarget
	/// read that handle, so this must run first.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* AllocateLanguageSupport(LanguageSupport* s)
	{
		AllocHandle((OpaqueBlock8*)s);
		return s;
	}

	[SecurityCritical]
	internal unsafe static void FreeLanguageSupport(LanguageSupport* s)
	{
		FreeHandle((OpaqueBlock8*)s);
	}

	/// <summary>
	/// LoadCount is incremented in the finally of an empty try inside a constrained region, so the
	/// increment and the counted flag are set together. counted then decides whether the catch must
	/// undo the count. Example: if SetHandleTarget throws, counted is still false, so no decrement
	/// runs and only the load failure is thrown. Either way the thrown message is the last stage
	/// text stored in the handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void InitLanguageSupport(LanguageSupport* s)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleTarget((OpaqueBlock8*)s, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref LoadCount);
				counted = true;
			}
			Initialize(s);
		}
		catch (Exception ex)
		{
			if (counted)
			{
				HandleUnloadFailure(s, ex);
			}
			ThrowLoadFailure(GetHandleTarget((OpaqueBlock8*)s), ex);
		}
		catch
		{
			if (counted)
			{
				HandleUnloadFailure(s, null);
			}
			ThrowLoadFailure(GetHandleTarget((OpaqueBlock8*)s), null);
		}
	}

	/// <summary>
	/// Reads the first 8 bytes of the block as a GCHandle value and casts its target to string. The
	/// target is null right after AllocHandle, and the cast then yields null.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetHandleTarget(OpaqueBlock8* s)
	{
		nint value = new IntPtr(*(long*)s);
		return (string)((GCHandle)value).Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static OpaqueBlock8* SetHandleTarget(OpaqueBlock8* s, string t)
	{
		nint value = new IntPtr(*(long*)s);
		GCHandle handle = (GCHandle)value;
		handle.Target = t;
		return s;
	}

	/// <summary>
	/// Frees the handle and then zeroes the stored value, so the block no longer refers to the
	/// freed handle.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(OpaqueBlock8* s)
	{
		nint value = new IntPtr(*(long*)s);
		((GCHandle)value).Free();
		*(long*)s = 0L;
	}

	/// <summary>
	/// Allocates a normal-type handle with a null target and writes its value as a 64-bit integer
	/// into the block's first 8 bytes.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static OpaqueBlock8* AllocHandle(OpaqueBlock8* s)
	{
		IntPtr value = (nint)GCHandle.Alloc(null);
		*(long*)s = value.ToInt64();
		return s;
	}

	/// <summary>
	/// Returns the boxed GCHandle rebuilt from HandleSlot, or null when the slot is empty.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetModuleHandleValue()
	{
		if (HandleSlot != null)
		{
			nint value = new IntPtr(HandleSlot);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// The slot is cleared before EnterMonitor receives the new object.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ResetHandleValue(object value)
	{
		HandleSlot = null;
		EnterMonitor(value);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasHandleValue()
	{
		return GetHandleValue() != null;
	}

	/// <summary>
	/// The first acquisition (no handle value present) creates a new lock object and resets the
	/// depth to 0 before the increment. Example: first call gives depth 1, a nested call gives 2,
	/// and two ReleaseLock calls bring it back to 0 and exit the monitor.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AcquireLock()
	{
		if (!HasHandleValue())
		{
			ResetHandleValue(new object());
			LockDepth = 0;
		}
		LockDepth++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLock()
	{
		LockDepth--;
		if (LockDepth == 0)
		{
			ExitMonitor();
		}
	}

	/// <summary>
	/// Acquires first, then returns whether GetHandleValue yields non-null.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryAcquireLock()
	{
		AcquireLock();
		return HasHandleValue();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		ReleaseLock();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (TryAcquireLock())
		{
			__onexitbegin_m = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32uL;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (TryAcquireLock())
		{
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
