/*
 * Makes an Image refresh its bound Source whenever the COLORTHEME system variable reports a
 * property change. Forcing the binding to re-evaluate lets a theme-dependent binding or converter
 * produce the new image.
 */
using System.ComponentModel;
using System.Windows.Controls;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Windows
{
    internal class ThemedImage : Image
    {
        public ThemedImage()
        {
            SystemVariable colorTheme = EvnoTec.ZaldeLix.ApplicationServices.Application.UIBindings.SystemVariables["COLORTHEME"];
            // If the variable is missing, no handler is attached and the image never refreshes on
            // theme changes.
            if (colorTheme != null)
            {
                colorTheme.PropertyChanged += OnThemeChanged;
            }
        }

        private void OnThemeChanged(object obj, PropertyChangedEventArgs args)
        {
            GetBindingExpression(Image.SourceProperty)?.UpdateTarget();
        }
    }
}
