using System.Collections.Generic;
using System.ComponentModel;
using EvnoTec.Windows.Themes;

namespace EvnoTec.Windows.Palettes
{
    /// <summary>
    /// The palette settings the theme manager holds: the current palette theme, announced on change.
    /// </summary>
    public class PaletteSettings : INotifyPropertyChanged
    {
        private PaletteTheme m_currentTheme = PaletteTheme.Dark;

        public PaletteTheme CurrentTheme
        {
            get => m_currentTheme;
            set
            {
                m_currentTheme = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTheme)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// A palette theme; the host starts in the dark one.
    /// </summary>
    public class PaletteTheme
    {
        public static PaletteTheme Dark { get; } = new PaletteTheme(true);
        public static PaletteTheme Light { get; } = new PaletteTheme(false);

        public PaletteTheme(bool isDark)
        {
            IsDark = isDark;
        }

        public bool IsDark { get; }
    }

    /// <summary>
    /// The HSB steps palette colours are generated from (see HSBColorUtil.GetPaletteThemeHSBColors):
    /// the light palette is made from a bright overall colour with dark text, the dark one the other way.
    /// </summary>
    public static class PaletteThemeDefaults
    {
        public static HSBColor LightTextColor => new HSBColor(0, 0, 10);
        public static HSBColor DarkTextColor => new HSBColor(0, 0, 90);

        public static HSBColorsDictionary LightColors => ThemeColorSteps.Create(-1);
        public static HSBColorsDictionary DarkColors => ThemeColorSteps.Create(1);
    }

    /// <summary>
    /// What a seamless palette host reports about one highlighted item.
    /// </summary>
    public class HighlightItemInfo
    {
    }
}

namespace EvnoTec.Windows.Themes
{
    /// <summary>
    /// Builds the colour steps of a theme palette. Each colour is derived from the overall colour (or
    /// from an earlier entry) by brightening when sign is 1 (dark palettes) or darkening when -1.
    /// </summary>
    internal static class ThemeColorSteps
    {
        internal static HSBColorsDictionary Create(int sign)
        {
            return new HSBColorsDictionary
            {
                { "FillColor", Step("OverallColor", sign, 6) },
                { "OutlineColor", Step("OverallColor", sign, 25) },
                { "ShadowLineColor", Step("OverallColor", -sign, 10) },
                { "CornerResizeColor", Step("OutlineColor", sign, 15) },
                { "CornerResizeShadowColor", Step("OverallColor", -sign, 15) },
                { "GlyphColor", Step("OverallTextColor", 0, 0) },
                { "GlyphShadowColor", Step("OverallColor", -sign, 20) },
                { "CompositeSoftShadowColor", Step("OverallColor", -sign, 30, 40) },
                { "CompositeHardShadowColor", Step("OverallColor", -sign, 45, 70) },
            };
        }

        private static HSBColors Step(string baseKey, int sign, double brightness, double opacity = 0)
        {
            var step = new HSBColor(0, 0, brightness, opacity)
            {
                Operation = sign < 0 ? HSBColor.OperationType.Subtract : HSBColor.OperationType.Add
            };
            var colors = new HSBColors { BaseColorKey = baseKey };
            colors.Add(step);
            return colors;
        }
    }

    public static partial class InPlaceEditorThemeDefaults
    {
        /// <summary>The in-place editor's dark theme: overall colour, text colour and colour steps.</summary>
        private static readonly Dictionary<string, object> DarkThemeResources = new Dictionary<string, object>
        {
            { "DefaultOverallColor", new HSBColor(210, 10, 23) },
            { "DefaultTextColor", new HSBColor(0, 0, 90) },
            { "ColorDictionary", ThemeColorSteps.Create(1) },
        };

        private static readonly Dictionary<string, object> LightThemeResources = new Dictionary<string, object>
        {
            { "DefaultOverallColor", new HSBColor(210, 5, 92) },
            { "DefaultTextColor", new HSBColor(0, 0, 10) },
            { "ColorDictionary", ThemeColorSteps.Create(-1) },
        };
    }
}
