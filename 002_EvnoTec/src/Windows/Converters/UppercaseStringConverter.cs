/*
 * One-way WPF value converter that returns a bound string in upper case, using the thread's
 * current culture through the argument-free ToUpper. Null passes through, other types throw, and
 * ConvertBack always throws, so a TwoWay binding fails whenever it writes back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvnoTec.Windows.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class UppercaseStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }

            if(!(value is string))
            {
                throw new NotSupportedException();
            }

            string str = value as string;
            return str.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("UppercaseStringConverter.ConvertBack");
        }

    }
}
