/*
 * Checks the texture loader end to end on a generated file holding one texture in each of four
 * image formats. It covers the names and mip levels the loader reads, the pixels and alpha it
 * decodes, the DDS and TGA files it exports, and the DDS files it imports back into the shared
 * SerzData tree. Most tests build a fresh loader from FourFormats. The import tests first export a
 * texture through Exported and alter the written bytes, so each expected value follows from those
 * changes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SerzTools;
using SerzTools.SerzStream;
using Xunit;

namespace Tests
{
    /// <summary> The texture plugin's loader. </summary>
    [Collection("Host")]
    public class DDSLoaderTests
    {
        /// <summary> A pixel of the image as the viewer draws it, over magenta. </summary>
        private static Color Drawn(ByteBitmap image, int x, int y)
        {
            // Painting over opaque magenta blends any pixel whose alpha is below 255 toward
            // magenta, so an exact colour with alpha 255 proves the drawn pixel was opaque; the
            // canvas keeps the image's size so (x, y) addresses the same pixel.
            Bitmap canvas = new Bitmap(image.Bitmap.Width, image.Bitmap.Height);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.Magenta);
                g.DrawImage(image.Bitmap, new Rectangle(0, 0, canvas.Width, canvas.Height));
            }
            return canvas.GetPixel(x, y);
        }

        /// <summary> Exports a texture to a .dds file and changes its bytes there. </summary>
        private static string Exported(DDSLoader ddsl, int index, Action<byte[]> change)
        {
            // The change sees the whole file, header included, so callers address bytes by file
            // offset; level data starts at 128.
            string dds = TestFiles.Temp(".dds");
            ddsl.ExportImage(dds, index);
            byte[] file = File.ReadAllBytes(dds);
            change(file);
            File.WriteAllBytes(dds, file);
            return dds;
        }

        /// <summary> DXT3: an alpha block of 0x8 in every pixel, then a pure blue colour block. </summary>
        private static byte[] Dxt3(int size)
        {
            // One 16-byte block covers a whole 4 by 4 level, the only size given for this texture,
            // so the size argument goes unused; a 4-bit alpha of 8 widens to 8 × 17 = 136, which
            // is 0x88, the grey the alpha view shows later.
            return new byte[] { 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x1F, 0, 0, 0, 0, 0, 0, 0 };
        }

        /// <summary>
        /// Each array lists a texture's level sizes from the top down: red has an 8 by 8 and a 4 by
        /// 4 level, clear a 4 by 4 and a 2 by 2. 0xF800 is pure red in 5:6:5, and the four Pixels
        /// values come back as blue, green, red and alpha, as the asserted colours show.
        /// </summary>
        private static string FourFormats()
        {
            return TestFiles.TextureFile(
                TestFiles.Tex("red", "HC_IMAGE_FORMAT_COMPRESSED", new[] { 8, 4 }, s => TestFiles.Dxt1(s, 0xF800)),
                TestFiles.Tex("blue", "HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA", new[] { 4 }, Dxt3),
                TestFiles.Tex("green", "HC_IMAGE_FORMAT_COL888", new[] { 2 }, s => TestFiles.Pixels(s, 0, 200, 0, 0)),
                TestFiles.Tex("clear", "HC_IMAGE_FORMAT_COLA8888", new[] { 4, 2 }, s => TestFiles.Pixels(s, 10, 20, 30, 40)));
        }

        [Fact]
        public void TexturesShowTheirImagesAndAlpha()
        {
            DDSLoader ddsl = new DDSLoader(TestFiles.Read(FourFormats()));

            // Textures keep the order they have in the file.
            Assert.Equal(new[] { "red", "blue", "green", "clear" }, Array.ConvertAll(ddsl.Textures, t => t.Name));
            Assert.Equal(2, ddsl.Textures[0].DDSMipMaps.Length);
            // Level 1 of red is its 4 by 4 level, so (3, 3) is its last pixel.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), Drawn(ddsl.GetImage(0, 1, false), 3, 3));
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), Drawn(ddsl.GetImage(1, 0, false), 1, 2));
            Assert.Equal(Color.FromArgb(255, 0, 200, 0), Drawn(ddsl.GetImage(2, 0, false), 1, 1));
            // With the alpha flag false the clear texture draws fully opaque; its stored 10, 20,
            // 30 come back as blue 10, green 20 and red 30.
            Assert.Equal(Color.FromArgb(255, 30, 20, 10), Drawn(ddsl.GetImage(3, 0, false), 0, 3));
            // With the flag true the stored alpha of 40 survives; the pixel is read straight from
            // the bitmap, since drawing over magenta would blend it away.
            Assert.Equal(Color.FromArgb(40, 30, 20, 10), ddsl.GetImage(3, 0, true).Bitmap.GetPixel(0, 3));

            // GetImageAlpha shows a level's alpha as opaque grey: 0x88 from the DXT3 block, and 40
            // from the 2 by 2 level of the clear texture.
            Assert.Equal(Color.FromArgb(255, 0x88, 0x88, 0x88), Drawn(ddsl.GetImageAlpha(ddsl.Textures[1].DDSMipMaps[0]), 2, 2));
            Assert.Equal(Color.FromArgb(255, 40, 40, 40), Drawn(ddsl.GetImageAlpha(ddsl.Textures[3].DDSMipMaps[1]), 1, 0));
            // The DXT1 level reports no alpha.
            Assert.False(ddsl.Textures[0].DDSMipMaps[0].HasAlpha);
        }

        [Fact]
        public void AnUnknownFormatIsRefused()
        {
            // P8 is not one of the loader's formats, so the constructor throws rather than
            // building a texture.
            string path = TestFiles.TextureFile(TestFiles.Tex("odd", "HC_IMAGE_FORMAT_P8", new[] { 4 }, s => new byte[16]));
            FormatException e = Assert.Throws<FormatException>(() => new DDSLoader(TestFiles.Read(path)));
            Assert.Equal("Image format not recognised.", e.Message);
        }

        [Fact]
        public void ExportWritesTheDdsHeaderAndEveryLevel()
        {
            DDSLoader ddsl = new DDSLoader(TestFiles.Read(FourFormats()));
            // Texture 0 is DXT1 with two levels and texture 3 is uncompressed 32-bit, which fill
            // different header fields.
            string dxt1 = TestFiles.Temp(".dds"), argb = TestFiles.Temp(".dds");
            ddsl.ExportImage(dxt1, 0);
            ddsl.ExportImage(argb, 3);

            BinaryReader br = new BinaryReader(new MemoryStream(File.ReadAllBytes(dxt1)));
            Assert.Equal(0x20534444u, br.ReadUInt32());     // "DDS "
            Assert.Equal(124u, br.ReadUInt32());
            Assert.Equal(0x81007u | 0x20000u, br.ReadUInt32()); // caps, height, width, pixel format, linear size, mip count
            Assert.Equal(8u, br.ReadUInt32());
            Assert.Equal(8u, br.ReadUInt32());
            Assert.Equal(32u, br.ReadUInt32());             // linear size of the top level
            br.ReadUInt32();
            Assert.Equal(2u, br.ReadUInt32());              // levels, the first included
            // The pixel format starts at 76 with its own size, so 80 holds its flags; 4 marks a
            // FourCC code, which follows at 84.
            br.BaseStream.Position = 80;
            Assert.Equal(4u, br.ReadUInt32());
            Assert.Equal(0x31545844u, br.ReadUInt32());     // "DXT1"
            // Level data starts right after the 128-byte header.
            br.BaseStream.Position = 128;
            Assert.Equal(TestFiles.Dxt1(8, 0xF800), br.ReadBytes(32));
            // ReadBytes(100) asks for more than is left and returns only the rest, so this passes
            // only if exactly the second level's data remains and the file ends there.
            Assert.Equal(TestFiles.Dxt1(4, 0xF800), br.ReadBytes(100));

            byte[] a = File.ReadAllBytes(argb);
            Assert.Equal(0x100F | 0x20000, BitConverter.ToInt32(a, 8)); // a pitch, not a linear size
            Assert.Equal(16, BitConverter.ToInt32(a, 20));   // pitch of 4 pixels
            // 0x41 sets both the RGB flag and the alpha-pixels flag, and offset 88 holds 32 bits
            // per pixel.
            Assert.Equal(0x41, BitConverter.ToInt32(a, 80));
            Assert.Equal(32, BitConverter.ToInt32(a, 88));
            // Offset 104 is the alpha mask: the top byte of each 32-bit pixel.
            Assert.Equal(unchecked((int)0xFF000000), BitConverter.ToInt32(a, 104));
            // 128 header bytes, then 4 × 4 × 4 = 64 for the top level and 2 × 2 × 4 = 16 for the
            // second.
            Assert.Equal(128 + 64 + 16, a.Length);
        }

        [Fact]
        public void ExportWritesATgaOfTheTopLevel()
        {
            DDSLoader ddsl = new DDSLoader(TestFiles.Read(FourFormats()));
            string dxt1 = TestFiles.Temp(".tga"), dxt3 = TestFiles.Temp(".tga");
            ddsl.ExportImage(dxt1, 0);
            ddsl.ExportImage(dxt3, 1);

            byte[] t = File.ReadAllBytes(dxt1);
            // The 18-byte header has image type 2 (uncompressed true colour), width and height 8
            // as little-endian 16-bit values at 12 and 14, and 32 bits per pixel. Its descriptor
            // 0x20 stores rows top first with no alpha bits.
            Assert.Equal(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 8, 0, 8, 0, 32, 0x20 }, t.Take(18).ToArray());
            // Only the top level goes into a TGA; the second mip level is left out.
            Assert.Equal(18 + 8 * 8 * 4, t.Length);
            // Pixels are in blue, green, red, alpha order, and the DXT1 texture comes out opaque.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, t.Skip(18 + 63 * 4).ToArray()); // last pixel, red

            byte[] a = File.ReadAllBytes(dxt3);
            // For DXT3 the descriptor adds 8 alpha bits to the top-first flag, giving 0x28.
            Assert.Equal(new byte[] { 4, 0, 4, 0, 32, 0x28 }, a.Skip(12).Take(6).ToArray());
            // Pixel 5 is (1, 1) in the 4-pixel-wide image.
            Assert.Equal(new byte[] { 255, 0, 0, 0x88 }, a.Skip(18 + 5 * 4).Take(4).ToArray()); // blue, alpha kept
            Assert.Equal(18 + 4 * 4 * 4, a.Length);
        }

        [Fact]
        public void ImportReplacesTheLevelsInTheData()
        {
            SerzData sd = TestFiles.Read(FourFormats());
            DDSLoader ddsl = new DDSLoader(sd);
            byte[] file = null;
            // Each data byte becomes the low byte of its own offset, so a level copied from the
            // wrong offset cannot match.
            string dds = Exported(ddsl, 3, f => { for (int i = 128; i < f.Length; i++) f[i] = (byte)i; file = f; });

            ddsl.ImportImage(dds, 3);

            byte[] level2 = new byte[16];
            // The clear texture's second level follows the 128-byte header and the 64-byte top
            // level, and holds 2 × 2 × 4 = 16 bytes.
            Array.Copy(file, 128 + 64, level2, 0, 16);
            Assert.Equal(level2, ddsl.Textures[3].DDSMipMaps[1].DDSData);
            // The import must also reach the SerzData tree, not only the loader's copy, since the
            // tree is what a save writes.
            SerzStreamContainerElement[] levels = sd.GetContainer("cHcTextureGroup\\Texture").GetChildContainers("cHcTexture")[3]
                .GetChildContainers("Data\\cHcTextureData\\Mip\\cHcImageDx");
            Assert.Equal(level2, levels[1].GetDataBlob());
        }

        /// <summary>
        /// Each case writes one 32-bit value at a header offset of an exported DXT1 file. The
        /// values are a wrong magic, the flags without the mip count bit, a height or width of 16,
        /// a mip count of 1 where 2 are needed, a pixel format size of 31, or another FourCC.
        /// </summary>
        [Theory]
        [InlineData(0, 0x12345678, "This file does not appear to be a DDS file")]
        [InlineData(8, 0x81007, "You must import a DDS with MipMaps to replace data")]
        [InlineData(12, 16, "This file does not appear to be the right height")]
        [InlineData(16, 16, "This file does not appear to be the right width")]
        [InlineData(28, 1, "This file does not appear to have enough MipMaps to replace the data")]
        [InlineData(76, 31, "Error reading header at offset: 80")]
        [InlineData(84, 0x33545844, "This file does not appear to be the correct format. File must be saved with DXT1 compression")]
        public void ImportRefusesAFileThatDoesNotMatch(int offset, int value, string message)
        {
            DDSLoader ddsl = new DDSLoader(TestFiles.Read(FourFormats()));
            string dds = Exported(ddsl, 0, f => BitConverter.GetBytes(value).CopyTo(f, offset));

            // ThrowsAny, as only the message is fixed here, not the exception type.
            Exception e = Assert.ThrowsAny<Exception>(() => ddsl.ImportImage(dds, 0));
            Assert.Equal(message, e.Message);
            // A refused file must leave the top level's data as it was.
            Assert.Equal(TestFiles.Dxt1(8, 0xF800), ddsl.Textures[0].DDSMipMaps[0].DDSData);
        }

        [Fact]
        public void RenameAndImportSurviveSaveAndReopen()
        {
            SerzData sd = TestFiles.Read(FourFormats());
            DDSLoader ddsl = new DDSLoader(sd);
            // Bytes 128 and 129 hold the first block's first colour; 0x1F, 0 is 0x001F
            // little-endian, pure blue in 5:6:5, so pixel (0, 0) should turn blue.
            string dds = Exported(ddsl, 0, f => { f[128] = 0x1F; f[129] = 0; });
            ddsl.ImportImage(dds, 0);
            // as DDSToolControl renames: the second texture takes the first one's name
            sd.GetContainer("cHcTextureGroup\\Texture").GetChildContainers("cHcTexture")[1].SetDataElement("Name", "red");
            // Two textures now share the name red, and the reopened file must keep both.
            sd.GetContainer("cHcTextureGroup\\Texture").GetChildContainers("cHcTexture")[2].SetDataElement("Name", "lime");
            string saved = TestFiles.Temp(".TgPcDx");
            sd.SaveFile(saved);

            // A fresh read of the saved file shows the import and the renames were both written
            // back.
            DDSLoader again = new DDSLoader(TestFiles.Read(saved));
            Assert.Equal(new[] { "red", "red", "lime", "clear" }, Array.ConvertAll(again.Textures, t => t.Name));
            Assert.Equal(0x1F, again.Textures[0].DDSMipMaps[0].DDSData[0]);
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), again.GetImage(0, 0, false).Bitmap.GetPixel(0, 0));
        }
    }
}
