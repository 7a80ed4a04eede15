using System.Windows;
using EvnoTec.Windows;
using System.ComponentModel;

namespace EvnoTec.Windows.Themes
{
    public sealed class OverridePaletteTheme : INotifyPropertyChanged
    {
        public static OverridePaletteTheme Default { get; }
        public static OverridePaletteTheme Dark { get; }
        public static OverridePaletteTheme Light { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public ThemedImageSource Images { get; }
        public ThemedImageUri Uris { get; }
        public ThemedImageUriImp UrisImp { get; }
    }
}
