/*
 * Wraps the user32 FlashWindow call so that a missing library or entry point yields false instead
 * of an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro.Core.Win32
{
    /// <summary>
    ///     user32 调用
    /// </summary>
    internal static class API
    {
        [DllImport("user32.dll", EntryPoint = "FlashWindow")]
        private static extern bool NativeFlashWindow(IntPtr hWnd, bool bInvert);

        /// <summary>
        ///     任务栏闪烁窗口以提醒用户；没有 user32 的系统上返回 false
        /// </summary>
        public static bool FlashWindow(IntPtr hWnd, bool bInvert)
        {
            try
            {
                // P/Invoke resolves the DLL and entry point on the first call, so both load
                // failures surface here and are caught.
                return NativeFlashWindow(hWnd, bInvert);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
