/*
 * Declares the render window manager and a render window that exposes a property-changed event.
 */
namespace EvnoTec.ZaldeLix.Windows.Features.Render;

public class RenderWindowManager
{
}

public class RenderWindow : System.Windows.Window
{
    public void InitializeComponent()
    {
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
}
