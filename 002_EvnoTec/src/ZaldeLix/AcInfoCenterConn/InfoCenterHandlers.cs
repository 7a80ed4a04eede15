using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.Ribbon;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>The info centre's sign-in button: runs the host's sign-in command.</summary>
    public partial class SignInHandler
    {
        public void Execute(object parameter)
        {
            RibbonUtil.SendStringToExecute("_SIGNIN ", null, RibbonItemHost.Ribbon, false);
        }
    }

    /// <summary>The info centre's licensing (CLIC) button: runs the host's licensing UI command.</summary>
    public partial class ClicUiHandler
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            RibbonUtil.SendStringToExecute("_CLICUI ", null, RibbonItemHost.Ribbon, false);
        }
    }

    public partial class InfoCenterManager
    {
        /// <summary>The manager holds nothing that needs releasing.</summary>
        public void Dispose()
        {
        }
    }
}
