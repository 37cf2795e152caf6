/*
 * Signals between processes through a named auto-reset event. One side creates the event with
 * OpenEvent or finds it with IsOpen, another calls SetEvent, and WaitEvent runs a callback on a
 * background task each time the event is signalled. The shared _IsRun flag, cleared by
 * CloseEventHandle, lets the waiting loop stop instead of calling back after shutdown.
 */
using System;
using System.Threading;

namespace UnicornWinUtil
{
    public class ProcessRunEventWaiter : IDisposable
    {
        private bool _IsRun;
        private EventWaitHandle _EventWaitHandle = null;
        string _EventName;

        /// <param name="eventName">interprocess인 경우 process별 동일한 이름을 사용해야함</param>
        public ProcessRunEventWaiter(string eventName)
        {
            _EventName = eventName;
        }

        /// <summary>
        /// When an event of this name already exists, this returns true and keeps the opened
        /// handle. Any failure, including no such event, gives false and leaves the field as it
        /// was.
        /// </summary>
        public bool IsOpen()
        {
            bool ret = true;
            try
            {
                _EventWaitHandle = EventWaitHandle.OpenExisting(_EventName);
            }
            catch(WaitHandleCannotBeOpenedException)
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
            // Auto-reset means each Set releases one waiter and the event then resets itself. This
            // creates the event if it is absent, and otherwise opens the existing event of that
            // name.
            _EventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, _EventName);
        }

        /// <summary>
        /// _IsRun is cleared before disposal, and this object's own wait loop is woken by one Set,
        /// so it exits instead of invoking the callback.
        /// </summary>
        public void CloseEventHandle()
        {
            if (_EventWaitHandle == null)
                return;
            if (_IsRun)
            {
                _IsRun = false;
                _EventWaitHandle.Set();
            }
            _EventWaitHandle.Dispose();
            _EventWaitHandle = null;
        }

        /// <summary>
        /// Does nothing until OpenEvent or a true IsOpen has set the handle. The loop blocks on
        /// WaitOne, checks _IsRun after each wake and invokes the callback once per wake, on a
        /// thread-pool thread rather than the caller's.
        /// </summary>
        public void WaitEvent(Action callback)
        {
            if (_EventWaitHandle == null)
                return;

            _IsRun = true;
            System.Threading.Tasks.Task.Run(()=> 
            {
                while (true)
                {
                    if (_EventWaitHandle == null)
                        return;
                    
                    _EventWaitHandle.WaitOne();                    
                    if (_IsRun == false)
                    {
                        return;
                    }
                    callback.Invoke();                    
                }
            });
        }

        /// <summary>
        /// Wakes one waiter, in this process or in another that uses the same name; before a handle
        /// exists this does nothing.
        /// </summary>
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
