/*
 * Represents an app in the installed-app browser. Its ItemSelected toggle reports back to the
 * owning browser view model, which keeps a count of selected items and enables or disables its add
 * button from that count.
 */
using System.Windows;
using UnicornHTTPS.ViewModels.SubFilteringList;

namespace UnicornHTTPS.ViewModels.SubInstalledAppBrowser
{
    public class VmInstalledAppInfo : VmAppInfo
    {
        private bool _ItemSelected;
        public bool ItemSelected
        {
            get { return _ItemSelected; }
            set
            {
                Set(ref _ItemSelected, value);

                // With no browser view model, the selection is only stored.
                if (_InstalledAppBrowserViewModel != null)
                {
                    if (_ItemSelected)
                    {
                        _InstalledAppBrowserViewModel.IncreaseSelectedItemCount();
                    }
                    else
                    {
                        _InstalledAppBrowserViewModel.DecreaseSelectedItemCount();
                    }
                    // Runs after the count update so the button state reflects this change.
                    _InstalledAppBrowserViewModel.UpdateAddButtonEnable();
                }
            }
        }

        private InstalledAppBrowserViewModel _InstalledAppBrowserViewModel;

        public VmInstalledAppInfo(InstalledAppBrowserViewModel installedAppBrowserViewModel, string filePath) : base(filePath)
        {
            _InstalledAppBrowserViewModel = installedAppBrowserViewModel;
        }
    }
}
