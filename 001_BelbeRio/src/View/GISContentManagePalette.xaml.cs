namespace BelbeRio.View
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;
    using System;
    using BelbeRio.Model;
    using BelbeRio.Utility;
    using BelbeRio.ViewModel.GISContentManagePalette;

    public partial class GISContentManagePalette : UserControl
    {
        private Point dragStart;

        private ListBoxItem draggedItem;

        public GISContentManagePalette()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is subscribed on load and removed on unload, so a palette taken out of
            // the visual tree stops reacting to theme changes. The theme is applied at once so
            // that it matches the current setting.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged += new EvnoTec.ZaldeLix.ApplicationServices.SystemVariableChangedEventHandler(ColorThemeChangeHandle);
            setColorTheme();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged -= new EvnoTec.ZaldeLix.ApplicationServices.SystemVariableChangedEventHandler(ColorThemeChangeHandle);
        }

        private void setColorTheme()
        {
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri(ColorTheme.GetColorThemePath());
            // The last merged dictionary is treated as the theme slot and replaced. With no merged
            // dictionaries the theme is left as it is. A dictionary added after the theme in XAML
            // would be the one replaced.
            int index = this.Resources.MergedDictionaries.Count - 1;
            if (index >= 0)
            {
                this.Resources.MergedDictionaries[index] = rd;
            }
        }

        private void ColorThemeChangeHandle(object sender, EvnoTec.ZaldeLix.ApplicationServices.SystemVariableChangedEventArgs e)
        {
            // Every system variable change arrives here, so the theme is reloaded only for
            // COLORTHEME.
            if (e.Name == "COLORTHEME")
            {
                setColorTheme();
            }
        }

        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // The toggle happens on the preview press, which is then handled so that the
                // check box's own click does not toggle it back; IsChecked is nullable, so an
                // indeterminate state stays null.
                checkBox.IsChecked = !checkBox.IsChecked;
                e.Handled = true;
            }
        }

        private void ImportedLayerList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
            draggedItem = ImportedLayerList.ContainerFromElement((DependencyObject)e.OriginalSource) as ListBoxItem;
        }

        /// <summary>
        /// A pressed layer is dragged once the mouse has moved past the system's drag distance.
        /// </summary>
        private void ImportedLayerList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed && draggedItem != null
                && (Math.Abs(position.X - dragStart.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(position.Y - dragStart.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                ListBoxItem item = draggedItem;
                draggedItem = null;
                DragDrop.DoDragDrop(item, new DataObject(typeof(ImportedLayerModel), item.DataContext), DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Hands the drop to the view model's DropCommand. The upper half of the target row puts
        /// the layer before it, the lower half after it; the target index is counted before the
        /// layer is taken out, as the layer group's move counts it.
        /// </summary>
        private void ImportedLayerList_Drop(object sender, DragEventArgs e)
        {
            ImportedLayerModel source = e.Data.GetData(typeof(ImportedLayerModel)) as ImportedLayerModel;
            ListBoxItem target = ImportedLayerList.ContainerFromElement((DependencyObject)e.OriginalSource) as ListBoxItem;
            GISContentManagePaletteVM vm = DataContext as GISContentManagePaletteVM;
            if (source == null || target == null || vm == null)
            {
                return;
            }
            int targetIndex = ImportedLayerList.ItemContainerGenerator.IndexFromContainer(target);
            if (e.GetPosition(target).Y > target.ActualHeight / 2)
            {
                targetIndex++;
            }
            vm.DropCommand.Execute(new DragDropArgs { SourceItem = source, SourceIndex = ImportedLayerList.Items.IndexOf(source), TargetIndex = targetIndex });
        }
    }
}
