using System;
using System.Windows;

namespace PD.Core
{
    /// <summary>
    /// Runs an action on the UI thread: at once when called there, queued otherwise.
    /// </summary>
    public static class SmartDispatcher
    {
        public static void Dispatch(Action action)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
