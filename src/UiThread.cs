/*
 * Runs an action on the Avalonia UI thread: inline when already there, else queued through the
 * dispatcher, returning an awaitable task.
 */
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace Solvitix.App;

/// <summary>
/// Marshals work onto the UI thread.
/// </summary>
public static class UiThread
{
    public static Task RunAsync(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return Task.CompletedTask;
        }

        return Dispatcher.UIThread.InvokeAsync(action).GetTask();
    }
}
