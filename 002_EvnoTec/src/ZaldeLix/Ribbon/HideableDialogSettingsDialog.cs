/*
 * A Window subclass with an empty InitializeComponent and an empty nested static class.
 */
using System.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class HideableDialogSettingsDialog : Window
    {
        public void InitializeComponent()
        {
        }

        public static class HideableNonTaskDialogStrings
        {
        }

    }
    
}
