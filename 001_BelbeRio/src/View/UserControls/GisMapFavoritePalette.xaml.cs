/*
 * Code-behind for a tree panel that lets the user reorder and regroup FavoriteTreeNode items by
 * mouse drag, and keeps the panel's colour theme in step with the host application. A left press
 * records the start point, the TreeViewItem under the pointer and its node. The move handler then
 * starts a blocking drag once the system drag distance is passed. DragOver and Drop read those
 * recorded fields rather than the drag payload, so the fields must stay set until DoDragDrop
 * returns. DragOver draws a border showing where the node would land, Drop moves the node in the
 * model and saves through the view model singleton, and ClearStyle resets the borders; CanDrop
 * guards both, so the preview and the real move agree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using EvnoTec.ZaldeLix.ApplicationServices;

using BelbeRio.Model;
using BelbeRio.View.Windows;
using BelbeRio.Utility;
using BelbeRio.ViewModel;

namespace BelbeRio.View.UserControls
{
    /// <summary>
    /// GISMapFavoritePalette.xaml 的交互逻辑
    /// </summary>
    public partial class GISMapFavoritePalette : UserControl
    {
        //用于记录拖拽的开始位置
        private Point _startPoint;

        //用于记录拖拽的节点
        private FavoriteTreeNode _draggedItem = null;
        /// <summary>
        /// Container of the pressed node; it is the drag source passed to DoDragDrop, and DragOver
        /// refuses a drop back onto it.
        /// </summary>
        private TreeViewItem _dtaggedContainer = null;

        public GISMapFavoritePalette()
        {
            InitializeComponent();
        }
        #region 滚轮
        /// <summary>
        /// MouseWheel微量滚动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer scr)
            {
                if (scr.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // Each wheel notch of 120 moves 10 pixels using integer division: a delta of
                    // 120 scrolls up 10, -240 scrolls down 20, and a partial delta of 60 gives 0
                    // and does not move. When both bars are shown, vertical scrolling wins.
                    scr.ScrollToVerticalOffset(scr.VerticalOffset - e.Delta / 120 * 10);
                }
                else if (scr.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    scr.ScrollToHorizontalOffset(scr.HorizontalOffset - e.Delta / 120 * 10);
                }
            }
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled keeps the enclosing ScrollViewer from jumping to an item
            // when it is selected or focused, so the view moves only when the user scrolls.
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// TreeView右键事件-优先级高于左键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_Layer_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press cancels any pending drag and clears drop highlights before it selects
            // the item under the pointer.
            _draggedItem = null;
            _dtaggedContainer = null;
            ClearStyle();

            // The pressed element is resolved through its TemplatedParent chain, not through the
            // visual parent chain that GetItemUnderMouse uses.
            TreeViewItem item = GetTemplatedAncestor<TreeViewItem>(e.OriginalSource as FrameworkElement);//获得鼠标按下时处于treeviewitem的子元素
            if (item == null)
            {
                return;
            }
            item.IsSelected = true;
            // Handled stops further routing of this press, including the bubbling right-button
            // event.
            e.Handled = true;
        }

        /// <summary>
        /// 根据鼠标方向递归查找父级-左键点击时需要具体到TreeViewItem进行处理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        private T GetTemplatedAncestor<T>(FrameworkElement element) where T : FrameworkElement
        {
            // Climbs TemplatedParent links one step per call until it finds an element of type T;
            // it returns null for a null element or when the chain ends at an element with no
            // FrameworkElement templated parent.
            if (element == null)
            {
                return null;
            }
            else if (element is T)
            {
                return element as T;
            }
            else if(element.TemplatedParent is FrameworkElement parent)
            {
                return GetTemplatedAncestor<T>(parent);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 用于记录拖动的开始选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is taken relative to the root (null), the same way the move handler
            // reads its position, so the two can be compared.
            _startPoint = e.GetPosition(null);

            _dtaggedContainer = GetItemUnderMouse<TreeViewItem>(e.GetPosition(ListView_Layer));
            if (_dtaggedContainer != null)
            {
                // The node comes from the container's DataContext; a container bound to anything
                // else leaves _draggedItem null, and then no drag starts.
                _draggedItem = _dtaggedContainer.DataContext as FavoriteTreeNode;
            }
        }

        private void ListView_Layer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button without a drag ends the gesture: the recorded node and
            // container are dropped and highlights are removed.
            _draggedItem = null;
            _dtaggedContainer = null;
            ClearStyle();
        }

        /// <summary>
        /// 拖动开始-MoveEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag may start only while the left button is held on a recorded node that is not
            // being renamed, so selecting text in the edit box is not turned into a drag.
            if (e.LeftButton == MouseButtonState.Pressed && _draggedItem != null && _draggedItem.IsEditing == false)
            {
                Point position = e.GetPosition(null);

                //拖拽判断条件
                if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // The move begins once either axis passes the system minimum drag distance.
                    // DoDragDrop blocks until the drop ends, and Drop and DragOver run inside it
                    // while _draggedItem is still set; it is cleared afterwards so the same press
                    // cannot start a second drag.
                    DragDrop.DoDragDrop(_dtaggedContainer, new DataObject("TreeViewItem", _draggedItem), DragDropEffects.Move);
                    _draggedItem = null;
                }
            }
            else
            {
                // Any move without an active press on a recorded node clears leftover drop
                // highlights.
                ClearStyle();
            }
        }

        /// <summary>
        /// 拖动开始-DragEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_DragEnter(object sender, DragEventArgs e)
        {
            //如果TreeView上没有draggedItem发方法的特性
            if (!e.Data.GetDataPresent(typeof(FavoriteTreeNode)))
                e.Effects = DragDropEffects.None;
            else e.Effects = DragDropEffects.Move;
            // Marking the event handled ends its routing with the effect chosen above.
            e.Handled = true;
        }

        /// <summary>
        /// 拖动结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_Drop(object sender, DragEventArgs e)
        {
            // Only data packed under the format name used by the move handler is accepted; the
            // node itself is then read from _draggedItem.
            if (e.Data.GetDataPresent("TreeViewItem"))
            {
                TreeViewItem container = GetItemUnderMouse<TreeViewItem>(e.GetPosition(ListView_Layer));
                if (container == null)
                {
                    return;
                }
               
                FavoriteTreeNode targetNode = container?.DataContext as FavoriteTreeNode;
                Point dropPosition = e.GetPosition(container);
                // A drop in the lower half of the row means after the target and the upper half
                // means before it: on a 20-pixel row, Y = 12 gives after and Y = 8 gives before.
                // DragOver uses the same split for its highlight.
                bool isMoveToNext = dropPosition.Y > container.ActualHeight / 2;

                container.BorderBrush = Brushes.Transparent;
                container.BorderThickness = new Thickness(0);

                if (CanDrop(_draggedItem, targetNode))
                {
                    // The node is detached from its old parent first, so the index below is
                    // counted on the list without it. Dragging A onto the lower half of C in [A,
                    // B, C] leaves [B, C] with C at index 1, and A is inserted at 2, giving [B, C,
                    // A].
                    _draggedItem.ParentNode?.RemoveChile(_draggedItem.Name);
                    // Dropping on a layer makes the dragged node its sibling; dropping on a folder
                    // or root makes it the first child and expands that item so the node stays
                    // visible.
                    if(targetNode.NodeType == FavoriteTreeNodeType.Layer)
                    {
                        int index = 0;
                        if(targetNode.ParentNode?.Children?.Count > 0)
                        {
                            // The target's position is found by matching Name, not by reference.
                            foreach (var node in targetNode.ParentNode?.Children)
                            {
                                if (node.Name == targetNode.Name)
                                    break;
                                index++;
                            }
                        }
                        
                        targetNode.ParentNode?.Children?.Insert(isMoveToNext ? index + 1 : index, _draggedItem);
                    }
                    else
                    {
                        targetNode?.Children?.Insert(0, _draggedItem);
                        container.IsExpanded = true;
                    }
                    // Every successful move is saved at once through the view model singleton.
                    VM_GISMapFavoritePalette.Instance.SaveFavorites();
                }
            }
        }

        /// <summary>
        /// 拖动中-DragOver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_Layer_DragOver(object sender, DragEventArgs e)
        {
            TreeViewItem container = GetItemUnderMouse<TreeViewItem>(e.GetPosition(ListView_Layer));
            // With no hovered item, no recorded node, or the node in edit mode, the event is left
            // unhandled and its effect unchanged.
            if (container == null || _draggedItem == null || _draggedItem.IsEditing == true)
            {
                return;
            }
            
            var targetNode = container?.DataContext as FavoriteTreeNode;
            // Foreign data, or hovering over the dragged item's own container, shows the no-drop
            // effect.
            if (e.Data.GetDataPresent("TreeViewItem") == false || container == _dtaggedContainer)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Old highlights are cleared on every pass so that only the current target is marked.
            ClearStyle();

            if (CanDrop(_draggedItem, targetNode) == false)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            Point dropPosition = e.GetPosition(container);
            // Folders and root get a full border, meaning drop inside. A layer gets a 2-pixel line
            // at its bottom or top, matching where Drop will insert the node.
            if (targetNode.NodeType != FavoriteTreeNodeType.Layer)
            {
                container.BorderBrush = Brushes.DodgerBlue;
                container.BorderThickness = new Thickness(1);
            }
            else if (dropPosition.Y > container.ActualHeight / 2)
            {
                container.BorderBrush = Brushes.DodgerBlue;
                container.BorderThickness = new Thickness(0, 0, 0, 2);
            }
            else
            {
                container.BorderBrush = Brushes.DodgerBlue;
                container.BorderThickness = new Thickness(0, 2, 0, 0);
            }
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// 拖动离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_Layer_DragLeave(object sender, DragEventArgs e)
        {
            // Drag-leave events also bubble up from child elements while the pointer moves between
            // items. Borders are reset only when a hit test at the pointer still finds the tree
            // and the tree reports that the pointer is no longer over it.
            Point position = System.Windows.Input.Mouse.GetPosition(ListView_Layer);
            var hitResult = VisualTreeHelper.HitTest(ListView_Layer, position);
            if (hitResult == null)
            {
                return;
            }

            if (sender is TreeView tree && tree.IsMouseOver == false)
            {
                foreach (TreeViewItem item in tree.GetAllTreeViewItems())
                {
                    item.BorderBrush = Brushes.Transparent;
                    item.BorderThickness = new Thickness(1);
                }
            }
        }

        /// <summary>
        /// 清除 TreeViewItem 的拖动样式
        /// </summary>
        public void ClearStyle()
        {
            // Gives every item a transparent 1-pixel border. It runs on a right press, on
            // button-up, on moves without a drag, and before each DragOver highlight.
            foreach (TreeViewItem item in ListView_Layer.GetAllTreeViewItems())
            {
                item.BorderBrush = Brushes.Transparent;
                item.BorderThickness = new Thickness(1);
            }
        }
        /// <summary>
        /// 排除内部引用
        /// </summary>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <returns></returns>
        private bool CanDrop(FavoriteTreeNode sourceNode, FavoriteTreeNode targetNode)
        {
            // A node cannot be dropped on nothing or on itself.
            if (sourceNode == null || targetNode == null || sourceNode == targetNode)
            {
                return false;
            }

            // The drop is refused when FindChildNode on the source returns the target.
            if(sourceNode.FindChildNode(targetNode) != null)
            {
                return false;
            }

            // The list that would receive the node is the target itself for a folder or root, or
            // the target's parent for a layer. A name that HasChild already reports in that list
            // is refused, and a layer with no parent skips this check.
            if (targetNode.NodeType != FavoriteTreeNodeType.Layer)
            {

                if (targetNode.HasChild(sourceNode.Name))
                    return false;
            }
            else if (targetNode.ParentNode != null)
            {
                if (targetNode.ParentNode.HasChild(sourceNode.Name))
                    return false;
            }

            return true;
        }

        private T GetItemUnderMouse<T>(Point position) where T : DependencyObject
        {
            // Hit-tests ListView_Layer at a point in its own coordinates, then walks visual
            // parents up from the hit element to the first T. It returns null when nothing is hit
            // or no ancestor matches.
            var hitResult = VisualTreeHelper.HitTest(ListView_Layer, position);
            if (hitResult == null)
            {
                return null;
            }
            DependencyObject currentItem = hitResult.VisualHit;
            while (currentItem != null)
            {
                if (currentItem is T item)
                {
                    return item;
                }

                currentItem = VisualTreeHelper.GetParent(currentItem);
            }

            return null;
        }

        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = GetItemUnderMouse<TreeViewItem>(e.GetPosition(ListView_Layer));
            // A press anywhere except on the item that is already selected calls ExitEdit on each
            // node in MapFavoriteList.
            if (item == null || item.IsSelected == false)
            {
                foreach (var node in VM_GISMapFavoritePalette.Instance.MapFavoriteList)
                {
                    node.ExitEdit();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme handler sits on a static application event, so it is attached on Loaded
            // and detached on Unloaded; otherwise the static event would keep this control alive
            // after it is removed.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged += ColorThemeChangeHandle;
            setColorTheme();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged -= ColorThemeChangeHandle;
        }

        /// <summary>
        /// 按当前颜色主题替换最后一个合并资源字典
        /// </summary>
        private void setColorTheme()
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(ColorTheme.GetColorThemePath());
            // The theme dictionary must be the last merged dictionary, and it is replaced in
            // place; with no merged dictionaries nothing changes.
            int lastIndex = Resources.MergedDictionaries.Count - 1;
            if (lastIndex >= 0)
            {
                Resources.MergedDictionaries[lastIndex] = dictionary;
            }
        }

        private void ColorThemeChangeHandle(object sender, SystemVariableChangedEventArgs e)
        {
            // Only a change of the COLORTHEME variable reloads the theme and asks the view model
            // to refresh the UI.
            if (e.Name == "COLORTHEME")
            {
                setColorTheme();
                VM_GISMapFavoritePalette.Instance.RefreshUI(null);
            }
        }
    }
}
