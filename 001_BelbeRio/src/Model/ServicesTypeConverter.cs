/*
 * One-way WPF value converter that shows a services type as its GetName text. Any other input, and
 * every ConvertBack call, yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelbeRio.Model
{
    public class ServicesTypeConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is IServicesType type)
            {
                return type.GetName();
            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
