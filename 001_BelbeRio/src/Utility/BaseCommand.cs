/*
 * Wraps an action and an optional predicate as an ICommand. Execute runs the action only when
 * CanExecute allows it, and with no predicate the command is always executable. Change
 * notification comes from WPF's CommandManager.RequerySuggested, and only when a predicate exists.
 */
using System;
using System.Windows.Input;

namespace BelbeRio.Utility
{
    public class BaseCommand : ICommand
    {
        private Func<object, bool> _canExecute;
        private Action<object> _execute;

        /// <summary>
        /// With no predicate, handlers are neither attached nor removed, because CanExecute then
        /// always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // The predicate is checked again at call time, so a direct call while the command is
            // disabled does nothing.
            if (_execute != null && CanExecute(parameter))
            {
                _execute(parameter);
            }
        }

        public BaseCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public BaseCommand(Action<object> execute) : this(execute, null)
        {

        }

    }
}
