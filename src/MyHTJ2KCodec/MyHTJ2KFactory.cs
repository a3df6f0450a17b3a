using DicomObjects.Codecs;

namespace MyHTJ2KCodec
{
    // Registered with DicomObjects: hands out the HTJ2K codec
    public class MyHTJ2KFactory : CodecFactory
    {
        // HTJ2K Lossless, HTJ2K Lossless RPCL, HTJ2K
        public override string[] TransferSyntaxes => new[] { "1.2.840.10008.1.2.4.201", "1.2.840.10008.1.2.4.202", "1.2.840.10008.1.2.4.203" };

        /// <summary>
        /// Both methods ignore transferSyntax, so all three syntaxes share one encoder and one
        /// decoder.
        /// </summary>
        public override ICompressor Compressor(string transferSyntax) => new MyHTJ2KEncoder();

        public override IDecompressor Decompressor(string transferSyntax) => new MyHTJ2KDecoder();
    }
}
