/*
 * Negates a bool in both binding directions, so each side of a two-way binding sees the opposite
 * of the other; any non-bool input, null included, yields false.
 */
using System;
using System.Windows.Data;

namespace BelbeRio.Utility.Converters
{

    public class BoolReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool v = (bool)value;
                return !v;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the same mapping as Convert, since negation is its own inverse.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool v = (bool)value;
                return !v;
            }
            else
                return false;
        }
    }
}
