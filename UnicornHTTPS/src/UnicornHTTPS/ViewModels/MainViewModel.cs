using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using unicorn_win_util_dotnet.UnicornWinMVVM;
using UnicornHTTPS.Helper;
using UnicornHTTPS.Helper.Enums;
using UnicornHTTPS.Views;
using UnicornHTTPS.WCF;

namespace UnicornHTTPS.ViewModels
{
    /// <summary>
    /// The main window's switch turns the HTTPS bypass on and off through the service, and the
    /// settings and notice commands.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private bool _VpnToggleButtonChecked;
        public bool VpnToggleButtonChecked
        {
            get { return _VpnToggleButtonChecked; }
            set
            {
                if (_VpnToggleButtonChecked == value)
                {
                    return;
                }
                _VpnToggleButtonChecked = value;
                OnPropertyChanged();

                if (value)
                {
                    StartBypass();
                }
                else
                {
                    StopBypass();
                    App.MainView.NotifyChange();
                }
            }
        }

        private ICommand _OptionCommand;
        public ICommand OptionCommand
        {
            get
            {
                return _OptionCommand ?? (_OptionCommand = new DelegateCommand(() =>
                {
                    // One settings window is kept and only hidden on close.
                    if (App.SettingView == null)
                    {
                        App.SettingView = new SettingWindow() { Owner = App.MainView };
                    }
                    App.SettingView.Show();
                    App.SettingView.Activate();
                }));
            }
        }

        private ICommand _EventNotifyExitCommand;
        public ICommand EventNotifyExitCommand
        {
            get
            {
                return _EventNotifyExitCommand ?? (_EventNotifyExitCommand = new DelegateCommand(() =>
                {
                    EventNotifyer.ConfirmCurrentNotify();
                }));
            }
        }

        /// <summary>
        /// Runs off the UI thread while the busy indicator shows. A failure asks to retry; without a
        /// retry what was started is stopped, the switch goes back off and the tray stays as it was.
        /// </summary>
        private void StartBypass()
        {
            App.MainView.SetBusyUIMode();

            Task.Run(() =>
            {
                bool isStarted;
                do
                {
                    isStarted = SystemCheckingManager.CheckFileVersion()
                        && UnicornHttpsServiceClient.StartService()
                        && UnicornHttpsServiceClient.StartBypass((BypassType)ParamAccessor.BypassType)
                        && DNS.InitialDNS();
                }
                while (!isStarted && WindowPopupManager.PopupMsgBoxRetry("HTTPS 우회를 시작하지 못하였습니다.") == MessageBoxResult.Yes);

                if (isStarted)
                {
                    ProcessFilterManager.InitProcessFilterList();
                    ParamAccessor.RunStatus = true;
                    ParamAccessor.Save();
                }
                else
                {
                    // What went through before the failure is stopped, so the service matches the switch.
                    StopBypass();
                }

                DispatchService.Invoke(() =>
                {
                    if (isStarted)
                    {
                        App.MainView.NotifyChange();
                    }
                    else
                    {
                        _VpnToggleButtonChecked = false;
                        OnPropertyChanged(nameof(VpnToggleButtonChecked));
                    }
                    App.MainView.UnsetBusyUIMode();
                });
            });
        }

        private void StopBypass()
        {
            UnicornHttpsServiceClient.StopBypass();
            UnicornHttpsServiceClient.StopDnsChange();
            ParamAccessor.RunStatus = false;
            ParamAccessor.Save();
        }
    }
}
