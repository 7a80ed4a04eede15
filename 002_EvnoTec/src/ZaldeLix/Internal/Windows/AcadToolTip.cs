/*
 * A WPF Control subclass whose only member is a public InitializeComponent method.
 */
using System.Windows.Controls;
using System.Windows;


namespace EvnoTec.ZaldeLix.Internal.Windows
{
    public class AcadToolTip : Control
    {
       #region InitializeComponent
        public void InitializeComponent()
        {}
        #endregion
    } 
}
