/*
 * Backs the about view with two fixed contact strings and the app version, read once when the view
 * model is built, plus commands that open the license file, open the web link and show the Q&A
 * window.
 */
using System.Diagnostics;
using System.Windows.Input;
using UnicornWinUtil;
using UnicornHTTPS.Helper;

namespace UnicornHTTPS.ViewModels
{
    class InfoViewModel : BaseViewModel
    {
        public string Link => "http://www.product-site.example";
        public string Email => "support@product-site.example";

        private ICommand _openLicenseCommand;
        public ICommand OpenLicenseCommand
        {
            get
            {
                return _openLicenseCommand ??
                       (_openLicenseCommand = new DelegateCommand(() =>
                       {
                           // Taken from the executable's folder, whatever the working directory,
                           // and opened by its file association.
                           Process.Start(System.IO.Path.Combine(ParamAccessor.APP_START_PATH, "LICENSE.html"));
                       }));
            }
        }

        private ICommand _webPageCommand;
        public ICommand WebPageCommand
        {
            get
            {
                return _webPageCommand ??
                       (_webPageCommand = new DelegateCommand(() =>
                       {
                           // Opens Link, the same string the view binds to, through Process.Start.
                           Process.Start(this.Link);
                       }));
            }
        }

        private ICommand _emailCommand;
        public ICommand EmailCommand
        {
            get { return _emailCommand ??
                        (_emailCommand = new DelegateCommand(() =>
                        {
                            // The Email string is not used here; this command opens the Q&A window
                            // instead.
                            WindowPopupManager.PopupQNAWindow();
                        }
                    ));
            }
        }

        private string _version;

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged();
            }
        }

        public InfoViewModel()
        {
            // Read once at construction; the setter calls OnPropertyChanged, so a later assignment
            // is reported to the view too.
            Version = UnicornWinVersionApi.GetAppVersion();
        }
    }
}
