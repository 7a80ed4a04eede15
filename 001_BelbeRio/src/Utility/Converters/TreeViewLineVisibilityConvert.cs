/*
 * Hides the connector line for top-level tree items and for items without a parent items control,
 * and shows it for every nested item.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class TreeViewLineVisibilityConvert : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            ItemsControl control = ItemsControl.ItemsControlFromItemContainer(values as TreeViewItem);
            if ((control is TreeView) || (control == null))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
