/*
 * BitmapSource subclass that wraps the bitmap held in _source and forwards every metric and each
 * CopyPixels overload to it, so it reports and copies exactly what the wrapped bitmap holds.
 * DecodeFailed has empty accessors, so its handlers are not kept. CreateInstanceCore, which
 * Freezable uses to make new instances, builds one by passing null for both constructor arguments.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvnoTec.Windows.Media
{
    public partial class ColorReplacedBitmap : BitmapSource
    {
        /// <summary>
        /// Every override below dereferences this field, so it must hold a bitmap before the
        /// instance is measured or its pixels are copied.
        /// </summary>
        private BitmapSource _source;

        public override double DpiX
        {
            get
            {
                return _source.DpiX;
            }
        }

        public override double DpiY
        {
            get
            {
                return _source.DpiY;
            }
        }

        public override PixelFormat Format
        {
            get
            {
                return _source.Format;
            }
        }

        public override BitmapPalette Palette
        {
            get
            {
                return _source.Palette;
            }
        }

        public override int PixelHeight
        {
            get
            {
                return _source.PixelHeight;
            }
        }

        public override int PixelWidth
        {
            get
            {
                return _source.PixelWidth;
            }
        }

        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            _source.CopyPixels(pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            _source.CopyPixels(sourceRect, pixels, stride, offset);
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            _source.CopyPixels(sourceRect, buffer, bufferSize, stride);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ColorReplacedBitmap(null, null);
        }
    }
}
