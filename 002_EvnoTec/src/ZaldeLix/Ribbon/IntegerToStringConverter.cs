using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// Integer value to string convert
    /// </summary>
    public class IntegerToStringConverter : IValueConverter
    { // public class IntegerToStringConverter : IValueConverter
        public IntegerToStringConverter()
        { // IntegerToStringConverter()
        } // IntegerToStringConverter()

        public object Convert(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            if (value == null)
            {
                return null;
            }

            // Only ints are formatted; other values pass through as they are.
            if (!(value is int))
            {
                return value;
            }

            int val = (int)value;
            if (string.IsNullOrEmpty(this.Format))
            {
                return val.ToString();
            }

            return val.ToString(this.Format);
        } // public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            int newValue;
            // Unparsable text, or a non-string that turns into null, is returned unchanged.
            if (int.TryParse(value as string, out newValue))
            {
                return newValue;
            }

            return value;
        } // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)


        public string Format
        {
            get;
            set;
        }
    } // public class IntegerToStringConverter : IValueConverter
}
