/*
 * Decides whether a tree item's expander toggle is shown.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using BelbeRio.Model;
    using EvnoTec.ZaldeLix.DatabaseServices;

    public class ToggleButtonVisual : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            TreeViewItem item = values as TreeViewItem;
            // Top-level items, whose container is the TreeView itself, always show the toggle.
            if (ItemsControl.ItemsControlFromItemContainer(item) is TreeView)
            {
                return Visibility.Visible;
            }
            GISMapCustomServiceInfo dataContext = item.DataContext as GISMapCustomServiceInfo;
            // A custom service entry that is not a group shows the toggle even when it has no
            // children.
            if ((dataContext != null) && (dataContext.Type != MapLayerType.Group))
            {
                return Visibility.Visible;
            }
            // Groups and items with other data show the toggle only when they have children, so an
            // empty group is collapsed.
            if (item.HasItems)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
