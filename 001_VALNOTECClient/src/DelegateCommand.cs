/*
 * Wraps an execute action and an optional predicate as a WPF ICommand, so view models can bind
 * controls to delegates.
 */
using System;
using System.Windows.Input;

namespace VALNOTEC.Client
{
    public class DelegateCommand : ICommand
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged
        {
            // Handlers join CommandManager.RequerySuggested only when a predicate exists. Without
            // one, CanExecute is always true, so there is nothing to re-query.
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public DelegateCommand(Action<object> execute)
            : this(execute, null) { }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }


        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) return true;

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // The predicate is checked again here, so invoking the command directly while it is
            // disabled does nothing.
            if (_execute != null && CanExecute(parameter))
                _execute(parameter);
        }
    }
}
