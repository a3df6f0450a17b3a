/*
 * Declares the value types passed by pointer between the wrapper and native code. Each has
 * sequential layout and a fixed Size, so the stack space reserved and the offsets read match on
 * both sides. Most expose no fields and are used only through their address. point and line_buf
 * expose the fields the codec reads, while the exception classes and ModuleUninitializer support
 * module start-up and process exit.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// With a single member, the default value 0 is Uninitialized.
/// </summary>
internal enum Progress
{
	Uninitialized
}

internal enum __scrt_native_startup_state
{
	__scrt_native_startup_state_uninitialized
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct OpenJPHWrapper
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct LanguageSupport
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct OpaqueBlock8
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _iobuf
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct _s__ThrowInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __std_exception_data
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS
{
}

internal class ThisModule
{
}

internal class ModuleLoadException : Exception
{
	public ModuleLoadException(string message)
		: base(message)
	{
	}

	public ModuleLoadException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	public Exception NestedException;

	/// <summary>
	/// Carries a third exception beside the inner one, for a failure raised while handling another.
	/// </summary>
	public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
		: base(message, innerException)
	{
		NestedException = nestedException;
	}
}

namespace CrtImplementationDetails
{
	internal class ModuleUninitializer
	{
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		/// <summary>
		/// Each handler added here is attached to ProcessExit and never removed, so it runs when
		/// the process exits.
		/// </summary>
		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
	}
}

namespace ojph
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct codestream
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct param_siz
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct param_cod
	{
	}

	/// <summary>
	/// Two uints fill exactly the 8 declared bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct point
	{
		internal uint x;

		internal uint y;
	}

	/// <summary>
	/// With 64-bit pointers, size takes bytes 0 to 7, pre_size takes 8 to 11, and i32 is aligned to
	/// 16, giving 24 bytes in total.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct line_buf
	{
		internal ulong size;

		internal uint pre_size;

		internal unsafe int* i32;
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct mem_infile
	{
	}

	/// <summary>
	/// The 40 bytes cover the two pointers the encoder reads at offsets 24 and 32.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	internal struct mem_outfile
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct infile_base
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct outfile_base
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct comment_exchange
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct message_error
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct image_in_base
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct image_out_base
	{
	}
}
