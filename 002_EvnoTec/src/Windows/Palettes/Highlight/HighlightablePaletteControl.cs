/*
 * Windows Forms UserControl subclass that declares only a parameterless constructor and no other
 * members.
 */
using System.Windows;
using System.Windows.Forms;
using EvnoTec.Windows.Converters;

namespace EvnoTec.Windows.Palettes.Highlight
{
    public class HighlightablePaletteControl : UserControl
    {
        #region Ctor

        public HighlightablePaletteControl()
        {
        }
        #endregion
    }
}
