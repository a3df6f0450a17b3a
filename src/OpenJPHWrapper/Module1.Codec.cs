using System;
using System.Runtime.InteropServices;
using System.Threading;
using ojph;

internal partial class Module1
{
	internal static uint bc;

	internal static uint cr;

	internal static uint ct;

	internal static uint dh;

	internal static uint ez;

	internal static uint gg;

	internal static bool gp;

	internal static bool gr;

	internal static int gs;

	internal static bool gu;

	internal static bool gx;

	internal unsafe static delegate*<void>* hj;

	internal unsafe static delegate*<void>* hn;

	internal static ulong hk;

	internal static uint __scrt_native_dllmain_reason;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	internal unsafe static byte* jy(OpenJPHWrapper* wrapper, byte* uncompressedData, ulong dataSize, sbyte* photometricInterpretation, uint width, uint height, uint bitDepth, uint isSigned, uint planarConfig, ulong* compressedSize)
	{
		string text = new string(photometricInterpretation);
		uint num = (text.StartsWith("MONOCHROME") ? 1u : 3u);
		uint num2 = bitDepth + 7 >> 3;
		uint step = ((planarConfig != 0) ? num2 : (num * num2));
		codestream codestream;
		CreateCodestream(&codestream);
		param_siz param_siz;
		GetSizeParams(&codestream, &param_siz);
		point point = default(point);
		point.x = width;
		point.y = height;
		SetImageOffset(&param_siz, point);
		SetComponentDepth(&param_siz, num);
		point point2 = default(point);
		point2.x = 1u;
		point2.y = 1u;
		for (uint i = 0u; i < num; i++)
		{
			SetComponentSubsampling(&param_siz, i, &point2, bitDepth, isSigned != 0);
		}
		param_cod param_cod;
		GetCodingParams(&codestream, &param_cod);
		// OpenJPH 0.9 loses data when a level splits a side of one sample
		uint num3 = 5u;
		while (num3 != 0 && Math.Min(width, height) - 1 >> (int)(num3 - 1) == 0)
		{
			num3--;
		}
		SetDecompositionLevels(&param_cod, num3);
		SetReversible(&param_cod, true);
		SetTransform(&param_cod, text == "RGB");
		SetPlanarMode(&codestream, false);
		mem_outfile mem_outfile;
		CreateOutfile(&mem_outfile);
		SetOutfileBuffer(&mem_outfile, 65536uL, false);
		WriteComments(&codestream, (outfile_base*)(&mem_outfile), null, 0u);
		byte* result = null;
		if (GetMessageError() == null)
		{
			uint next = 0u;
			line_buf* line = PullLine(&codestream, null, &next);
			for (uint y = 0u; y < height * num && line != null; y++)
			{
				byte* ptr = uncompressedData + RowOffset(planarConfig, num, next, y / num, width, height, num2);
				for (uint x = 0u; x < width; x++)
				{
					line->i32[x] = ((num2 == 1) ? ((isSigned != 0) ? ((sbyte)(*ptr)) : (*ptr)) : ((isSigned != 0) ? (*(short*)ptr) : (*(ushort*)ptr)));
					ptr += step;
				}
				line = PullLine(&codestream, line, &next);
			}
			FlushCodestream(&codestream);
			if (GetMessageError() == null)
			{
				byte* buf = *(byte**)((byte*)(&mem_outfile) + 24);
				*compressedSize = (ulong)(*(byte**)((byte*)(&mem_outfile) + 32) - buf);
				result = (byte*)malloc(*compressedSize);
				Buffer.MemoryCopy(buf, result, *compressedSize, *compressedSize);
			}
		}
		FinishCodestream(&codestream);
		CloseOutfile(&mem_outfile);
		DestroyCodestream(&codestream);
		return result;
	}

	internal unsafe static byte* jg(OpenJPHWrapper* wrapper, byte* compressedData, ulong dataSize, sbyte* photometricInterpretation, uint planarConfig, ulong* decompressedSize)
	{
		mem_infile mem_infile;
		ReadInfile(&mem_infile, compressedData, dataSize);
		codestream codestream;
		CreateCodestream(&codestream);
		ReadHeaderFrom(&codestream, (infile_base*)(&mem_infile));
		byte* result = null;
		if (GetMessageError() == null)
		{
			param_siz param_siz;
			GetSizeParams(&codestream, &param_siz);
			point point;
			GetImageSize(&param_siz, &point);
			point point2;
			GetImageOffset(&param_siz, &point2);
			uint width = point.x - point2.x;
			uint height = point.y - point2.y;
			uint num = GetComponentCount(&param_siz);
			uint num2 = ((GetComponentDepth(&param_siz, 0u) > 8) ? 2u : 1u);
			uint step = ((planarConfig != 0) ? num2 : (num * num2));
			SetPlanarMode(&codestream, false);
			StartCodestream(&codestream);
			ulong size = (ulong)width * height * num * num2;
			result = (byte*)malloc(size);
			bool flag = GetMessageError() == null;
			for (uint y = 0u; y < height * num && flag; y++)
			{
				uint comp = 0u;
				line_buf* line = PushLine(&codestream, &comp);
				flag = line != null;
				byte* ptr = result + RowOffset(planarConfig, num, comp, y / num, width, height, num2);
				for (uint x = 0u; x < width && flag; x++)
				{
					if (num2 == 1)
					{
						*ptr = (byte)line->i32[x];
					}
					else
					{
						*(short*)ptr = (short)line->i32[x];
					}
					ptr += step;
				}
			}
			FinishCodestream(&codestream);
			if (flag && GetMessageError() == null)
			{
				*decompressedSize = size;
			}
			else
			{
				free(result);
				result = null;
			}
		}
		DestroyCodestream(&codestream);
		return result;
	}

	internal static ulong RowOffset(uint planarConfig, uint num, uint comp, uint y, uint width, uint height, uint num2)
	{
		return ((planarConfig != 0) ? (((ulong)comp * height + y) * width) : ((ulong)y * width * num + comp)) * num2;
	}

	// The module keeps per-process state (its at-exit list) and has no native initializers
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ki()
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool kj()
	{
		return false;
	}

	internal static void km()
	{
		if (ShouldSkipShutdown())
		{
			_initatexit_m();
			gr = true;
		}
	}

	internal unsafe static void la(LanguageSupport* s)
	{
		InitAppDomainOrFail(s);
		_initatexit_app_domain();
		RegisterUnloadEventsOrFail(s);
		UnloadRequested = 1;
	}

	internal unsafe static void ld()
	{
		RunExitCallbackAndReset(null);
	}

	internal unsafe static void lp(object value)
	{
		HandleSlot = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
		Monitor.Enter(value);
	}

	internal static object lq()
	{
		return GetModuleHandleValue();
	}

	internal unsafe static void lr()
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(HandleSlot));
		Monitor.Exit(handle.Target);
		handle.Free();
		HandleSlot = null;
	}

	internal unsafe static void RunExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		if (begin != null)
		{
			begin = (delegate*<void>*)DecodePointer(begin);
			end = (delegate*<void>*)DecodePointer(end);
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
		RunExitList(hj, hn);
		hj = null;
	}
}
