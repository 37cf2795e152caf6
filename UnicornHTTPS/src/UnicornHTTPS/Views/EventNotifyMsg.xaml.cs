/*
 * Shows a notification card with a title, badge, body text, icon and an optional link, each
 * exposed as a bindable dependency property. Mouse-down on the close button collapses the card and
 * runs ExitCommand. Mouse-down on the link opens NotifyLink with the shell and then runs
 * ClickCommand. UpdateBadgeWidth resizes the badge to fit its current text, so the caller must
 * invoke it after the badge text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;

namespace UnicornHTTPS.Views
{
    /// <summary>
    /// EventNotifyMsg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EventNotifyMsg : UserControl
    {
        #region DependencyProperty - 외부에서 접근가능한 UI 요소들, 데이터 바인딩이 가능함
        /// <summary>
        /// Default text is "..." until a value is bound or set; BadgeTitleText and ContentText
        /// behave the same way.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(string), typeof(EventNotifyMsg), new PropertyMetadata("..."));
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public static readonly DependencyProperty BadgeTitleTextProperty =
            DependencyProperty.Register("BadgeTitleText", typeof(string), typeof(EventNotifyMsg), new PropertyMetadata("..."));
        public string BadgeTitleText
        {
            get { return (string)GetValue(BadgeTitleTextProperty); }
            set { SetValue(BadgeTitleTextProperty, value); }
        }

        public static readonly DependencyProperty ContentTextProperty =
            DependencyProperty.Register("ContentText", typeof(string), typeof(EventNotifyMsg), new PropertyMetadata("..."));
        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set { SetValue(ContentTextProperty, value); }
        }

        /// <summary>
        /// Defaults to the bell icon under the application's Resources/Images folder.
        /// </summary>
        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.Register("ImageUri", typeof(string), typeof(EventNotifyMsg), new PropertyMetadata(@"/Resources/Images/bell_icon.png"));
        public string ImageUri
        {
            get { return (string)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        /// <summary>
        /// Empty by default, which makes a link click do nothing at all, not even ClickCommand.
        /// </summary>
        public static readonly DependencyProperty NotifyLinkProperty =
            DependencyProperty.Register("NotifyLink", typeof(string), typeof(EventNotifyMsg), new PropertyMetadata(""));
        public string NotifyLink
        {
            get { return (string)GetValue(NotifyLinkProperty); }
            set { SetValue(NotifyLinkProperty, value); }
        }

        /// <summary>
        /// Executed after a link click with the clicked element as its parameter; null means
        /// nothing runs.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof(System.Windows.Input.ICommand), typeof(EventNotifyMsg), new UIPropertyMetadata(null));
        public System.Windows.Input.ICommand ClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public static readonly DependencyProperty ExitCommandProperty =
            DependencyProperty.Register("ExitCommand", typeof(System.Windows.Input.ICommand), typeof(EventNotifyMsg), new UIPropertyMetadata(null));
        public System.Windows.Input.ICommand ExitCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ExitCommandProperty); }
            set { SetValue(ExitCommandProperty, value); }
        }
        #endregion

        public EventNotifyMsg()
        {
            InitializeComponent();
        }

        #region Event - 마우스 클릭에 따른 닫기 및 링크 열기 처리

        private void closeBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hiding happens before ExitCommand runs, so the card is already collapsed when the
            // command sees it.
            thisCtl.Visibility = Visibility.Collapsed;
            // Receives the close button as its parameter; skipped when no command is bound.
            ExitCommand?.Execute(sender);
        }

        private void link_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(NotifyLink))
            {
                return;
            }
            try
            {
                // Process.Start hands the string to the shell, so a URL opens in the default
                // browser. Any failure to launch is ignored, and ClickCommand still runs.
                Process.Start(NotifyLink);
            }
            catch (Exception)
            {
            }
            ClickCommand?.Execute(sender);
        }
        #endregion

        public void UpdateBadgeWidth()
        {
            // Measures the badge text in the TextBlock's own font, size and style, using the
            // current culture and display-mode formatting.
            var ft = new FormattedText(badgeTitle.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    badgeTitle.FontFamily,
                    badgeTitle.FontStyle,
                    badgeTitle.FontWeight,
                    badgeTitle.FontStretch),
                badgeTitle.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display);
            // Adds 40 units of padding to the measured width: text 60 wide gives a badge 100 wide.
            // The background copies the width so both stay the same size.
            this.badgeTitle.Width = ft.Width + 40;
            this.badgeBackground.Width = this.badgeTitle.Width;
        }
    }
}
