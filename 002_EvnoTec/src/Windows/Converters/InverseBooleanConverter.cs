/*
 * WPF value converter that negates a bool in both directions, so a binding shows the opposite of
 * its source and writes the opposite back. A null value passes through as null in either
 * direction, and any value that is not a bool throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace EvnoTec.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }

            if(!(value is bool))
            {
                throw new NotSupportedException();
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (!(value is bool))
            {
                throw new NotSupportedException();
            }

            return !(bool)value;
        }
    }
}
