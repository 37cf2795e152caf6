/*
 * Starts the WPF application in two stages. OnStartup stops at once if a setup process is already
 * running, parses the command-line switches and applies the duplicate-run guard. It then opens the
 * properties file, sets the report file paths and starts App Center crash reporting. Failures from
 * these steps are kept in fields rather than thrown. After a two-second delay, App_Start runs on
 * the UI thread: it sets up logging and the unhandled-exception handler, reports the stored
 * failures, performs the one-time settings upgrade and shows the main window. OnExit stops the
 * service client before the base shutdown.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using UnicornHTTPS.Helper;
using UnicornHTTPS.Properties;
using UnicornHTTPS.Views;
using UnicornHTTPS.WCF;
using UnicornWinUtil;
using UnicornWinUtil.UI;

namespace UnicornHTTPS
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        #region ==================================================================== Properties
        /// <summary>
        /// Static window references shared across the application; of these, only MainView is
        /// assigned in this class.
        /// </summary>
        public static MainWindow MainView;
        public static SettingWindow SettingView;
        public static InfoWindow InfoView;
        public static InstalledAppBrowserWindows InstalledAppBrowserView;
        public static QNAWindow QNAView;

        /// <summary>
        /// These hold what OnStartup captures, so that App_Start can report it after logging and
        /// the App Center user id are set up.
        /// </summary>
        ConfigurationErrorsException _OpenPropertiesFileEx = null;
        string _PropertiesFileContent = string.Empty;
        Exception _DeletePropertiesFileEx = null;
        Exception _AppCenterEx = null;

        /// <summary>
        /// Filled by ParseArgs from the command-line switches; _IsAutoStart decides whether the
        /// main window starts hidden.
        /// </summary>
        bool _IsAutoStart = false;
        bool _IsUpdated = false;
        bool _IsReInstallServ = false;
        #endregion

        //=====================================================================================
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //런쳐 실행 중 업데이트 버튼 눌러 설치파일 여러개 실행되는 것 방지
            var setupProcesses = Process.GetProcessesByName("UnicornHttpsSetup");
            // Any running process with that name is enough to shut down, and the return keeps the
            // rest of startup from running.
            if (setupProcesses.FirstOrDefault() != null)
            {
                Current.Shutdown();
                return;
            }

            // With /reinstallserv the guard's event is only opened; otherwise duplicate instances
            // are prevented.
            ParseArgs(e.Args, out _IsAutoStart, out _IsUpdated, out _IsReInstallServ);
            if (_IsReInstallServ) DuplicateRunGuard.OpenEvent(); //서비스 재설치의 경우 오픈만
            else DuplicateRunGuard.PreventDuplicateInstance();

            #region initialize
            // The open call reports failures and the raw file content through out parameters
            // instead of throwing, so startup continues and App_Start reports them later.
            ParamAccessor.PROP_FILE_PATH = UnicornSettingsApi.OpenPropertiesFile(out _OpenPropertiesFileEx, out _DeletePropertiesFileEx, out _PropertiesFileContent);
            // These two paths are written by the unhandled-exception handler and read by the crash
            // attachment callback, so both must keep pointing at the same files.
            ParamAccessor.PROC_LIST_FILE_PATH = Path.Combine(UnicornWinLogApi.ProgramDataPath, @"BraneLix\Unicorn HTTPS\Log\procListContent.txt");
            ParamAccessor.PROP_FILE_FOR_REPORT_PATH = Path.Combine(UnicornWinLogApi.ProgramDataPath, @"BraneLix\Unicorn HTTPS\Log\propFileForReport.txt");

            // Both lists are made non-null here so that later code can use them without null
            // checks.
            if (ParamAccessor.UserDnsIPv4List == null) ParamAccessor.UserDnsIPv4List = new StringCollection();
            if (ParamAccessor.UserDnsIPv6List == null) ParamAccessor.UserDnsIPv6List = new StringCollection();

            EventNotifyer.LoadEventNotifyIdSet();

            //AppCenter 에러 로그 파일 다운로드 설정 및 초기화
            try
            {
                // The callback reads the dump files when a crash report is built, so the
                // attachments carry whatever the unhandled-exception handler last wrote there.
                Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments = (report) =>
                {
                    string systemInfo = UnicornAppCenterApi.GetSystemInfoLog();
                    string procListContentLog = UnicornAppCenterApi.GetDumpFileLog(ParamAccessor.PROC_LIST_FILE_PATH);
                    string exLogPropContentLog = UnicornAppCenterApi.GetDumpFileLog(ParamAccessor.PROP_FILE_FOR_REPORT_PATH);
                    string displayInfoLog = UnicornAppCenterApi.GetDisplayInfoLog();
                    string fileConfigToPath = UnicornAppCenterApi.GetFileConfigurationLog();
                    return new[]
                    {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(systemInfo, "systemInfo.txt"),
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(procListContentLog, "procListContent.txt"),
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(exLogPropContentLog, "propFileForReport.txt"),
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(displayInfoLog, "displayInfo.txt"),
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(fileConfigToPath, "fileConfigurationInfo.txt")
                    };
                };
                // A failure here is caught and stored, so crash reporting is lost but startup goes
                // on; App_Start logs the stored exception.
                Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_APP_SECRET", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                Microsoft.AppCenter.AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            }
            catch (Exception appCenterEx)
            {
                _AppCenterEx = appCenterEx;
            }
            #endregion

            // OnStartup returns without blocking the UI thread. App_Start runs after the delay
            // through Dispatcher.Invoke because it creates and shows windows, which must happen on
            // the UI thread.
            Task.Run(() =>
            {
                Task.Delay(2000).Wait();     //다른 프로세스가 완전히 동작할 때까지 대기

                Application.Current.Dispatcher.Invoke(delegate
                {
                    App_Start(e);
                });
            });
        }

        //=====================================================================================
        private void App_Start(StartupEventArgs e)
        {
            //기본환경 설정
            ParamAccessor.APP_START_PATH = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            // Setting the working directory to the executable's folder makes relative paths
            // resolve there, whatever directory the process was launched from.
            Directory.SetCurrentDirectory(ParamAccessor.APP_START_PATH);
            UnicornWinLogApi.FilePath.Init("Unicorn HTTPS");
            UnicornWinLogApi.LogWriter.Init(Path.Combine(UnicornWinLogApi.FilePath.LOG_DIRECTORY_PATH, UnicornWinLogApi.FilePath.APP_LOG_FILE_NAME), true);
            UnicornUserIdApi.Init(UnicornWinLogApi.FilePath.USER_ID_FILE_PATH, true);
            Microsoft.AppCenter.AppCenter.SetUserId(UnicornUserIdApi.UserId);

            //언핸들 예외처리
            AppDomain.CurrentDomain.UnhandledException +=
            new UnhandledExceptionEventHandler((handleSender, exArg) =>
            {
                //exception log
                UnicornWinLogApi.LogWriter.Write(exArg.ExceptionObject as Exception, "Unhandled Exception");
                // The process list and property content go both into the app log and into the two
                // report files that the crash attachment callback reads.
                string procList = UnicornWinProcessApi.GetProcessListContent();
                UnicornWinLogApi.LogWriter.Write(procList);
                UnicornWinLogApi.LogWriter.Write(procList, ParamAccessor.PROC_LIST_FILE_PATH, false);
                string propLogStr = UnicornExceptionApi.GetPropertyFileContent(ParamAccessor.PROP_FILE_PATH);
                UnicornWinLogApi.LogWriter.Write(propLogStr);
                UnicornWinLogApi.LogWriter.Write(propLogStr, ParamAccessor.PROP_FILE_FOR_REPORT_PATH, false);
            });

            // A properties file that failed to open is sent as a tracked error with its raw
            // content attached, then logged locally.
            if (_OpenPropertiesFileEx != null)
            {
                Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] exLogArr = new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[1] {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(_PropertiesFileContent, "PropFileName.txt") };
                // A fresh dictionary is copied from the shared properties for each report.
                var keyValueDic = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(_OpenPropertiesFileEx, keyValueDic, exLogArr);
                UnicornWinLogApi.LogWriter.Write(_OpenPropertiesFileEx, "Open Properties File");
                UnicornWinLogApi.LogWriter.Write(_PropertiesFileContent);
            }
            if (_DeletePropertiesFileEx != null)
            {
                var keyValueDic = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(_DeletePropertiesFileEx, keyValueDic, new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[0]);
                UnicornWinLogApi.LogWriter.Write(_DeletePropertiesFileEx, "Delete Properties File");
            }

            if (_AppCenterEx != null)
            {
                UnicornWinLogApi.LogWriter.Write(_AppCenterEx, "App Center Start");
            }

            UnicornWinLogApi.LogWriter.Write("App Start");
            UnicornWinLogApi.LogWriter.Write("System info ", UnicornAppCenterApi.GetSystemInfoLog());

            //설정 정보 초기화 및 업데이트
            if (!ParamAccessor.OnceLogFlag)
            {
                ParamAccessor.OnceLogFlag = true;

                ParamAccessor.Save();
                ParamAccessor.Upgrade();

                // A null or empty Windows UUID is only reported as an error; startup still
                // continues.
                if (string.IsNullOrEmpty(UnicornWinHardwareApi.GetWindowsUUID()))
                {
                    var keyValueDic = new Dictionary<string, string>(UnicornAppCenterApi.AppCenterProperty);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new ArgumentNullException("winUUID", "Get Windows UUID Fail"), keyValueDic, new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[0]);
                }  
            }

            StartApplication();
        }

        //=====================================================================================
        protected override void OnExit(ExitEventArgs e)
        {
            // The service client is stopped before the base shutdown runs.
            UnicornHttpsServiceClient.StopService();
            base.OnExit(e);
        }

        //=====================================================================================
        void StartApplication()
        {
            // create & show the window 
            MainView = new MainWindow() {
                Top = SystemParameters.MaximizedPrimaryScreenHeight / 5
                , Left = SystemParameters.MaximizedPrimaryScreenWidth / 4
            };
            
            // The window is shown fully transparent so it is created without appearing before it
            // may be minimized and hidden; opacity is restored afterwards.
            MainView.Opacity = 0;
            MainView.Show();

            // The window is hidden only when the saved setting and the /autostart switch are both
            // present.
            if (ParamAccessor.AutoStartMinimize && _IsAutoStart)
            {
                // 시작프로그램 자동실행의 경우 최소화 상태로 아이콘화
                MainView.WindowState = WindowState.Minimized;
                MainView.Hide();
            }

            MainView.Opacity = 1;
            MainView.Activate();
            // The main window's open method is handed to the duplicate-run guard, which needs
            // MainView to exist already.
            DuplicateRunGuard.DuplicateRunEventHandle(MainView.InvokeUI_OpenWindow);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, unknown arguments are ignored and repeated ones
        /// change nothing; with no arguments all three flags stay false.
        /// </summary>
        private void ParseArgs(string[] args, out bool isAutoStart, out bool updated, out bool reInstallServ)
        {
            isAutoStart = false;
            updated = false;
            reInstallServ = false;

            foreach (string arg in args)
            {
                switch (arg)
                {
                    case @"/autostart":
                        isAutoStart = true;
                        break;
                    case @"/updated":
                        updated = true;
                        break;

                    case @"/reinstallserv":
                        reInstallServ = true;
                        break;
                }
            }

            UnicornWinLogApi.LogWriter.Write(string.Format("Start Info => auto start : {0}, program restart for update : {1}",
                isAutoStart, updated));
        }
    }
}
