/*
 * Renders a hatch description string into a frozen WPF BitmapImage. HatchPropertyInfo produces a
 * native bitmap handle, which is copied into a GDI+ Bitmap, encoded as PNG in memory and decoded
 * back. A zero handle or a null bitmap yields the shared error pattern image. Other failures are
 * reported to RibbonUpdataEngine and give null. The native handle is released on every path.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.CodeDom.Compiler;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Markup;
    using EvnoTec.Windows;
    using EvnoTec.ZaldeLix;
    using EvnoTec.ZaldeLix.Ribbon;
    using EvnoTec.ZaldeLix.Windows.Data;

    /// <summary>
    /// 图案字符串到图片转换
    /// </summary>
    public class HatchStringToImageConverter : IValueConverter
    {
        public HatchStringToImageConverter() { }

        public object Convert(object value, System.Type targetType,
                                       object parameter,
                                       System.Globalization.CultureInfo culture)
        {
            // Non-string values, including null, give null.
            if (value is string)
            {
                IntPtr hBitmap = IntPtr.Zero;
                try
                {
                    string strHatch = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                    hBitmap = HatchPropertyInfo.UpdateHatchBitmap(strHatch);
                    if (IntPtr.Zero == hBitmap)
                    {
                        return HatchPropertyInfo.ErrorPatternImage as ImageSource;
                    }

                    // FromHbitmap copies the pixels, so the native handle can be released
                    // afterwards without affecting this Bitmap.
                    Bitmap bitmap = System.Drawing.Image.FromHbitmap(hBitmap);
                    if (bitmap == null)
                    {
                        return HatchPropertyInfo.ErrorPatternImage as ImageSource;
                    }

                    using (MemoryStream s = new MemoryStream())
                    {
                        bitmap.Save(s, ImageFormat.Png);
                        // Rewinds the stream after writing; otherwise the decoder would start
                        // reading at the end.
                        s.Position = 0;
                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.StreamSource = s;
                        // OnLoad reads the whole stream during EndInit, so the image stays valid
                        // after the using block disposes the stream.
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.EndInit();
                        // Freezing makes the image immutable and usable from threads other than
                        // the one that created it.
                        bmp.Freeze();
                        return bmp;
                    }
                }
                catch (System.Exception e)
                {
                    // Reports the exception and falls through to return null.
                    RibbonUpdataEngine.NetExceptionProcess(e);
                }
                finally
                {
                    // Also runs after the early error-image returns, so a non-zero handle is
                    // always released.
                    if (IntPtr.Zero != hBitmap)
                    {
                        PropertyInfoBase.ReleaseBitmap(hBitmap);
                    }
                }
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType,
                                        object parameter,
                                        System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
