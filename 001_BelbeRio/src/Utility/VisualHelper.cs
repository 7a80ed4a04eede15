/*
 * Walks WPF trees from a given root: a depth-first search for the first visual of a type, and a
 * lazy pre-order walk over a TreeView's item containers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelbeRio.Utility
{
    /// <summary>
    /// Searches of the WPF visual tree.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// First descendant of type T, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // A child is tested before its own subtree, so a matching direct child wins over
                // any deeper match inside it or in later siblings.
                if (child is T found)
                {
                    return found;
                }
                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }
    }

    public static class TreeViewExtensions
    {
        /// <summary>
        /// Every generated TreeViewItem of the tree, at any depth.
        /// </summary>
        public static IEnumerable<TreeViewItem> GetAllTreeViewItems(this TreeView treeView)
        {
            return GetItems(treeView);
        }

        /// <summary>
        /// As an iterator method, nothing runs until the result is enumerated, and each container
        /// is yielded before its descendants.
        /// </summary>
        private static IEnumerable<TreeViewItem> GetItems(ItemsControl parent)
        {
            foreach (object item in parent.Items)
            {
                // ContainerFromItem gives null for an item that has no generated container, so
                // that item and everything below it are left out.
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                {
                    yield return container;
                    foreach (TreeViewItem child in GetItems(container))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
