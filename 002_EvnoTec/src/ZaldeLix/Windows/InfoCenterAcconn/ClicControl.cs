/*
 * User control that exposes a PropertyChanged event and a public parameterless constructor so
 * markup can create it.
 */
namespace EvnoTec.ZaldeLix.Windows.InfoCenterAcconn;

public class ClicControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public void InitializeComponent()
    {
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public ClicControl()
    {
    }
}
