/*
 * Loads a texture group from a SerzData tree into Texture objects, each with its DDSMipMap levels,
 * and turns those levels into ByteBitmaps for display, into DDS or TGA files, or replaces them
 * from a DDS file. The constructor builds the whole model at once and keeps the SerzData so
 * ImportDDS can write new blobs back into the same cHcImageDx containers, matched by texture and
 * level index. Display and TGA output go through CreateBitmapStream, which decompresses DXT1 and
 * DXT3 with SquishNET or passes raw 32-bit data through. After Dispose the mipmap bytes are
 * dropped, and Textures and the image methods taking a DDSMipMap throw ObjectDisposedException.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace SerzTools
{
    public class DDSLoader
    {
        #region Private Variables
        /// <summary>
        /// One entry per cHcTexture child, in tree order; the integer indexes taken by GetImage,
        /// ImportImage and ExportImage refer to this order.
        /// </summary>
        private Texture [] textures;
        private bool isDisposed;
        /// <summary>
        /// Kept so ImportDDS can find the cHcImageDx containers again and store replaced data in
        /// the tree.
        /// </summary>
        private SerzStream.SerzData sd;
        #endregion

        #region Properities
        public Texture [] Textures
        {
            get 
            {
                if(isDisposed)
                    throw new ObjectDisposedException(this.ToString());

                return textures; 
            }
        }
        #endregion

        #region Construction
        public DDSLoader(SerzStream.SerzData stream)
        {
            sd = stream;
            SerzStream.SerzStreamContainerElement element;

            // Throws if the group or path is missing in a way the SerzStream calls report; every
            // later cast also throws InvalidCastException if a stored element has a different type
            // than expected, since Texture sizes are read as uint while level sizes are read as
            // ushort.
            SerzStream.SerzStreamContainerElement[] textureInfo = stream.GetContainer("cHcTextureGroup")
                .GetChildContainers("Texture\\cHcTexture");

            textures = new Texture[textureInfo.Length];


            for (int i = 0; i < textureInfo.Length; i++)
            {
                element = textureInfo[i];
                if (element == null) throw new Exception("something went wrong...");
                textures[i] = new Texture((uint)element.GetDataElement("Width"),
                    (uint)element.GetDataElement("Height"), (string)element.GetDataElement("Name"));

                // The element variable is reused: from here it refers to the Mip container, then
                // to each level.
                element = element.GetChildContainer("Data\\cHcTextureData\\Mip");
                if (element == null) throw new Exception("something went wrong...");
                SerzStream.SerzStreamContainerElement[] texData = element.GetChildContainers("cHcImageDx");
                textures[i].DDSMipMaps = new DDSMipMap[texData.Length];
                for (int j = 0; j < texData.Length; j++)
                {
                    element = texData[j];
                    DDSMipMap dmm = new DDSMipMap();
                    // SetFormat throws FormatException for an unknown format name, which aborts
                    // construction of the whole loader.
                    dmm.SetFormat((string)element.GetDataElement("Format"));
                    dmm.IsSwizzled = (bool)element.GetDataElement("IsSwizzled");
                    dmm.Width = (ushort)element.GetDataElement("Width");
                    dmm.Height = (ushort)element.GetDataElement("Height");
                    dmm.ParentTexture = textures[i];
                    // The blob as stored, still compressed for the DXT formats; its length later
                    // fixes how many bytes ImportDDS reads for this level.
                    dmm.DDSData = element.GetDataBlob();
                    
                    textures[i].DDSMipMaps[j] = dmm;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the alpha as a grey scale image of the DDS Image
        /// </summary>
        /// <param name="mipMap"></param>
        /// <returns></returns>
        public ByteBitmap GetImageAlpha(DDSMipMap mipMap)
        {
            if (isDisposed)
                throw new ObjectDisposedException(this.ToString());


            // For a level without alpha this stream is null, so the ByteBitmap constructor throws
            // ArgumentNullException.
            byte[] stream = CreateAlphaBitmapStream(mipMap);
            // Each output pixel is three equal bytes, so the 24-bit bitmap shows alpha as grey,
            // with opaque pixels white.
            ByteBitmap bb = new ByteBitmap(stream, mipMap.Width, mipMap.Height, PixelFormat.Format24bppRgb, false);

            return bb;
        }

        /// <summary>
        /// Gets the DDS Image form the mipmap of the texture.
        /// </summary>
        /// <param name="mipMap">Mipmap associted with a image in a texture</param>
        /// <param name="alpha">Decides to view the actual alpha of the image or paint it in all fully opaque. Only applies to Format32bppARGB images.</param>
        /// <returns></returns>
        public ByteBitmap GetImage(DDSMipMap mipMap, bool alpha)
        {
            if (isDisposed)
                throw new ObjectDisposedException(this.ToString());


            byte[] stream = CreateBitmapStream(mipMap);
            ByteBitmap bb;
            // Only the two formats with alpha are shown as ARGB, and then only when alpha is true;
            // other formats go through ByteBitmap's copy to opaque pixels.
            if (mipMap.Format == DDSFormat.HC_IMAGE_FORMAT_COLA8888
                || mipMap.Format == DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA)
                bb = new ByteBitmap(stream, mipMap.Width, mipMap.Height, PixelFormat.Format32bppArgb, alpha);
            else
                bb = new ByteBitmap(stream, mipMap.Width, mipMap.Height, PixelFormat.Format32bppRgb, false);

            return bb;
        }

        public ByteBitmap GetImage(int imageIndex, int mipMapIndex, bool alpha)
        {
            // Indexes are not checked here, so out-of-range values throw IndexOutOfRangeException,
            // and after Dispose textures is null.
            return GetImage(textures[imageIndex].DDSMipMaps[mipMapIndex], alpha);
        }

        /// <summary>
        /// Creates the bitmap stream based of what the Format is set to in the DDSMipMap class.
        /// </summary>
        /// <param name="mipMap">MipMap associted with a specific image.</param>
        /// <returns></returns>
        private byte[] CreateBitmapStream(DDSMipMap mipMap)
        {
            if (isDisposed)
                throw new ObjectDisposedException(this.ToString());


          
            byte[] ddsData = mipMap.DDSData;
                // Every returned array holds four bytes per pixel, which is what ByteBitmap and
                // WriteTGA both expect.
                switch (mipMap.Format)
                {
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                        return SquishNET.DDSCompression.DecompressDDS(SquishNET.DDSCompressFormat.DXT1_RGBA,
                            ddsData, mipMap.Width, mipMap.Height);
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                        return SquishNET.DDSCompression.DecompressDDS(SquishNET.DDSCompressFormat.DXT3_RGBA,
                            ddsData, mipMap.Width, mipMap.Height);
                    case DDSFormat.HC_IMAGE_FORMAT_COL888:
                    case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                        // Returns the stored array itself, not a copy, so an ARGB ByteBitmap shown
                        // with alpha pins and draws the mipmap's own bytes.
                        return mipMap.DDSData;
                    default:
                        
                        // Only reached for a format outside the four named values, such as an
                        // unset 0.
                        return null;
                }
           
        }



        /// <summary>
        /// Gets a greyscale byte array to represent and image of alpha
        /// </summary>
        /// <param name="mipMap"></param>
        /// <returns></returns>
        private byte[] CreateAlphaBitmapStream(DDSMipMap mipMap)
        {
            // This check runs before the disposed check, so a level without alpha gives null even
            // after Dispose.
            if (!mipMap.HasAlpha)
                return null;

            if (isDisposed)
                throw new ObjectDisposedException(this.ToString());

            byte[] ddsData = mipMap.DDSData;

            switch (mipMap.Format)
            {
                    // DXT3 has an explicit alpha
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    ddsData = SquishNET.DDSCompression.DecompressDDS(SquishNET.DDSCompressFormat.DXT3_RGBA,
                            ddsData, mipMap.Width, mipMap.Height);
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                    ddsData = mipMap.DDSData;
                    break;
                    
            }

            // ddsData holds an ARGB, in reverse.
            // Extract from the data. The data is a byte. If we make a 24bit image from this it produces a greyscale
            // Do it manually as there is no 8bit pixel format in .net to copy the data in to.

            byte [] newddsData = new byte[ddsData.Length / 4 * 3];

            // Reads four bytes per pixel and writes three; for a 2x1 image, 8 input bytes give 6
            // output bytes.
            int ddsPtr = 0;
            for (int i = 0; i < newddsData.Length; i+=3)
            {
                // Offset 3 of each pixel is its alpha byte; input bytes 10 20 30 80 become 80 80
                // 80.
                newddsData[i] = ddsData[ddsPtr + 3];
                newddsData[i + 1] = ddsData[ddsPtr + 3];
                newddsData[i + 2] = ddsData[ddsPtr + 3];
                ddsPtr += 4;
            }

            // use 24 bitppRbg mask to create greyscale image.
            return newddsData;
        }

        /// <summary>
        /// Writes the top level as an uncompressed 32-bit true-colour TGA of the bytes the viewer draws.
        /// </summary>
        private void WriteTGA(BinaryWriter bw, int imageIndex)
        {
            // Only the top level is written; smaller levels are not part of a TGA.
            DDSMipMap mipMap = textures[imageIndex].DDSMipMaps[0];

            // The header totals 18 bytes, with no image ID and no colour map.
            bw.Write((byte)0);  // ID length
            bw.Write((byte)0);  // Colour map type
            bw.Write((byte)2);  // Uncompressed true-colour
            bw.Write(new byte[5]);  // Colour map spec
            bw.Write((ushort)0);    // X origin
            bw.Write((ushort)0);    // Y origin
            // Width and Height are ushort, so each writes the two-byte field the header needs.
            bw.Write(mipMap.Width);
            bw.Write(mipMap.Height);
            bw.Write((byte)32); // Bits per pixel
            // Top-left origin, with 8 alpha bits only where the format has alpha.
            bw.Write((byte)(mipMap.HasAlpha ? 0x28 : 0x20));

            // The stream is already B, G, R, A for each pixel.
            bw.Write(CreateBitmapStream(mipMap));
        }

        /// <summary>
        /// Replaces every level of one texture from a DDS file whose header must match this
        /// texture's size, level count and format; the pixel bytes are taken as they are, without
        /// decompression, so each level must be stored in exactly the texture's own layout.
        /// </summary>
        private bool ImportDDS(BinaryReader br, int imageIndex)
        {
            DDSMipMap[] mipMaps = textures[imageIndex].DDSMipMaps;


            uint headerCheck = br.ReadUInt32();
            if (headerCheck != 542327876)    // "DDS "
                throw new Exception(PluginMain.RetreiveLangageItem(81,
                    "This file does not appear to be a DDS file"));

            br.ReadUInt32(); // Size
            uint dwFlags = br.ReadUInt32();
            // A texture with a single level accepts a file with or without the mipmap-count flag.
            if(mipMaps.Length > 1 && (dwFlags & 131072) == 0) // DDSD_MIPMAPCOUNT
                throw new Exception(PluginMain.RetreiveLangageItem(82,
                    "You must import a DDS with MipMaps to replace data"));

            // Height comes before width in the header; both are compared with the top level only.
            if (mipMaps[0].Height != br.ReadInt32())
                throw new Exception(PluginMain.RetreiveLangageItem(83,
                    "This file does not appear to be the right height"));
            if (mipMaps[0].Width != br.ReadInt32())
                throw new Exception(PluginMain.RetreiveLangageItem(84,
                    "This file does not appear to be the right width"));

            br.ReadUInt32(); // pitch
            br.BaseStream.Seek(4, SeekOrigin.Current); // depth
            // The stored count includes the top level; a file without mipmaps may store 0 for its
            // one level.
            uint mipMapCount = Math.Max(br.ReadUInt32(), 1);

            // optimally should be equal, but greater allows the dds to have more mipmaps than we use.
            if (mipMapCount < mipMaps.Length)
                throw new Exception(PluginMain.RetreiveLangageItem(85,
                    "This file does not appear to have enough MipMaps to replace the data"));

            // After skipping the reserved area the stream is at offset 76, where the pixel-format
            // block starts.
            br.BaseStream.Seek(44, SeekOrigin.Current); // 44 empty bytes

            headerCheck = br.ReadUInt32();
            if(headerCheck != 32) // DDPIXELFORMAT size
                throw new Exception(string.Format(PluginMain.RetreiveLangageItem(86,
                    "Error reading header at offset: {0}"), br.BaseStream.Position.ToString()));
                
            // Read at offset 80; each case below then leaves the stream at offset 92.
            uint ddpfFlags = br.ReadUInt32(); // A DDPIXELFORMAT structure that describes the formatting of each texel in the surface.

            // The top level's format is taken as the format of every level.
            switch (mipMaps[0].Format)
            {
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                    if ((ddpfFlags & 4) == 0)
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(88, "with DXT1 compression"));
                    headerCheck = br.ReadUInt32();
                    if (headerCheck != 827611204) // "DXT1"
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(88, "with DXT1 compression"));
                    br.BaseStream.Seek(4, SeekOrigin.Current); // blank
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    if ((ddpfFlags & 4) == 0)
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(89, "with DXT3 (Explicit Alpha)"));
                    headerCheck = br.ReadUInt32();
                    // The same value WriteDDS writes as DXT3.
                    if (headerCheck != 861165636) 
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(89, "with DXT3 (Explicit Alpha)"));
                    br.BaseStream.Seek(4, SeekOrigin.Current); // blank
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COL888:
                    if ((ddpfFlags & 64) == 0) 
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(90, "32bit RGB uncompressed"));

                    br.BaseStream.Seek(4, SeekOrigin.Current); // Compressed type
                    headerCheck = br.ReadUInt32();
                    if (headerCheck != 32) // 32 bit
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(90, "32bit RGB uncompressed"));
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                    // The test passes when any bit of the mask is set.
                    if ((ddpfFlags & 65) == 0)
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(91, "32bit ARGB uncompressed"));

                    br.BaseStream.Seek(4, SeekOrigin.Current); // Compressed type
                    headerCheck = br.ReadUInt32();
                    if (headerCheck != 32) // 32 bit
                        throw new Exception(PluginMain.RetreiveLangageItem(87, "This file does not appear to be the correct format. File must be saved ")
                            + PluginMain.RetreiveLangageItem(91, "32bit ARGB uncompressed"));
                    break;
            }

            // Skips the four bit masks, moving from offset 92 to 108.
            br.BaseStream.Seek(16, SeekOrigin.Current);

            headerCheck = br.ReadUInt32();    // caps

            // After the caps field the stream is at 128, where the first level's data begins.
            br.BaseStream.Seek(16, SeekOrigin.Current);


            SerzStream.SerzStreamContainerElement element;
            
            // Uses the same path and index as the constructor, so texData[i] is the container that
            // mipMaps[i] was read from.
            element = sd.GetContainer("cHcTextureGroup").GetChildContainers(
                "Texture\\cHcTexture")[imageIndex];
            if (element == null) throw new Exception("something went wrong...");
            element = element.GetChildContainer("Data\\cHcTextureData\\Mip");
            if (element == null) throw new Exception("something went wrong...");
            SerzStream.SerzStreamContainerElement[] texData = element.GetChildContainers("cHcImageDx");

            for (int i = 0; i < mipMaps.Length; i++)
            {
                // Each level reads exactly its current byte count, so a 256x256 DXT1 top level
                // takes 32768 bytes; extra levels in the file are ignored, and a short read throws
                // after earlier levels have already been replaced in both the model and the tree.
                byte[] mipData = br.ReadBytes(mipMaps[i].DDSData.Length);
                if (mipData.Length != mipMaps[i].DDSData.Length)
                    throw new EndOfStreamException();
                mipMaps[i].DDSData = mipData;
                element = texData[i];
                element.SetDataBlob(mipMaps[i].DDSData);
            }
            


            // Always true; every failure is reported by an exception.
            return true;
        }

        /// <summary>
        /// Writes one texture as a 128-byte DDS header followed by every level's stored bytes, laid
        /// out at the offsets ImportDDS reads, so an exported file can be imported back.
        /// </summary>
        private void WriteDDS(BinaryWriter bw, int index)
        {
            DDSMipMap [] mipMaps = textures[index].DDSMipMaps;

            bw.Write( new byte[] {0x44, 0x44, 0x53, 0x20}); // "DDS "
            bw.Write((uint)124);    // Size

            // Set only when there is more than one level, matching the check ImportDDS makes.
            int mipMapCountFlag = mipMaps.Length > 1 ? 131072 : 0;

            // write flags: uncompressed textures give a pitch, compressed ones a linear size
            bw.Write(mipMaps[0].Compression == SquishNET.DDSCompressFormat.RGBA8 
                ? 4111 | mipMapCountFlag : 528391 | mipMapCountFlag);

            // Height before width, the order ImportDDS compares them in.
            bw.Write((uint)mipMaps[0].Height);
            bw.Write((uint)mipMaps[0].Width);

            // write linear size
            switch (mipMaps[0].Format)
            {
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    // Compressed formats give the byte size of the top level; uncompressed ones
                    // give a row pitch of four bytes per pixel, 1024 for a width of 256.
                    bw.Write((uint)mipMaps[0].DDSData.Length);
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COL888:
                    bw.Write((uint)(mipMaps[0].Width * 4));
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                    bw.Write((uint)(mipMaps[0].Width * 4));
                    break;
            }

            // The four bytes ImportDDS skips as depth, bringing the offset to 28.
            bw.Write((uint)0); //depth
            // The count written includes the top level, as ImportDDS reads it.
            bw.Write((uint)mipMaps.Length); // Num Mip maps, counting the first
            // Reserved bytes, bringing the offset to 76.
            bw.Write(new byte[44]);

            bw.Write((uint)32); // DDPIXELFORMAT Header size
            // DDPIXELFORMAT
            switch (mipMaps[0].Format)
            {
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                    bw.Write((uint)4);  // Flags
                    bw.Write(827611204);    // DXT1
                    bw.Write((uint)0);  // Blank
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    // ImportDDS tests only the bit with value 4, which both 4 and 5 have.
                    bw.Write((uint)5);  // Flags
                    bw.Write(861165636);    // DXT3                    
                    bw.Write((uint)0);  // Blank
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COL888:
                    // Both uncompressed formats get the same flags and masks, and 0x41 has the bit
                    // ImportDDS tests for either of them.
                    bw.Write((uint)0x41);  // Flags
                    bw.Write((uint)0); // blank
                    bw.Write((uint)32); // Bits Per Pixel
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                    bw.Write((uint)0x41);  // Flags
                    bw.Write((uint)0); // blank
                    bw.Write((uint)32); // Bits Per Pixel
                    break;
            }

            // R-G-B-Alpha bit masks            
            if (mipMaps[0].Compression == SquishNET.DDSCompressFormat.RGBA8)
            {
                // Masks are written only for the uncompressed formats; compressed ones write
                // zeros, keeping the header 128 bytes either way.
                bw.Write((uint)0x00FF0000);
                bw.Write((uint)0x0000FF00);
                bw.Write((uint)0x000000FF);
                bw.Write((uint)0xFF000000);
             }
            else
            {
                bw.Write((uint)0);
                bw.Write((uint)0);
                bw.Write((uint)0);
                bw.Write((uint)0);
            }

            bw.Write((uint)0x1000);  // caps
            bw.Write(new byte [16]);    // reserved2
            
            // Levels follow each other with no padding, largest first, in the order the model
            // holds them.
            for (int i = 0; i < mipMaps.Length; i++)
            {
                bw.Write(mipMaps[i].DDSData);
            }

            

        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// A second call throws ObjectDisposedException instead of doing nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                throw new ObjectDisposedException(this.ToString());
             

            for (int i = 0; i < textures.Length; i++)
            {
                for (int j = 0; j < textures[i].DDSMipMaps.Length; j++)
                {
                    // Only the byte arrays are dropped; Texture and DDSMipMap objects still held
                    // by callers remain, with null data.
                    textures[i].DDSMipMaps[j].DDSData = null;
                }
            }

            textures = null;
            isDisposed = true;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Only the .dds extension is handled, compared in lower case so ".DDS" also works; any
        /// other extension opens and closes the file and changes nothing, and a missing file throws
        /// from the FileStream constructor.
        /// </summary>
        public void ImportImage(string path, int texIndex)
        {
            BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            try
            {
                string ext = Path.GetExtension(path).ToLower();

                switch (ext)
                {
                    case ".dds":
                        ImportDDS(br, texIndex);
                        break;
                }
            }
            finally
            {
                // Closes the file even when ImportDDS throws part way through.
                br.Close();
            }
        }

        public void ExportImage(string path, int index)
        {
            // The file is created or truncated before the extension is checked, so other
            // extensions leave an empty file. The writer is closed even when writing throws.
            BinaryWriter bw = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
            try
            {
                string ext = Path.GetExtension(path).ToLower();

                switch (ext)
                {
                    case ".dds":
                        WriteDDS(bw, index);
                        break;
                    case ".tga":
                        WriteTGA(bw, index);
                        break;
                }
            }
            finally
            {
                bw.Close();
            }
        }
        #endregion
    }
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no case, which makes HasAlpha false
    /// and Compression RGBA8.
    /// </summary>
    public enum DDSFormat
    {
        HC_IMAGE_FORMAT_COMPRESSED = 1,
        HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA,
        HC_IMAGE_FORMAT_COL888,
        HC_IMAGE_FORMAT_COLA8888
    }
}
