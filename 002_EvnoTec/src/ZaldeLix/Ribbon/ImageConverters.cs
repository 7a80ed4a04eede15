using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvnoTec.ZaldeLix.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public partial class ColorImageConverter
    {
        /// <summary>
        /// A 16x16 swatch of the colour (a WPF colour, a drawing colour or a colour item), cached by
        /// the colour's text; anything else gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color;
            if (value is Color mediaColor)
                color = mediaColor;
            else if (value is ColorItem item)
                color = item.Color;
            else if (value is EvnoTec.ZaldeLix.Colors.Color cadColor)
                color = Color.FromRgb(cadColor.ColorValue.R, cadColor.ColorValue.G, cadColor.ColorValue.B);
            else
                return null;

            string key = color.ToString(CultureInfo.InvariantCulture);
            if (!colors.TryGetValue(key, out RenderTargetBitmap bitmap))
            {
                bitmap = DynamicLargeIconConverter.Render(16, dc =>
                    dc.DrawRectangle(new SolidColorBrush(color), new Pen(Brushes.Gray, 1), new Rect(0.5, 0.5, 15, 15)));
                colors[key] = bitmap;
            }
            return bitmap;
        }
    }

    public partial class HatchAllPatternImageConverter
    {
        /// <summary>The image of the pattern named by the first value, as HatchStringToImageConverter draws it.</summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return null;
            return new HatchStringToImageConverter().Convert(values[0]?.ToString(), targetType, parameter, culture);
        }
    }

    public partial class DynamicLargeIconConverter
    {
        /// <summary>
        /// Two overlapping squares, the front colour at the top left and the back colour at the bottom
        /// right; isFront 1 puts the front square on top. 16 pixels when small, 32 otherwise.
        /// </summary>
        public static ImageSource GenerateDynamicIcon(string frontColor, string backColor, short isFront, bool small)
        {
            if (string.IsNullOrEmpty(frontColor) || string.IsNullOrEmpty(backColor))
                return null;
            int size = small ? 16 : 32;
            double square = size * 0.625;
            Brush front = ToBrush(GetColors(frontColor));
            Brush back = ToBrush(GetColors(backColor));
            var frontRect = new Rect(0.5, 0.5, square, square);
            var backRect = new Rect(size - square - 0.5, size - square - 0.5, square, square);
            var outline = new Pen(Brushes.Gray, 1);
            return Render(size, dc =>
            {
                if (isFront == 1)
                {
                    dc.DrawRectangle(back, outline, backRect);
                    dc.DrawRectangle(front, outline, frontRect);
                }
                else
                {
                    dc.DrawRectangle(front, outline, frontRect);
                    dc.DrawRectangle(back, outline, backRect);
                }
            });
        }

        private static Brush ToBrush(int[] rgb)
        {
            return new SolidColorBrush(Color.FromRgb((byte)rgb[0], (byte)rgb[1], (byte)rgb[2]));
        }

        internal static RenderTargetBitmap Render(int size, Action<DrawingContext> draw)
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
                draw(dc);
            var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
