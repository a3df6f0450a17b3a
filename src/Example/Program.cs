/*
 * Reads a binary Netpbm image, compresses its samples through the HTJ2K codec factory into the
 * .j2c file named second, decodes that file back into an array of the same element type, and
 * writes the result as a Netpbm image named third. The header is parsed by Token, which advances a
 * shared read position, so the four header fields must be read in order. A DicomDataSet carries
 * the frame size and photometric interpretation to the compressor, and both directions use the
 * factory's first transfer syntax.
 */
using System;
using System.IO;
using System.Text;
using DicomObjects;
using DicomObjects.Codecs;
using DicomObjects.Enums;
using MyHTJ2KCodec;

// Does the host's part: a Netpbm image through the codec to a .j2c file and back
class Program
{
    static int Main(string[] args)
    {
        // Exactly three paths are required; anything else prints usage and exits with 1 before any
        // file is touched.
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: Example <input.pgm|ppm> <output.j2c> <output.pgm|ppm>");
            return 1;
        }

        // P5 grey or P6 RGB; a maxval above 255 means 16-bit big-endian samples
        byte[] file = File.ReadAllBytes(args[0]);
        int pos = 0;
        string magic = Token(file, ref pos);
        int width = int.Parse(Token(file, ref pos));
        int height = int.Parse(Token(file, ref pos));
        int maxval = int.Parse(Token(file, ref pos));
        // Skips the single white-space byte that ends maxval, so pos lands on the first sample
        // byte.
        pos++;
        // P5 has one sample per pixel and P6 has three interleaved samples, so a 7 by 5 P6 image
        // gives 105.
        int count = width * height * (magic == "P6" ? 3 : 1);
        bool wide = maxval > 255;
        Array pixels;
        if (wide)
        {
            ushort[] samples = new ushort[count];
            for (int i = 0; i < count; i++)
                samples[i] = (ushort)(file[pos + 2 * i] << 8 | file[pos + 2 * i + 1]);
            pixels = samples;
        }
        else
            pixels = file.AsSpan(pos, count).ToArray();

        // Fill the data set and arguments as DicomObjects would
        string photometric = magic == "P6" ? "RGB" : "MONOCHROME2";
        DicomDataSet image = new DicomDataSet();
        image[Keyword.ROWS].Value = height;
        image[Keyword.COLUMNS].Value = width;
        image[Keyword.PHOTOMETRICINTERPRETATION].Value = photometric;

        CodecFactory factory = new MyHTJ2KFactory();
        string syntax = factory.TransferSyntaxes[0];
        using (FileStream j2c = File.Create(args[1]))
            factory.Compressor(syntax).Compress(new CompressionArguments { SourceArray = pixels, Image = image, PhotometricInterpretation = photometric, BitsAllocated = wide ? 16 : 8, DestinationStream = j2c });

        // Uses the input's element type and count, so decoding fills a byte[] or ushort[] to
        // match.
        Array decoded = Array.CreateInstance(pixels.GetType().GetElementType(), count);
        using (FileStream j2c = File.OpenRead(args[1]))
            factory.Decompressor(syntax).Decompress(new DecompressionArguments { SourceStream = j2c, PhotometricInterpretation = photometric, DestinationArray = decoded });

        using (FileStream output = File.Create(args[2]))
        {
            output.Write(Encoding.ASCII.GetBytes($"{magic}\n{width} {height}\n{maxval}\n"));
            if (wide)
                foreach (ushort sample in (ushort[])decoded)
                {
                    // Writes the high byte first to restore the big-endian order that was read in.
                    output.WriteByte((byte)(sample >> 8));
                    output.WriteByte((byte)sample);
                }
            else
                output.Write((byte[])decoded);
        }

        Console.WriteLine($"{args[0]}: {Buffer.ByteLength(pixels)} bytes of samples, {args[1]}: {new FileInfo(args[1]).Length} bytes, {args[2]}: {Buffer.ByteLength(decoded)} bytes of samples");
        return 0;
    }

    // The next header token, passing white space and comments
    static string Token(byte[] file, ref int pos)
    {
        // Loops while on white space or '#'. A comment is skipped up to its newline, and the
        // increment below then moves past that newline. The token then runs to the next
        // white-space byte, which must exist in the file or the index runs past the end.
        while (char.IsWhiteSpace((char)file[pos]) || file[pos] == '#')
        {
            if (file[pos] == '#')
                while (file[pos] != '\n')
                    pos++;
            pos++;
        }
        int start = pos;
        while (!char.IsWhiteSpace((char)file[pos]))
            pos++;
        return Encoding.ASCII.GetString(file, start, pos - start);
    }
}
