/*
 * Offers three shared theme selectors through which themed bindings read a palette theme. Dark and
 * Light pin a fixed PaletteTheme. Default holds null, so its Theme property falls through to
 * ThemeManager's current theme on every read and follows theme switches.
 */
using System.Windows;
using EvnoTec.Windows;
using System.ComponentModel;
using EvnoTec.Windows.Palettes;

namespace EvnoTec.Windows.Themes
{
    public sealed class OverridePaletteTheme : INotifyPropertyChanged
    {
        public static OverridePaletteTheme Default { get; } = new OverridePaletteTheme(null);
        public static OverridePaletteTheme Dark { get; } = new OverridePaletteTheme(PaletteTheme.Dark);
        public static OverridePaletteTheme Light { get; } = new OverridePaletteTheme(PaletteTheme.Light);

        private readonly PaletteTheme m_theme;

        /// <summary>
        /// The constructor is private, so Default, Dark and Light are the only instances.
        /// </summary>
        private OverridePaletteTheme(PaletteTheme theme)
        {
            m_theme = theme;
        }

        /// <summary>
        /// The theme ThemeColorBinding reads through this override; Default follows the current theme.
        /// </summary>
        public PaletteTheme Theme => m_theme ?? ThemeManager.PaletteSettings.CurrentTheme;

        public event PropertyChangedEventHandler PropertyChanged;
        public ThemedImageSource Images { get; }
        public ThemedImageUri Uris { get; }
        public ThemedImageUriImp UrisImp { get; }
    }
}
