using ImageConverter = System.Windows.Media.Imaging.BitmapSourceConverter;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Windows.Data;
using EvnoTec.ZaldeLix.Interop;
using EvnoTec.Windows.Media;
using EvnoTec.ZaldeLix.Internal;

namespace EvnoTec.Windows.Interop
{
    public sealed partial class InteropAdaptiveBitmap : BitmapSource
    {
        #region Properties

        /// <summary>
        /// Empty accessors: handlers are dropped and the event never fires.
        /// </summary>
        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        }

        #endregion
    }
}
