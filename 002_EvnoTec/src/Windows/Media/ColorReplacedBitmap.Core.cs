/*
 * Copies a bitmap into Bgra32 pixel by pixel, swapping each exact colour match through a lookup
 * map.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvnoTec.Windows.Media
{
    public partial class ColorReplacedBitmap
    {
        /// <summary>
        /// The source's pixels with each colour found in colorMap replaced by its mapped colour.
        /// </summary>
        public ColorReplacedBitmap(BitmapSource source, IDictionary<Color, Color> colorMap)
        {
            // With no source, the constructor returns before _source is assigned.
            if (source == null)
                return;
            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            // Each pixel takes four bytes and rows have no padding: a 10-pixel-wide image gives a
            // stride of 40, and a 10x5 image gives a 200-byte buffer.
            int stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            if (colorMap != null)
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    // Bgra32 stores each pixel as B, G, R, A, so the bytes are read in reverse
                    // into ARGB order for the lookup. Alpha is part of the key, so a
                    // semi-transparent shade does not match an opaque entry.
                    var color = Color.FromArgb(pixels[i + 3], pixels[i + 2], pixels[i + 1], pixels[i]);
                    if (colorMap.TryGetValue(color, out var replaced))
                    {
                        pixels[i] = replaced.B;
                        pixels[i + 1] = replaced.G;
                        pixels[i + 2] = replaced.R;
                        pixels[i + 3] = replaced.A;
                    }
                }
            }
            _source = BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY,
                PixelFormats.Bgra32, null, pixels, stride);
        }
    }
}
