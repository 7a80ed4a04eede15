/*
 * Palette control that shows the GIS layer tree and follows the host's color theme. Loaded
 * subscribes to the host's system-variable change event and applies the current theme. Unloaded
 * unsubscribes and drops messenger registrations, so Loaded and Unloaded must stay paired. Tree
 * selection is copied into the view model. A right-click first selects the node under the pointer,
 * so commands act on that node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using BelbeRio.ViewModel.GISLinkManagePalette;
using ZwGeoManaged;
using EvnoTec.ZaldeLix.ApplicationServices;

namespace BelbeRio.View
{
    /// <summary>
    /// GISLinkManagePalette.xaml 的交互逻辑
    /// </summary>
    public partial class GISLinkManagePalette : UserControl
    {
        #region 事件
        public GISLinkManagePalette()
        {
            InitializeComponent();
        }

        private void GISLinkManager_Loaded(object sender, RoutedEventArgs e)
        {
            //检测配色方案是否改变
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged += ColorThemeChangeHandle;
            //设置配色方案
            setColorTheme();
        }

        private void GISLinkManager_Unloaded(object sender, RoutedEventArgs e)
        {
            //取消检测配色方案是否改变
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged -= ColorThemeChangeHandle;
            Messenger.Default.Unregister(this);
        }
        #endregion



        #region 通讯
        /// <summary>
        /// 设置配色方案
        /// </summary>
        private void setColorTheme()
        {
            // Uri(string) needs an absolute path or URI here, so GetColorThemePath must return
            // one.
            ResourceDictionary themeDictionary = new ResourceDictionary();
            themeDictionary.Source = new Uri(ColorTheme.GetColorThemePath());
            // The theme is assumed to be the last merged dictionary. It is replaced in place, so
            // the earlier dictionaries keep their order. For example, with 3 merged dictionaries,
            // index 2 is swapped.
            int count = this.Resources.MergedDictionaries.Count - 1;

            // With no merged dictionaries, count is -1 and no theme is applied.
            if (count >= 0)
            {
                this.Resources.MergedDictionaries[count] = themeDictionary;
            }
        }

        private void ColorThemeChangeHandle(object sender, SystemVariableChangedEventArgs e)
        {
            // Only changes to COLORTHEME reload the theme; all other system variables are ignored.
            if (e.Name == "COLORTHEME")
            {
                setColorTheme();
            }
        }
        #endregion

        /// <summary>
        /// 更新服务信息
        /// </summary>
        private void LayerTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            GISLinkManagePaletteVM layerTreeViewVM =
                            this.DataContext as GISLinkManagePaletteVM;
            if (layerTreeViewVM != null)
            {
                TreeView treeView = sender as TreeView;

                // SelectedItem is the bound data item, not the TreeViewItem container. It is
                // stored as an object, and it is null when nothing is selected.
                layerTreeViewVM.SelectedLayer = treeView.SelectedItem;
            }
        }
        /// <summary>
        /// 右键选中节点
        /// </summary>
        public void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = GetTemplatedAncestor<TreeViewItem>(e.OriginalSource as FrameworkElement);

            if (item != null)
            {
                // Selecting the item raises the tree's SelectedItemChanged, so the view model sees
                // the right-clicked layer before any context menu acts.
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Walks the TemplatedParent chain, not the visual tree. For example, a TextBlock from an
        /// item's header template has the header ContentPresenter as its templated parent, and that
        /// presenter's templated parent is the TreeViewItem. The search returns the element itself
        /// if it is already a T, and null when the chain ends without finding one.
        /// </summary>
        private static T GetTemplatedAncestor<T>(FrameworkElement element) where T : FrameworkElement
        {
            if ((element as T) != null)
            {
                return element as T;
            }
            FrameworkElement parent = element.TemplatedParent as FrameworkElement;

            if (parent != null)
            {
                return GetTemplatedAncestor<T>(parent);
            }
            return null;
        }

    }
}
