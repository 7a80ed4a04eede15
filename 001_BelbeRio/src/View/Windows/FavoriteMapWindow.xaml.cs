/*
 * Code-behind for a window that only loads its XAML-defined content.
 */
using System.Windows;

namespace BelbeRio.View.Windows
{
    public partial class FavoriteMapWindow : Window
    {
        public FavoriteMapWindow()
        {
            InitializeComponent();
        }
    }
}
