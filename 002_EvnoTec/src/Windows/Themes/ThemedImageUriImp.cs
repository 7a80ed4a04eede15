/*
 * Maps an image name to its theme variant: dark themes keep the name and light ones add the prefix
 * "light_", so "close.png" becomes "light_close.png".
 */
namespace EvnoTec.Windows.Themes
{
    public class ThemedImageUriImp
    {
        internal bool Dark => ThemeManager.PaletteSettings.CurrentTheme.IsDark;
        public string this[string value]
        {
            get
            {
                string uri = value;
                if (!Dark)
                    uri = "light_" + uri;
                return uri;
            }
        }
    }
}
