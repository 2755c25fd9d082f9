using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace SerzTools
{
    /// <summary>
    /// Encapsulates a Bitmap created from a byte array.
    /// </summary>
    public sealed class ByteBitmap
    {
        #region Private Variables
        /// <summary>
        /// Keeps the data array pinned for the lifetime of the Bitmap, because the Bitmap reads
        /// pixels straight from the array's address.
        /// </summary>
        private GCHandle handle;
        private Bitmap bitmap;
        private byte[] data;
        #endregion Private Variables

        #region Methods 
        #region Constructor/Destructor
        public 
            ByteBitmap(byte [] data, int width, int height, PixelFormat pf, bool alpha) 
        {  

            // An ARGB array shown with its alpha is not copied, so changes to it show up in the
            // Bitmap.
            this.data = data;


            // Dont want to create Formay32bbpArgb bitmap as transparent if alpha unchecked
            if(pf == PixelFormat.Format32bppArgb && !alpha)
                pf = PixelFormat.Format32bppRgb;

            if (data == null)
                throw new ArgumentNullException("data");
            if (width < 0 || height < 0)
                throw new ArgumentOutOfRangeException(width < 0 ? "width" : "height");

            // Only 24-bit uses 3 bytes per pixel; both 32-bit formats use 4.
            int bytesPerPixel = pf == PixelFormat.Format24bppRgb ? 3 : 4;
            // Example: 64x64 at 4 bytes needs 16384 bytes; the long cast stops the product
            // overflowing before the compare.
            if ((long)width * bytesPerPixel * height > data.Length)
                throw new ArgumentException("Image data is smaller than the image dimensions require.", "data");

            // libgdiplus (Mono) draws nothing from a 24-bit bitmap and applies the fourth byte of a
            // 32-bit RGB one as alpha, so both are copied to opaque 32-bit ARGB pixels first.
            if (pf == PixelFormat.Format24bppRgb || pf == PixelFormat.Format32bppRgb)
            {
                this.data = new byte[width * height * 4];
                for (int p = 0; p < width * height; p++)
                {
                    this.data[p * 4] = data[p * bytesPerPixel];
                    this.data[p * 4 + 1] = data[p * bytesPerPixel + 1];
                    this.data[p * 4 + 2] = data[p * bytesPerPixel + 2];
                    this.data[p * 4 + 3] = 255;
                }
                data = this.data;
                pf = PixelFormat.Format32bppArgb;
            }

            // Pinning must happen before taking the address, or the collector could move the array
            // under the Bitmap.
            handle = GCHandle.Alloc(data, GCHandleType.Pinned); 
            IntPtr dataPointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0); 

            // Stride is width times bytes per pixel with no row padding, so the buffer must be
            // tightly packed.
            if(pf == PixelFormat.Format32bppArgb || pf == PixelFormat.Format32bppRgb)
                bitmap = new Bitmap(width, height, width*4, 
                    pf, dataPointer); 

            
            if(pf == PixelFormat.Format24bppRgb)
                bitmap = new Bitmap(width, height, width*3, 
                    pf, dataPointer);
        } 

        public void Dispose()
        {

            DisposeBitmap();
        }



        /// <summary>
        /// The handle is freed before the Bitmap is disposed, so the Bitmap must not be drawn in
        /// between.
        /// </summary>
        private void DisposeBitmap() { 
        
            handle.Free();
            bitmap.Dispose(); 
            bitmap = null;
            data = null;
        } 
        #endregion Constructor/Destructor

        #region Properities
        public Bitmap Bitmap   
        {
            get {return this.bitmap; } 
        }

        #endregion Properities
        #endregion Methods 


    }

}
