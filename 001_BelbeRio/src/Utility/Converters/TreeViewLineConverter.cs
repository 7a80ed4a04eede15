/*
 * Sizes the vertical connector line of a tree item. values[0] must unbox as a double, values[2] is
 * taken as the TreeViewItem and values[3] as the Rectangle drawing the line. The converter also
 * sets the rectangle's alignment directly.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Shapes;

    public class TreeViewLineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double num = (double)values[0];
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(values[2] as TreeViewItem);
            if (itemsControl != null)
            {
                bool isLastChild;
                // The item is the last child when its container index equals Items.Count - 1; for
                // example, with 3 items only index 2 qualifies.
                isLastChild = itemsControl.ItemContainerGenerator.IndexFromContainer(values[2] as TreeViewItem) == (itemsControl.Items.Count - 1);
                Rectangle rectangle = values[3] as Rectangle;
                if (isLastChild)
                {
                    rectangle.VerticalAlignment = VerticalAlignment.Top;
                    // For the last child the line is anchored at the top with length 13, so it
                    // stops at the item's branch.
                    return 13.0;
                }
                rectangle.VerticalAlignment = VerticalAlignment.Stretch;
                // NaN is treated as auto by WPF length properties, so a stretched line spans the
                // item's full height.
                return double.NaN;
            }
            // With no parent items control, NaN is returned and the rectangle is left unchanged.
            return double.NaN;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
