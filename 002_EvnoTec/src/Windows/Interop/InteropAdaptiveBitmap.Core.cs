/*
 * Freezable copies need a fresh instance; CreateInstanceCore supplies an empty
 * InteropAdaptiveBitmap.
 */
using System.Windows;

namespace EvnoTec.Windows.Interop
{
    public sealed partial class InteropAdaptiveBitmap
    {
        protected override Freezable CreateInstanceCore()
        {
            return new InteropAdaptiveBitmap();
        }
    }
}
