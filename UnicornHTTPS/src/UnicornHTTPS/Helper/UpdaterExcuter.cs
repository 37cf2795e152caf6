/*
 * Starts and stops the separate updater program, coordinating with it through named process
 * events. Excute runs on the UI dispatcher. If the updater's run event is not open, it opens a
 * kill event that closes the main window when signalled, then launches the updater with a manual
 * or automatic flag. Kill signals the updater's own kill event and waits up to five seconds for it
 * to exit. If the updater is still running, Kill ends the process directly and waits again,
 * logging and reporting the failure and telling the user if the updater is still running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using UnicornWinUtil;
using Microsoft.AppCenter.Crashes;

namespace UnicornHTTPS.Helper
{
    public static class UpdaterExcuter
    {
        /// <summary>
        /// 유니콘 업데이터 실행 파일명
        /// </summary>
        private const string UPDATER_NAME = "UnicornHttpsUpdater.exe";

        /// <summary>
        /// 유니콘 업데이터 프로세스 이름
        /// </summary>
        private const string UNICORN_UPDATER_PROCESS_NAME = "UnicornHttpsUpdater";

        /// <summary>
        /// Updater 프로세스 종료 5초 기다림 (msec)
        /// </summary>
        private const int PROCESS_EXIT_TIMEOUT = 5000;

        /// <summary>
        /// 이벤트
        /// </summary>
        private static ProcessRunEventWaiter _KillEventWaiter;

        /// <summary>
        /// 유니콘 업데이터 실행
        /// </summary>
        public static void Excute(bool manualUpdate)
        {
            // Queued at background priority, so the caller returns at once and the launch runs
            // after pending UI work.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                var updaterEventWaiter = new ProcessRunEventWaiter("RUN_UNICORN_UPDATER_EVENT_KEY");
                // An open run event means an updater is already running, so nothing is started.
                if (!updaterEventWaiter.IsOpen())
                {
                    _KillEventWaiter = new ProcessRunEventWaiter("KILL_UNICORN_APP_EVENT_KEY");
                    _KillEventWaiter.OpenEvent();
                    _KillEventWaiter.WaitEvent(() =>
                    {
                        // The window close is marshalled onto the UI dispatcher with Invoke.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            App.MainView.CloseMainWindow();
                        }));
                    });

                    var updaterProcess = new Process();

                    // 자동번지
                    var args = string.Empty;
                    if (manualUpdate)
                    {
                        // 수동 번지 업데이트
                        args = "/manualUpdate";
                    }
                    else
                    {
                        // 자동 번지 업데이트
                        args = "/autoUpdate";
                    }

                    // The check uses a relative file name, so it resolves against the current
                    // working directory. The kill event has already been opened by this point.
                    if (!File.Exists(UPDATER_NAME))
                    {
                        WindowPopupManager.PopupMsgBoxQNA("업데이터가 존재하지 않습니다.");
                        return;
                    }

                    try
                    {
                        updaterProcess.StartInfo = new ProcessStartInfo(UPDATER_NAME, args);
                        // With UseShellExecute false, the file is started directly as an
                        // executable.
                        updaterProcess.StartInfo.UseShellExecute = false;

                        updaterProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        UnicornWinLogApi.LogWriter.Write(ex, "Run Updater");
                        var logFileList = new ErrorAttachmentLog[]
                        {
                            ErrorAttachmentLog.AttachmentWithText(ex.ToString(), "exMsg"),
                            ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "exStackTrace.txt"),
                        };

                        Crashes.TrackError(new System.Exception("Run Updater"), UnicornAppCenterApi.AppCenterProperty, logFileList);

                        WindowPopupManager.PopupMsgBoxQNA("업데이터를 실행하지 못하였습니다.");
                    }
                    finally
                    {
                        // Disposing releases only this Process object; the started updater keeps
                        // running.
                        updaterProcess.Dispose();
                    }
                }
            }));
        }

        /// <summary>
        /// 유니콘 업데이터 종료
        /// </summary>
        public static void Kill()
        {
            var killEventWaiter = new ProcessRunEventWaiter("KILL_UNICORN_UPDATER_EVENT_KEY");
            if (killEventWaiter.IsOpen())
            {
                // Signals only if the updater has opened its kill event; otherwise the code goes
                // straight to waiting.
                killEventWaiter.SetEvent();
            }

            var isSuccess = true;

            // A first timeout leads to a forced kill and a second wait. isSuccess turns false only
            // if that second wait also times out.
            if (!WaitUnicornUpdaterExit())
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("- Send Kill Event to Updater is Fail");

                // The updater may exit between the wait and this lookup; FirstOrDefault then gives
                // null and there is nothing to kill.
                Process.GetProcessesByName(UNICORN_UPDATER_PROCESS_NAME).FirstOrDefault()?.Kill();

                if (!WaitUnicornUpdaterExit())
                {
                    isSuccess = false;
                    sb.AppendLine("- Kill Process Fail");
                }
                else
                {
                    sb.AppendLine("- Kill Process Success");
                }

                UnicornWinLogApi.LogWriter.Write("Exit Process Error", sb.ToString());

                var logFileList = new ErrorAttachmentLog[]
                {
                    ErrorAttachmentLog.AttachmentWithText(sb.ToString(), "sendTerminateProcess.txt"),
                };

                // Reported as a handled error whether or not the forced kill worked; the
                // attachment records which outcome occurred.
                Crashes.TrackError(new System.Exception("Send Terminate Event Error"), UnicornAppCenterApi.AppCenterProperty, logFileList);
            }

            if (!isSuccess)
            {
                // Shown only when the updater is still running after the forced kill.
                WindowPopupManager.PopupMsgBoxInfo("유니콘 업데이터가 종료되지 않았습니다.\n컴퓨터 재시작 하시거나 관리자에게 문의해주세요", null);
            }
        }

        /// <summary>
        /// Updater이 종료 이벤트 대기
        /// </summary>
        /// <returns>종료되었는 지의 Flag</returns>
        private static bool WaitUnicornUpdaterExit()
        {
            // Only the first process with that name is checked. When no such process exists, it
            // counts as already exited.
            var updaterProcess = Process.GetProcessesByName(UNICORN_UPDATER_PROCESS_NAME).FirstOrDefault();

            if (updaterProcess == null)
            {
                return true;
            }

            // WaitForExit returns false if the process is still running after 5000 ms.
            return updaterProcess.WaitForExit(PROCESS_EXIT_TIMEOUT);
        }
    }
}
