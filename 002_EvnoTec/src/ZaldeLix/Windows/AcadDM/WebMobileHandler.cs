using System;
using System.Windows.Input;

namespace EvnoTec.ZaldeLix.Windows.AcadDM
{
    /// <summary>
    /// Entry point for app sharing "Open from web & mobile" and "Save to web & mobile" sharing options.
    /// </summary>
    public partial class WebMobileHandler : ICommand
    {
        #region Members
        /// <summary>
        /// Chooses between the Open and Save sharing flows.
        /// </summary>
        public enum Mode
        {
            Open,
            Save
        };

        #endregion Members

        #region ICommand Members

#pragma warning disable CS0067
        /// <summary>
        /// Required by ICommand but never raised, hence the suppressed unused-event warning.
        /// </summary>
        public event EventHandler CanExecuteChanged;
#pragma warning restore CS0067

        public bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion ICommand Members

    }
}
