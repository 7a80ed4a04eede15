/*
 * Code-behind for a window that selects a coordinate-system row and scrolls to it on request from
 * the messenger.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace BelbeRio.View.Windows
{
    public partial class SetCoordinateSystemWindow : Window
    {
        public SetCoordinateSystemWindow()
        {
            InitializeComponent();
            // Any object sent with the "ScrollTable" token becomes the selected, visible item in
            // DataGrid_CS.
            Messenger.Default.Register<object>(this, "ScrollTable", new Action<object>(scrollToItem), false);
        }

        private void scrollToItem(object item)
        {
            DataGrid_CS.SelectedItem = item;
            DataGrid_CS.ScrollIntoView(item);
        }
    }
}
