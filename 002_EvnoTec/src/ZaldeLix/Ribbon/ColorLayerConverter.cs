/*
 * Turns a boxed Color into a new SolidColorBrush for a WPF binding; the reverse direction always
 * yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class ColorLayerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = new SolidColorBrush();
            // The unboxing cast needs value to be a boxed Color; null or any other type throws.
            brush.Color = (Color)value;
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
