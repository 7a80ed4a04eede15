using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using EvnoTec.Windows.Palettes;

namespace EvnoTec.Windows.Themes
{
    /// <summary>
    /// Provides top level access to all themed resources. Not every control
    /// will be able to completely leverage each of the themes. However, because
    /// the usage of these themes is generic, custom controls can host
    /// themes and leverage them where needed and make a custom control compliant
    /// with the Windows theme.
    /// </summary>
    public class ThemeManager : DependencyObject
    {
        /// <summary>
        /// Attached property to override application wide settings.
        /// </summary>
        public static readonly DependencyProperty OverridePaletteThemeProperty =
           DependencyProperty.RegisterAttached("OverridePaletteTheme",
               typeof(OverridePaletteTheme),
               typeof(ThemeManager),
               new FrameworkPropertyMetadata(OverridePaletteTheme.Default,
                   FrameworkPropertyMetadataOptions.Inherits));

        private PaletteSettings m_palSettings;
        private ImageSources m_imageSources;

        /// <summary>
        /// Single instance built on first use of the type; all static accessors go through it.
        /// </summary>
        public static ThemeManager Instance { get; } = new ThemeManager();
        public static PaletteSettings PaletteSettings => Instance.m_palSettings;
        public static ImageSources ImageSources => Instance.m_imageSources;

        public PaletteTheme CurrentPaletteTheme
        {
            get => m_palSettings.CurrentTheme;
            set
            {
                // Null is rejected so that CurrentTheme and image lookups can read the theme
                // without a check.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value), "CurrentPaletteTheme cannot be set to null value.");
                }

                // These static events carry a null sender. Setting the same theme still raises
                // both events.
                NotifyPropertyChanging(nameof(CurrentPaletteTheme));
                m_palSettings.CurrentTheme = value;
                NotifyPropertyChanged(nameof(CurrentPaletteTheme));
            }
        }

        public static event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        public static event EventHandler<PropertyChangingEventArgs> PropertyChanging;

        /// <summary>
        /// Settings must be created before ImageSources, which subscribes to their changes.
        /// </summary>
        private ThemeManager()
        {
            m_palSettings = new PaletteSettings();
            m_imageSources = new ImageSources(m_palSettings);
        }

        /// <summary>
        /// Gets the value of the OverridePaletteTheme attached property.
        /// </summary>
        public static OverridePaletteTheme GetOverridePaletteTheme(DependencyObject element)
        {
            return (OverridePaletteTheme)element.GetValue(OverridePaletteThemeProperty);
        }

        /// <summary>
        /// Sets the value of the OverridePaletteTheme attached property.
        /// </summary>
        public static void SetOverridePaletteTheme(DependencyObject element, object value)
        {
            element.SetValue(OverridePaletteThemeProperty, value);
        }

        /// <summary>
        /// Alpha as a fraction from 0 to 1; alpha 128 gives about 0.502.
        /// </summary>
        public static double GetTransparency(Color color)
        {
            if (color.A == 0)
                return 0;
            else if (color.A == 255)
                return 1;
            else
            {
                double value = color.A;
                return value / 255;
            }
        }
        private static void NotifyPropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(null, new PropertyChangingEventArgs(propertyName));
        }

        private static void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
    }
}
