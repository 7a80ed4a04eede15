/*
 * P/Invoke signatures: GetWindowDC gets a window's device context, GetDeviceCaps reads one
 * capability from it by index, and ReleaseDC hands the context back afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace EvnoTec.Windows
{
    /// <summary>The user32/gdi32 calls DisplayDeviceInfo reads the system DPI with.</summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
