/*
 * Contract to focus the Dwg view and to convert WPF colors to and from object.
 */
using System.Windows.Media;

namespace ColorControl
{
    public interface IAcadUtil
    {
        void SetFocusToDwgView();
        object ConvertFromWpfColor(Color wpfColor);
        Color ConvertToWpfColor(object value);
    }
}
