/*
 * Shows the information window bound to a new InfoViewModel; Escape closes it, and closing clears
 * App.InfoView.
 */
using System;
using System.Windows;
using System.Windows.Input;
using UnicornHTTPS.ViewModels;

namespace UnicornHTTPS.Views
{
    ///  InfoWindow.xaml에 대한 상호 작용 논리
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
            DataContext = new InfoViewModel();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            App.InfoView = null;
            base.OnClosed(e);
        }
    }
}
