namespace BelbeRio.View
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;
    using System;

    public partial class GISContentManagePalette : UserControl
    {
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
                // The toggle happens on the preview press; IsChecked is nullable, so an
                // indeterminate state stays null.
                checkBox.IsChecked = !checkBox.IsChecked;
            }
        }
    }
}
