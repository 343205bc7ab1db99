/*
 * Wraps a delegate and an optional predicate as a WPF ICommand: Execute runs the delegate with the
 * given parameter, and CanExecute asks the predicate, with a null predicate meaning always
 * enabled.
 */
using System;
using System.Windows.Input;

namespace SyreFen
{
    /// <summary>
    /// Command that runs a delegate, enabled while its predicate holds.
    /// </summary>
    internal class DelegateCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so bound controls recheck
        /// CanExecute whenever WPF requeries its commands; this class never raises the event
        /// itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
