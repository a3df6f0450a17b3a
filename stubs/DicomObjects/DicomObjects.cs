// Stand-in for DicomObjects, the commercial DICOM toolkit that hosts the codec
// plug-in: the types and members that the plug-in, its factory and the example
// call, and no transcoding of its own.
using System;
using System.Collections.Generic;
using System.IO;
using DicomObjects.Enums;

namespace DicomObjects
{
    public class DicomAttribute
    {
        public object Value { get; set; }
    }

    // Attributes by keyword; a missing one is added on first use.
    public class DicomDataSet
    {
        private readonly Dictionary<Keyword, DicomAttribute> attributes = new Dictionary<Keyword, DicomAttribute>();

        public DicomAttribute this[Keyword keyword]
        {
            get
            {
                if (!attributes.TryGetValue(keyword, out DicomAttribute attribute))
                    attributes[keyword] = attribute = new DicomAttribute();
                return attribute;
            }
        }
    }
}

namespace DicomObjects.Enums
{
    public enum Keyword { ROWS, COLUMNS, PHOTOMETRICINTERPRETATION }

    public enum RequestType { }

    public enum DecompressStatus { }

    public enum ProgressiveStatus { }
}

namespace DicomObjects.Internal
{
    public class PixelRequest { }
}

namespace DicomObjects.Codecs
{
    public class CompressionArguments
    {
        public Array SourceArray { get; set; }
        public DicomDataSet Image { get; set; }
        public string PhotometricInterpretation { get; set; }
        public int BitsAllocated { get; set; }
        public bool isSigned { get; set; }
        public int Planarconfig { get; set; }
        public Stream DestinationStream { get; set; }
    }

    public class DecompressionArguments
    {
        public Stream SourceStream { get; set; }
        public string PhotometricInterpretation { get; set; }
        public int Planarconfig { get; set; }
        public Array DestinationArray { get; set; }
    }

    public class ModificationArguments { }

    public interface ICompressor
    {
        int MaximumBits { get; }
        bool NeedsPlanarConfigTransform { get; }
        void Compress(CompressionArguments args);
    }

    public interface IDecompressor
    {
        void Decompress(DecompressionArguments args);
        string DecompressedPhotometricInterpretation(DicomDataSet parent);
    }

    // What a codec plug-in registers with the host: the transfer syntaxes it
    // handles, and a compressor or decompressor for one of them.
    public abstract class CodecFactory
    {
        public abstract string[] TransferSyntaxes { get; }
        public abstract ICompressor Compressor(string transferSyntax);
        public abstract IDecompressor Decompressor(string transferSyntax);
    }
}
