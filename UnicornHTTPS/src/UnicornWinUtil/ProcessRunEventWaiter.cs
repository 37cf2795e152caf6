/*
 * Uses a named, system-wide auto-reset event both to detect whether some process already created
 * it and to let another process signal the one that owns it. A caller either probes with IsOpen
 * and, on success, signals through SetEvent, or creates the event with OpenEvent and then calls
 * WaitEvent, which starts a background loop that runs the callback once per signal.
 * CloseEventHandle, also reached through Dispose, stops that loop and releases the handle.
 */
using System;
using System.Threading.Tasks;

namespace UnicornWinUtil
{
    public class ProcessRunEventWaiter : IDisposable
    {
        /// <summary>
        /// Becomes true when WaitEvent starts the loop; the loop reads it after each wake to tell a
        /// close apart from a real signal.
        /// </summary>
        bool _IsRun = false;

        private string _EventName;
        private System.Threading.EventWaitHandle _EventWaitHandle;

        public ProcessRunEventWaiter(string eventName)
        {
            _EventName = eventName;
        }

        public bool IsOpen() // return true : 이벤트 핸들이 생성되어 있다 (이미 프로세스가 실행중), return false : 이벤트 핸들이 없다.. (프로세스가 실행중이지 않다)
        {
            bool ret = true;

            try
            {
               // OpenExisting throws when no event with this name exists, and any other failure is
               // also treated as not open. On success the handle is kept, so SetEvent can then
               // signal the process that created it.
               _EventWaitHandle = System.Threading.EventWaitHandle.OpenExisting(_EventName);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                ret = false;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        public void OpenEvent()
        {
            // AutoReset means each Set releases a single WaitOne and the event resets itself, so
            // one signal runs the callback once. The initial state false keeps the loop blocked
            // until someone sets it.
            _EventWaitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, _EventName);
        }

        public void CloseEventHandle()
        {
            if (_EventWaitHandle == null)
                return;

            // With _IsRun false, the wait loop exits instead of running the callback; one Set
            // wakes this object's own waiting loop for that.
            if (_IsRun)
            {
                _IsRun = false;
                _EventWaitHandle.Set();
            }

            // Clearing the field makes later SetEvent, WaitEvent and CloseEventHandle calls return
            // early, so closing twice does nothing.
            _EventWaitHandle.Dispose();
            _EventWaitHandle = null;
        }

        public void WaitEvent(Action callback)
        {
            if (_EventWaitHandle == null)
                return;

            // Set before the task starts, so the first wake already sees true and runs the
            // callback.
            _IsRun = true;

            System.Threading.Tasks.Task.Run(() =>
            {
                while (true)
                {
                    // A handle cleared by CloseEventHandle ends the loop before it waits again.
                    if (_EventWaitHandle == null)
                        break;

                    _EventWaitHandle.WaitOne();

                    if (_IsRun == false)
                        break;

                    callback();
                }
            });
        }

        public void SetEvent()
        {
            if (_EventWaitHandle == null)
                return;

            _EventWaitHandle.Set();
        }

        public void Dispose()
        {
            CloseEventHandle();
        }
    }
}
