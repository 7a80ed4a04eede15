/*
 * Windows Forms Form subclass with only a parameterless constructor.
 */
using System.Windows.Forms;

namespace EvnoTec.Windows.Palettes.Highlight
{
    public class HighlightableForm : Form
    {
        #region Ctor

        public HighlightableForm()
        {
        }
        #endregion
    }
}
