/*
 * Adapts async delegates to ICommand so views can bind controls to view-model work. Command runs a
 * parameterless Func<Task>, while Command<T> passes the bound parameter cast to T. Both gate
 * execution on an optional predicate, and the owner calls RaiseCanExecuteChanged to make bound
 * controls query CanExecute again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace QUALARA.Core.ViewModels.Base
{
    public class Command : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private readonly Func<Task> action;
        private readonly Func<bool> canExecute;

        public Command(Func<Task> action) => this.action = action;
        public Command(Func<Task> action, Func<bool> canExecute)
        {
            this.action = action;

            this.canExecute = canExecute;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(null, null);
        }

        /// <summary>
        /// With no predicate the command is always enabled, and the parameter is ignored.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            action?.Invoke();
        }

        /// <summary>
        /// Unlike Execute, this returns the task so callers can await completion; it is null when
        /// no action was given.
        /// </summary>
        public Task ExecuteCommand() => action?.Invoke();
    }

    public class Command<T> : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private readonly Func<T, Task> action;
        private readonly Func<bool> canExecute;

        public Command(Func<T, Task> action) => this.action = action;


        public Command(Func<T, Task> action, Func<bool> canExecute)
        {
            this.action = action;

            this.canExecute = canExecute;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(null, null);
        }

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException.
            action?.Invoke((T)parameter);
        }
    }
}
