/*
 * User control with an enum that tells apart Web, iOS and Android hyperlink clicks.
 */
namespace EvnoTec.ZaldeLix.Windows.InfoCenterAcconn;

public class AWMAwarenessBalloon : System.Windows.Controls.UserControl
{
    public void InitializeComponent()
    {
    }

    public enum HyperlinkClicked
    {
        Web,
        iOS,
        Android
    }
}
