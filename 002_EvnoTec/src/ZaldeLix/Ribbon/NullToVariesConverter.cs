/*
 * Passes non-null values through and swaps null for the localized resource string ID_RB4310.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class NullToVariesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return value;
            else
                return SupportResourceUtil.GetString("ID_RB4310");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value unchanged, so resource text typed back reaches the source as-is.
            return value;
        }
    }
}
