/*
 * Bridges raw frame samples and OpenJPH. Encode builds a reversible codestream in memory from an
 * interleaved or planar frame and returns a malloc'd copy of its bytes. Decode turns a codestream
 * back into a malloc'd frame in the requested layout. Both walk the image one line per component
 * per row: RowOffset finds where that line's samples start, and a step moves to the next pixel.
 * GetMessageError is checked after each stage, and a null return reports failure.
 */
using System;
using ojph;

internal partial class Module1
{
	internal unsafe static byte* Encode(OpenJPHWrapper* wrapper, byte* uncompressedData, ulong dataSize, sbyte* photometricInterpretation, uint width, uint height, uint bitDepth, uint isSigned, uint planarConfig, ulong* compressedSize)
	{
		string photometric = new string(photometricInterpretation);
		// Any MONOCHROME interpretation is coded as one component; everything else, including YBR
		// forms, is coded as three.
		uint comps = (photometric.StartsWith("MONOCHROME") ? 1u : 3u);
		// Rounds bits up to whole bytes: 8 gives 1, while 12 and 16 give 2.
		uint bytes = bitDepth + 7 >> 3;
		uint step = ((planarConfig != 0) ? bytes : (comps * bytes));
		codestream codestream;
		CreateCodestream(&codestream);
		param_siz param_siz;
		GetSizeParams(&codestream, &param_siz);
		point extent = default(point);
		extent.x = width;
		extent.y = height;
		SetImageExtent(&param_siz, extent);
		SetComponentCount(&param_siz, comps);
		point subsampling = default(point);
		subsampling.x = 1u;
		subsampling.y = 1u;
		for (uint i = 0u; i < comps; i++)
		{
			SetComponentSubsampling(&param_siz, i, &subsampling, bitDepth, isSigned != 0);
		}
		param_cod param_cod;
		GetCodingParams(&codestream, &param_cod);
		// OpenJPH 0.9 loses data when a level splits a side of one sample
		uint levels = 5u;
		// Drops levels while the smaller side minus one, shifted right by levels-1, is zero. For a
		// 7 by 5 image, 4>>4 and 4>>3 are both 0, so levels falls to 3, where 4>>2 is 1.
		while (levels != 0 && Math.Min(width, height) - 1 >> (int)(levels - 1) == 0)
		{
			levels--;
		}
		SetDecompositionLevels(&param_cod, levels);
		SetReversible(&param_cod, true);
		// The reversible colour transform is used only for RGB.
		SetTransform(&param_cod, photometric == "RGB");
		SetPlanarMode(&codestream, false);
		mem_outfile mem_outfile;
		CreateOutfile(&mem_outfile);
		SetOutfileBuffer(&mem_outfile, 65536uL, false);
		WriteHeaders(&codestream, (outfile_base*)(&mem_outfile), null, 0u);
		byte* result = null;
		if (GetMessageError() == null)
		{
			uint next = 0u;
			line_buf* line = ExchangeLine(&codestream, null, &next);
			for (uint y = 0u; y < height * comps && line != null; y++)
			{
				// The codestream reports through next which component it wants, and y / comps is
				// the image row.
				byte* ptr = uncompressedData + RowOffset(planarConfig, comps, next, y / comps, width, height, bytes);
				for (uint x = 0u; x < width; x++)
				{
					// Widens each sample to int, sign-extending 8- or 16-bit values when isSigned
					// is set; 16-bit samples are read in host byte order.
					line->i32[x] = ((bytes == 1) ? ((isSigned != 0) ? ((sbyte)(*ptr)) : (*ptr)) : ((isSigned != 0) ? (*(short*)ptr) : (*(ushort*)ptr)));
					ptr += step;
				}
				line = ExchangeLine(&codestream, line, &next);
			}
			FlushCodestream(&codestream);
			if (GetMessageError() == null)
			{
				// Reads two pointers from the out-file at byte offsets 24 and 32. Their difference
				// is stored as the compressed length, and that many bytes are copied into a new
				// malloc buffer for the caller.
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

	internal unsafe static byte* Decode(OpenJPHWrapper* wrapper, byte* compressedData, ulong dataSize, sbyte* photometricInterpretation, uint planarConfig, ulong* decompressedSize)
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
			point extent;
			GetImageExtent(&param_siz, &extent);
			point offset;
			GetImageOffset(&param_siz, &offset);
			uint width = extent.x - offset.x;
			uint height = extent.y - offset.y;
			uint comps = GetComponentCount(&param_siz);
			uint bytes = ((GetComponentDepth(&param_siz, 0u) > 8) ? 2u : 1u);
			uint step = ((planarConfig != 0) ? bytes : (comps * bytes));
			SetPlanarMode(&codestream, false);
			StartCodestream(&codestream);
			// Computed in ulong so that large frames cannot overflow 32 bits.
			ulong size = (ulong)width * height * comps * bytes;
			result = (byte*)malloc(size);
			bool ok = GetMessageError() == null;
			for (uint y = 0u; y < height * comps && ok; y++)
			{
				uint comp = 0u;
				// PullLine reports in comp which component the line belongs to; a null line sets
				// ok to false and ends both loops.
				line_buf* line = PullLine(&codestream, &comp);
				ok = line != null;
				byte* ptr = result + RowOffset(planarConfig, comps, comp, y / comps, width, height, bytes);
				for (uint x = 0u; x < width && ok; x++)
				{
					// Keeps the low 8 or 16 bits of each decoded value, which restores the stored
					// bit pattern for signed and unsigned samples alike.
					if (bytes == 1)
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
			if (ok && GetMessageError() == null)
			{
				*decompressedSize = size;
			}
			else
			{
				// On any failure the frame buffer is freed and null is returned, and
				// decompressedSize is left unset.
				free(result);
				result = null;
			}
		}
		DestroyCodestream(&codestream);
		return result;
	}

	internal static ulong RowOffset(uint planarConfig, uint comps, uint comp, uint y, uint width, uint height, uint bytes)
	{
		// In planar layout whole planes follow one another; in interleaved layout the components
		// of a pixel sit side by side. With width 7, height 5 and three one-byte components,
		// component 2 of row 1 starts at 77 when planar and at 23 when interleaved.
		return ((planarConfig != 0) ? (((ulong)comp * height + y) * width) : ((ulong)y * width * comps + comp)) * bytes;
	}
}
