/*
 * Maps string keys to WPF Color values; ThemeBase.GenerateColors builds and returns one.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace EvnoTec.Windows.Themes
{
    public class ColorDictionary : Dictionary<string, Color>
    {
        public ColorDictionary() : base()
        {
        }
    }
}
