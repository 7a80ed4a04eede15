/*
 * A WPF IValueConverter whose Convert and ConvertBack both throw NotSupportedException for any
 * value, target type, parameter or culture. A binding that uses it therefore cannot produce a
 * value in either direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class AcadColorToWpfColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
