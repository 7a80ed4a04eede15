/*
 * Code-behind for the startup page control. One method sizes it from device pixels, using the
 * display scale, and one shows or hides it while switching the logo to match the ribbon theme.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Markup;
    using EvnoTec.Windows;
    using EvnoTec.ZaldeLix;
    using EvnoTec.ZaldeLix.Ribbon;

    /// <summary>
    /// StartupPageControl.xaml 的交互逻辑
    /// </summary>
    public partial class StartupPageControl : UserControl
    {
        /// <summary>
        /// Starts true, so the first call under a dark theme keeps the logo set in XAML and the
        /// first light-theme call loads the light logo.
        /// </summary>
        public bool mIsDark = true;

        public StartupPageControl()
        {
            InitializeComponent();
        }

        public void setSize(int width, int height)
        {
            // Requires the control to be connected to a presentation source; FromVisual returns
            // null when it is not.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // M11 is the horizontal device scale, e.g. 1.5 at 144 DPI; 1920 device pixels then
            // give Width 1280.
            double dDpiX = m.M11;
            if (dDpiX > 0)
            {
                // Height is scaled by the same horizontal factor. If Width is unset (NaN), the
                // inequality is true, so the size is applied.
                if (this.Width * dDpiX != width || this.Height * dDpiX != height)
                {
                    this.Width = width / dDpiX;
                    this.Height = height / dDpiX;
                }
            }
        }

        public void setVisibility(bool visible)
        {
            // The logo is reloaded only when the theme darkness differs from the last one seen.
            bool isDark = EvnoTec.Windows.ComponentManager.HostService.IsCurRibbonThemeDark();
            if (isDark != mIsDark)
            {
                mIsDark = isDark;
                if (mIsDark)
                {
                    LogoImage.Source = new BitmapImage(new Uri("/ZcWindows;component/themes/images/zw_ui_logotext.png", UriKind.Relative));
                }
                else
                {
                    LogoImage.Source = new BitmapImage(new Uri("/ZcWindows;component/themes/images/zw_ui_logotext_light.png", UriKind.Relative));
                }
            }
            // Collapsed, unlike Hidden, also frees the layout space.
            this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
