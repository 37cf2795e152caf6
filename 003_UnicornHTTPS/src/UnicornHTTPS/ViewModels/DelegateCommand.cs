using System;
using System.Windows.Input;

namespace UnicornHTTPS.ViewModels
{
    /// <summary>
    /// Runs an action with or without the command parameter; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _Execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public DelegateCommand(Action execute) : this(obj => execute())
        {
        }

        public DelegateCommand(Action<object> execute)
        {
            _Execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _Execute(parameter);
    }
}
