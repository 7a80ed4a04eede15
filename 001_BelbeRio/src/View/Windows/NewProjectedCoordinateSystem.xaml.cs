/*
 * Code-behind for a window with no logic beyond loading its XAML.
 */
using System.Windows;

namespace BelbeRio.View.Windows
{
    public partial class NewProjectedCoordinateSystem : Window
    {
        public NewProjectedCoordinateSystem()
        {
            InitializeComponent();
        }
    }
}
