/*
 * Base for Freezable theme classes that publish theme values as WPF dependency properties and
 * derive a whole color set from one overall HSB color. The static Register helpers create
 * AffectsRender properties whose default is a Color, a frozen copy of a Brush or a frozen copy of
 * a FontInfo. GenerateColors resolves each HSB recipe in enumeration order against the colors
 * produced so far, then converts every result to RGB.
 */
using System;
using System.Windows;
using System.Windows.Media;
using EvnoTec.ZaldeLix.Ribbon;

namespace EvnoTec.Windows.Themes
{
    public class ThemeBase : Freezable
    {
        protected HSBColor OverallHsbColor { get; set; }

        #region protected

        protected static DependencyProperty RegisterColorDependencyProperty(string name, Color defaultColor, Type type)
        {
            return DependencyProperty.Register(
                name,
                typeof(Color),
                type,
                new FrameworkPropertyMetadata(defaultColor,
                    FrameworkPropertyMetadataOptions.AffectsRender, null));
        }

        /// <summary>
        /// Takes the default from generatedColors under the property's own name. Any exception,
        /// such as a missing key or a duplicate registration, goes to
        /// RibbonServices.NetExceptionProcess, and null is returned instead of a property.
        /// </summary>
        protected static DependencyProperty RegisterColorDependencyProperty(
            string name, ColorDictionary generatedColors, Type type)
        {
            try
            {
                return RegisterColorDependencyProperty(name, generatedColors[name], type);
            }
            catch (Exception ex)
            {
                RibbonServices.NetExceptionProcess(ex);
            }
            return null;
        }

        protected static DependencyProperty RegisterBrushDependencyProperty(
            string name, object defaultBrush, Type type)
        {
            // defaultBrush must be a Brush. The default is a frozen snapshot, so one immutable
            // brush serves every instance and later edits to the caller's brush do not reach it.
            var brush = defaultBrush as Brush;
            Brush cloneBrush = brush.CloneCurrentValue();
            cloneBrush.Freeze();
            return DependencyProperty.Register(
                name,
                typeof(Brush),
                type,
                new FrameworkPropertyMetadata(cloneBrush,
                    FrameworkPropertyMetadataOptions.AffectsRender, null));
        }

        protected static DependencyProperty RegisterFontDependencyProperty(
            string name, FontInfo font, Type type)
        {
            var fontCopy = font.Clone() as FontInfo;
            fontCopy.Freeze();
            return DependencyProperty.Register(name, typeof(FontInfo), type,
                new FrameworkPropertyMetadata(fontCopy,
                    FrameworkPropertyMetadataOptions.AffectsRender, null));
        }

        #endregion

        #region public

        protected ThemeBase()
            : base()
        {
        }

        protected ThemeBase(HSBColor overallColor)
        {
            OverallHsbColor = overallColor;
        }

        /// <summary>
        /// Required DP implementation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            // Derived themes need their own override for Clone to produce their own type.
            return new ThemeBase();
        }

        protected static ColorDictionary GenerateColors(
            HSBColor overallColor, HSBColor overallTextColor, HSBColorsDictionary hsbColors)
        {
            HSBColorDictionary generatedHsbColors =
                GenerateHSBColors(overallColor, overallTextColor, hsbColors);

            if (generatedHsbColors == null)
                return null;

            // Keys carry over unchanged, including OverallColor and OverallTextColor.
            ColorDictionary generatedColors = new ColorDictionary();
            foreach (var pair in generatedHsbColors)
            {
                var value = pair.Value as HSBColor;
                generatedColors.Add(pair.Key, value.ToColor());
            }

            return generatedColors;
        }

        #endregion


        #region private

        private static HSBColorDictionary GenerateHSBColors(
            HSBColor overallColor, HSBColor overallTextColor, HSBColorsDictionary hsbColorsDict)
        {
            ThemeColorGenerator generator = new ThemeColorGenerator(overallColor);
            HSBColorDictionary generatedHsbColors = new HSBColorDictionary();
            // Seeding these entries lets recipes name them as BaseColorKey; a recipe keyed
            // "OverallColor" or "OverallTextColor" makes Add throw ArgumentException.
            generatedHsbColors.Add("OverallColor", overallColor);
            generatedHsbColors.Add("OverallTextColor", overallTextColor);
            // A recipe can only reference entries enumerated before it. A key that has not been
            // generated yet makes the generator return OverallColor with none of the recipe's
            // steps applied.
            foreach (var pair in hsbColorsDict)
            {
                var srcColors = pair.Value as HSBColors;
                // srcColors[0] is stored as the same instance without FixRange, and an empty list
                // throws ArgumentOutOfRangeException.
                if (string.IsNullOrWhiteSpace(srcColors.BaseColorKey))
                {
                    //无基础颜色或基本基础颜色，直接存储源颜色Hsb集合的第一个
                    //即颜色集合中的第一个颜色一定是被引用的基础颜色或为基础颜色
                    generatedHsbColors.Add(pair.Key, srcColors[0]);
                }
                else
                {
                    var hsbColor = generator.GenerateHSBColor(srcColors, generatedHsbColors);
                    generatedHsbColors.Add(pair.Key, hsbColor);
                }
            }
            return generatedHsbColors;
        }
        #endregion
    }
}
