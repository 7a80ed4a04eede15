/*
 * Dialog window with three bindable strings: a window title, a URL to display and the close-button
 * text. Each CLR property wraps GetValue and SetValue on a dependency property registered with an
 * empty-string default. Unset values therefore read as empty rather than null.
 */
namespace EvnoTec.ZaldeLix.Windows.InfoCenterAcconn;

public class ShorelineNotificationDialog : System.Windows.Window
{
    public void InitializeComponent()
    {
    }

    public string WindowTitle
    {
        get
        {
            return (string)this.GetValue(WindowTitleProperty);
        }
        set
        {
            this.SetValue(WindowTitleProperty, value);
        }
    }

    public string DisplayUrl
    {
        get
        {
            return (string)this.GetValue(DisplayUrlProperty);
        }
        set
        {
            this.SetValue(DisplayUrlProperty, value);
        }
    }

    public string CloseButton
    {
        get
        {
            return (string)this.GetValue(CloseButtonProperty);
        }
        set
        {
            this.SetValue(CloseButtonProperty, value);
        }
    }

    /// <summary>
    /// Static initializers run before any instance is built, so declaring these fields after the
    /// wrappers causes no problem. Bindings write values through SetValue and never call the CLR
    /// setters.
    /// </summary>
    public static readonly System.Windows.DependencyProperty WindowTitleProperty = System.Windows.DependencyProperty.Register("WindowTitle", typeof(string), typeof(ShorelineNotificationDialog), new System.Windows.PropertyMetadata(string.Empty));

    public static readonly System.Windows.DependencyProperty DisplayUrlProperty = System.Windows.DependencyProperty.Register("DisplayUrl", typeof(string), typeof(ShorelineNotificationDialog), new System.Windows.PropertyMetadata(string.Empty));

    public static readonly System.Windows.DependencyProperty CloseButtonProperty = System.Windows.DependencyProperty.Register("CloseButton", typeof(string), typeof(ShorelineNotificationDialog), new System.Windows.PropertyMetadata(string.Empty));
}
