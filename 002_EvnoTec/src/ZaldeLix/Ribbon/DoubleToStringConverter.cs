using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// Double value to String value convert
    /// </summary>
    public class DoubleToStringConverter : IValueConverter
    { // public class DoubleToStringConverter : IValueConverter
        public DoubleToStringConverter()
        { // DoubleToStringConverter()
        } // DoubleToStringConverter()

        public object Convert(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            // Only doubles are formatted; other values pass through as they are.
            if (value == null)
            {
                return null;
            }

            if (!(value is double))
            {
                return value;
            }

            double val = (double)value;
            // An empty Format falls back to the default ToString.
            if (string.IsNullOrEmpty(this.Format))
            {
                return val.ToString();
            }

            return val.ToString(this.Format);
        } // public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        { // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            double newValue;
            if (double.TryParse(value as string, out newValue))
            {
                return newValue;
            }

            // Unparsable text returns DefaultValue only after it has been set at least once;
            // otherwise the input goes back unchanged.
            if (m_bHasDefaultValue)
            {
                return DefaultValue;
            }
            return value;
        } // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)

        public double DefaultValue
        { // public double DefaultValue
            get { return m_DefaultValue; }
            // Setting the value also arms the fallback, even when the value is 0.
            set
            { // public double DefaultValue
                m_DefaultValue = value;
                m_bHasDefaultValue = true;
            } // public double DefaultValue
        }
        private double m_DefaultValue;

        private bool m_bHasDefaultValue = false;
        public string Format
        {
            get;
            set;
        }
    } // public class DoubleToStringConverter : IValueConverter
}
