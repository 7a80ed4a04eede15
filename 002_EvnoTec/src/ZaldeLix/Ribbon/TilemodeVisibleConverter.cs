/*
 * Maps a short to Visibility: a positive value collapses the target, and zero, a negative value or
 * null shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class TilemodeVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Visible;
            // value must be a boxed short: 1 gives Collapsed, and 0 or -1 gives Visible.
            if ((short)value > 0)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse mapping; null is always returned.
            return null;
        }
    }
}
