using System.Diagnostics;
using System.Windows;
using UnicornWinUtil;
using System.Linq;
using System.ServiceProcess;
using System;
using System.Text;
using UnicornHttpsUpdater.ViewModel;
using System.Windows.Threading;
using Microsoft.AppCenter.Crashes;

namespace UnicornHttpsUpdater.Helper
{
    /// <summary>
    /// Exit Event 발행을 위해 별도의 프로세스(서비스)와 통신하기
    /// </summary>
    public static class EventAccessor
    {
        private const string UNICORN_PROCESS_NAME = "UnicornHTTPS";
        /// <summary>
        /// Milliseconds; used once per wait, so a forced kill can take up to two waits, 10 seconds
        /// in all.
        /// </summary>
        private const int PROCESS_EXIT_TIMEOUT = 5000;

        private static ProcessRunEventWaiter _KillEventWaiter;
        private static ProcessRunEventWaiter _RunEventWaiter;

        /// <summary>
        /// 실행중인 서비스에 TerminateEvent 송신
        /// </summary>
        public static bool SendTerminateEvent()
        {
            // 사용자 설정 파일이나 인스톨러 파일의 수정은 HTTPS Window가 종료되지 않은,
            // 상태에서는 시도해서는 안됨

            ProcessRunEventWaiter killUnicornAppEventWaiter = new ProcessRunEventWaiter("KILL_UNICORN_APP_EVENT_KEY");

            // The event exists only while the app has it open; a missing event means there is
            // nothing to signal.
            if(killUnicornAppEventWaiter.IsOpen())
            {
                // 유니콘 앱이 실행중이라면 종료하기
                killUnicornAppEventWaiter.SetEvent();
            }

            // 유니콘 앱 프로세스 종료 대기
            bool isSucess = true;
            if( WaitUnicornAppExit() == false)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("- Send Kill Event to App is Fail");
                // Only the first matching process is killed; if the app has already exited between
                // the checks, FirstOrDefault returns null and there is nothing to kill.
                Process[] unicornProcess = Process.GetProcessesByName(UNICORN_PROCESS_NAME);
                Process process = unicornProcess.FirstOrDefault();

                process?.Kill();


                if (WaitUnicornAppExit() == false)
                {
                    isSucess = false;
                    sb.AppendLine("- Kill Process Fail");
                }
                else
                {
                    sb.AppendLine("- Kill Process Success");

                }

                UnicornWinLogApi.LogWriter.Write("Exit Process Error", sb.ToString());
                ErrorAttachmentLog[] attachLogs = new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText(sb.ToString(), "sendTerminateProcess.txt") };
                Crashes.TrackError(new Exception("Send Terminate Event Error"), UnicornAppCenterApi.AppCenterProperty, attachLogs);
            }

            // Service checks run only after the app process has gone, since the app may still
            // depend on the service.
            if(isSucess == false)
            {
                WindowPopupManager.PopupMsgBoxQNABySetText("유니콘 앱이 종료되지 않았습니다.\n컴퓨터 재시작 후 업데이트를 하시거나 관리자에게 문의해주세요");
                return false;
            }

            // 서비스 확인을 위해 UnicornHTTPS Service 찾기
            string serviceName = "UnicornHttpsService";
            var services = ServiceController.GetServices();
            var unicornService = services.FirstOrDefault(s => s.ServiceName == serviceName);

            // UnicornService 없을 수 있으니 null 체크
            if (unicornService == null)
            {
                // No installed service means nothing to wait for, so the update may proceed.
                return true;
            }

            // ServiceContoller의 WaitForStatus 메소드는 Timeout 후 Stop이 DidNotStart 상태일때 예외 처리해준다.
            ServiceController controller = new ServiceController(serviceName);
            try
            {
                // Waits up to 5 seconds and throws System.ServiceProcess.TimeoutException if the
                // service has not reached Stopped by then.
                controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
            }
            catch(System.ServiceProcess.TimeoutException)
            {
                UnicornWinLogApi.LogWriter.Write("Exit Process Error", "Wait Service Stop Timeout");

                Crashes.TrackError(new Exception("Wait Service Stop Timeout"), UnicornAppCenterApi.AppCenterProperty);
                WindowPopupManager.PopupMsgBoxQNABySetText("유니콘 서비스가 종료되지 않았습니다.\n컴퓨터 재시작 후 업데이트를 하시거나 관리자에게 문의해주세요");
                return false;
            }
            catch (Exception aException)
            {
                UnicornWinLogApi.LogWriter.Write("Exit Process Error", aException.ToString());

                ErrorAttachmentLog[] attachLogs = new ErrorAttachmentLog[] {
                        ErrorAttachmentLog.AttachmentWithText(aException.StackTrace, "exStackTrace.txt"),
                        ErrorAttachmentLog.AttachmentWithText(aException.Message, "exMessage.txt")
                    };
                Crashes.TrackError(new Exception("Wait Service Stop Exception"), UnicornAppCenterApi.AppCenterProperty, attachLogs);

                WindowPopupManager.PopupMsgBoxQNABySetText("업데이트중 유니콘 서비스에 문제가 발생하였습니다.\n컴퓨터 재시작 후 업데이트를 하시거나 관리자에게 문의해주세요");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 유니콘 앱 프로세스 종료를 기다린 후 종료 여부 반환
        /// </summary>
        private static bool WaitUnicornAppExit()
        {
            // 유니콘 HTTPS 프로세스 찾아서 종료될때까지 대기
            Process[] unicornProcess = Process.GetProcessesByName(UNICORN_PROCESS_NAME);
            Process process = unicornProcess.FirstOrDefault();

            // Main Window를 Dispatcher의 Invoke가 아닌 BeginInvoke를 활용하여 호출하므로.. 프로세가 찾아지지 않을 개연성 높다(Updater Version 호환때문에 버티기);; 창 닫기 직전 실행중일수도...
            if (process == null)
            {
                return true;
            }

            // False means the process is still running after PROCESS_EXIT_TIMEOUT; a null process
            // above counts as already exited.
            return process.WaitForExit(PROCESS_EXIT_TIMEOUT);
        }

        public static void SetRunEvent()
        {
            // Opening this event lets other processes detect that the updater is running; the
            // static field keeps it alive for the updater's lifetime.
            _RunEventWaiter = new ProcessRunEventWaiter("RUN_UNICORN_UPDATER_EVENT_KEY");
            _RunEventWaiter.OpenEvent();
        }

        /// <summary>
        /// 앱에서 종료 이벤트 감자하여 종료하도록       
        /// </summary>
        public static void SetKillEventWaiter()
        {
            _KillEventWaiter = new ProcessRunEventWaiter("KILL_UNICORN_UPDATER_EVENT_KEY");
            _KillEventWaiter.OpenEvent();
            // The callback may run off the UI thread, so shutdown is marshalled to the dispatcher.
            _KillEventWaiter.WaitEvent(() =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
            });
        }
    }
}
