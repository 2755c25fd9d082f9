/*
 * Holds one level of a texture: its stored bytes, size, swizzle flag, a back-reference to its
 * Texture and a format read by name from the tree. SetFormat accepts just the four DDSFormat
 * names, and HasAlpha and Compression are both derived from that one format, so changing Format
 * changes them too.
 */
using System;

namespace SerzTools
{
    public class DDSMipMap
    {
        #region Properities

        public Texture ParentTexture
        {
            get { return parentTexture; }
            set { parentTexture = value; }
        }
        public DDSFormat Format
        {
            get { return format; }
            set { format = value; }
        }
        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        public ushort Width
        {
            get { return width; }
            set { width = value; }
        }
        public ushort Height
        {
            get { return height; }
            set { height = value; }
        }
        /// <summary>
        /// Compressed for the DXT formats, four bytes per pixel otherwise; DDSLoader replaces the
        /// whole array on import and sets it to null on Dispose.
        /// </summary>
        public byte[] DDSData
        {
            get { return ddsData; }
            set { ddsData = value; }
        }
        public bool IsSwizzled
        {
            get { return isSwizzled; }
            set { isSwizzled = value; }
        }
        /// <summary>
        /// True for DXT3 and COLA8888; DXT1 data counts as having no alpha here even though it is
        /// decompressed as RGBA.
        /// </summary>
        public bool HasAlpha
        {
            get
            {
                switch (format)
                {
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion

        #region Private Variables
        private Texture parentTexture;
        private DDSFormat format;
        private int iD;
        private ushort width;
        private ushort height;
        private byte[] ddsData;
        private bool isSwizzled;
        #endregion

        #region Internal Methods
        /// <summary>
        /// The name must match exactly, case included; anything else throws FormatException and
        /// leaves format unchanged.
        /// </summary>
        internal void SetFormat(string p)
        {
            switch (p)
            {
                case "HC_IMAGE_FORMAT_COMPRESSED":
                    format = DDSFormat.HC_IMAGE_FORMAT_COMPRESSED;
                    break;
                case "HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA":
                    format = DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA;
                    break;
                case "HC_IMAGE_FORMAT_COL888":
                    format = DDSFormat.HC_IMAGE_FORMAT_COL888;
                    break;
                case "HC_IMAGE_FORMAT_COLA8888":
                    format = DDSFormat.HC_IMAGE_FORMAT_COLA8888;
                    break;
                default:
                    throw new FormatException(PluginMain.RetreiveLangageItem(92, "Image format not recognised."));
            }
        }

        /// <summary>
        /// Both uncompressed formats map to RGBA8, which WriteDDS uses to choose between a pitch
        /// and a linear size and whether to write bit masks.
        /// </summary>
        public SquishNET.DDSCompressFormat Compression
        {
            get
            {
                switch (format)
                {
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                        return SquishNET.DDSCompressFormat.DXT1_RGBA;
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                        return SquishNET.DDSCompressFormat.DXT3_RGBA;
                    default:
                        return SquishNET.DDSCompressFormat.RGBA8;
                }
            }
        }
        #endregion
    }
}
