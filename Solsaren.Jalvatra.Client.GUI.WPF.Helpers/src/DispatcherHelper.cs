using System;
using System.Windows;

namespace Solsaren.Jalvatra.Client.GUI.WPF.Helpers;

/// <summary>
/// Runs work on the UI thread of the application.
/// </summary>
public static class DispatcherHelper
{
    /// <summary>
    /// On the UI thread the action runs at once; from any other thread it is queued on the UI
    /// dispatcher and this returns without waiting. Without an application (no UI thread) it runs
    /// at once on the calling thread.
    /// </summary>
    public static void CheckBeginInvokeOnUI(Action action)
    {
        if (action == null)
        {
            return;
        }

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
