using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Canvas2D
{
    /// <summary>
    /// A bitmap locked as 32-bit ARGB for direct pixel access. Each pixel is four bytes in the
    /// order B, G, R, A. Disposing unlocks the bitmap.
    /// </summary>
    internal sealed unsafe class RawBitmap : IDisposable
    {
        private readonly Bitmap _bitmap;
        private readonly BitmapData _data;

        private RawBitmap(Bitmap bitmap)
        {
            _bitmap = bitmap;
            _data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        }

        internal static RawBitmap FromImage(Bitmap bitmap) => new RawBitmap(bitmap);

        internal int Width => _data.Width;

        internal int Height => _data.Height;

        /// <summary>
        /// The first byte of the top row.
        /// </summary>
        internal byte* Pixels => (byte*)_data.Scan0;

        /// <summary>
        /// The padding that follows each row of Width * 4 bytes, so a loop that has walked a row
        /// adds it to reach the next one.
        /// </summary>
        internal int Stride => _data.Stride - _data.Width * 4;

        internal byte* GetPoint(int x, int y) => Pixels + y * _data.Stride + x * 4;

        public void Dispose() => _bitmap.UnlockBits(_data);
    }
}
