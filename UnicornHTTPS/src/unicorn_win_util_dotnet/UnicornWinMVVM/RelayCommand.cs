using System;
using System.Windows.Input;

namespace unicorn_win_util_dotnet.UnicornWinMVVM
{
    /// <summary>
    /// Runs the action with the command parameter cast to T; it can always execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _Execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action<T> execute)
        {
            _Execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _Execute((T)parameter);
    }

    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute) : base(obj => execute())
        {
        }
    }
}
