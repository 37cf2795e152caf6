using System;
using System.Windows.Input;

namespace unicorn_win_util_dotnet.UnicornWinMVVM
{
    public class RelayCommand : ICommand
    {
        private readonly Action _Execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public RelayCommand(Action execute)
        {
            _Execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _Execute();
    }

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
}
