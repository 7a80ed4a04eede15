/*
 * Code-behind for a window with no logic beyond loading its XAML.
 */
using System.Windows;

namespace BelbeRio.View.Windows
{
    public partial class NewGeoCoorninateSystemWindow : Window
    {
        public NewGeoCoorninateSystemWindow()
        {
            InitializeComponent();
        }
    }
}
