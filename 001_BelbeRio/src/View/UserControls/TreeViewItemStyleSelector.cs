/*
 * Picks a TreeViewItem style from a FavoriteTreeNode's NodeType, using the three style properties
 * set on the selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeRio.View.UserControls
{
    public class TreeViewItemStyleSelector : StyleSelector
    {
        public Style RootMenuStyle { get; set; }
        public Style FolderMenuStyle { get; set; }
        public Style LayerMenuStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Items that are not FavoriteTreeNode, and node types other than the three below, fall
            // back to the base selector.
            if (!(item is Model.FavoriteTreeNode node))
            {
                return base.SelectStyle(item, container);
            }

            // A style property left unset yields null for that node type.
            if (node.NodeType == Model.FavoriteTreeNodeType.Root)
            {
                return RootMenuStyle;
            }
            else if (node.NodeType == Model.FavoriteTreeNodeType.Folder)
            {
                return FolderMenuStyle;
            }
            else if (node.NodeType == Model.FavoriteTreeNodeType.Layer)
            {
                return LayerMenuStyle;
            }

            return base.SelectStyle(item, container);
        }
    }
}
