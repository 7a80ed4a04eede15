/*
 * Partial multi-value converter for hatch pattern images that supports only the forward direction.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.CodeDom.Compiler;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Markup;
    using EvnoTec.Windows;
    using EvnoTec.ZaldeLix;
    using EvnoTec.ZaldeLix.Ribbon;
    using EvnoTec.ZaldeLix.Windows;

    public partial class HatchAllPatternImageConverter : System.Windows.Data.IMultiValueConverter
    {
        public HatchAllPatternImageConverter()
        {
        }

        /// <summary>
        /// Writing back is not supported; a TwoWay multi-binding gets this exception.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
