/*
 * Settings window that uses a newly created SettingViewModel as its DataContext and is hidden
 * instead of closed, so the same window and view model are reused each time it is shown.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnicornHTTPS.ViewModels;

namespace UnicornHTTPS.Views
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        private readonly SettingViewModel _vm;

        public SettingWindow()
        {
            InitializeComponent();
            _vm = new SettingViewModel();
            this.DataContext = _vm;

        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling and hiding keeps the window and its view model alive; the Close call made
            // for Escape in OnKeyDown also ends up here.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-initialises the filtering list each time the window becomes visible, not only on
            // first show.
            if ((bool)e.NewValue)
            {
                _vm.FilteringListViewModel.Init();
            }
        }

        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Hands each scroll event of the list to the view model's command.
            _vm.FilteringListViewModel.ScrollChangedCommand.Execute(e);
        }

        private void userDnsIPv4ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the newly selected DNS entry scrolled into view after the selection changes.
            userDnsIPv4ListBox.ScrollIntoView(userDnsIPv4ListBox.SelectedItem);
        }

        private void userDnsIPv6ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            userDnsIPv6ListBox.ScrollIntoView(userDnsIPv6ListBox.SelectedItem);
        }
    }
}
