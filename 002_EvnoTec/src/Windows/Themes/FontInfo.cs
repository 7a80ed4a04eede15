using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace EvnoTec.Windows.Themes
{
    /// <summary>
    /// Freezable bundle of font settings; its dependency properties are also attachable to any
    /// element and inherited down the tree.
    /// </summary>
    public class FontInfo : Freezable
    {
        /// <summary>
        /// Attached statically with the font family or generic font family name.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.RegisterAttached(
                "FontFamily",
                typeof(FontFamily),
                typeof(FontInfo),
                new FrameworkPropertyMetadata(
                    SystemFonts.MessageFontFamily,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits),
                    new ValidateValueCallback(IsValidFontFamily));

        /// <summary>
        /// Attached dependency property for the desired size of font.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.RegisterAttached(
                "FontSize",
                typeof(double),
                typeof(FontInfo),
                new FrameworkPropertyMetadata(
                    SystemFonts.MessageFontSize,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Attached dependency property for the desired style of font.
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.RegisterAttached(
                "FontStyle",
                typeof(FontStyle),
                typeof(FontInfo),
                new FrameworkPropertyMetadata(
                    SystemFonts.MessageFontStyle,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Attached dependency property for the desired weight of font.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.RegisterAttached(
                "FontWeight",
                typeof(FontWeight),
                typeof(FontInfo),
                new FrameworkPropertyMetadata(
                    SystemFonts.MessageFontWeight,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.Inherits));

        public FontInfo()
        {
        }

        /// <summary>
        /// Values go through the dependency properties, so setting them after Freeze would throw.
        /// </summary>
        public FontInfo(double fontSize, FontWeight fontWeight, FontFamily fontFamily, FontStyle fontStyle)
        {
            FontFamily = fontFamily;
            FontSize = fontSize;
            FontStyle = fontStyle;
            FontWeight = fontWeight;
        }

        /// <summary>
        /// Font family. Default is based on the current Windows Theme.
        /// </summary>
        [Localizability(LocalizationCategory.Font, Modifiability = Modifiability.Unmodifiable)]
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// Font size. Default is based on the current Windows Theme.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        [Localizability(LocalizationCategory.None)]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Font style. Default is based on the current Windows Theme.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// Font weight. Default is based on the current Windows Theme.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// Required DP implementation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            // Clone and Freeze build copies through this, so it must return the concrete type.
            return new FontInfo();
        }

        /// <summary>
        /// Rejects null and any value that is not a FontFamily.
        /// </summary>
        private static bool IsValidFontFamily(object obj)
        {
            FontFamily value = obj as FontFamily;
            return (value != null);
        }

        /// <summary>
        /// Gets the FontFamily used for the font used for display text.
        /// </summary>
        public static FontFamily GetFontFamily(DependencyObject dobj)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            return (FontFamily)dobj.GetValue(FontFamilyProperty);
        }

        /// <summary>
        /// Gets the FontSize used for the font used for display text.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public static double GetFontSize(DependencyObject dobj)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)dobj.GetValue(FontSizeProperty);
        }

        /// <summary>
        /// Gets the FontStyle used for the font used for display text.
        /// </summary>
        public static FontStyle GetFontStyle(DependencyObject dobj)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            return (FontStyle)dobj.GetValue(FontStyleProperty);
        }

        /// <summary>
        /// Gets the FontWeight used for the font used for display text.
        /// </summary>
        public static FontWeight GetFontWeight(DependencyObject dobj)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            return (FontWeight)dobj.GetValue(FontWeightProperty);
        }

        /// <summary>
        /// Sets the font family to use.
        /// </summary>
        public static void SetFontFamily(DependencyObject dobj, FontFamily value)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            dobj.SetValue(FontFamilyProperty, value);
        }

        /// <summary>
        /// Sets the size of the font.
        /// </summary>
        public static void SetFontSize(DependencyObject dobj, double value)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            dobj.SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// Sets the style of the font.
        /// </summary>
        public static void SetFontStyle(DependencyObject dobj, FontStyle value)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            dobj.SetValue(FontStyleProperty, value);
        }

        /// <summary>
        /// Sets the weight of the font.
        /// </summary>
        public static void SetFontWeight(DependencyObject dobj, FontWeight value)
        {
            if (dobj == null)
            {
                throw new ArgumentNullException("element");
            }

            dobj.SetValue(FontWeightProperty, value);
        }

        /// <summary>
        /// Compares the four values, so distinct instances with equal settings count as equal; font
        /// families compare by reference.
        /// </summary>
        public bool Equals(FontInfo info)
        {
            if (info == null)
                return false;
            if (this == info)
                return true;
            return info.FontFamily == FontFamily && info.FontSize == FontSize && info.FontStyle == FontStyle && info.FontWeight == FontWeight;
        }
    }
}
