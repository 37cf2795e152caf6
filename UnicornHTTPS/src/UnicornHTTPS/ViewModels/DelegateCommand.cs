using System;
using unicorn_win_util_dotnet.UnicornWinMVVM;

namespace UnicornHTTPS.ViewModels
{
    /// <summary>
    /// A RelayCommand that takes an action with or without the command parameter.
    /// </summary>
    public class DelegateCommand : RelayCommand<object>
    {
        public DelegateCommand(Action execute) : base(obj => execute())
        {
        }

        public DelegateCommand(Action<object> execute) : base(execute)
        {
        }
    }
}
