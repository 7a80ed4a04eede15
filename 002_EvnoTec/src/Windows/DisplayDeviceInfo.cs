/*
 * Reads the primary display's horizontal and vertical DPI once, in a static constructor. It
 * derives the single DPI value and the 1D and 2D scale factors from those readings and exposes
 * them through Primary. The System properties of DpiValue, DpiValue2D, ScaleFactor and
 * ScaleFactor2D all read from this one snapshot.
 */
using System;

namespace EvnoTec.Windows
{
    public sealed class DisplayDeviceInfo
    {
        public static DisplayDeviceInfo Primary { get; }

        public DpiValue Dpi { get; private set; }

        public DpiValue2D Dpi2D { get; private set; }

        public ScaleFactor Scale { get; private set; }

        public ScaleFactor2D Scale2D { get; private set; }

        static DisplayDeviceInfo()
        {
            // The device context for the zero window handle is used only for the two reads and is
            // released right after them.
            var screenDc = NativeMethods.GetWindowDC(IntPtr.Zero);
            // The first capability read becomes the X DPI and the second becomes the Y DPI, in the
            // order of the DpiValue2D constructor parameters.
            var systemDpi = new DpiValue2D((DpiValue)(double)NativeMethods.GetDeviceCaps(screenDc, 88),
                                           (DpiValue)(double)NativeMethods.GetDeviceCaps(screenDc, 90));
            NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);

            // Dpi is the averaged value from ToDpiValue, which averages only when X and Y agree
            // within the default comparer's 0.1 tolerance. Scale2D divides each axis by the
            // standard 96.
            Primary = new DisplayDeviceInfo
            {
                Dpi = systemDpi.ToDpiValue(),
                Dpi2D = systemDpi,
                Scale = systemDpi.ToDpiValue().ToScaleFactor(),
                Scale2D = systemDpi.ToScaleFactor()
            };
        }
    }
}
