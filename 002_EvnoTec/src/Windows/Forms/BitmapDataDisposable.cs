/*
 * Locks a Bitmap's pixels for the lifetime of a using block. The constructor calls LockBits at
 * once, the properties read the resulting BitmapData, and Dispose calls UnlockBits.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace EvnoTec.Windows.Forms
{
    public sealed class BitmapDataDisposable : IDisposable
    {
        private Bitmap _bitmap;

        private BitmapData _data;

        public int Height => _data.Height;

        public PixelFormat PixelFormat => _data.PixelFormat;

        public IntPtr Scan0 => _data.Scan0;

        public int Stride => _data.Stride;

        public int Width => _data.Width;

        internal BitmapDataDisposable(Bitmap bitmap, Rectangle rect,
            ImageLockMode flags, PixelFormat format)
        {
            _bitmap = bitmap;
            _data = _bitmap.LockBits(rect, flags, format);
        }

        public void Dispose()
        {
            if (_bitmap != null)
            {
                _bitmap.UnlockBits(_data);
                // Clearing both fields makes repeated Dispose calls no-ops, but after that every
                // property throws NullReferenceException.
                _bitmap = null;
                _data = null;
            }
        }
    }
}
