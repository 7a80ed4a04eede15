/*
 * Code-behind for a window that only loads its XAML-defined content.
 */
using System.Windows;

namespace BelbeRio.View
{
    public partial class NewCoordinateSystemWindow : Window
    {
        public NewCoordinateSystemWindow()
        {
            InitializeComponent();
        }
    }
}
