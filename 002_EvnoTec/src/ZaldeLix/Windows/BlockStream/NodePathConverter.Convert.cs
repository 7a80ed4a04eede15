using System;
using System.Globalization;
using System.Windows;

namespace EvnoTec.ZaldeLix.Windows.BlockStream
{
    public partial class URLToDisplayPathConvertor
    {
        /// <summary>A node's URL as readable text: escaped characters are decoded.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string url ? Uri.UnescapeDataString(url) : value;
        }
    }

    public partial class TrimmedTextBlockVisibilityConverter
    {
        /// <summary>Visible (e.g. for a tooltip) only when the text block cuts its text short.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TrimmedVisibility.Of(value as FrameworkElement);
        }
    }

    public partial class TrimmedListViewItemVisibilityConverter
    {
        /// <summary>Visible only when the list item is narrower than its content wants.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TrimmedVisibility.Of(value as FrameworkElement);
        }
    }

    internal static class TrimmedVisibility
    {
        internal static Visibility Of(FrameworkElement element)
        {
            if (element == null)
                return Visibility.Collapsed;
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return element.DesiredSize.Width > element.ActualWidth ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
