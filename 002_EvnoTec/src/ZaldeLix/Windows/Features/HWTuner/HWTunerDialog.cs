/*
 * Declares the hardware tuner dialog window and its component initializer.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.HWTuner;

public class HWTunerDialog : System.Windows.Window
{
    public void InitializeComponent()
    {
    }
}
