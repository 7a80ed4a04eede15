/*
 * Exposes three themed image lookups and re-announces two of them when the theme switches. The
 * constructor subscribes to the given PaletteSettings, and when its CurrentTheme changes,
 * PropertyChanging and then PropertyChanged fire for Images and Uris.
 */
using System.ComponentModel;
using EvnoTec.Windows.Palettes;

namespace EvnoTec.Windows.Themes
{
    public class ImageSources : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public ThemedImageSource Images { get; private set; } = new ThemedImageSource();
        public ThemedImageUri Uris { get; private set; } = new ThemedImageUri();
        public ThemedImageUriImp UrisImp { get; private set; } = new ThemedImageUriImp();

        internal ImageSources(PaletteSettings palSettings)
        {
            palSettings.PropertyChanged += OnPaletteThemeChanged;
        }

        private void OnPaletteThemeChanged(object obj, PropertyChangedEventArgs args)
        {
            // Changes to other properties are ignored. ThemedImageUriImp's indexer reads the theme
            // on each call, so bindings that re-read Images get the new names.
            if (args.PropertyName == nameof(PaletteSettings.CurrentTheme))
            {
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(nameof(Images)));
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(nameof(Uris)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Images)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Uris)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
    }
}
