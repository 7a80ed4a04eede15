using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class ReverseConverter : IValueConverter
    { // public class ReverseConverter : IValueConverter
        public ReverseConverter()
        { // ReverseConverter()
        } // ReverseConverter()

        /// <summary>
        /// Swaps directions of the wrapped converter; without one, values pass through, and the
        /// parameter is never forwarded.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { // public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            if (Converter == null)
                return value;
            return Converter.ConvertBack(value, targetType, null, culture);
        } // public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { // public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            if (Converter == null)
                return value;
            return Converter.Convert(value, targetType, null, culture);
        } // public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        public IValueConverter Converter { get; set; }
    } // public class ReverseConverter : IValueConverter
}
