/*
 * Declares the system-variable reset dialog window and its component initializer.
 */
namespace EvnoTec.ZaldeLix.ViewModel.SysvarMonitor;

public class ResetSysvarsDialog : System.Windows.Window
{
    public void InitializeComponent()
    {
    }
}
