/*
 * Backs an inquiry form whose bindable properties hold the sender's address, the problem type, the
 * message text and an attachment flag. The send command checks that the address is non-empty and
 * parses as a mail address, and that the message is non-empty. It stops with a popup at the first
 * failed check. Once the checks pass, it builds a mailto URI from the inputs plus the app and OS
 * versions and passes it to Process.Start. After any send attempt the window given to SetWindow is
 * closed, so SetWindow must be called before the command runs.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using unicorn_win_util_dotnet.UnicornWinMVVM;
using UnicornHTTPS.Helper;
using UnicornWinUtil;

namespace UnicornHTTPS.ViewModels
{

    public class QNAViewModel : Observable
    {
        private string _EmailAddress;
        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { Set(ref _EmailAddress, value); }
        }

        private int _ProblemType;
        /// <summary>
        /// Holds an EnumProbremType value as an int; values outside 0 to 2 are labelled as the
        /// user-defined type.
        /// </summary>
        public int ProblemType
        {
            get { return _ProblemType; }
            set { Set(ref _ProblemType, value); }
        }

        private string _MsgContent;
        public string MsgContent
        {
            get { return _MsgContent; }
            set { Set(ref _MsgContent, value); }
        }

        private Boolean _AttachFileEnable;
        public Boolean AttachFileEnable
        {
            get { return _AttachFileEnable; }
            set { Set(ref _AttachFileEnable, value); }
        }

        private ICommand _SendMailCommand;
        /// <summary>
        /// Created on first access and cached in _SendMailCommand, so repeated reads return the
        /// same command instance.
        /// </summary>
        public ICommand SendMailCommand => _SendMailCommand ??
            (_SendMailCommand = new RelayCommand(() =>
            {
                if (string.IsNullOrEmpty(EmailAddress))
                {
                    WindowPopupManager.PopupMsgBoxInfo("사용자 이메일을 입력하세요");
                    return;
                }

                try
                {
                    // Built only to validate: MailAddress throws on a malformed address such as
                    // "abc", and the object is discarded.
                    new MailAddress(EmailAddress);
                }
                catch (Exception)
                {
                    WindowPopupManager.PopupMsgBoxInfo("유효하지 않은 메일 주소입니다.");
                    return;
                }

                if (string.IsNullOrEmpty(MsgContent))
                {
                    WindowPopupManager.PopupMsgBoxInfo("메시지 내용을 입력하세요");
                    return;
                }

                try
                {
                    StringBuilder str = new StringBuilder();
                    str.Append("mailto:helpdesk@support.example");
                    str.Append("?subject=[유니콘 HTTPS] 윈도우 문의(" + EmailAddress + ")");
                    str.Append("&body=" + BuildMessageFormat(MsgContent));
                    // A failure to start the mailto URI is logged, reported to the crash tracker
                    // and shown as a guide popup instead of propagating.
                    Process.Start(str.ToString());
                }
                catch (Exception err)
                {
                    UnicornWinLogApi.LogWriter.Write(err, "Send QnA , Send Mail");
                    Crashes.TrackError(err, UnicornAppCenterApi.AppCenterProperty);
                    WindowPopupManager.PopupMsgBoxInfo(MAIL_ERR_GUIDE_MSG);
                }

                // Reached both after a send and after the error popup, but not after a validation
                // return, so invalid input leaves the form open.
                _Window.Close();
            })
        );

        private const string MAIL_ERR_GUIDE_MSG = "문의 메시지 전송이 실패했습니다.\n계속해서 문제가 발생할 경우 아래 메일 주소로 문의 부탁드립니다.\n이메일 : helpdesk@support.example";

        private enum EnumProbremType
        {
            USER_DEFINE = 0,
            BUG = 1,
            FEATURE = 2,
        };


        public QNAViewModel()
        {
            _EmailAddress = string.Empty;
            _ProblemType = 0;
            _MsgContent = string.Empty;
            _AttachFileEnable = true;
        }

        private Window _Window;

        public void SetWindow(Window window)
        {
            _Window = window;
        }

        /// <summary>
        /// Restores the constructor's defaults, but through the property setters rather than by
        /// writing the fields directly.
        /// </summary>
        public void Init()
        {
            EmailAddress = string.Empty;
            ProblemType = 0;
            MsgContent = string.Empty;
            AttachFileEnable = true;
        }

        /// <summary>
        /// Any unknown value, such as 7, falls back to the same label as USER_DEFINE.
        /// </summary>
        private string GetProblemTypeStr()
        {
            string str = string.Empty;

            switch (ProblemType)
            {
                case (int)EnumProbremType.USER_DEFINE:
                    str = "사용자 정의";
                    break;
                case (int)EnumProbremType.BUG:
                    str = "버그 제보";
                    break;
                case (int)EnumProbremType.FEATURE:
                    str = "기능 요청";
                    break;
                default:
                    str = "사용자 정의";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Writes one header line each for the sender, the app version, the OS version and the
        /// type, each ending in an encoded CRLF, and then appends the message. For example, msg
        /// "a&amp;b\nc" adds "a%26b%0D%0Ac%0D%0A".
        /// </summary>
        private string BuildMessageFormat(string msg)
        {
            StringBuilder str = new StringBuilder();
            str.Append("사용자 메일 : " + EmailAddress + "%0D%0A");
            str.Append("앱 버전 : " + UnicornWinVersionApi.GetAppVersion() + "%0D%0A");
            str.Append("OS 버전 : " + UnicornWinVersionApi.GetOsVersion() + "%0D%0A");
            str.Append("문의 유형 : " + GetProblemTypeStr() + "%0D%0A");
            str.Append("문의 내용 : %0D%0A");
            // The URI's reserved characters % & # are encoded, % first, and every line break,
            // CRLF or a bare LF, becomes %0D%0A.
            str.Append(msg.Replace("%", "%25").Replace("&", "%26").Replace("#", "%23").Replace("\r\n", "\n").Replace("\n", "%0D%0A"));
            // Ends the body with one more encoded line break after the message.
            str.Append("%0D%0A");
            return str.ToString();
        }
    }
}
