// Stand-in for the SquishNET texture compression library, which no package registry here serves.
// Only the members the texture plugin calls; the block decoding is handed to BCnEncoder.Net.
using BCnEncoder.Decoder;
using BCnEncoder.Shared;

namespace SquishNET
{
    public enum DDSCompressFormat { DXT1_RGBA, DXT3_RGBA, RGBA8 }

    public static class DDSCompression
    {
        /// <summary>
        /// Decodes DXT1 or DXT3 blocks into width * height pixels of 4 bytes in B, G, R, A order.
        /// </summary>
        public static byte[] DecompressDDS(DDSCompressFormat format, byte[] data, int width, int height)
        {
            ColorRgba32[] pixels = new BcDecoder().DecodeRaw(data, width, height,
                format == DDSCompressFormat.DXT3_RGBA ? CompressionFormat.Bc2 : CompressionFormat.Bc1WithAlpha);
            byte[] result = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                result[i * 4] = pixels[i].b;
                result[i * 4 + 1] = pixels[i].g;
                result[i * 4 + 2] = pixels[i].r;
                result[i * 4 + 3] = pixels[i].a;
            }
            return result;
        }
    }
}
