/*
 * Reads bitmap pixels from one bulk copy: LockBits must run before GetPixel, which indexes the
 * copied bytes, and UnlockBits then releases the source.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ELDEREX
{
    /// <summary>
    /// Fast pixel reading: LockBits copies the bitmap once as 32 bpp ARGB, GetPixel then reads the
    /// copy.
    /// </summary>
    public class LockBitmap
    {
        private readonly Bitmap source;
        private BitmapData bitmapData;
        private byte[] pixels;

        public LockBitmap(Bitmap arg_source)
        {
            source = arg_source;
        }

        public void LockBits()
        {
            bitmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            pixels = new byte[Math.Abs(bitmapData.Stride) * source.Height];
            Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
        }

        public Color GetPixel(int x, int y)
        {
            // Stride can be negative for bottom-up bitmaps, hence Abs; each pixel takes 4 bytes,
            // so x = 2, y = 1 with stride 40 gives byte 48.
            int i = y * Math.Abs(bitmapData.Stride) + x * 4;
            // Format32bppArgb keeps each pixel's bytes as blue, green, red, alpha.
            return Color.FromArgb(pixels[i + 3], pixels[i + 2], pixels[i + 1], pixels[i]);
        }

        public void UnlockBits()
        {
            source.UnlockBits(bitmapData);
        }
    }
}
