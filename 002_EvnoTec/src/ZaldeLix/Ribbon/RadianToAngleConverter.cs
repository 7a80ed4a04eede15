using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// Radian and Angle convert
    /// </summary>
    public class RadianToAngleConverter : IValueConverter
    { // public class RadianToAngleConverter : IValueConverter
        public RadianToAngleConverter()
        { // RadianToAngleConverter()
        } // RadianToAngleConverter()

        /// <summary>
        /// Radians to degrees normalised into 0..360, e.g. -π/2 gives 270; exactly 360 stays 360
        /// because only values above it are reduced.
        /// </summary>
        public object Convert(object value, System.Type targetType,  object parameter,System.Globalization.CultureInfo culture)
        { // public object Convert (object value, System.Type targetType,  object parameter,System.Globalization.CultureInfo culture)
            if (null == value)
            {
                return null;
            }

            if (!(value is double))
            {
                throw new NotSupportedException();
            }

            // radian to angle
            double angle = (double)value * 180.0 / System.Math.PI;
            for (; angle < 0; )
            { // for
                angle += 360;
            } // for
            // Reduces angles above 360, e.g. 450 becomes 90.
            if (angle > 360)
            {
                angle %= 360;
            }
            return angle;
        } // public object Convert (object value, System.Type targetType,  object parameter,System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, System.Type targetType,object parameter,System.Globalization.CultureInfo culture)
        { // public object ConvertBack (object value, System.Type targetType,object parameter,System.Globalization.CultureInfo culture)
            if (!(value is double))
            {
                return Binding.DoNothing;
            }

            // angle to radian
            double radian = (double)value;
            // Degrees are normalised to 0..360 before conversion, e.g. -90 becomes π·270/180.
            for (; radian < 0; )
            { // for
                radian += 360;
            } // for
            radian %= 360;

            return radian * System.Math.PI / 180.0;
        } // public object ConvertBack (object value, System.Type targetType,object parameter,System.Globalization.CultureInfo culture)
    } // public class RadianToAngleConverter : IValueConverter
}
