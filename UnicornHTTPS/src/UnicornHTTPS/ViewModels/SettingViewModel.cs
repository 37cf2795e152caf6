/*
 * Backs the settings window on top of ParamAccessor, and keeps two observable user DNS lists in
 * step with the stored string collections. The add, edit and remove commands take the address
 * family as their parameter. Each one opens an IPAddBoxWindow as a dialog, changes the in-memory
 * list and then copies the whole list back to the setting through WriteUserDnsList. Changes that
 * only matter while the bypass runs are gated on ParamAccessor.RunStatus. When the bypass is off,
 * they wait for the next start from MainViewModel.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using UnicornHTTPS.Helper;
using UnicornHTTPS.Views;
using UnicornHTTPS.WCF;
using UnicornWinUtil;

namespace UnicornHTTPS.ViewModels
{
    /// <summary>
    /// Settings window. Each setter writes the setting and saves it; while the bypass runs, DNS and
    /// bypass type changes are applied to the service at once.
    /// </summary>
    public class SettingViewModel : BaseViewModel
    {
        /// <summary>
        /// Name under which the autostart entry is registered and removed. Both calls use this same
        /// constant, so unregistering finds the entry that registering made.
        /// </summary>
        private const string AUTO_START_APP_NAME = "Unicorn HTTPS";

        public FilteringListViewModel FilteringListViewModel { get; } = new FilteringListViewModel();

        /// <summary>
        /// DNS.CLOUDFLARE, DNS.GOOGLE, DNS.USER or DNS.SYSTEM.
        /// </summary>
        public int DNSSetting
        {
            get { return ParamAccessor.DNSSetting; }
            set
            {
                // The value is written before Save, so the saved settings hold the new choice; the
                // bound view is told afterwards.
                ParamAccessor.DNSSetting = value;
                ParamAccessor.Save();
                OnPropertyChanged();

                // When the bypass is off, the new choice takes effect the next time
                // MainViewModel's StartBypass calls DNS.InitialDNS.
                if (ParamAccessor.RunStatus)
                {
                    DNS.InitialDNS();
                }
            }
        }

        /// <summary>
        /// Helper.Enums.BypassType as a number: 0 Normal, 1 ReverseFragmentation.
        /// </summary>
        public int BypassType
        {
            get { return ParamAccessor.BypassType; }
            set
            {
                ParamAccessor.BypassType = value;
                ParamAccessor.Save();
                OnPropertyChanged();

                if (ParamAccessor.RunStatus)
                {
                    // The running bypass is restarted with the new type. Both results are ignored
                    // here, so a failure only shows through the client's own logging, and the
                    // saved type and RunStatus stay as they are.
                    UnicornHttpsServiceClient.StopBypass();
                    UnicornHttpsServiceClient.StartBypass((Helper.Enums.BypassType)value);
                }
            }
        }

        /// <summary>
        /// True: the close button asks and exits. False: it hides the window to the tray.
        /// </summary>
        public bool CloseTray
        {
            get { return ParamAccessor.CloseTray; }
            set
            {
                ParamAccessor.CloseTray = value;
                ParamAccessor.Save();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When set, registers the app to start with Windows, passing /autostart; when cleared,
        /// removes that entry.
        /// </summary>
        public bool AutoStartMinimize
        {
            get { return ParamAccessor.AutoStartMinimize; }
            set
            {
                ParamAccessor.AutoStartMinimize = value;
                ParamAccessor.Save();
                OnPropertyChanged();

                if (value)
                {
                    // The path is wrapped in quotes so that a folder name with spaces stays a
                    // single argument.
                    UnicornWinRegistryApi.AutoStart.Register(AUTO_START_APP_NAME, "\"" + Assembly.GetEntryAssembly().Location + "\" /autostart");
                }
                else
                {
                    UnicornWinRegistryApi.AutoStart.UnRegister(AUTO_START_APP_NAME);
                }
            }
        }

        #region User DNS
        /// <summary>
        /// Copied from the settings once, when this view model is built. From then on these lists
        /// are the source, and WriteUserDnsList copies them back. Cast is needed because
        /// StringCollection is not generic.
        /// </summary>
        public ObservableCollection<string> UserDnsIPv4List { get; } = new ObservableCollection<string>(ParamAccessor.UserDnsIPv4List.Cast<string>());
        public ObservableCollection<string> UserDnsIPv6List { get; } = new ObservableCollection<string>(ParamAccessor.UserDnsIPv6List.Cast<string>());

        /// <summary>
        /// Bound to each list's selection and null when nothing is selected. Edit then finds index
        /// -1 and returns, and Remove returns false, so nothing is saved.
        /// </summary>
        public string SelectedUserDnsIPv4 { get; set; }
        public string SelectedUserDnsIPv6 { get; set; }

        private ICommand _AddUserDnsCommand;
        /// <summary>
        /// The command parameter is the list's EnumIPAddBoxType.
        /// </summary>
        public ICommand AddUserDnsCommand
        {
            get
            {
                return _AddUserDnsCommand ?? (_AddUserDnsCommand = new DelegateCommand(obj =>
                {
                    // The parameter must be a boxed EnumIPAddBoxType; any other value makes this
                    // unboxing cast throw.
                    var type = (EnumIPAddBoxType)obj;
                    // A null address opens the box empty.
                    var ip = ShowIPAddBox(type, null);
                    if (ip != null)
                    {
                        // No duplicate check is made, so an address already in the list is added a
                        // second time.
                        GetUserDnsList(type).Add(ip);
                        WriteUserDnsList(type);
                    }
                }));
            }
        }

        private ICommand _EditUserDnsCommand;
        public ICommand EditUserDnsCommand
        {
            get
            {
                return _EditUserDnsCommand ?? (_EditUserDnsCommand = new DelegateCommand(obj =>
                {
                    var type = (EnumIPAddBoxType)obj;
                    var list = GetUserDnsList(type);
                    // IndexOf finds the first equal string. If the same address appears at
                    // positions 0 and 2 and the one at 2 is selected, the one at 0 is the one
                    // edited.
                    int idx = list.IndexOf(GetSelectedUserDns(type));
                    if (idx < 0)
                    {
                        return;
                    }

                    // The box opens filled with the current address.
                    var ip = ShowIPAddBox(type, list[idx]);
                    if (ip != null)
                    {
                        // Setting by index replaces the item in place, so its position in the list
                        // is kept.
                        list[idx] = ip;
                        WriteUserDnsList(type);
                    }
                }));
            }
        }

        private ICommand _RemoveUserDnsCommand;
        public ICommand RemoveUserDnsCommand
        {
            get
            {
                return _RemoveUserDnsCommand ?? (_RemoveUserDnsCommand = new DelegateCommand(obj =>
                {
                    var type = (EnumIPAddBoxType)obj;
                    // Remove deletes only the first matching string; the setting is saved only
                    // when something was removed.
                    if (GetUserDnsList(type).Remove(GetSelectedUserDns(type)))
                    {
                        WriteUserDnsList(type);
                    }
                }));
            }
        }

        private ObservableCollection<string> GetUserDnsList(EnumIPAddBoxType type)
        {
            // Any type other than IPv6 falls back to the IPv4 list.
            return type == EnumIPAddBoxType.IPv6 ? UserDnsIPv6List : UserDnsIPv4List;
        }

        private string GetSelectedUserDns(EnumIPAddBoxType type)
        {
            return type == EnumIPAddBoxType.IPv6 ? SelectedUserDnsIPv6 : SelectedUserDnsIPv4;
        }

        /// <summary>
        /// Returns the accepted address, or null when the box was cancelled.
        /// </summary>
        private string ShowIPAddBox(EnumIPAddBoxType type, string ip)
        {
            // The settings window is passed as the dialog's owner.
            var ipAddBox = new IPAddBoxWindow(type, App.SettingView, ip);
            // ShowDialog blocks until the box closes, so IP is read only after the user has
            // accepted or cancelled.
            ipAddBox.ShowDialog();
            return ipAddBox.IP;
        }

        private void WriteUserDnsList(EnumIPAddBoxType type)
        {
            // The stored collection is cleared and refilled rather than replaced, so the same
            // StringCollection instance stays in the settings and the list order is kept.
            StringCollection settings = type == EnumIPAddBoxType.IPv6 ? ParamAccessor.UserDnsIPv6List : ParamAccessor.UserDnsIPv4List;
            settings.Clear();
            settings.AddRange(GetUserDnsList(type).ToArray());
            ParamAccessor.Save();

            // An edit reaches DNS at once only if the running bypass uses the user list. With
            // DNSSetting at DNS.GOOGLE, for example, editing a user address only saves it.
            if (ParamAccessor.RunStatus && ParamAccessor.DNSSetting == DNS.USER)
            {
                DNS.InitialDNS();
            }
        }
        #endregion
    }
}
