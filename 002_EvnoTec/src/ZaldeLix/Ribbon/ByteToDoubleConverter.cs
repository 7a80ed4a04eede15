/*
 * Converts a bound byte to a double for display and turns an edited double back into a byte,
 * clamping it to 0..100 first so values above 100 never reach the source.
 */
using System;
using System.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class ByteToDoubleConverter : IValueConverter
    { // public class ByteToDoubleConverter : IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            if (value == null)
                return null;
            // Any IConvertible input is widened to double; a null input returned null just above.
            return System.Convert.ToDouble(value);
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            if (value == null)
                return null;
            // The unboxing cast needs a boxed double; any other boxed type throws
            // InvalidCastException here.
            double percent = (double)value;
            if (percent < 0)
                percent = 0;
            if (percent > 100)
                percent = 100;
            // Convert.ToByte rounds to the nearest whole number, with halves going to the even
            // neighbour: 42.5 becomes 42 and 43.5 becomes 44.
            return System.Convert.ToByte(percent);
        }
    } // public class ByteToDoubleConverter : IValueConverter
}
