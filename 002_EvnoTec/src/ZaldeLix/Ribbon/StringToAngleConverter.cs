using System;
using System.Windows.Data;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Runtime;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class StringToAngleConverter : IValueConverter
    { // class StringToAngleConverter : IValueConverter
        public object Convert(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object Convert (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            // Conversion applies only when AUNITS is above 0; otherwise the value passes through
            // unchanged.
            if (System.Convert.ToInt16(ApplicationServices.Core.Application.GetSystemVariable("AUNITS")) > 0)
            {
                double newValue = 0;
                if (value is string)
                {
                    newValue = Converter.StringToAngle(System.Convert.ToString(value));
                    // Parsed radians are turned into degrees; non-string input gives 0.
                    newValue = newValue / Math.PI * 180;
                }
                return newValue;
            }
            return value;
        } // public object Convert (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            if (System.Convert.ToInt16(ApplicationServices.Core.Application.GetSystemVariable("AUNITS")) > 0)
            {
                double newValue = 0;
                if (value is double)
                {
                    newValue = System.Convert.ToDouble(value);
                    // Subtracting 1 and later adding the angle parsed from "1" shifts the value by
                    // that difference before it is formatted.
                    newValue -= 1;
                    newValue = Converter.StringToAngle(System.Convert.ToString(newValue), AngularUnitFormat.Degrees)
                                        + Converter.StringToAngle(System.Convert.ToString(1));
                }
                return Converter.AngleToString(newValue);
            }
            return value;
        } // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
    } // class StringToAngleConverter : IValueConverter
}
