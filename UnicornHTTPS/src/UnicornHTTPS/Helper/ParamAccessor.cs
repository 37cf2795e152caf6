/*
 * Central access point for the app's persisted settings and fixed values. Most properties read and
 * write straight through to Settings.Default, so assignments only reach disk when Save is called.
 * Save serializes writes with a lock. If saving fails, it logs the running processes and which
 * process holds the settings file, then reports a handled error with those texts attached. Upgrade
 * carries settings over from a previous application version and reports failures instead of
 * throwing. The remaining members are constants, paths assigned elsewhere, and a default icon
 * loaded on first use.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Media;
using UnicornHTTPS.Properties;
using UnicornWinUtil;

namespace UnicornHTTPS.Helper
{
    static class ParamAccessor
    {
        #region 설정 파일
        public static string PROP_FILE_PATH { get; set; }
        public static string PROP_FILE_FOR_REPORT_PATH { get; set; }

        public static string APP_START_PATH { get; set; }

        /// <summary>
        /// DNS Setting Type
        /// </summary>
        public static int DNSSetting
        {
            get
            {
                // Holds one of the DNS class constants: 0 Cloudflare, 1 Google, 2 user, 3 system.
                return Settings.Default.DNSSetting;
            }
            set
            {
                Settings.Default.DNSSetting = value;
            }
        }

        /// <summary>
        /// 창 닫기 버튼 사용 Flag : true - 프로그램 종료 / false - 트레이 최소화
        /// </summary>
        public static bool CloseTray
        {
            get
            {
                return Settings.Default.CloseTray;
            }
            set
            {
                Settings.Default.CloseTray = value;
            }
        }

        /// <summary>
        /// 업데이트 공지 버젼 (제일 첨에는 null 세팅)
        /// </summary>
        public static string NotifyUpdate
        {
            get
            {
                return Settings.Default.NotifyUpdate;
            }
            set
            {
                Settings.Default.NotifyUpdate = value;
            }
        }

        /// <summary>
        /// OS 시작시 자동 실행 Flag
        /// </summary>
        public static bool AutoStartMinimize
        {
            get
            {
                return Settings.Default.AutoStartMinimize;
            }
            set
            {
                Settings.Default.AutoStartMinimize = value;
            }
        }

        /// <summary>
        /// 마지막 실행 상태 Flag
        /// </summary>
        public static bool RunStatus
        {
            get
            {
                return Settings.Default.RunStatus;
            }
            set
            {
                Settings.Default.RunStatus = value;
            }
        }

        /// <summary>
        /// 우회 프로세스 필터링 리스트
        /// </summary>
        public static StringCollection FilteringList
        {
            get
            {
                // Each entry is a "path,True" or "path,False" line written by
                // ProcessFilterManager. The value may be null until that code replaces it with an
                // empty collection.
                return Settings.Default.FilteringList;
            }
            set
            {
                Settings.Default.FilteringList = value;
            }
        }

        /// <summary>
        /// 유저 설정 DNS (IPv4)
        /// </summary>
        public static StringCollection UserDnsIPv4List
        {
            get
            {
                // These strings are converted to addresses by DNS.InitialDNS when the user DNS
                // setting is chosen.
                return Settings.Default.UserDnsIPv4List;
            }
            set
            {
                Settings.Default.UserDnsIPv4List = value;
            }
        }

        /// <summary>
        /// 유저 설정 DNS (IPv6)
        /// </summary>
        public static StringCollection UserDnsIPv6List
        {
            get
            {
                return Settings.Default.UserDnsIPv6List;
            }
            set
            {
                Settings.Default.UserDnsIPv6List = value;
            }
        }

        /// <summary>
        /// 버그 신고를 위한 파일 로그를 한번은 보냄
        /// </summary>
        public static bool OnceLogFlag
        {
            get
            {
                return Settings.Default.OnceLogFlag;
            }
            set
            {
                Settings.Default.OnceLogFlag = value;
            }
        }

        /// <summary>
        /// 알림창에서 숨김 선택시 다음 부터 알림창을 보여줄지 결정하는 ID 리스트
        /// </summary>
        public static StringCollection EventNotifyIdList
        {
            get
            {
                // Ids of confirmed event notices, stored as strings. EventNotifyer replaces a null
                // value with an empty collection.
                return Settings.Default.EventNotifyIdList;
            }
            set
            {
                Settings.Default.EventNotifyIdList = value;
            }
        }

        /// <summary>
        /// 우회 타입
        /// </summary>
        public static int BypassType
        {
            get
            {
                // Read and written straight through to Settings.Default like the others; it is not
                // persisted until Save runs.
                return Settings.Default.BypassType;
            }
            set
            {
                Settings.Default.BypassType = value;
            }
        }

        #endregion

        #region 설정 Save
        /// <summary>
        /// Shared by every Save call, so concurrent saves never write the settings file at the same
        /// time.
        /// </summary>
        private static object saveLockObj = new object();

        public static void Save()
        {
            try
            {
                lock (saveLockObj)
                {
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Save Properties File");

                // The process list is captured first so it can be both logged and attached to the
                // report.
                string processList = UnicornWinProcessApi.GetProcessListContent();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Who is Locking - prop file");
                // Each exception type exposes the file path in its own way, so each has its own
                // helper. Other exception types add only the header line.
                if (ex is System.Configuration.ConfigurationErrorsException)
                {
                    var configFilePath = UnicornExceptionApi.GetFileNameByCfgErrorEx(ex);
                    sb.AppendLine($"- ConfigurationErrorsException Path : {configFilePath}");
                    sb.AppendLine(UnicornAppCenterApi.GetWhoIsLokingFileLog(configFilePath));
                }
                else if (ex is System.IO.IOException)
                {
                    var configFilePath = UnicornExceptionApi.GetFileNameByIOException(ex);
                    sb.AppendLine($"- IOException Path : {configFilePath}");
                    sb.AppendLine(UnicornAppCenterApi.GetWhoIsLokingFileLog(configFilePath));
                }

                // 로그 발생내용 작성 & 관련 Process 리스트 작성
                UnicornWinLogApi.LogWriter.Write(processList);
                UnicornWinLogApi.LogWriter.Write(sb.ToString());

                // A new dictionary is built from the shared AppCenter properties for this report.
                var properties = new System.Collections.Generic.Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                var logFileList = new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[]
                {
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(sb.ToString(), "whoIsLocking.txt"),
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(processList, "ProcessList.txt"),
                };

                // Reported as a handled error and not rethrown, so a failed save returns normally
                // to the caller.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception($"Type : {ex.GetType()}"), properties, logFileList);
            }
        }
        #endregion

        #region 설정 업그레이드
        public static void Upgrade()
        {
            try
            {
                // Any exception here is logged and reported, and the current settings stay as they
                // are.
                Settings.Default.Upgrade();
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Upgrade Property File");

                var logFileList = new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[]
                {
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ex.ToString(), "exMessage.txt"),
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "exStackTrace.txt")
                };

                var properties = new System.Collections.Generic.Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                // The exception text and stack trace travel as attachments; the tracked exception
                // carries only a fixed message.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("Upgrade Property File"), properties, logFileList);
            }
        }
        #endregion

        /// <summary>
        /// 유니콘 프로그램 타이틀
        /// </summary>
        public static string UnicornTitle
        {
            get
            {
                return Resources.Title;
            }
        }

        /// <summary>
        /// 에러 발생시 안내 메시지
        /// </summary>
        public const string ERROR_GUIDE_MSG = "프로그램에 문제가 발생하였습니다";

        /// <summary>
        /// 업데이트 여부 Flag (true 인 경우 : Updater 에서 App 을 종료 시킨 경우)
        /// </summary>
        public static bool IsUpdate = false;

        /// <summary>
        /// WCF 타임아웃 (설정파일로 빼지 않고 Hard Coding)
        /// </summary>
        public const int WcfTimeOut = 14;

        /// <summary>
        /// 서비스 Start/Stop 타임 아웃 (설정파일로 빼지 않고 Hard Coding)
        /// </summary>
        public const int ServiceStartStopTimeOut = 10;

        /// <summary>
        /// 유니콘 프로세스 목록 파일
        /// </summary>
        public static string PROC_LIST_FILE_PATH { get; set; }

        /// <summary>
        /// 기본 아이콘 이미지
        /// </summary>
        private static ImageSource _GetDefaultIcon = null;

        public static ImageSource GetDefaultIcon
        {
            get
            {
                // Loaded from the service executable's icon on first read and cached. If the load
                // returns null, the next read tries again.
                return _GetDefaultIcon ?? (_GetDefaultIcon = UnicornWinImageApi.GetIconImageFromFile("unicorn-https-service.exe"));
            }
        }

        /// <summary>
        /// 설치 스크립트 Exe 파일명
        /// </summary>
        public const string SETUP_SCRIPT_NAME = "UnicornHttpsSetupScript.exe";
    }
}
