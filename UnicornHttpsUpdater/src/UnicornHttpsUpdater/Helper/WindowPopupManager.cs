/*
 * Shows modal message boxes and one shared inquiry window, always by running the UI work through
 * the WPF application dispatcher, so callers on any thread can use these helpers.
 * Dispatcher.Invoke returns only after its delegate has finished, and the delegate ends with
 * ShowDialog, so the caller's next line runs after the dialog is closed and can read the user's
 * choice. The question-style box can lead into the inquiry window. That window is built once
 * around a static view model, and Init resets the view model each time the window is shown.
 */
using System;
using System.Windows;
using unicorn_win_util_dotnet.UnicornWinMVVM;
using UnicornHttpsUpdater.ViewModel;

using UnicornWinUtil;
using UnicornWinUtil.UI;
using UnicornWinUtil.UI.MsgBox;
using System.Windows.Threading;

namespace UnicornHttpsUpdater.Helper
{
    public static class WindowPopupManager
    {
        /// <summary>
        /// Created on the first call to PopupQNAWindow and then kept for the life of the process.
        /// Its Owner comes from the parentWindow passed on that first call only; later arguments
        /// are ignored.
        /// </summary>
        private static QNAWindow _QNAView;
        private static QNAViewModel _QnAViewModel = new QNAViewModel();


        public static void PopupMsgBoxInfo(string text, Window parentWindow = null)
        {
            MsgBoxInfo msgBox = null;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                msgBox = new MsgBoxInfo("유니콘 HTTPS", text)
                {
                    Owner = parentWindow,
                    MinWidth = 360,
                    MinHeight = 140,
                };

                msgBox.ShowDialog();
            }));

        }


        /// <summary>
        /// 미리 적용된 문자열로 MSG Popup하기
        /// </summary>
        public static void PopupMsgBoxQNABySetText(string text, Window parentWindow = null)
        {
            // Declared outside the delegate so the result can be read after Invoke returns.
            MsgBoxQNA msgBoxQna = null;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                msgBoxQna = new MsgBoxQNA("유니콘 HTTPS", string.Empty)
                {
                    Owner = parentWindow,
                    MinWidth = 360,
                    MinHeight = 140,
                };
                msgBoxQna.SetText(text);
                msgBoxQna.ShowDialog();

            }));

            // Invoke is synchronous, so at this point msgBoxQna has been assigned and its dialog
            // closed. The inquiry window opens only when the user picked that option.
            if(msgBoxQna.IsQNA == true)
            {
                PopupQNAWindow(parentWindow);
            }
        }

        public static void PopupQNAWindow(Window parentWindow = null)
        {
            UnicornWinLogApi.LogWriter.Write("QnA selected");
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_QNAView == null)
                {
                    _QNAView = new QNAWindow(_QnAViewModel)
                    {
                        Owner = parentWindow
                    };
                    _QnAViewModel.SetWindow(_QNAView);
                }

                // A window that is already visible is only brought to the front, because calling
                // ShowDialog on a window that is already shown throws in WPF.
                if (_QNAView.IsVisible == false)
                {
                    _QnAViewModel.Init();
                    _QNAView.ShowDialog();
                }
                else
                {
                    _QNAView.Activate();
                }
            }));
        }
    }
}
