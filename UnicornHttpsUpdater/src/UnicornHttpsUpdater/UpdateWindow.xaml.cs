/*
 * Displays the new version and the change log HTML in a browser control. Once the page loads, it
 * hooks the document's clicks so that links open through the shell. The Update button passes the
 * work to App.Update with this window as owner. Closing the window ends the updater.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Navigation;
using mshtml;
using UnicornHttpsUpdater.Helper;

namespace UnicornHttpsUpdater
{
    /// <summary>
    /// Shows the new version and its change log, and offers the update.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly UpdateInformation _UpdateInformation;

        internal UpdateWindow(UpdateInformation updateInformation)
        {
            InitializeComponent();

            _UpdateInformation = updateInformation;
            versionText.Text = "새 버전 " + updateInformation.appVersion.New + " 이(가) 있습니다.";
            // A null or empty change log is sent as a single space, so the browser still has some
            // text to load.
            changeLogBrowser.NavigateToString(string.IsNullOrEmpty(updateInformation.updateInfo.ChangeLog) ? " " : updateInformation.updateInfo.ChangeLog);
        }

        /// <summary>
        /// Links in the change log open in the user's browser instead of inside the window.
        /// </summary>
        private void ChangeLogBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The document is a COM object, so ComAwareEventInfo is used to attach a handler to
            // its onclick event.
            new ComAwareEventInfo(typeof(HTMLDocumentEvents2_Event), nameof(HTMLDocumentEvents2_Event.onclick))
                .AddEventHandler(changeLogBrowser.Document, new HTMLDocumentEvents2_onclickEventHandler(OnDocumentClick));
        }

        private bool OnDocumentClick(IHTMLEventObj pEvtObj)
        {
            IHTMLElement element = pEvtObj.srcElement;
            // Only a click whose source element is itself an A tag counts. A click on bold text
            // inside a link has that inner element as its source and is left to the browser.
            if (element == null || element.tagName != "A")
            {
                // Returning true lets the click's default action go ahead; returning false cancels
                // it, so the link does not navigate inside the window.
                return true;
            }

            Process.Start(element.getAttribute("href").ToString());
            return false;
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open while App.Update restarts as administrator or downloads the
            // setup.
            App.Update(_UpdateInformation, this);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void QNA_Click(object sender, RoutedEventArgs e)
        {
            WindowPopupManager.PopupQNAWindow(this);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // The window is the updater's only UI on this path, so closing it shuts the updater
            // down.
            Application.Current.Shutdown();
        }
    }
}
