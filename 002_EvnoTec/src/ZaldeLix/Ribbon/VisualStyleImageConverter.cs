/*
 * Supports neither direction: both Convert and ConvertBack throw NotSupportedException on every
 * call, so a binding can't get a value from it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class VisualStyleImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { throw new NotSupportedException(); }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { throw new NotSupportedException(); }
    }
}
