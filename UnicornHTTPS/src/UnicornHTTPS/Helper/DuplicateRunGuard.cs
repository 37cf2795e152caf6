/*
 * Keeps a single running instance by way of a named process event shared across processes.
 * PreventDuplicateInstance signals an existing instance and exits when one is found; otherwise it
 * opens the event, so this process becomes the one that later instances signal.
 * DuplicateRunEventHandle then waits on that event, and ReleaseGuard closes it. Both of these
 * later calls use the static waiter, so one of the two setup methods must run first.
 */
using System;
using System.Windows.Threading;
using UnicornWinUtil;

namespace UnicornHTTPS.Helper
{
    public static class DuplicateRunGuard
    {
        /// <summary>
        /// 이벤트 핸들
        /// </summary>
        private static ProcessRunEventWaiter _ProcRunEventWaiter;

        /// <summary>
        /// Duplicate Instance 방지
        /// </summary>
        public static void PreventDuplicateInstance()
        {
            try
            {
                _ProcRunEventWaiter = new ProcessRunEventWaiter("RUN_UNICORN_APP_EVENT_KEY");

                // An open event means another instance owns it. Signalling that event lets the
                // other instance react, and this process then exits with code 0.
                if (_ProcRunEventWaiter.IsOpen())
                {
                    _ProcRunEventWaiter.SetEvent();
                    Environment.Exit(0);
                }

                _ProcRunEventWaiter.OpenEvent();
            }
            catch (Exception)
            {
                // Any failure creating or opening the event shows the error guide and ends the
                // process.
                WindowPopupManager.PopupMsgBoxQNA(ParamAccessor.ERROR_GUIDE_MSG);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 이벤트 열기
        /// </summary>
        public static void OpenEvent()
        {
            try
            {
                // Unlike PreventDuplicateInstance, this opens the event without checking for a
                // running owner.
                _ProcRunEventWaiter = new ProcessRunEventWaiter("RUN_UNICORN_APP_EVENT_KEY");
                _ProcRunEventWaiter.OpenEvent();
            }
            catch (Exception)
            {
                WindowPopupManager.PopupMsgBoxQNA(ParamAccessor.ERROR_GUIDE_MSG);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Duplicate Event 수신시 핸들링
        /// </summary>
        /// <param name="callback"></param>
        public static void DuplicateRunEventHandle(Action callback)
        {
            // The waiter field is only set by the two setup methods, so calling this before either
            // has run throws NullReferenceException.
            _ProcRunEventWaiter.WaitEvent(callback);
        }

        /// <summary>
        /// 핸들 릴리즈
        /// </summary>
        public static void ReleaseGuard()
        {
            // Closes the handle opened by whichever setup method ran last.
            _ProcRunEventWaiter.CloseEventHandle();
        }
    }
}
