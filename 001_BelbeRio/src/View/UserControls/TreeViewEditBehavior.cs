/*
 * Attached IsEditing property for TreeViewItem. Turning it on selects the item, scrolls it into
 * view, and gives focus and mouse capture to the item's first TextBox with all its text selected.
 * Turning it off releases that capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using BelbeRio.Utility;

namespace BelbeRio.View.UserControls
{
    public static class TreeViewEditBehavior
    {
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.RegisterAttached("IsEditing", typeof(bool), typeof(TreeViewEditBehavior),
            new PropertyMetadata(default(bool), OnIsEditingChanged));

        public static bool GetIsEditing(DependencyObject obj) => (bool)obj.GetValue(IsEditingProperty);

        public static void SetIsEditing(DependencyObject obj, bool value) => obj.SetValue(IsEditingProperty, value);

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeViewItem item)
            {
                // The work is queued at Render priority instead of running inline, so the property
                // change finishes and the item's visuals can update before the TextBox is looked
                // up. Elements other than TreeViewItem are ignored.
                item.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
                {
                    if ((bool)e.NewValue)
                    {
                        item.BringIntoView();
                        item.IsSelected = true;
                        var textBox = VisualHelper.FindVisualChild<TextBox>(item);
                        if (textBox != null)
                        {
                            textBox.Focus();
                            // Setting the property back to false releases this capture.
                            Mouse.Capture(textBox);
                            // With all text selected, typing replaces the whole name at once.
                            textBox.SelectAll();
                        }
                    }
                    else
                    {
                        var textBox = VisualHelper.FindVisualChild<TextBox>(item);
                        // Capture is released only if the TextBox still holds it.
                        if (textBox != null && textBox.IsMouseCaptured)
                        {
                            textBox.ReleaseMouseCapture();
                        }
                    }
                }));
            }
        }
    }
}
