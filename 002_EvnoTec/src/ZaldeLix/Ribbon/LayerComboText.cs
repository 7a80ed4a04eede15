/*
 * A TextBlock subclass that adds nothing beyond a parameterless constructor.
 */
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class LayerComboText:TextBlock
    {
        public LayerComboText()
        {

        }
    }
}
