using System;
using System.Windows;
using System.Windows.Threading;

namespace unicorn_win_util_dotnet.UnicornWinMVVM
{
    public static class DispatchService
    {
        /**
        Using Dispatcher.Invoke for synchronous operations.
        Using Dispatcher.BeginInvoke for asynchronous operations.
        */

        // Execute synchronously in WPF context
        public static void Invoke(Action action)
        {
            var dispatchObject = Application.Current?.Dispatcher;
            // A null dispatcher or a call already on the UI thread runs the action inline, which
            // avoids a self-dispatch and returns only after the action completes.
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                action();
            }
            else
            {
                dispatchObject.Invoke(action);
            }
        }

        // Execute asynchronously in WPF context, or directly when already on the UI thread
        public static void BeginInvoke(Action action)
        {
            var dispatchObject = Application.Current?.Dispatcher;
            // On the UI thread this runs synchronously, so callers cannot count on the action
            // being deferred until later.
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                action();
            }
            else
            {
                dispatchObject.BeginInvoke(action);
            }
        }
    }
}
