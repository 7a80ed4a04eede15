/*
 * Restores the plot window from minimized, brings it to the front and flashes it in the taskbar.
 */
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Win32;

namespace Welnolia.Tormetro.Views.Window;

internal partial class PlotForm : FormBase
{
    private void RestoreAndFlash()
    {
        timer1.Enabled = true;
        if (base.WindowState == FormWindowState.Minimized)
        {
            base.WindowState = FormWindowState.Normal;
            // If restoring to Normal did not take, maximizing first and then returning to Normal
            // forces the restore.
            if (base.WindowState != FormWindowState.Normal)
            {
                base.WindowState = FormWindowState.Maximized;
                base.WindowState = FormWindowState.Normal;
            }
        }
        BringToFront();
        // Setting and clearing TopMost raises the window above others without leaving it pinned on
        // top.
        TopMost = true;
        TopMost = false;
        API.FlashWindow(base.Handle, true);
    }
}
