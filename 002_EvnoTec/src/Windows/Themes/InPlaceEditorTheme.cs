/*
 * Supplies the in-place editor's themed colors. InPlaceEditorThemeDefaults reads default overall,
 * text and palette entries from dark and light resource sets. InPlaceEditorTheme registers one
 * Color dependency property per named color in its static constructor, taking each default from
 * colors generated off the dark set. An instance built from an overall HSB color chooses the dark
 * or light set by brightness and fills every color property from freshly generated colors. The
 * setters are internal, so only this assembly changes a theme's values.
 */
using System.Windows;
using System.Windows.Media;
using EvnoTec.Windows;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvnoTec.Windows.Themes
{
    public static partial class InPlaceEditorThemeDefaults
    {
        /// <summary>
        /// Each default is read from the resource set on every access, and the as cast gives null
        /// when the entry is not an HSBColor.
        /// </summary>
        public static HSBColor DarkOverallColor => DarkThemeResources["DefaultOverallColor"] as HSBColor;
        public static HSBColor LightOverallColor => LightThemeResources["DefaultOverallColor"] as HSBColor;

        public static HSBColor DarkTextColor => DarkThemeResources["DefaultTextColor"] as HSBColor;
        public static HSBColor LightTextColor => LightThemeResources["DefaultTextColor"] as HSBColor;

        /// <summary>
        /// Palette tables keyed by color name, which GenerateColors expands into concrete colors.
        /// </summary>
        internal static HSBColorsDictionary DarkColors => DarkThemeResources["ColorDictionary"] as HSBColorsDictionary;
        internal static HSBColorsDictionary LightColors => LightThemeResources["ColorDictionary"] as HSBColorsDictionary;
    }
}

namespace EvnoTec.Windows.InPlaceEditor
{
    public sealed class InPlaceEditorSettings : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
    }
}

namespace EvnoTec.Windows.Themes
{
    public class InPlaceEditorTheme : ThemeBase
    {
        /// <summary>
        /// Assigned once in the static constructor, each under the same name as its CLR property.
        /// </summary>
        public static readonly DependencyProperty OverallColorProperty;
        public static readonly DependencyProperty OverallTextColorProperty;

        public static readonly DependencyProperty FillColorProperty;
        public static readonly DependencyProperty OutlineColorProperty;
        public static readonly DependencyProperty ShadowLineColorProperty;
        public static readonly DependencyProperty CornerResizeColorProperty;
        public static readonly DependencyProperty CornerResizeShadowColorProperty;

        public static readonly DependencyProperty GlyphColorProperty;
        public static readonly DependencyProperty GlyphShadowColorProperty;

        public static readonly DependencyProperty CompositeSoftShadowColorProperty;
        public static readonly DependencyProperty CompositeHardShadowColorProperty;

        /// <summary>
        /// Registered with default true, matching the dark defaults used for every color property.
        /// </summary>
        public static readonly DependencyProperty IsDarkProperty;

        /// <summary>
        /// DefaultValue is metadata for designers and serializers only; the value actually in
        /// effect comes from the registered property metadata.
        /// </summary>
        [DefaultValue(true)]
        public bool IsDark
        {
            // GetValue returns the registered default until something sets the property.
            get { return (bool)GetValue(IsDarkProperty); }
            internal set { SetValue(IsDarkProperty, value); }
        }

        [DefaultValue(null)]
        public Color OverallColor
        {
            // The cast assumes the property holds a Color, which the registered metadata and
            // internal setters provide.
            get { return (Color)GetValue(OverallColorProperty); }
            internal set { SetValue(OverallColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color OverallTextColor
        {
            get { return (Color)GetValue(OverallTextColorProperty); }
            internal set { SetValue(OverallTextColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            internal set { SetValue(FillColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color OutlineColor
        {
            get { return (Color)GetValue(OutlineColorProperty); }
            internal set { SetValue(OutlineColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color ShadowLineColor
        {
            get { return (Color)GetValue(ShadowLineColorProperty); }
            internal set { SetValue(ShadowLineColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color CornerResizeColor
        {
            get { return (Color)GetValue(CornerResizeColorProperty); }
            internal set { SetValue(CornerResizeColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color CornerResizeShadowColor
        {
            get { return (Color)GetValue(CornerResizeShadowColorProperty); }
            internal set { SetValue(CornerResizeShadowColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color GlyphColor
        {
            get { return (Color)GetValue(GlyphColorProperty); }
            internal set { SetValue(GlyphColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color GlyphShadowColor
        {
            get { return (Color)GetValue(GlyphShadowColorProperty); }
            internal set { SetValue(GlyphShadowColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color CompositeSoftShadowColor
        {
            get { return (Color)GetValue(CompositeSoftShadowColorProperty); }
            internal set { SetValue(CompositeSoftShadowColorProperty, value); }
        }

        [DefaultValue(null)]
        public Color CompositeHardShadowColor
        {
            get { return (Color)GetValue(CompositeHardShadowColorProperty); }
            internal set { SetValue(CompositeHardShadowColorProperty, value); }
        }

        static InPlaceEditorTheme()
        {
            // Generated first because the per-color registrations below take their default values
            // from this dictionary.
            var defaultColors = GenerateColors(InPlaceEditorThemeDefaults.DarkOverallColor,
                                               InPlaceEditorThemeDefaults.DarkTextColor,
                                               InPlaceEditorThemeDefaults.DarkColors);

            IsDarkProperty =
                DependencyProperty.Register("IsDark",
                                            typeof(bool),
                                            typeof(InPlaceEditorTheme),
                                            new FrameworkPropertyMetadata(true));

            // The overall and text colors take their defaults directly from the resource entries
            // rather than from the generated dictionary.
            OverallColorProperty =
                RegisterColorDependencyProperty("OverallColor",
                                                InPlaceEditorThemeDefaults.DarkOverallColor.ToColor());
            OverallTextColorProperty =
                RegisterColorDependencyProperty("OverallTextColor",
                                                InPlaceEditorThemeDefaults.DarkTextColor.ToColor());

            // Each name must match a key in the generated colors, because the lookup uses this
            // exact string.
            FillColorProperty = RegisterColorDependencyProperty("FillColor", defaultColors);
            OutlineColorProperty = RegisterColorDependencyProperty("OutlineColor", defaultColors);
            ShadowLineColorProperty = RegisterColorDependencyProperty("ShadowLineColor", defaultColors);
            CornerResizeColorProperty = RegisterColorDependencyProperty("CornerResizeColor", defaultColors);
            CornerResizeShadowColorProperty = RegisterColorDependencyProperty("CornerResizeShadowColor", defaultColors);

            GlyphColorProperty = RegisterColorDependencyProperty("GlyphColor", defaultColors);
            GlyphShadowColorProperty = RegisterColorDependencyProperty("GlyphShadowColor", defaultColors);

            CompositeSoftShadowColorProperty = RegisterColorDependencyProperty("CompositeSoftShadowColor", defaultColors);
            CompositeHardShadowColorProperty = RegisterColorDependencyProperty("CompositeHardShadowColor", defaultColors);
        }

        private static DependencyProperty RegisterColorDependencyProperty(string name, Color defaultColor)
        {
            // Delegates to a three-argument overload with this type as the property owner.
            return RegisterColorDependencyProperty(name, defaultColor, typeof(InPlaceEditorTheme));
        }

        private static DependencyProperty RegisterColorDependencyProperty(string name, ColorDictionary generatedColors)
        {
            try
            {
                // The indexed value is a Color, so this call resolves to the Color overload above.
                return RegisterColorDependencyProperty(name, generatedColors[name]);
            }
            catch (KeyNotFoundException)
            {
                // A name missing from the generated colors returns null, which leaves that static
                // property field null.
                return null;
            }
        }

        public InPlaceEditorTheme()
        {
            // Sets only the overall color and the dark flag. The other colors keep their
            // registered defaults, which come from the dark palette, so this matches a dark theme.
            OverallHsbColor = InPlaceEditorThemeDefaults.DarkOverallColor;
            IsDark = true;
        }

        public InPlaceEditorTheme(HSBColor overallColor)
            : base(overallColor)
        {
            // Brightness below 64 counts as dark: 30 selects the dark tables and 200 selects the
            // light ones.
            IsDark = overallColor.Brightness < 64;

            var colors = IsDark ? InPlaceEditorThemeDefaults.DarkColors : InPlaceEditorThemeDefaults.LightColors;
            var overallTextColor = IsDark ? InPlaceEditorThemeDefaults.DarkTextColor : InPlaceEditorThemeDefaults.LightTextColor;
            var generatedColors = GenerateColors(overallColor, overallTextColor, colors);

            OverallColor = overallColor.ToColor();
            // The text color is read back from the generated dictionary rather than assigned from
            // overallTextColor directly.
            OverallTextColor = generatedColors["OverallTextColor"];
            // These indexer lookups are not wrapped in a try block, unlike the static
            // registration, so a missing key propagates out of the constructor.
            FillColor = generatedColors["FillColor"];
            OutlineColor = generatedColors["OutlineColor"];
            ShadowLineColor = generatedColors["ShadowLineColor"];
            CornerResizeColor = generatedColors["CornerResizeColor"];
            CornerResizeShadowColor = generatedColors["CornerResizeShadowColor"];
            GlyphColor = generatedColors["GlyphColor"];
            GlyphShadowColor = generatedColors["GlyphShadowColor"];
            CompositeSoftShadowColor = generatedColors["CompositeSoftShadowColor"];
            CompositeHardShadowColor = generatedColors["CompositeHardShadowColor"];
        }

        protected override Freezable CreateInstanceCore()
        {
            // Freezable cloning calls this to get a blank instance of the derived type, and then
            // copies the property values into it.
            return new InPlaceEditorTheme();
        }

        public bool Equals(InPlaceEditorTheme theme)
        {
            // The casts to object make both checks reference comparisons, bypassing any ==
            // overload on the theme types.
            if (theme == (object)null)
                return false;

            if ((object)this == theme)
                return true;

            // Themes count as equal when their overall colors match, whatever their other colors
            // are.
            return theme.OverallColor == OverallColor;
        }
    }
}
