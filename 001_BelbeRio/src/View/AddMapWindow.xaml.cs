/*
 * Modal dialog for choosing a favorite layer. The constructor wraps the given layer list in a view
 * model, tree selection is copied into that view model, and the dialog closes with true when a
 * "closeOk" string arrives through the messenger, or with false on Cancel or Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using BelbeRio.Model;
using BelbeRio.ViewModel.AddMapWindow;
using ZwGeoManaged;
using EvnoTec.ZaldeLix.Windows;

namespace BelbeRio.View
{
    /// <summary>
    /// AddMapWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddMapWindow : Window
    {
        public AddMapWindow(System.Collections.Generic.List<FavoriteLayerManaged> content)
        {
            InitializeComponent();
            // The view model is built from the caller's list and becomes the binding source, so
            // the tree and the selection handler below both work on it.
            AddMapWindowVM LayerTreeVM = new AddMapWindowVM(content);
            this.DataContext = LayerTreeVM;
            this.KeyDown += keyDown;
        }
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            FavoriteTreeNode info = e.NewValue as FavoriteTreeNode;
            // Ignores selections that are not FavoriteTreeNode items, including a null NewValue
            // when the selection is cleared.
            if (info != null)
            {
                (this.DataContext as AddMapWindowVM).SelectedTreeNode = info;
            }
        }
        /// <summary>
        /// 注册关闭消息
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The registration receives every string message sent with no token, so only "closeOk"
            // is acted on and all other strings are ignored.
            Messenger.Default.Register<string>(this,
                (mess) =>
                {
                    if (mess == "closeOk")
                    {
                        DialogResult = true;
                    }
                });
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the registration made in Window_Loaded so a closed dialog no longer reacts
            // to "closeOk".
            Messenger.Default.Unregister(this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape behaves like Cancel.
                DialogResult = false;
            }
        }
    }
}
