/*
 * A window bound to a passed view model that hides instead of closing, so the same instance can be
 * shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;

namespace UnicornWinUtil.UI
{
    public partial class QNAWindow : Window
    {
        public QNAWindow()
        {
            this.InitializeComponent();
        }

        public QNAWindow(object vm):this()
        {
            this.DataContext = vm;       
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the window alive for reuse.
            e.Cancel = true;
            this.Hide();
            base.OnClosing(e);
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through Close, which OnClosing turns into a hide.
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }

        }
    }

}
