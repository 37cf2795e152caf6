/*
 * Shows the application's modal message boxes, the QnA window and the installed-app browser window
 * on the WPF UI thread, each owned by whichever app window is currently on top. Each popup method
 * runs its work through Application.Current.Dispatcher.Invoke, so a caller on any thread waits
 * until the modal dialog closes. It then reads the result from the dialog variable that the lambda
 * filled in. The retry and QnA boxes can go on to open PopupQNAWindow when the user chose QnA. The
 * QnA window and the installed-app window are each created once, kept in App fields and reused on
 * later calls.
 */
using System;
using System.Windows;
using UnicornHTTPS.Views.MsgBox;
using UnicornWinUtil.UI.MsgBox;

namespace UnicornHTTPS.Helper
{
    public static class WindowPopupManager
    {
        /// <summary>
        /// Checks the QnA, installed-app browser and settings windows in that order and returns the
        /// first one that is visible; if none is, App.MainView is returned without any check, so
        /// the result may be hidden or null.
        /// </summary>
        public static Window GetTopWindow()
        {
            if (App.QNAView != null && App.QNAView.IsVisible)
                return App.QNAView;

            if (App.InstalledAppBrowserView != null && App.InstalledAppBrowserView.IsVisible)
                return App.InstalledAppBrowserView;

            if (App.SettingView != null && App.SettingView.IsVisible)
                return App.SettingView;

            return App.MainView;
        }

        #region Helper Method

        /// <summary>
        /// A single view model is shared by the QnA window this class creates, and PopupQNAWindow
        /// calls Init on it before each showing.
        /// </summary>
        private static ViewModels.QNAViewModel _QnAViewModel = new ViewModels.QNAViewModel();

        #endregion Helper Method

        #region Quick Message Box

        public static MessageBoxResult PopupMsgBoxRetry(string text)
        {
            MsgBoxRetry dialog = null;
            // ShowDialog runs inside the invoked action, so Invoke returns only after the user
            // closes the box, and dialog is set by the time it is read below.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                dialog = new MsgBoxRetry(text)
                {
                    Owner = GetTopWindow(),
                    MinWidth = 360d,
                    MinHeight = 140d
                };
                dialog.ShowDialog();
            }));

            // This runs after the retry box has closed, so the QnA window opens as a follow-up
            // dialog rather than on top of the box.
            if (dialog.IsQNA)
            {
                PopupQNAWindow();
            }

            return dialog.Result;
        }

        public static void PopupMsgBoxQNA(string text)
        {
            MsgBoxQNA dialog = null;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                dialog = new MsgBoxQNA(ParamAccessor.UnicornTitle, text)
                {
                    Owner = GetTopWindow(),
                    MinWidth = 360d,
                    MinHeight = 140d
                };
                dialog.ShowDialog();
            }));
            if (dialog.IsQNA)
            {
                PopupQNAWindow();
            }
        }

        public static void PopupMsgBoxQNABySetText(string text)
        {
            MsgBoxQNA dialog = null;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // The box is built with empty text, and the message is applied through SetText
                // before it is shown.
                dialog = new MsgBoxQNA(ParamAccessor.UnicornTitle, string.Empty)
                {
                    Owner = GetTopWindow(),
                    MinWidth = 360d,
                    MinHeight = 140d
                };
                dialog.SetText(text);
                dialog.ShowDialog();
            }));
            if (dialog.IsQNA)
            {
                PopupQNAWindow();
            }
        }

        public static void PopupMsgBoxInfo(string text, Window parentWindow = null)
        {
            MsgBoxInfo dialog = null;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Like the other dialogs, the owner is looked up on the UI thread.
                var owner = parentWindow;
                // An explicit parentWindow takes precedence as owner; GetTopWindow is only the
                // fallback.
                if (owner == null)
                {
                    owner = GetTopWindow();
                }
                dialog = new MsgBoxInfo(ParamAccessor.UnicornTitle, text)
                {
                    Owner = owner,
                    MinWidth = 360d,
                    MinHeight = 140d
                };
                dialog.ShowDialog();
            }));
        }

        public static MessageBoxResult PopupMsgYesNo(string text)
        {
            MsgBoxYesNo dialog = null;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                dialog = new MsgBoxYesNo(text)
                {
                    Owner = GetTopWindow(),
                    MinWidth = 360d,
                    MinHeight = 140d
                };
                dialog.ShowDialog();
            }));
            return dialog.Result;
        }

        public static void PopupQNAWindow()
        {
            UnicornWinUtil.UnicornWinLogApi.LogWriter.Write("QnA selected");

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // The window is built only on the first call, so its Owner stays the window that
                // was on top at that time; SetWindow links the shared view model to it.
                if (App.QNAView == null)
                {
                    App.QNAView = new UnicornWinUtil.UI.QNAWindow(_QnAViewModel)
                    {
                        Owner = GetTopWindow()
                    };
                    _QnAViewModel.SetWindow(App.QNAView);
                }

                // A hidden window is re-initialised and shown modally, which blocks until it
                // closes; a window that is already visible is only activated, because WPF throws
                // if ShowDialog is called on a visible window.
                if (!App.QNAView.IsVisible)
                {
                    _QnAViewModel.Init();
                    App.QNAView.ShowDialog();
                }
                else
                {
                    App.QNAView.Activate();
                }
            }));
        }

        public static void PopupInstalledBrowserWindow()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Uses the same create-once pattern as the QnA window, but the view model is the
                // window's own VM rather than a shared field.
                if (App.InstalledAppBrowserView == null)
                {
                    App.InstalledAppBrowserView = new Views.InstalledAppBrowserWindows()
                    {
                        Owner = GetTopWindow()
                    };
                }

                if (!App.InstalledAppBrowserView.IsVisible)
                {
                    App.InstalledAppBrowserView.VM.Init();
                    App.InstalledAppBrowserView.ShowDialog();
                }
                else
                {
                    App.InstalledAppBrowserView.Activate();
                }
            }));
        }

        #endregion Quick Message Box
    }
}
