/*
 * Wraps the theme-adjusted name from the base indexer in a new AdaptiveBitmap.
 */
using System.Windows.Media;
using EvnoTec.Windows.Media;

namespace EvnoTec.Windows.Themes
{
    public class ThemedImageSource : ThemedImageUriImp
    {
        public new ImageSource this[string value] => new AdaptiveBitmap(base[value]);
    }
}
