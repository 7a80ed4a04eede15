/*
 * Supplies ConvertBack for three partial WPF value converters, for display paths and visibility of
 * trimmed text blocks and list items. Every one of them throws NotSupportedException, so bindings
 * that use these converters must be one-way. Writing a value back to the source raises the
 * exception.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace EvnoTec.ZaldeLix.Windows.BlockStream
{
    public partial class URLToDisplayPathConvertor : IValueConverter
    {
        /// <summary>
        /// Reached only when a binding tries to update its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public partial class TrimmedTextBlockVisibilityConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public partial class TrimmedListViewItemVisibilityConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
