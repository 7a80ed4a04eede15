/*
 * Wraps a native window handle as an IWin32Window for Windows Forms owner parameters.
 */
namespace Welnolia.Tormetro.Views.Window
{
    public class WinWrap : System.Windows.Forms.IWin32Window
    {
        public nint Handle { get; private set; }

        public WinWrap(nint handle)
        {
            Handle = handle;
        }
    }
}
