/*
 * Exposes a raw native window handle through IWin32Window, which WinForms accepts as an owner.
 */
using System;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Views.Window
{
    public class WinWrap : IWin32Window
    {
        public nint Handle { get; private set; }
        public WinWrap(nint handle)
        {
            Handle = handle;
        }
    }
}
