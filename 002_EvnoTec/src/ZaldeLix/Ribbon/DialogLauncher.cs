/*
 * A ribbon button that acts as its own command and forwards CanExecute and Execute to an inner
 * handler, also keeping a menu macro id.
 */
using System;
using System.Windows.Input;
using EvnoTec.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class DialogLauncher : RibbonButton, ICommand
    {
        public DialogLauncher(ICommand commandHandler, Object commandParameter, string macroId = null)
        {
            CmdHandler = commandHandler;
            CommandHandler = this;
            CommandParameter = commandParameter;
            MenuMacroId = macroId;
        }

        internal ICommand CmdHandler { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With no inner handler the launcher is always executable.
            return (CmdHandler == null || CmdHandler.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            if (CmdHandler != null)
                CmdHandler.Execute(parameter);
            // Raised after every Execute so bound controls ask CanExecute again.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        internal string MenuMacroId { get; set; }

    }
}
