/*
 * Window listing installed apps, backed by InstalledAppBrowserViewModel. Closing never destroys
 * it. OnClosing cancels the view model's progress, cancels the close and hides the window, so the
 * same instance and view model can be shown again. Null cases and exceptions met while closing go
 * to App Center Crashes instead of being thrown. List scroll events are passed to the view model's
 * ScrollChangedCommand.
 */
using System;
using System.Windows;
using System.Windows.Input;
using UnicornHTTPS.ViewModels;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.AppCenter.Crashes;

namespace UnicornHTTPS.Views
{
    ///  InstalledAppBrowserWindows.xaml에 대한 상호 작용 논리
    public partial class InstalledAppBrowserWindows : Window
    {
        /// <summary>
        /// Created once per window and given the window itself.
        /// </summary>
        public readonly InstalledAppBrowserViewModel VM;
        
        public InstalledAppBrowserWindows()
        {
            InitializeComponent();
            VM = new InstalledAppBrowserViewModel(this);
            DataContext = VM;
        }

        protected override void OnClosing(CancelEventArgs e) // 윈도우 숨김
        {
            try
            {
                if (VM == null)
                {
                    Crashes.TrackError(new Exception("InstalledAppBrowserWindows, VM is null"));
                }
                else 
                {
                    VM.CancelProgress();
                }

                if (e == null)
                {
                    Crashes.TrackError(new Exception("InstalledAppBrowserWindows, CancelEventArgs is null"));
                }
                else 
                {
                    // Cancelling keeps the window alive; Hide below makes it look closed.
                    e.Cancel = true;
                }
                
                Hide();
                base.OnClosing(e);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Goes through OnClosing, so Escape hides the window.
                Close();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type TChild,
        /// checking each child before its own subtree; returns null when none is found.
        /// </summary>
        private static TChild FindChild<TChild>(DependencyObject dependencyObject) where TChild : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(dependencyObject);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child != null && child is TChild)
                {
                    return (TChild)child;
                }
                TChild result = FindChild<TChild>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return default(TChild);
        }

        private void ListView_ScrollChanged( object sender, ScrollChangedEventArgs e )
        {
            // Passes the raw ScrollChangedEventArgs to the view model as the command parameter.
            VM.ScrollChangedCommand.Execute(e); // Scroll event Relay패턴으로 ViewModel에 전달
        }
    }
}
