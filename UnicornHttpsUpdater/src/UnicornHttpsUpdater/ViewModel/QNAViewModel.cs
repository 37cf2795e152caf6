/*
 * Backs the inquiry form: four bound fields feed one command that checks the input, builds a mail,
 * can pack diagnostics into a zip, sends the mail over SMTP and closes the form. Diagnostics are
 * staged in a report folder. Three known log files are copied from each subfolder of the log root,
 * and a system info file with a deduplicated process list is added. The folder is then zipped,
 * with ArchiveEncoding used for the zip's encoding. SetWindow must be called before the command
 * runs, because every send attempt that gets past validation ends by closing that window. Init
 * clears the fields before each showing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using unicorn_win_util_dotnet.UnicornWinMVVM;
using UnicornHttpsUpdater.Helper;
using UnicornWinUtil;
using UnicornWinUtil.UI;
using Microsoft.AppCenter.Crashes;
using System.Linq;

namespace UnicornHttpsUpdater.ViewModel
{
    public class QNAViewModel : Observable
    {
        /// <summary>
        /// Only checked when the command runs: empty input gets a prompt, and text that MailAddress
        /// rejects gets an invalid-address message.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                Set(ref _EmailAddress, value , "EmailAddress");
            }
        }

        /// <summary>
        /// Holds an EnumProbremType value as an int. GetProblemTypeStr treats any value that
        /// matches no member as the user-defined type.
        /// </summary>
        public int ProblemType
        {
            get
            {
                return _ProblemType;
            }
            set
            {
                Set(ref _ProblemType, value, "ProblemType");
            }
        }


        public string MsgContent
        {
            get
            {
                return _MsgContent;
            }
            set
            {
                Set(ref _MsgContent, value, "MsgContent");
            }
        }

        /// <summary>
        /// When true, the command builds the diagnostics zip and attaches it before sending. It is
        /// true by default and after Init.
        /// </summary>
        public bool AttachFileEnable
        {
            get
            {
                return _AttachFileEnable;
            }
            set
            {
                Set(ref _AttachFileEnable, value, "AttachFileEnable");
            }
        }

        private enum EnumProbremType
        {
            USER_DEFINE = 0,
            BUG         = 1,
            FEATURE     = 2
        }

        public ICommand SendMailCommand
        {
            get
            {
                // Built on first access and cached, so bindings always get the same command
                // instance.
                return _SendMailCommand ?? (_SendMailCommand = new RelayCommand(() =>
                {
                    // The email is checked before the message, so when both are empty only the
                    // email prompt appears. None of the validation failures close the window.
                    if (string.IsNullOrEmpty(EmailAddress))
                    {
                        WindowPopupManager.PopupMsgBoxInfo("사용자 이메일을 입력하세요");
                    }
                    else
                    {
                        MailAddress fromMailAddr = null;
                        try
                        {
                            // MailAddress throws on malformed text. Any exception here is reported
                            // as an invalid address, and the command stops with the form still
                            // open.
                            fromMailAddr = new MailAddress(EmailAddress);
                        }
                        catch (Exception)
                        {
                            WindowPopupManager.PopupMsgBoxInfo("유효하지 않은 메일 주소입니다.");
                            return;
                        }

                        if (string.IsNullOrEmpty(MsgContent))
                        {
                            WindowPopupManager.PopupMsgBoxInfo("메시지 내용을 입력하세요");
                        }
                        else
                        {
                            MailMessage mailMsg = new MailMessage();
                            mailMsg.From = fromMailAddr;
                            mailMsg.To.Add("qna@helpdesk.example");
                            // The subject carries the sender's address, so the receiving inbox can
                            // tell inquiries apart without opening them.
                            mailMsg.Subject = "[유니콘 HTTPS] 윈도우 문의(" + EmailAddress + ")";
                            mailMsg.Body = BuildMessageFormat(MsgContent);

                            if (AttachFileEnable)
                            {
                                //문의하기 전에 첨부파일 생성하기
                                try
                                {
                                    //진단 정보 파일이 존재하면 제거
                                    if (File.Exists(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH))
                                    {
                                        // Forces a collection and waits for finalizers before
                                        // deleting. Objects from an earlier attempt that are no
                                        // longer referenced but still hold the zip open then
                                        // release it, so File.Delete is less likely to fail on a
                                        // locked file.
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        File.Delete(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH);
                                    }

                                    //진단 정보 폴더가 존재하면 삭제
                                    if (Directory.Exists(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH))
                                    {
                                        // The recursive delete gives a fresh, empty staging
                                        // folder, so copies left from an earlier attempt are not
                                        // zipped again.
                                        Directory.Delete(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH, true);
                                    }

                                    //진단 정보 폴더 생성
                                    Directory.CreateDirectory(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH);

                                    // Only the direct subfolders of the log root are walked. Files
                                    // that sit directly in the root are not collected. Each
                                    // subfolder is mirrored under the report folder by its own
                                    // name.
                                    string[] logDirectorys = Directory.GetDirectories(UnicornWinLogApi.FilePath.LOG_ROOT_DIRECTORY_PATH);
                                    foreach (var logDirectoryPath in logDirectorys)
                                    {
                                        var dirName = Path.GetFileName(logDirectoryPath);

                                        var destDiagDirPath = Path.Combine(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH, dirName);
                                        if (!Directory.Exists(destDiagDirPath))
                                        {
                                            Directory.CreateDirectory(destDiagDirPath);
                                        }

                                        //대상 폴더에 존재하는 로그 파일들을 진단 정보 폴더에 복사함
                                        string sourceAppLogFilePath     = Path.Combine(logDirectoryPath, UnicornWinLogApi.FilePath.APP_LOG_FILE_NAME);
                                        string sourceSvcLogFilePath     = Path.Combine(logDirectoryPath, UnicornWinLogApi.FilePath.SERVICE_LOG_FILE_NAME);
                                        string sourceUpLogFilePath      = Path.Combine(logDirectoryPath, UnicornWinLogApi.FilePath.UPDATER_LOG_FILE_NAME);

                                        string destAppLogFilePath       = Path.Combine(destDiagDirPath, UnicornWinLogApi.FilePath.APP_LOG_FILE_NAME);
                                        string destSvcLogFilePath       = Path.Combine(destDiagDirPath, UnicornWinLogApi.FilePath.SERVICE_LOG_FILE_NAME);
                                        string destUpLogFilePath        = Path.Combine(destDiagDirPath, UnicornWinLogApi.FilePath.UPDATER_LOG_FILE_NAME);

                                        // Each of the three log files is copied only if it exists,
                                        // with overwrite on. A subfolder that has none of them
                                        // still leaves an empty folder in the zip.
                                        if (File.Exists(sourceAppLogFilePath))
                                        {
                                            File.Copy(sourceAppLogFilePath, destAppLogFilePath, true);
                                        }

                                        if (File.Exists(sourceSvcLogFilePath))
                                        {
                                            File.Copy(sourceSvcLogFilePath, destSvcLogFilePath, true);
                                        }
                                        if (File.Exists(sourceUpLogFilePath))
                                        {
                                            File.Copy(sourceUpLogFilePath, destUpLogFilePath, true);
                                        }
                                    }

                                    //시스템 정보 생성 후 저장
                                    string sysInfoFilePath = Path.Combine(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH, UnicornWinLogApi.FilePath.SYS_INFO_FILE_NAME);
                                    StringBuilder sysInfoSb = new StringBuilder();
                                    sysInfoSb.AppendLine("--System Info--");
                                    sysInfoSb.AppendLine("User Id : " + UnicornUserIdApi.UserId);
                                    sysInfoSb.AppendLine("OS Product Name : " + UnicornWinRegistryApi.OsInfo.GetOsProductName());
                                    sysInfoSb.AppendLine("OS Version : " + UnicornWinVersionApi.GetOsVersion());
                                    sysInfoSb.AppendLine("App Version : " + UnicornWinVersionApi.GetAppVersion());
                                    sysInfoSb.AppendLine("Platform : " + UnicornWinVersionApi.GetPlatformVersion());
                                    sysInfoSb.AppendLine("--Process List--");
                                    Process[] processes = Process.GetProcesses();
                                    HashSet<string> processNameSet = new HashSet<string>();
                                    // The set keeps the first occurrence of each name, in
                                    // enumeration order. For example, a name shared by three
                                    // running processes is written once.
                                    foreach (var p in processes)
                                    {
                                        if (processNameSet.Contains(p.ProcessName))
                                        {
                                            continue;
                                        }
                                        sysInfoSb.AppendLine(p.ProcessName);
                                        processNameSet.Add(p.ProcessName);
                                    }
                                    UnicornWinLogApi.LogWriter.WriteFile(sysInfoFilePath, sysInfoSb.ToString());

                                    //진단 정보 파일 생성 후 저장
                                    ZipFile.CreateFromDirectory(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH, UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH, CompressionLevel.Optimal, false, new ArchiveEncoding());
                                    // The Attachment keeps the zip file open until mailMsg is
                                    // disposed. That is why cleanup after sending disposes the
                                    // message first.
                                    mailMsg.Attachments.Add(new Attachment(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH));
                                }
                                catch (Exception aException)
                                {
                                    // Any failure while gathering, writing or zipping stops the
                                    // whole send: the message is disposed and the command returns
                                    // with the form still open, so the user can retry or untick
                                    // attachments.
                                    UnicornWinLogApi.LogWriter.Write(aException, "Archive log.zip file");
                                    Crashes.TrackError(aException, UnicornAppCenterApi.AppCenterProperty);

                                    WindowPopupManager.PopupMsgBoxInfo(MAIL_ERR_GUIDE_MSG);
                                    mailMsg.Dispose();
                                    return;
                                }
                            }

                            // Port 587 with EnableSsl true means the connection upgrades to TLS
                            // with STARTTLS. UseDefaultCredentials is turned off so the explicit
                            // credentials below are used.
                            SmtpClient smtpClient = new SmtpClient("smtp.gmail.com", 587);
                            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.EnableSsl = true;
                            smtpClient.Credentials = new NetworkCredential(GetMailUserName(), GetMailPassword());

                            try
                            {
                                // The progress popup is disposed when the using block ends,
                                // whether the send succeeds or throws.
                                using (new ProgressPopUp("메일 보내는중...", null))
                                {
                                    smtpClient.Send(mailMsg);
                                    // Disposing the message here, before the collection, releases
                                    // the attachment's handle on the zip, so the delete below can
                                    // succeed. The staging folder and the zip are removed only
                                    // after a successful send.
                                    mailMsg.Dispose();
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                    if (File.Exists(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH))
                                    {
                                        File.Delete(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_ZIP_PATH);
                                    }

                                    if (Directory.Exists(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH))
                                    {
                                        Directory.Delete(UnicornWinLogApi.FilePath.DIAGNOSTIC_REPORT_DIRECTORY_PATH, true);
                                    }
                                }
                            }
                            catch (SmtpException ex)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine("Sending Mail");
                                // SmtpException also carries a status code, so it gets its own log
                                // text, and that text is attached to the tracked error. The shared
                                // property dictionary is copied before it is passed along.
                                sb.AppendLine(string.Format("Status Code : {0}, Message : {1}", ex.StatusCode, ex.Message));
                                UnicornWinLogApi.LogWriter.Write(ex, "Sending Mail");
                                UnicornWinLogApi.LogWriter.Write(sb.ToString());
                                ErrorAttachmentLog[] attachLogs = new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText(sb.ToString(), "SendMailException.txt") };
                                var properties = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                                Crashes.TrackError(ex, properties, attachLogs);

                                // Unlike the generic failure text, this message shows the
                                // exception's own message to the user.
                                WindowPopupManager.PopupMsgBoxInfo("문의 메시지 전송이 실패했습니다 : \n" + ex.Message + ".\n\n계속해서 문제가 발생할 경우 아래 메일 주소로 문의 부탁드립니다.\n이메일 : qna@helpdesk.example");
                            }
                            catch (Exception ex)
                            {
                                UnicornWinLogApi.LogWriter.Write(ex, "Send QnA , Send Mail");
                                Crashes.TrackError(ex, UnicornAppCenterApi.AppCenterProperty);

                                // Used for any failure other than SmtpException.
                                WindowPopupManager.PopupMsgBoxInfo(MAIL_ERR_GUIDE_MSG);
                            }
                            finally
                            {
                                // A failed send also lets go of the zip and the SMTP connection.
                                mailMsg.Dispose();
                                smtpClient.Dispose();
                            }
                            // Reached after every send attempt, whether it succeeded or failed, so
                            // the form closes even after an error popup. _Window must have been
                            // set through SetWindow, or this throws.
                            _Window.Close();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Shared failure text, used both when building diagnostics fails and when sending fails
        /// with an exception other than SmtpException.
        /// </summary>
        private const string MAIL_ERR_GUIDE_MSG = "문의 메시지 전송이 실패했습니다.\n계속해서 문제가 발생할 경우 아래 메일 주소로 문의 부탁드립니다.\n이메일 : qna@helpdesk.example";


        private string _EmailAddress;
        private int _ProblemType;
        private string _MsgContent;
        private bool _AttachFileEnable;
        private ICommand _SendMailCommand;
        private Window _Window;


        /// <summary>
        /// Sets the same defaults as Init, but writes the fields directly because nothing is bound
        /// yet.
        /// </summary>
        public QNAViewModel()
        {
            _EmailAddress = string.Empty;
            _ProblemType  = 0;
            _MsgContent   = string.Empty;
            _AttachFileEnable = true;
        }

        public void SetWindow(Window window)
        {
            _Window = window;
        }
        /// <summary>
        /// Goes through the property setters rather than the fields, so a form that is already
        /// bound sees the cleared values.
        /// </summary>
        public void Init()
        {
            EmailAddress = string.Empty;
            ProblemType  = 0;
            MsgContent   = string.Empty;
            AttachFileEnable = true;
        }

        /// <summary>
        /// Maps ProblemType to a label: 1 gives the bug label, 2 gives the feature label, and 0 or
        /// any other value, such as 7, falls to the user-defined label.
        /// </summary>
        private string GetProblemTypeStr()
        {
            string retVal = string.Empty;
            switch (ProblemType)
            {
                case (int)EnumProbremType.BUG:
                    retVal = "버그 제보";
                    break;

                case (int)EnumProbremType.FEATURE:
                    retVal = "기능 요청";
                    break;

                default:
                    retVal = "사용자 정의";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Builds the mail body from the sender address, the problem type label and a header line,
        /// followed by the user's message. For example, ProblemType 2 puts the feature label on the
        /// second line.
        /// </summary>
        private string BuildMessageFormat(string msg)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("사용자 메일 : " + EmailAddress);
            sb.AppendLine("문의 유형 : " + GetProblemTypeStr());
            sb.AppendLine("문의 내용 : ");
            sb.AppendLine(msg);

            return sb.ToString();
        }

        private string GetMailUserName()
        {
            return "SMTP_USER_PLACEHOLDER";
        }

        /// <summary>
        /// Copies a fixed string into a SecureString one character at a time. This is the form the
        /// NetworkCredential constructor takes for the SMTP login.
        /// </summary>
        private SecureString GetMailPassword()
        {
            SecureString secureString = new SecureString();
            foreach (char c in "SMTP_PASSWORD_PLACEHOLDER")
            {
                secureString.AppendChar(c);
            }

            return secureString;
        }
    }

    /// <summary>
    /// 보낸 메일에 OS language 영어인 경우 한글이 깨져서 들어가는 문제 해결
    /// </summary>
    class ArchiveEncoding : UTF8Encoding
    {
        public ArchiveEncoding() : base() { }

        /// <summary>
        /// Every backslash in the string is turned into a forward slash before UTF-8 encoding, so
        /// "logs\\app.log" is encoded as "logs/app.log". Only this GetBytes(string) overload is
        /// overridden; other encoding calls keep plain UTF-8 behavior.
        /// </summary>
        public override Byte[] GetBytes(string s)
        {
            s = s.Replace("\\", "/");
            return base.GetBytes(s);
        }
    }
}
