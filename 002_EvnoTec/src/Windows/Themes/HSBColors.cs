using System.Collections.Generic;
using System.Windows;

namespace EvnoTec.Windows.Themes
{
    /// <summary>
    /// Maps theme color names to the ordered list of HSB steps that define them.
    /// </summary>
    public class HSBColorsDictionary : Dictionary<string, HSBColors>
    {
        public HSBColorsDictionary() : base()
        {

        }
    }

    /// <summary>
    /// Steps applied in order to a base color; the first item must exist, because a list without a
    /// base key stores only its first item.
    /// </summary>
    public class HSBColors : List<HSBColor>
    {
        /// <summary>
        /// Gets or sets which color will be used as base color.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public string BaseColorKey { get; set; }

        public HSBColors() : base()
        {
            
        }
    }
}
