/*
 * Builds named HSB color sets for palette themes and looks up theme resources.
 * GetPaletteThemeHSBColors chooses a default color table by the overall color's brightness and
 * seeds the result with the overall and text colors. It then asks a ThemeColorGenerator for each
 * entry, passing the partly filled dictionary. ThemeResources reads resource entries through a
 * ResourceManager, appending "_dark" to names when the current palette theme is dark.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Resources;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using EvnoTec.Windows;
using EvnoTec.Windows.Palettes;

namespace EvnoTec.Windows.Themes
{
    public class HSBColorUtil
    {
        public static HSBColorDictionary GetPaletteThemeHSBColors(HSBColor overallColor)
        {
            // Brightness above 64 sets isDark, and that case selects the light color table and the
            // light text color.
            var isDark = overallColor.Brightness > 64;
            var colors = isDark ? PaletteThemeDefaults.LightColors : PaletteThemeDefaults.DarkColors;

            var generator = new ThemeColorGenerator(overallColor);
            var hsbColorDictionary = new HSBColorDictionary();
            // The overall and text colors are added first so the generator can use them while
            // deriving later entries from the same dictionary.
            hsbColorDictionary.Add("OverallColor", overallColor);
            hsbColorDictionary.Add("OverallTextColor", isDark ? PaletteThemeDefaults.LightTextColor : PaletteThemeDefaults.DarkTextColor);

            // Entries are generated in the table's enumeration order, so an entry can depend only
            // on entries added before it.
            foreach (var item in colors)
                hsbColorDictionary.Add(item.Key, generator.GenerateHSBColor(item.Value, hsbColorDictionary));

            return hsbColorDictionary;
        }
    }

    public class ThemeResources
    {
        internal ResourceManager ResMgr { get; set; }

        public ThemeResources(Type classType)
        {
            // With a null type no ResourceManager is created, and every lookup then returns null.
            if (classType != null)
                ResMgr = new ResourceManager(classType);
        }

        public object GetThemedObject(string name)
        {
            if (!ThemeManager.PaletteSettings.CurrentTheme.IsDark)
                return GetObject(name);
            else
            {
                // Example: "Icon" becomes "Icon_dark"; the plain name is used only when the
                // current theme is not dark.
                var themedName = name + "_dark";
                return GetObject(themedName);
            }
        }
        public object GetObject(string name)
        {
            // Looks up with the invariant culture, so culture-specific resource variants are not
            // chosen.
            return ResMgr?.GetObject(name, CultureInfo.InvariantCulture);
        }
    }
}
