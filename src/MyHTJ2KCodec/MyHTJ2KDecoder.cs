/*
 * Decodes compressed pixel data for DicomObjects by handing each compressed frame to the native
 * OpenJPHWrapper library. Decompress reads the whole source stream into memory and creates a
 * native wrapper handle. It then calls the native Decompress with the bytes, the photometric
 * interpretation and the planar configuration. The native output buffer is copied into the
 * destination array. The photometric interpretation reported for the result is the data set's
 * stored one, and no planar configuration transform is requested from DicomObjects.
 */
using DicomObjects.Codecs;
using DicomObjects.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using DicomObjects;
using DicomObjects.Internal;

namespace MyHTJ2KCodec
{
    internal class MyHTJ2KDecoder : IDecompressor
    {
        // Encode/Decode functions defined in OpenJPHWrapper.dll
        [DllImport("OpenJPHWrapper.dll", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr Create();

        [DllImport("OpenJPHWrapper.dll", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr Decompress(System.IntPtr wrapper, byte[] compressedData, System.IntPtr dataSize, string photometricInterpretation, System.IntPtr planarConfig, out System.IntPtr decompressedSize);

        public void Decompress(DecompressionArguments args)
        {

            // A fresh native handle is created on every call and is not shared between frames.
            System.IntPtr openJphPtr = Create();

            using (var ms = new MemoryStream())
            {
                // Copy source stream to byte[] in order to be passed to OpenJPHWrapper
                args.SourceStream.CopyTo(ms);
                // The native call needs one contiguous array with an explicit length, so the
                // stream is fully buffered first.
                byte[] sourceBytes = ms.ToArray();

                IntPtr dataSize = (IntPtr)(sourceBytes.Length);
                string photometricInterpretation = args.PhotometricInterpretation;
                // Planar configuration is handed to the native side as a pointer-sized integer,
                // together with the photometric interpretation string.
                IntPtr planarConfig = (IntPtr)args.Planarconfig;

                // Decompress
                System.IntPtr decompressedPtr = Decompress(openJphPtr, sourceBytes, dataSize, photometricInterpretation, planarConfig, out IntPtr decompressedSize);
                // A zero pointer is the only failure signal checked, and it is checked before
                // decompressedSize is read.
                if (decompressedPtr == System.IntPtr.Zero)
                {
                    throw new Exception("Decompression failed: returned NULL pointer");
                }

                int outSize = (int)decompressedSize;
                byte[] outBytes = new byte[outSize];
                // outSize comes from the native side; BlockCopy counts bytes, so for a ushort
                // destination of 1000 elements, 2000 bytes fill it from offset 0.
                Marshal.Copy(decompressedPtr, outBytes, 0, outSize);

                // Copy decoded pixel data into destination array.
                System.Buffer.BlockCopy(outBytes, 0, args.DestinationArray, 0, outSize);
            }
        }

        /// <summary>
        /// The data set's own value is returned unchanged, so decoded pixels are described with the
        /// same interpretation as the stored data.
        /// </summary>
        public string DecompressedPhotometricInterpretation(DicomDataSet parent)
        {
            // Keep the photometric interpretation of the data set
            return parent[Keyword.PHOTOMETRICINTERPRETATION].Value.ToString();
        }

        /// <summary>
        /// Planar configuration is passed to the native decoder instead of being transformed by
        /// DicomObjects.
        /// </summary>
        public bool NeedsPlanarConfigTransform => false;
        // Return the instance in this example
        public object LockObject()
        {
            return this;
        }

        public PixelRequest BestRequest(float Zoom, RequestType Sync, DicomDataSet parent, int Frame)
        {
            throw new NotImplementedException();
        }

        public DecompressStatus DecompressState(PixelRequest Request)
        {
            throw new NotImplementedException();
        }

        public ProgressiveStatus DownloadStatus(PixelRequest Request)
        {
            throw new NotImplementedException();
        }

        public int CalculatedFrameCount()
        {
            throw new NotImplementedException();
        }
    }
}
