/*
 * Compresses raw pixel arrays through the native OpenJPHWrapper library. Compress flattens the
 * source array to bytes and reads Columns and Rows from the image. It passes these with bits
 * allocated, signedness and planar configuration to the native Compress. The returned native
 * buffer is then written to the destination stream.
 */
using DicomObjects;
using DicomObjects.Codecs;
using DicomObjects.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace MyHTJ2KCodec
{
    public class MyHTJ2KEncoder : ICompressor
    {
        // Encode/Decode functions defined in OpenJPHWrapper.dll
        [DllImport("OpenJPHWrapper.dll", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr Create();

        [DllImport("OpenJPHWrapper.dll", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr Compress(System.IntPtr wrapper, byte[] inputData, System.IntPtr dataSize, string photometricInterpretation, System.IntPtr width, System.IntPtr height, System.IntPtr bitDepth, System.IntPtr isSigned, System.IntPtr planarConfig, out System.IntPtr compressedSize);

        /// <summary>
        /// Up to 32 bits allocated are accepted, which matches the uint[] case handled below.
        /// </summary>
        int ICompressor.MaximumBits => 32;

        bool ICompressor.NeedsPlanarConfigTransform => false;

        public void Compress(CompressionArguments args)
        {
            System.IntPtr openJphPtr = Create();

            // The SourceArray is of type Array. Its length in bytes depends on the element type: byte, ushort or uint
            int length = 0;
            // The byte length is the element count times the element size: a ushort[] of 262144
            // elements gives 524288 bytes; any other element type leaves length at 0.
            if (args.SourceArray is byte[])
                length = ((byte[])args.SourceArray).Length;
            else if (args.SourceArray is ushort[])
                length = ((ushort[])args.SourceArray).Length * 2;
            else if (args.SourceArray is uint[])
                length = ((uint[])args.SourceArray).Length * 4;
            byte[] sourceBytes = new byte[length];
            // BlockCopy copies the elements' raw bytes in the machine's byte order.
            System.Buffer.BlockCopy(args.SourceArray, 0, sourceBytes, 0, length);

            IntPtr sourceLength = (IntPtr)length;

            // Get relevant attributes
            IntPtr width = (IntPtr)Convert.ToInt16(args.Image[Keyword.COLUMNS].Value);
            // Both dimensions go through Convert.ToInt16, so they must fit the signed 16-bit range
            // (up to 32767).
            IntPtr height = (IntPtr)Convert.ToInt16(args.Image[Keyword.ROWS].Value);

            // Compress
            System.IntPtr compressedPtr = Compress(openJphPtr, sourceBytes, sourceLength, args.PhotometricInterpretation, width, height, (IntPtr)args.BitsAllocated, (IntPtr)(args.isSigned ? 1 : 0), (IntPtr)args.Planarconfig, out IntPtr compressedSize);

            // Copy the compressed pixel data into destination stream

            // Copy from ptr into destination stream
            int outSize = (int)compressedSize;
            byte[] outBytes = new byte[outSize];
            // compressedSize bytes are copied out of native memory, then written to
            // DestinationStream at its current position.
            Marshal.Copy(compressedPtr, outBytes, 0, outSize);
            using (var ms = new MemoryStream(outBytes))
            {
                ms.CopyTo(args.DestinationStream);
            }
        }

        /// <summary>
        /// No preparation is done, so the data set is left unchanged.
        /// </summary>
        public void PrepareFunction(ModificationArguments ModificationArguments)
        {

        }
        // Return the instance in this example.
        public object LockObject() => this;

        public object Quality(string TransferSyntax, Dictionary<string, object> qmap, DicomDataSet dataset)
        {
            // No quality value is supplied for any transfer syntax.
            return null;
        }
    }
}
