/*
 * Code-behind that only loads the control's XAML; all its content is defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeRio.View.UserControls
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
