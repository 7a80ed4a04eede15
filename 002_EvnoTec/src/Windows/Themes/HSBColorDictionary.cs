/*
 * Maps string keys to HSBColor values; ThemeBase fills one while generating colors.
 */
using System.Collections.Generic;

namespace EvnoTec.Windows.Themes
{
    public class HSBColorDictionary : Dictionary<string, HSBColor>
    {
        public HSBColorDictionary() : base()
        {
        }
    }
}
