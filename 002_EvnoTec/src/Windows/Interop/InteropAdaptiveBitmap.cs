/*
 * Sealed partial BitmapSource subclass whose DecodeFailed override has empty accessors. Handlers
 * attached to that event are not stored, so they are never called.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;
using EvnoTec.Windows.Media;

namespace EvnoTec.Windows.Interop
{
    public sealed partial class InteropAdaptiveBitmap : BitmapSource
    {
        #region Properties

        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        }

        #endregion
    }
}
