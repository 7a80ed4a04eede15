/*
 * Renders a linetype, given its ObjectId, as a 64 by 16 transparent PNG BitmapImage for WPF.
 * Invalid ids and a failed native drawing give null, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class LineTypeImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObjectId id = (ObjectId)value;
            if (!id.IsValid)
                return null;
            else
            {
                System.Drawing.Color backgroundcolor = new System.Drawing.Color();
                // Utilities fills backgroundcolor by reference with the color painted behind the
                // pattern.
                IntPtr handle = Utilities.DrawLTypeBitmap(id, ref backgroundcolor, 64, 16);
                if (handle == IntPtr.Zero)
                    return null;
                else
                {
                    // The GDI+ bitmap is built from the handle before the handle is released, so
                    // the pixels survive the release.
                    Bitmap bitmap = Bitmap.FromHbitmap(handle);
                    Utilities.ReleaseBitmap(handle);
                    // Pixels in the reported background color become transparent.
                    bitmap.MakeTransparent(backgroundcolor);
                    // The stream is rewound after Save; the image reads from that stream as it
                    // stands after EndInit.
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
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
