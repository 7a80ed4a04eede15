/*
 * Assembly attributes register AcInfoCenterConn with the runtime as the extension application and
 * command class, and its Initialize and Terminate do nothing. SignInHandler and ClicUiHandler are
 * declared as ICommand implementations here.
 */
using System;
using System.Windows.Input;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.AcInfoCenterConn;

[assembly: ExtensionApplication(typeof (AcInfoCenterConn))]
[assembly: CommandClass(typeof (AcInfoCenterConn))]

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    public class AcInfoCenterConn:IExtensionApplication
    {
        public void Terminate()
        {
        }

        public void Initialize()
        {

        }
    }

    public partial class SignInHandler : ICommand
    {
        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Returns true for any parameter, including null, so this check never disables the
            // command.
            return true;
        }

        #endregion
    }

    public partial class ClicUiHandler : ICommand
    {
        #region Public methods
        public event EventHandler CanExecuteChanged;
        #endregion
    }
}
