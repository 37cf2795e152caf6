/*
 * Main window code-behind that keeps a MainViewModel switch reachable from both the window and a
 * system tray icon, and decides whether closing exits or hides to the tray. The constructor
 * creates the view model, the two tray icons and the tray menu. OnContentRendered then runs
 * one-time startup work, and ActiveEventNotify loads an event notice on a background task and
 * applies it on the UI thread. The toggle image, the tray item and SetVpnSwitch all change the
 * view model flag, while NotifyChange flips the tray item and icon on its own. _trayExit, set only
 * by CloseMainWindow, lets OnClosing skip the prompt and tray handling during a real shutdown.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UnicornHTTPS.ViewModels;
using UnicornWinUtil;
using WPFToggleSwitch;
using UnicornHTTPS.Helper;
using System.Windows.Forms;
using System.Drawing;
using static UnicornWinUtil.UnicornWinLogApi;
using unicorn_win_util_dotnet.UnicornWinMVVM;

namespace UnicornHTTPS.Views
{
    public partial class MainWindow : Window
    {
        #region Fields
        /// <summary>
        /// Created in InitializeNotifyIcon; if that constructor throws it stays null, and the later
        /// tray calls, each inside a try block, log and report the resulting error.
        /// </summary>
        NotifyIcon _notify;
        /// <summary>
        /// Icons for the on and off states, built from packaged PNGs; the tray starts with _off and
        /// NotifyChange swaps between them.
        /// </summary>
        System.Drawing.Icon _on;
        System.Drawing.Icon _off;

        /// <summary>
        /// Makes the tray balloon appear only on the first close that hides the window to the tray.
        /// </summary>
        bool _trayNotified;
        /// <summary>
        /// Set only by CloseMainWindow so OnClosing lets a real shutdown through.
        /// </summary>
        bool _trayExit;
        public MainViewModel _VM;

        /// <summary>
        /// Compared in WindowsStateChanged to detect a restore from Minimized to Normal.
        /// </summary>
        WindowState _PrevWindowState;
        /// <summary>
        /// Guards OnContentRendered so its startup work runs once even if content renders again.
        /// </summary>
        bool _Shown;
        #endregion

        #region Constructors
        public MainWindow()
        {
            InitializeComponent();
            // Recorded before subscribing so the first StateChanged has a baseline.
            _PrevWindowState = this.WindowState;

            StateChanged += WindowsStateChanged;

            // Created before the tray menu because InitializeNotifyIcon reads
            // VpnToggleButtonChecked and OptionCommand from it.
            _VM = new MainViewModel();
            this.DataContext = _VM;

            // Wraps the bitmap's GDI icon handle because NotifyIcon needs a System.Drawing.Icon,
            // not a WPF image.
            _on = System.Drawing.Icon.FromHandle((System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Resources/Images/statusBarMenuIcon.png", UriKind.Relative)).Stream) as Bitmap).GetHicon());
            _off = System.Drawing.Icon.FromHandle((System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Resources/Images/statusBarMenuIconOff.png", UriKind.Relative)).Stream) as Bitmap).GetHicon());

            InitializeNotifyIcon();

            _trayExit = false;
        }
        #endregion

        #region Overrides
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_Shown) return;
            _Shown = true;

            // Called with false here, while the tray's update item passes true.
            UpdaterExcuter.Excute(false);

            // Turns the switch on at startup when the stored run status is set.
            if (ParamAccessor.RunStatus)
            {
                _VM.VpnToggleButtonChecked = true;
            }

            ActiveEventNotify();
        }
        #endregion

        #region Methods
        public void HideWindowVisibility()
        {
            this.Visibility = Visibility.Hidden;
            HideNotifyIconVisible();
        }
        #endregion

        #region Notify Descript
        private void InitializeNotifyIcon()
        {
            // This is the WinForms ContextMenu, the type NotifyIcon.ContextMenu accepts.
            ContextMenu contextMenu = new ContextMenu();

            MenuItem infoMenu = new MenuItem("제품 정보", OpenInfoWindow);
            MenuItem openMenu = new MenuItem("보기", OpenWindowEventHandle);
            MenuItem updateMenu = new MenuItem("업데이트 확인", OpenUpdateWindow);
            MenuItem optionMenu = new MenuItem("설정", (d,e) => { _VM.OptionCommand.Execute(null); });
            MenuItem exitMenu = new MenuItem("종료", (d,e) => {

                // Stops the updater first; CloseMainWindow then sets _trayExit so OnClosing does
                // not prompt again.
                UpdaterExcuter.Kill();

                CloseMainWindow();
            });
            // Its checked state starts from the view model flag, which is still its initial value
            // here.
            var actMenu = new MenuItem("시작", ToggleVpnEventHandle)
            {
                Checked = _VM.VpnToggleButtonChecked
            };

            // Order matters: openMenu is index 0 and actMenu index 1, which NotifyChange relies
            // on; the "-" entries become separators.
            contextMenu.MenuItems.Add(openMenu);
            contextMenu.MenuItems.Add(actMenu);
            contextMenu.MenuItems.Add("-");
            contextMenu.MenuItems.Add(optionMenu);
            contextMenu.MenuItems.Add(updateMenu);
            contextMenu.MenuItems.Add(infoMenu);
            contextMenu.MenuItems.Add("-");
            contextMenu.MenuItems.Add(exitMenu);

            try
            {
                // Visible from the start; HideNotifyIconVisible is the only place it is hidden
                // again.
                this._notify = new NotifyIcon()
                {
                    Icon = _off,
                    Visible = true
                };
                _notify.DoubleClick += OpenWindowEventHandle;
                _notify.ContextMenu = contextMenu;
                _notify.Text = Properties.Resources.Title;
                _notify.BalloonTipTitle = Properties.Resources.Title;
                _notify.BalloonTipText = "현재 트레이에서 실행중입니다!";
            }
            catch (Exception ex)
            {
                LogWriter.Write(ex, "Create Notify Icon");
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
            }
        }
        public void NotifyChange()
        {
            try
            {
                // Index 1 is actMenu given the Add order in InitializeNotifyIcon; inserting an
                // item before it would make this flip the wrong entry.
                var menuItem = _notify.ContextMenu.MenuItems[1];

                // Flips instead of reading the view model, so it stays in step only if called once
                // per switch change; unchecked to checked shows "중지" and the _on icon.
                menuItem.Checked = !menuItem.Checked;

                menuItem.Text = menuItem.Checked ? "중지" : "시작";

                _notify.Icon = menuItem.Checked ? _on : _off;
            }
            catch (Exception ex)
            {
                LogWriter.Write(ex, "Change Notify Icon");
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
            }
        }

        private void ToggleVpnEventHandle(object sender, EventArgs e)
        {
            // Toggles only when raised by a tray MenuItem.
            var menu = sender as MenuItem;
            if (menu != null)
            {
                ToggleVpnSwitch();
            }
        }
        private void OpenInfoWindow(object sender, EventArgs e)
        {
            // App.InfoView is set while the dialog is open; ShowDialog blocks until it closes and
            // the field is then cleared, so a click meanwhile just activates the open window.
            if (App.InfoView == null)
            {
                App.InfoView = new InfoWindow { Owner = this };
                App.InfoView.ShowDialog();
                App.InfoView = null;
            }
            else
            {
                App.InfoView.Activate();
            }
        }
        private void OpenUpdateWindow(object sender, EventArgs e)
        {
            UpdaterExcuter.Excute(true);
        }
        private void OpenWindowEventHandle(object sender, EventArgs e)
        {
            OpenWindow();
        }
        private void OpenWindow()
        {
            // Only a minimized window is shown and restored; OnClosing leaves a tray-hidden window
            // minimized, so this also brings it back from the tray.
            if (WindowState.Equals(WindowState.Minimized))
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            }
            // Turning Topmost on then off brings the window to the front without leaving it pinned
            // above others.
            this.Topmost = true;
            this.Topmost = false;
        }
        public void InvokeUI_OpenWindow()
        {
            // Marshals onto the window's dispatcher so callers on other threads can open it.
            Dispatcher.Invoke(() => OpenWindow());
        }
        #endregion

        #region Events
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_trayExit)
            {
                // With CloseTray set, closing exits after a Yes/No confirm; otherwise the close is
                // cancelled and the window goes to the tray.
                if (ParamAccessor.CloseTray)
                {
                    if (WindowPopupManager.PopupMsgYesNo("종료하시겠습니까?") == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        UpdaterExcuter.Kill();
                    }
                }
                else
                {
                    e.Cancel = true;
                    // Minimizing before Hide lets OpenWindow's minimized check restore it later.
                    this.WindowState = WindowState.Minimized;
                    if (!_trayNotified)
                    {
                        _trayNotified = true;
                        // Shows the balloon from a background task one second later, once per run.
                        Task.Run(() => {
                            Task.Delay(1000).Wait();
                            try
                            {
                                _notify.ShowBalloonTip(2000);
                            }
                            catch (Exception ex)
                            {
                                LogWriter.Write(ex, "Notify Icon show balloontip");
                                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
                            }
                        });
                    }
                    Hide();
                }
            }

            // Only a close that was not cancelled hides the tray icon, so it does not linger after
            // exit.
            if (!e.Cancel)
            {
                LogWriter.Write("Close App");
                HideNotifyIconVisible();
            }

            base.OnClosing(e);
        }
        private void OnWindowActivated(object sender, EventArgs e)
        {

        }
        private void OnWindowDeactivated(object sender, EventArgs e)
        {

        }
        private void OnDockPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, so the error is ignored.
                this.DragMove();
            }
            catch (Exception) { }
        }
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes only when CloseTray is off, where OnClosing turns the close into
            // hiding to the tray.
            if (e.Key.Equals(Key.Escape) && !ParamAccessor.CloseTray)
            {
                Close();
            }
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleVpnSwitch();
        }
        private void ToggleVpnSwitch()
        {
            _VM.VpnToggleButtonChecked = !_VM.VpnToggleButtonChecked;
        }
        public void SetVpnSwitch(bool val)
        {
            _VM.VpnToggleButtonChecked = val;
        }
        #endregion

        private void HideNotifyIconVisible()
        {
            try
            {
                _notify.Visible = false;
            }
            catch (Exception ex)
            {
                LogWriter.Write(ex, "Hide Window Visibility");
                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);
            }
        }

        public void SetBusyUIMode()
        {
            // Hiding the toggle while busy keeps it from taking clicks; UnsetBusyUIMode reverses
            // the swap.
            ucIndicator.Visibility = Visibility.Visible;
            ucToggleSw.Visibility = Visibility.Hidden;
        }
        public void UnsetBusyUIMode()
        {
            ucIndicator.Visibility = Visibility.Hidden;
            ucToggleSw.Visibility = Visibility.Visible;
        }
        public void CloseMainWindow()
        {
            // Set before Shutdown so the OnClosing that shutdown raises skips the prompt and tray
            // handling.
            _trayExit = true;
            System.Windows.Application.Current.Shutdown();
        }

        private void WindowsStateChanged(object sender, EventArgs e)
        {
            // restore message when app is brought up from taskbar
            if (_PrevWindowState == WindowState.Minimized &&
                WindowState == WindowState.Normal)
            {
                ActiveEventNotify();
            }

            // Updated after the check so the next change compares against this state.
            _PrevWindowState = this.WindowState;
        }
        private void ActiveEventNotify()
        {
            // Fetches the notice off the UI thread and applies it through DispatchService; a null
            // result collapses the notice panel.
            Task.Run(() =>
            {
                NotifyInformation eventNotifyInfo = EventNotifyer.GetNotify();

                DispatchService.Invoke(()=> {
                    if (eventNotifyInfo == null)
                    {
                        eventNotifyMsg.Visibility = Visibility.Collapsed;
                        return;
                    }

                    eventNotifyMsg.Visibility = Visibility.Visible;

                    // Empty fields get placeholders: "..." for text and the bundled bell image for
                    // a missing image URL.
                    if (string.IsNullOrEmpty(eventNotifyInfo.title))
                    {
                        eventNotifyMsg.TitleText = "...";
                    }
                    else
                    {
                        eventNotifyMsg.TitleText = eventNotifyInfo.title;
                    }

                    if (string.IsNullOrEmpty(eventNotifyInfo.content))
                    {
                        eventNotifyMsg.ContentText = "...";
                    }
                    else
                    {
                        eventNotifyMsg.ContentText = eventNotifyInfo.content;
                    }

                    if (string.IsNullOrEmpty(eventNotifyInfo.imageUrl))
                    {
                        eventNotifyMsg.ImageUri = "/Resources/Images/bell_icon.png";
                    }
                    else 
                    {
                        eventNotifyMsg.ImageUri = eventNotifyInfo.imageUrl;
                    }

                    if (string.IsNullOrEmpty(eventNotifyInfo.badgeTitle))
                    {
                        eventNotifyMsg.BadgeTitleText = "...";
                    }
                    else
                    {
                        eventNotifyMsg.BadgeTitleText = eventNotifyInfo.badgeTitle;
                    }

                    eventNotifyMsg.UpdateBadgeWidth();

                    // The link is assigned as given, with no placeholder.
                    eventNotifyMsg.NotifyLink = eventNotifyInfo.link;
                });
            });
        }
    }
}
