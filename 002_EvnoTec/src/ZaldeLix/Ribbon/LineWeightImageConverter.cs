/*
 * Renders a line weight as a 64 by 16 transparent PNG BitmapImage for WPF. It accepts an
 * INamedValue, whose Value is cast to LineWeight, or a boxed int. Any other input, null included,
 * or a failed native drawing gives null. ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using System.Windows.Media.Imaging;
using EvnoTec.ZaldeLix.Windows.Data;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class LineWeightImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LineWeight lw = LineWeight.ByLineWeightDefault;
            // The named value's Value is taken before the int check, so a wrapper always wins.
            if (value is INamedValue namedWeight)
                lw = (LineWeight)namedWeight.Value;
            else if (value is int nval)
                lw = (LineWeight)value;
            else
                return null;
            System.Drawing.Color backgroundcolor = new System.Drawing.Color();
            // backgroundcolor comes back by reference with the fill color to make transparent.
            IntPtr handle = Utilities.DrawLWeightBitmap(lw, ref backgroundcolor, 64, 16);
            if (handle == IntPtr.Zero)
                return null;
            else
            {
                Bitmap bitmap = Bitmap.FromHbitmap(handle);
                // The bitmap is built from the handle first, so releasing the handle afterwards
                // doesn't lose the image.
                Utilities.ReleaseBitmap(handle);
                bitmap.MakeTransparent(backgroundcolor);
                Stream stream = new MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
