/*
 * Checks the codec end to end through MyHTJ2KFactory. Frames of 7 by 5 pixels are encoded with the
 * first transfer syntax into a memory stream, decoded into a fresh array, and compared sample for
 * sample. Encode and Decode wrap the host argument objects, and Samples makes repeatable random
 * input, so any failing case reproduces. The cases cover signedness, 8 and 16 bits, one and three
 * components, planar layout, marker bytes in the codestream, and rejection of input that is not a
 * codestream.
 */
using System;
using System.IO;
using System.Linq;
using DicomObjects;
using DicomObjects.Codecs;
using DicomObjects.Enums;
using MyHTJ2KCodec;
using Xunit;

public class CodecTests
{
    /// <summary>
    /// Small odd sides make the encoder cut its decomposition levels, to 3 for this size.
    /// </summary>
    const int Width = 7, Height = 5;

    static readonly CodecFactory factory = new MyHTJ2KFactory();

    static byte[] Encode(Array pixels, string photometric, int bits, bool signed, int planar)
    {
        DicomDataSet image = new DicomDataSet();
        image[Keyword.ROWS].Value = Height;
        image[Keyword.COLUMNS].Value = Width;
        image[Keyword.PHOTOMETRICINTERPRETATION].Value = photometric;
        MemoryStream j2c = new MemoryStream();
        factory.Compressor(factory.TransferSyntaxes[0]).Compress(new CompressionArguments { SourceArray = pixels, Image = image, PhotometricInterpretation = photometric, BitsAllocated = bits, isSigned = signed, Planarconfig = planar, DestinationStream = j2c });
        return j2c.ToArray();
    }

    static T[] Decode<T>(byte[] j2c, string photometric, int planar, int count)
    {
        T[] pixels = new T[count];
        factory.Decompressor(factory.TransferSyntaxes[0]).Decompress(new DecompressionArguments { SourceStream = new MemoryStream(j2c), PhotometricInterpretation = photometric, Planarconfig = planar, DestinationArray = pixels });
        return pixels;
    }

    static T[] Samples<T>(int count, int min, int max, Func<int, T> cast)
    {
        // Seeded from count and max, so each call with the same arguments gets the same samples on
        // every run.
        Random random = new Random(count + max);
        return Enumerable.Range(0, count).Select(i => cast(random.Next(min, max + 1))).ToArray();
    }

    [Fact]
    public void Factory_hands_out_the_codec_for_the_HTJ2K_syntaxes()
    {
        Assert.Equal(new[] { "1.2.840.10008.1.2.4.201", "1.2.840.10008.1.2.4.202", "1.2.840.10008.1.2.4.203" }, factory.TransferSyntaxes);
        Assert.IsType<MyHTJ2KEncoder>(factory.Compressor("1.2.840.10008.1.2.4.201"));
        Assert.NotNull(factory.Decompressor("1.2.840.10008.1.2.4.201"));
    }

    [Fact]
    public void Encode_makes_an_HTJ2K_codestream_that_decodes_to_the_frame()
    {
        byte[] pixels = Samples(Width * Height, 0, 255, v => (byte)v);
        byte[] j2c = Encode(pixels, "MONOCHROME2", 8, false, 0);

        // A codestream must start with the SOC marker FF 4F, and FF 50 is the CAP marker that
        // HTJ2K codestreams carry.
        Assert.Equal(new byte[] { 0xFF, 0x4F }, j2c.Take(2));
        Assert.Contains(Enumerable.Range(0, j2c.Length - 1), i => j2c[i] == 0xFF && j2c[i + 1] == 0x50);
        Assert.Equal(pixels, Decode<byte>(j2c, "MONOCHROME2", 0, pixels.Length));
    }

    [Theory]
    [InlineData("MONOCHROME2", 8, true, 0)]
    [InlineData("MONOCHROME2", 16, false, 0)]
    [InlineData("MONOCHROME2", 16, true, 0)]
    [InlineData("RGB", 8, false, 0)]
    [InlineData("RGB", 8, false, 1)]
    [InlineData("YBR_FULL", 16, false, 1)]
    public void Frames_round_trip_losslessly(string photometric, int bits, bool signed, int planar)
    {
        // YBR_FULL counts three samples per pixel like RGB, matching the encoder's rule that only
        // MONOCHROME is coded as one component.
        int count = Width * Height * (photometric == "RGB" || photometric == "YBR_FULL" ? 3 : 1);
        // Spans the full range of the bit depth: 8-bit signed is -128 to 127, and 16-bit unsigned
        // is 0 to 65535.
        int min = signed ? -(1 << bits - 1) : 0, max = signed ? (1 << bits - 1) - 1 : (1 << bits) - 1;
        if (bits == 8)
        {
            // The cast keeps the two's complement bits, so -1 is stored as 255, or as 65535 in the
            // ushort branch.
            byte[] pixels = Samples(count, min, max, v => (byte)v);
            Assert.Equal(pixels, Decode<byte>(Encode(pixels, photometric, bits, signed, planar), photometric, planar, count));
        }
        else
        {
            ushort[] pixels = Samples(count, min, max, v => (ushort)v);
            Assert.Equal(pixels, Decode<ushort>(Encode(pixels, photometric, bits, signed, planar), photometric, planar, count));
        }
    }

    [Fact]
    public void Planar_configuration_sets_the_sample_layout()
    {
        byte[] interleaved = Samples(Width * Height * 3, 0, 255, v => (byte)v);
        byte[] planar = Decode<byte>(Encode(interleaved, "RGB", 8, false, 0), "RGB", 1, interleaved.Length);

        for (int i = 0; i < interleaved.Length; i++)
            Assert.Equal(interleaved[i], planar[i % 3 * Width * Height + i / 3]);
    }

    [Fact]
    public void Decode_keeps_the_photometric_interpretation()
    {
        DicomDataSet image = new DicomDataSet();
        image[Keyword.PHOTOMETRICINTERPRETATION].Value = "YBR_FULL";
        Assert.Equal("YBR_FULL", factory.Decompressor(factory.TransferSyntaxes[0]).DecompressedPhotometricInterpretation(image));
    }

    [Fact]
    public void Decode_of_what_is_not_a_codestream_throws()
    {
        // Eight arbitrary bytes are not a codestream, so decoding must throw, and its message must
        // start with the text checked below.
        Exception notJ2c = Assert.ThrowsAny<Exception>(() => Decode<byte>(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, "MONOCHROME2", 0, Width * Height));
        Assert.StartsWith("Decompression failed", notJ2c.Message);
    }
}
