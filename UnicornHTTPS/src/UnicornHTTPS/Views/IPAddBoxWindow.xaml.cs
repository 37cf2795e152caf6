/*
 * Dialog for entering or editing one IP address, either IPv4 typed as four parts or IPv6 typed as
 * one string, chosen by EnumIPAddBoxType. The constructor picks which input box is visible,
 * prefills the fields from an existing address, centers the window on its parent and binds the
 * window to itself. OK or Enter validates the address with IPAddress.Parse and puts the result in
 * IP before closing. Cancel clears IP, so a caller reading IP after the dialog closes gets null on
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnicornHTTPS.Helper;

namespace UnicornHTTPS.Views
{
    /// IPAddBoxWindow.xaml에 대한 상호 작용 논리
    public partial class IPAddBoxWindow : Window
    {
        /// <summary>
        /// Holds the four octet strings behind the IPv4 input; the setter raises no change
        /// notification.
        /// </summary>
        private string[] _IPv4Address;
        public string[] IPv4Address
        {
            get
            {
                return _IPv4Address;
            }
            set
            {
                if (_IPv4Address == value)
                    return;
                _IPv4Address = value;
            }
        }

        private string _IPv6Address;
        public string IPv6Address
        {
            get
            {
                return _IPv6Address;
            }
            set
            {
                if (_IPv6Address == value)
                    return;
                _IPv6Address = value;
            }
        }


        private EnumIPAddBoxType _IPAddBoxType;

        /// <summary>
        /// Result of the dialog. It holds the starting address, becomes the validated address on OK
        /// and becomes null on Cancel.
        /// </summary>
        public string IP { get; set; }

        public IPAddBoxWindow()
        {
            InitializeComponent();
        }

        public IPAddBoxWindow(EnumIPAddBoxType ipType, Window parentWindow, string ip = null) : this()
        {
            IP = ip;
            _IPAddBoxType = ipType;
            // The title shows the enum member's name, such as IPv6.
            Title = ipType.ToString();

            if (ipType == EnumIPAddBoxType.IPv6)
            {
                ipv4InputBox.Visibility = Visibility.Hidden;
                ipv6InputBox.Visibility = Visibility.Visible;
                Width = 320;
                if (ip != null)
                    _IPv6Address = ip;
            }
            else
            {
                ipv4InputBox.Visibility = Visibility.Visible;
                ipv6InputBox.Visibility = Visibility.Hidden;
                Width = 250;
                if (ip != null)
                    _IPv4Address = ip.Split('.');
            }

            // A null ip means a new entry, so the button reads "add"; otherwise it reads "edit".
            if (ip == null)
                okButton.Content = "추가";
            else
                okButton.Content = "편집";

            // Centers the dialog on the parent. For a parent at Left 100 and 800 wide with this
            // 250-wide window: 100 + (800 - 250) / 2 = 375.
            Left = parentWindow.Left + (parentWindow.Width - Width) / 2;
            Top = parentWindow.Top + (parentWindow.Height - Height) / 2;


            // Set last so the bindings read the address fields already filled in above, since
            // their setters raise no notifications.
            DataContext = this;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
            else if (e.Key.Equals(Key.Return))
            {
                // Enter acts like the OK button; the null event args are never read.
                Add_Click(sender, null);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (_IPAddBoxType == EnumIPAddBoxType.IPv6)
            {
                try
                {
                    // Parse throws on null or malformed input, and an IPv4 address is refused the
                    // same way. The dialog then stays open and IP is left unchanged.
                    if (System.Net.IPAddress.Parse(IPv6Address).AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                        throw new FormatException();
                }
                catch (Exception)
                {
                    WindowPopupManager.PopupMsgBoxInfo("유효하지 않은 IP 주소입니다.", this);
                    return;
                }
                IP = IPv6Address;
            }
            else
            {
                // Returns an empty string for missing or incomplete parts, and Parse rejects it,
                // so the error popup shows.
                string ip = GetUserDNSStringByArray(IPv4Address);
                try
                {
                    System.Net.IPAddress.Parse(ip );
                }
                catch (Exception)
                {
                    WindowPopupManager.PopupMsgBoxInfo("유효하지 않은 IP 주소입니다.", this);
                    return;
                }
                IP = ip;
            }

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            IP = null;
            Close();
        }


        private string GetUserDNSStringByArray(string[] dnsAddr)
        {
            if (dnsAddr == null)
                return string.Empty;

            if (dnsAddr.Length != 4)
                return string.Empty;

            bool contentEmpty = false;
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0;i < 4;i++)
            {
                string addr = dnsAddr[i];
                if (addr == string.Empty)
                {
                    addr = "0";
                    contentEmpty = true;
                    break;
                }
                strBuilder.Append(addr);
                strBuilder.Append(".");
            }
            if (contentEmpty) // 문자열에 Empty가 존재하면 Empty를 리턴한다.
                return string.Empty;
            // Drops the trailing dot left after the fourth part.
            strBuilder.Remove(strBuilder.Length - 1, 1);
            return strBuilder.ToString();
        }
    }
}
