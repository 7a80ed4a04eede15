/*
 * Partial one-way converter that keeps a dictionary from string keys to rendered bitmaps, shared
 * by every instance, and refuses conversion back to the source.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using System.Windows.Markup;
    using EvnoTec.Windows;
    using EvnoTec.ZaldeLix;

    public partial class ColorImageConverter : IValueConverter
    {
        /// <summary>
        /// Runs once before the type is first used, so the shared dictionary exists before any
        /// instance member can reach it.
        /// </summary>
        static ColorImageConverter()
        { // ColorImageConverter()
            colors = new Dictionary<string, RenderTargetBitmap>();
        } // ColorImageConverter()



        public ColorImageConverter()
        { // ColorImageConverter()
        } // ColorImageConverter()

        /// <summary>
        /// Only Convert is supported; a TwoWay binding that tries to write back gets this
        /// exception.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Static, so every converter instance reads and fills the same map, keyed with the default
        /// ordinal string comparer.
        /// </summary>
        private static Dictionary<string, RenderTargetBitmap> colors;
    }
}
