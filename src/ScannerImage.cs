/*
 * Holds an 8-bit grayscale image read from a BinaryReader. The header gives exposure time, two
 * reserved words, width and height, followed by width times height pixel bytes in row order.
 * GetBitmap copies the rows into an unmanaged, four-byte-aligned buffer and wraps it in an indexed
 * bitmap with a shared 256-level gray palette. It returns a separate copy of that bitmap so the
 * buffer can be freed. GetPixel reads a single byte after bounds checks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace CyreTo.JCamNet
{
    public class ScannerImage
    {
        /// <summary>
        /// Built on first use and then shared by all instances.
        /// </summary>
        private static ColorPalette _palette;

        private int exposureTime;
        private int reserved1;
        private int reserved2;
        private int width;
        private int height;
        private byte[] image;

        private static ColorPalette Palette
        {
            get 
            {
                if (_palette == null)
                {
                    // Bitmap.Palette returns a copy, so its entries are set to gray levels 0..255
                    // and that copy is kept for later assignment.
                    Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
                    _palette = bmp.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        _palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                }
                    return _palette; 
            }
        }

        internal ScannerImage(BinaryReader reader)
        {
            // The raw exposure value is scaled by 100, so 5 becomes 500.
            this.exposureTime = reader.ReadInt32() * 100;
            this.reserved1 = reader.ReadInt32();
            this.reserved2 = reader.ReadInt32();
            this.width = reader.ReadInt32();
            this.height = reader.ReadInt32();

            // The product is checked in 64-bit arithmetic before allocating, so 70000 by 70000 is
            // rejected rather than overflowing. A zero width or height gives an empty image.
            if (this.width < 0 || this.height < 0 || (long)this.width * this.height > int.MaxValue)
            {
                throw new InvalidDataException("Invalid image size received");
            }

            this.image = new byte[this.width * this.height];
            int offset = 0;
            // Read may return fewer bytes than requested, so the loop continues until the buffer
            // is full. A return of zero means the stream ended early.
            while (offset < this.image.Length)
            {
                int read = reader.Read(this.image, offset, this.image.Length - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
        }

        public int ExposureTime { get { return this.exposureTime; } }
        public int Width { get { return this.width; } }
        public int Height { get { return this.height; } }

        public Bitmap GetBitmap()
        {
            // Bitmap rows must start on four-byte boundaries, so each row is copied to a padded stride.
            int stride = (width + 3) & ~3;
            IntPtr pDest = Marshal.AllocHGlobal(stride * height);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    // Row y comes from source offset y*width and goes to y*stride. With width 10
                    // the stride is 12, so row 1 is copied from source offset 10 to destination
                    // offset 12.
                    Marshal.Copy(this.image, y * width, pDest + (y * stride), width);
                }
                using (Bitmap raw = new Bitmap( width, height, stride, PixelFormat.Format8bppIndexed, pDest )
                    {Palette = Palette})
                {
                    // The new Bitmap copies the pixels into its own memory, so it stays valid
                    // after raw is disposed and the finally block frees pDest.
                    return new Bitmap(raw);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pDest);
            }
        }

        public byte GetPixel(int x, int y)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height || image == null)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Pixels are stored row by row, so with width 10 the pixel (3, 2) is at index 23.
            return image[(y * Width) + x];
        }
    }
}
