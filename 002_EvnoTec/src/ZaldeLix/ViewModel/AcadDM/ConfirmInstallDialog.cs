/*
 * A WPF Window with two settable flags, EulaClicked and LearnMoreClicked, which stay false until
 * something sets them.
 */
using System.Windows;

namespace EvnoTec.ZaldeLix.ViewModel.AcadDM
{
    public class ConfirmInstallDialog : System.Windows.Window
    {
        public bool EulaClicked
        {
            get; set;
        }
        public bool LearnMoreClicked
        {
            get;set;
        }
        public void InitializeComponent()
        {
        }
    }
}
