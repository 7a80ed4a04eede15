/*
 * Code-behind for a window that only loads its XAML; its content is defined in the markup.
 */
using System.Windows;

namespace BelbeRio.View.Windows
{
    /// <summary>
    /// SwitchCoordinateSystemWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchCoordinateSystemWindow : Window
    {
        public SwitchCoordinateSystemWindow()
        {
            InitializeComponent();
        }
    }
}
