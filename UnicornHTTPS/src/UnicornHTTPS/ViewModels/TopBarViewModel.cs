/*
 * Supplies close and minimize commands for a custom title bar. Each command is built on first
 * access and then cached, and it expects the target Window as its command parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace UnicornHTTPS.ViewModels
{
    public class TopBarViewModel : BaseViewModel
    {
        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // If the parameter is not a Window, the command does nothing.
                return _closeCommand ?? (_closeCommand = new DelegateCommand(obj =>{
                         Window wnd = obj as Window;
                         wnd?.Close();
                     }));
            }
        }

        private ICommand _minimizeCommand;
        public ICommand MinimizeCommand
        {
            get
            {
                return _minimizeCommand ?? (_minimizeCommand = new DelegateCommand(obj => {
                           Window wnd = obj as Window;
                           if (wnd != null)
                               wnd.WindowState = WindowState.Minimized;
                       }));
            }
        }
    }
}
